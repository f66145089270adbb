/*
 * Repeats a fixed wing list until the game score reaches m_scoreLimit, then fires the base target.
 * Each wave announces its wings through GameManager and activates them one per second via
 * SpawnNext. The next wave is scheduled m_wait seconds after the last wing, and a clear brings it
 * forward to one second unless wings are still being spawned.
 */
using UnityEngine;

public class WaveRank : Wave
{
    public int m_score;
    public int m_scoreLimit = 10;
    public float m_comboMultiplier = 1;
	public Wing[] m_wings;
	int m_spawnIndex;

	void SpawnWave()
    {
		BaseUnit player = this.player;
		if (player == null || player.isDead) {
			return;
		}

        // The limit is checked before every wave, so reaching it ends the repeat cycle by firing
        // the target instead.
        if (GameManager.score >= m_scoreLimit)
        {
            OnTargetCustom();
            return;
        }

        GameManager.CountWave();
        for (int i = 0, n = m_wings.Length; i < n; i++)
        {
            GameManager.CountWave(m_wings[i]);
        }
        GameManager.PrintWave();
		m_spawnIndex = 0;
        SpawnNext();
    }

    void SpawnNext()
    {
        BaseUnit player = this.player;
        if (player == null || player.isDead)
        {
            return;
        }

		// m_spawnIndex walks the list once per wave and is reset to 0 by SpawnWave.
		Wing wing = m_spawnIndex < m_wings.Length ? m_wings [m_spawnIndex++] : null;
		if (wing == null) {
			return;
		}

		wing.gameObject.SetActive (true);

        if (m_spawnIndex < m_wings.Length)
        {
			Invoke ("SpawnNext", 1);
		}
		else
        {
			Invoke ("SpawnWave", m_wait);
		}
	}

	public override void OnEnableCustom()
    {
        Invoke("SpawnWave", 1);
    }

    public override void OnClearCustom()
    {
		// A pending SpawnNext means the wave is mid-spawn, so a clear must not restart it.
		if (IsInvoking ("SpawnNext")) {
			return;
		}

        if (GameManager.score < m_scoreLimit)
        {
            CancelInvoke("SpawnWave");
            Invoke("SpawnWave", 1);
        }
        else
        {
            OnTargetCustom();
        }
    }

    public override void OnScoreCustom(int scored, int scoredRaw)
    {
		m_score += scored;
    }
}
