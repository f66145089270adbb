/*
 * Generates endless waves from a score budget. Each wave repeatedly queues the same m_nextWing
 * while its score fits the budget, which is capped by m_maxWaveScore. It tallies the wing's unit
 * labels for a HUD announcement, then raises the budget by the new waveID times m_scoreIncrease.
 * SpawnWing activates queued wings one per second. After the last wing, the next wave follows
 * after m_wait on timed waves, or one second after a clear. Scoring adds raw points plus a scaled
 * combo bonus back into the budget.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WaveEndless : Wave
{
    [System.Serializable]
    public class WaveCount
    {
        public string label = string.Empty;
        public int count;
    }

    public int m_score;
    public bool m_inheritScore = true;
    public Wing m_nextWing;
    public int m_scoreIncrease = 1;
    public int m_maxWaveScore = 100;
    public float m_comboMultiplier = 1;
    public string m_label = string.Empty;
    public WaveCount[] m_count;
    Queue<Wing> m_spawnQueue = new Queue<Wing>();
    int m_scoreSpawned;

    public override int score
    {
        get
        {
            return m_score;
        }

		set
		{
			// A score handed over from the previous wave is accepted only when m_inheritScore is
			// set.
			if (m_inheritScore) {
				m_score = value;
			}
		}
    }

    void ResetCount()
    {
        for (int i = 0, n = m_count.Length; i < n; i++)
        {
            m_count[i].count = 0;
        }
    }

    void Count(string label)
    {
        for (int i = 0, n = m_count.Length; i < n; i++)
        {
            WaveCount wave = m_count[i];
            if (wave.label == label)
            {
                // WaveCount is a class, so this increments the array element itself; only the
                // first matching label counts, and unknown labels are ignored.
                wave.count++;
                return;
            }
        }
    }

    void SpawnWave()
    {
		BaseUnit player = this.player;
		if (player == null || player.isDead) {
			return;
		}

        ResetCount();
        int scoreSpawned = 0, wingSpawned = 0,
            waveScore = Mathf.Min(m_score, m_maxWaveScore);
        while (m_nextWing)
        {
            int sc = m_nextWing.score;
            if (sc < 1)
            {
                break;
            }
            // The first wing is always queued even if it exceeds the budget, so m_score can drop
            // below zero.
            if (wingSpawned > 0 && sc > waveScore)
            {
                break;
            }
            m_spawnQueue.Enqueue(m_nextWing);
            m_scoreSpawned += sc;
            scoreSpawned += sc;
            waveScore -= sc;
            m_score -= sc;
            for (int i = 0, n = m_nextWing.units; i < n; i++)
            {
                Count(m_nextWing.GetUnit(i).m_label);
            }
            wingSpawned++;
        }
		// Pre-increment means the first wave adds 1 × m_scoreIncrease, the second adds 2 ×, and so
		// on.
		m_score += (++waveID) * m_scoreIncrease;

        int labelCount = 0;
        string log = string.Empty;
        HUD.Clear();
        HUD.Print("NEW WAVE");
		for (int i = 0, n = m_count.Length; i < n; i++) {
            WaveCount count = m_count[i];
            int unitCount = count.count;
            if (unitCount < 1) {
                continue;
            }
			// Counts above one get an S appended, so 3 of label X prints "3 XS".
			HUD.PrintBig (string.Format (unitCount > 1 ? "{0} {1}S" : "{0} {1}", unitCount, count.label));
            labelCount++;
            log += string.Format(unitCount > 1 ? "{0} {1}S," : "{0} {1},", unitCount, count.label);
        }
        // The fade length scales with the number of labels printed, with a minimum of 1.
        HUD.Fade(Mathf.Max(1, labelCount * 1f));

        if (m_spawnQueue.Count > 0)
        {
            Invoke("SpawnWing", 1);
        }
        else
        {
            // Nothing queued, because there is no wing or its score is below 1, ends the endless
            // cycle by deactivating the wave.
            gameObject.SetActive(false);
        }

        if (scoreSpawned > 0) {
            Debug.Log(name + " @ " + GameManager.time + " (" + log + ")=" + scoreSpawned);
        }
    }

    void SpawnWing()
    {
        BaseUnit player = this.player;
        if (player == null || player.isDead)
        {
            return;
        }

        Wing wing = m_spawnQueue.Count > 0 ? m_spawnQueue.Dequeue() : null;
        if (wing)
        {
            wing.gameObject.SetActive(true);
        }
        if (m_spawnQueue.Count > 0)
        {
            Invoke("SpawnWing", 1);
        }
        else if (waitForTime)
        {
            Invoke("SpawnWave", m_wait);
        }
    }

    public override void OnEnableCustom()
    {
        Invoke("SpawnWave", 1);
    }

    public override void OnClearCustom()
    {
        // Clears are ignored while queued wings are still being released.
        if (m_spawnQueue.Count > 0)
        {
            return;
        }
        // Cancelling first leaves exactly one pending SpawnWave, even if a timed one was already
        // scheduled.
        CancelInvoke("SpawnWave");
        Invoke("SpawnWave", 1);
    }

    public override void OnScoreCustom(int scored, int scoredRaw)
    {
        // The combo is the bonus part of the score; for example, scored 150, raw 100 and
        // multiplier 0.5 give a combo of 25, so the budget grows by 125.
        int combo = Mathf.RoundToInt((scored - scoredRaw) * m_comboMultiplier);
        m_score += scoredRaw + combo;
    }
}
