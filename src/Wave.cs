/*
 * Base class for wave spawners; one wave is active at a time, tracked in the static s_active.
 * Enabling a wave offers it the previous active wave's score, cancels that wave's pending Invoke
 * calls and deactivates it, then runs the subclass's OnEnableCustom. The static Clear and Score
 * methods forward clear and scoring events to the active wave. The default clear handler activates
 * m_target only when the wave waits for a clear.
 */
using UnityEngine;

public class Wave : MonoBehaviour
{
	public enum FireTarget
	{
		waitForTime,
		waitForClear,
		waitForBoth,
	}

	public FireTarget m_fireTarget;
	public float m_wait = 15;
	public GameObject m_target;
	static int s_waveID = 0;
	static Wave s_active;

	public virtual int score
	{
		get
		{
			return 0;
		}

		// The base setter discards the value; subclasses override it to keep a handed-over score.
		set
		{
			
		}
	}

	public virtual float timeLeft
	{
		get
		{
			return 0;
		}
	}

	public bool waitForTime
	{
		get
		{
			return m_fireTarget == FireTarget.waitForTime || m_fireTarget == FireTarget.waitForBoth;
		}
	}

	public bool waitForClear
	{
		get
		{
			return m_fireTarget == FireTarget.waitForClear || m_fireTarget == FireTarget.waitForBoth;
		}
	}

	public bool waitForBoth
	{
		get
		{
			return m_fireTarget == FireTarget.waitForBoth;
		}
	}

	public BaseUnit player
	{
		get
		{
			return ClientControls.clientUnit;
		}
	}

	public static Wave active
	{
		get
		{
			return s_active;
		}
	}

	public static int waveID
	{
		get
		{
			return s_waveID;
		}

		set
		{
			s_waveID = value;
		}
	}

	public static float activeTimeLeft
	{
		get
		{
			return s_active ? s_active.timeLeft : 0;
		}
	}

    void OnEnable()
    {
		if (s_active && s_active != this) {
			// The score is handed over before the old wave is disabled, and the receiving subclass
			// decides whether to accept it.
			score = s_active.score;
			s_active.CancelInvoke ();
			s_active.gameObject.SetActive (false);
		}

		s_active = this;
		OnEnableCustom ();
    }

	public virtual void OnEnableCustom()
	{
	}

	public virtual void OnTargetCustom()
	{
		// Cancelling a pending timed call means that, when waiting for both time and clear,
		// whichever comes first fires the target only once.
		CancelInvoke ("OnTargetCustom");
		BaseUnit player = this.player;
		if (player == null || player.isDead) {
			return;
		}

		if (m_target) {
			// Deactivating first makes SetActive(true) run the target's OnEnable again even if it
			// is already active.
			if (m_target.activeSelf) {
				m_target.SetActive (false);
			}

			m_target.SetActive (true);
		}
	}

	public virtual void OnClearCustom()
	{
		if (waitForClear) {
			OnTargetCustom ();
		}
	}

	public virtual void OnScoreCustom(int scored, int scoredRaw)
	{
	}

	public static void Clear()
	{
		if (s_active) {
			s_active.OnClearCustom ();
		}
	}

	public static void Score(int scored, int scoredRaw)
	{
		if (s_active) {
			s_active.OnScoreCustom (scored, scoredRaw);
		}
	}
}
