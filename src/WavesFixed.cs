/*
 * Plays a scripted sequence of waves, each adding its m_waveScore entry to a running budget. The
 * budget is spent by drawing random wings, weighted by probability, from those whose score still
 * fits, and any leftover carries into the next wave. Queued wings are activated one per second.
 * The next wave follows after m_wait, or one second after a clear. After the last entry, the base
 * target fires by time or by clear.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WavesFixed : Wave
{
    [System.Serializable]
    public class WaveWing
    {
        public string label = string.Empty;
        public Wing wing;
        public int probability = 1;
    }

    public int[] m_waveScore;
    public WaveWing[] m_wings;
    int m_waveIndex, m_scoreLeft;
    Queue<Wing> m_spawnQueue = new Queue<Wing>();
    /// <summary>
    /// This static list is scratch space shared by every instance and rebuilt on each GetWing call.
    /// </summary>
    static List<Wing> s_probability = new List<Wing>();

    Wing GetWing(int scoreLeft)
    {
        s_probability.Clear();

        for (int i = 0, n = m_wings.Length; i < n; i++)
        {
            WaveWing wing = m_wings[i];
            if (wing.wing && wing.wing.score <= scoreLeft)
            {
                // Weighting works by adding duplicate entries: probabilities 1 and 3 give odds of
                // 1:3, and a probability of 0 or less excludes the wing.
                for (int j = 0; j < wing.probability; j++)
                {
                    s_probability.Add(wing.wing);
                }
            }
        }

        return s_probability.Count > 0 ? s_probability[GameManager.RandomRange(0, s_probability.Count)] : null;
    }

    void SpawnWave()
    {
        BaseUnit player = this.player;
        if (player == null || player.isDead)
        {
            return;
        }

        GameManager.CountWave();
        // SpawnNext and OnClearCustom schedule this only while m_waveIndex is still inside
        // m_waveScore.
        m_scoreLeft += m_waveScore[m_waveIndex++];

        // For example, a budget of 25 with wings worth 10 and 20 may draw 20 first. That leaves 5,
        // nothing fits, and the 5 carries over.
        while (m_scoreLeft > 0)
        {
            Wing wing = GetWing(m_scoreLeft);
            if (wing == null)
            {
                break;
            }
            m_spawnQueue.Enqueue(wing);
            GameManager.CountWave(wing);
            m_scoreLeft -= wing.score;
        }

        GameManager.PrintWave();
        SpawnNext();
    }

    void SpawnNext()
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
            Invoke("SpawnNext", 1);
        }
        else if (m_waveIndex < m_waveScore.Length)
        {
            Invoke("SpawnWave", m_wait);
        }
        else if (waitForTime)
        {
            Invoke("OnTargetCustom", m_wait);
        }
    }

    public override void OnEnableCustom()
    {
        // m_scoreLeft is not reset here, so a leftover budget survives re-enabling.
        m_waveIndex = 0;
        Invoke("SpawnWave", 1);
    }

    public override void OnClearCustom()
    {
        if (IsInvoking("SpawnNext"))
        {
            return;
        }
        // Further entries mean the next wave comes after one second; after the last entry the base
        // handler decides whether the target fires.
        if (m_waveIndex < m_waveScore.Length)
        {
            CancelInvoke("SpawnWave");
            Invoke("SpawnWave", 1);
        }
        else
        {
            base.OnClearCustom();
        }
    }
}
