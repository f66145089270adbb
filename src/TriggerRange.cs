/*
 * Activates m_target once the player moves farther than m_range from this object. It re-arms only
 * after the player comes back within m_rangeSafe, so small moves around the edge don't retrigger
 * it. It switches itself off when the player is missing or dead.
 */
using UnityEngine;

public class TriggerRange : MonoBehaviour
{
	public float m_range = 1000;
	public float m_rangeSafe = 500;
	public BaseUnit m_player;
	public GameObject m_target;
	bool m_triggered;

	void Update()
	{
		if (!m_player || m_player.isDead) {
			gameObject.SetActive (false);
			return;
		}

		// Squared distance avoids a square root, so both ranges are squared before comparing.
		float distSqr = (transform.position - m_player.position).sqrMagnitude;
		if (!m_triggered) {
			if (distSqr > m_range * m_range) {
				if (m_target) {
					m_target.SetActive (true);
				}
				m_triggered = true;
			}
		} else if (distSqr < m_rangeSafe * m_rangeSafe) {
			m_triggered = false;
		}
	}
}
