/*
 * Holds physics settings for a body part, registers itself with an enclosing AIAngel whenever
 * enabled, and switches on an optional death object.
 */
using UnityEngine;

public class UnitBody : MonoBehaviour
{
	public float m_mass = 1;
	public float m_drag;
	public float m_angularDrag = 0.05f;
	public GameObject m_onDeath;

	void OnEnable()
	{
		AIAngel a = GetComponentInParent<AIAngel> ();

		if (a) {
			a.BodyEnabled (this);
		}
	}

	public void OnDeath()
	{
		if (m_onDeath) {
			m_onDeath.SetActive (true);
		}
	}
}
