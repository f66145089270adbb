/*
 * On each enable, waits m_wait seconds and then activates either all targets, one randomly chosen
 * target, or none, depending on the mode. Afterwards it destroys or deactivates itself, so it must
 * be re-enabled to fire again.
 */
using UnityEngine;

public class TriggerSimple : MonoBehaviour
{
	public enum Mode
	{
		allTargets,
		oneAtRandom,
		none,
	}

	public bool m_destroyAfter;
	public Mode m_triggerMode;
	public float m_wait;
	public GameObject[] m_targets;

	void OnEnable()
	{
        Invoke("ActivateTarget", m_wait);
	}

	void ActivateTarget()
	{
		// Mode.none activates nothing, but still falls through to the destroy or deactivate step
		// below.
		if (m_triggerMode == Mode.none) {
		}
		else if (m_triggerMode == Mode.allTargets) {
			for (int i = 0, n = m_targets.Length; i < n; i++) {
				GameObject go = m_targets [i];
				if (go) {
					go.SetActive (true);
				}
			}
		}
        else if (m_targets.Length > 0)
        {
            GameObject go = m_targets[GameManager.RandomRange(0, m_targets.Length)];
			if (go) {
				go.SetActive (true);
			}
        }

		if (m_destroyAfter) {
			Destroy (gameObject);
		} else {
			gameObject.SetActive (false);
		}
	}
}
