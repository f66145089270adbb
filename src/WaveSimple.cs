/*
 * Makes one pass over a fixed wing list, activating one wing per second from enable, and
 * optionally announces the wave. After the last wing, timed waves fire the target m_wait seconds
 * later. Waves that wait for a clear fire it through the base handler, but only once spawning has
 * finished.
 */
using UnityEngine;

public class WaveSimple : Wave
{
    public Wing[] m_wings;

    public bool m_printMessage = true;
    int m_spawnIndex;

	void SpawnNext()
	{
		BaseUnit player = this.player;
		if (player == null || player.isDead) {
			return;
		}

		Wing wing = m_spawnIndex < m_wings.Length ? m_wings [m_spawnIndex++] : null;
		if (wing == null) {
			return;
		}

		wing.gameObject.SetActive (true);

		if (m_spawnIndex < m_wings.Length) {
			Invoke ("SpawnNext", 1);
		} else if (waitForTime) {
			Invoke ("OnTargetCustom", m_wait);
		}
	}

	public override void OnEnableCustom()
	{
		m_spawnIndex = 0;
        Invoke("SpawnNext", 1);

        if (m_printMessage)
        {
            GameManager.CountWave();
            for (int i = 0, n = m_wings.Length; i < n; i++)
            {
                GameManager.CountWave(m_wings[i]);
            }
            GameManager.PrintWave();
        }
        else
        {
            Debug.Log(name + " WAVE @ " + GameManager.time);
        }
    }

    public override void OnClearCustom()
    {
		// Clears that arrive while wings are still being released are ignored.
		if (IsInvoking("SpawnNext")) {
			return;
		}
        base.OnClearCustom();
    }
}
