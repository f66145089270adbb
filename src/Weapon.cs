/*
 * Fires projectiles for its unit in bursts. Fire arms the weapon once its countdown has elapsed,
 * and each Update while the unit lives ticks the countdown and sends one projectile from the next
 * fire point whenever it is armed. After m_rounds shots a magazine ends, pausing for m_cycleRate,
 * or for m_reload after the last magazine, which also disarms the weapon. Weapons chain through
 * m_next, so one Fire call reaches all of them. Semi-automatic weapons disarm after each shot and
 * refill rounds while idle.
 */
using UnityEngine;

public class Weapon : MonoBehaviour
{
	public enum Mode
	{
		primary,
		secondary,
	}

	public Mode m_mode;
	[Tooltip("The initial wait on activation.")]
	public float m_warmup;
	public BaseUnit m_unit;
	public BaseProjectile m_projectile;
	public Transform[] m_firePos;
	public bool m_fullAuto = true;
	[Tooltip("How many magazines fire before a reload.")]
	public int m_magazines;
	public int m_rounds = 10;
	public float m_fireRate = 0.1f;
	[Tooltip("The time (in seconds) to change magazines.")]
	public float m_cycleRate;
	public float m_reload = 1;
	[Tooltip("The cone inside which autoaim operates.")]
	public float m_lockCone;
	[Tooltip("Link weapons with this.")]
	public Weapon m_next;
	protected bool m_fire;
	protected int m_round;
	protected int m_magazine;
	float m_nextShot;
	float m_lastShot;
	float m_reloaded;

	public bool isFiringAny
	{
		get
		{
			return (isFiring && gameObject.activeInHierarchy) || (m_next ? m_next.isFiringAny : false);
		}
	}

	public float actionTime
	{
		get
		{
			// The length of a full firing cycle. For example, 10 rounds at 0.1 with 2 magazines, a
			// cycle rate of 0.5 and a reload of 1 gives 10·0.1·2 + 0.5·1 + 1 = 3.5.
			return m_rounds * m_fireRate * Mathf.Max (1, m_magazines) + m_cycleRate * Mathf.Max (0, m_magazines - 1) + m_reload;
		}
	}

	public float range
	{
		get
		{
			return m_projectile ? m_projectile.range : 0;
		}
	}

	public float speed
	{
		get
		{
			return m_projectile ? m_projectile.speed : 0;
		}
	}

	public Transform fireTrans
	{
		get
		{
			int n = m_firePos.Length;
			// Fire points rotate with the round counter; with 3 points, round 4 uses point 1. With
			// none, the weapon's own transform is used.
			return n > 0 ? m_firePos [m_round % n] : transform;
		}
	}

	protected bool isFiring
	{
		get
		{
			// Stays true for m_fireRate plus 0.16 s after the last shot, bridging the gaps between
			// shots.
			return m_lastShot + m_fireRate + 0.16f > Time.time;
		}
	}

	protected virtual bool isReady
	{
		get
		{
			// m_nextShot is a countdown in seconds; a small epsilon treats tiny float leftovers as
			// elapsed.
			return m_nextShot < 0.001f;
		}
	}

	void OnEnable()
	{
		OnStart ();
	}

	void Update()
	{
		if (m_unit && m_unit.isAlive) {
			OnUpdateAlive ();
		}
	}

	public virtual void OnStart()
	{
		// Warmup delays the first shot after each enable, and a last-shot time of -infinity makes
		// isFiring start false.
		m_nextShot = m_warmup;
		m_lastShot = float.NegativeInfinity;
	}

	public virtual void OnUpdateAlive()
	{
		if (m_nextShot > 0.001f) {
			// An unarmed secondary weapon counts down only while its unit's isFiring is false.
			if (m_fire || m_mode != Mode.secondary) {
				m_nextShot -= Time.deltaTime;
			} else if (!m_unit.isFiring) {
				m_nextShot -= Time.deltaTime;
			}
		}

		if (m_fire && m_nextShot < 0.001f) {
			Transform fireTrans = this.fireTrans;
			bool muzzleActive = fireTrans ? fireTrans.gameObject.activeInHierarchy : false;

			if (muzzleActive) {
				Vector3 position = fireTrans.position;
				Vector3 direction = fireTrans.forward;
				if (m_lockCone > 0.001f) {
					Vector3 target = (GetTargetPosition () - position).normalized;
					// Bends the muzzle direction toward the target by at most half the cone; a 20°
					// cone allows up to 10°.
					direction = Vector3.RotateTowards (direction, target, m_lockCone * 0.5f * Mathf.Deg2Rad, 0);
				}
				BaseProjectile p = Instantiate (m_projectile, position, Quaternion.LookRotation (direction)) as BaseProjectile;
				if (p) {
					p.Fired (m_unit);
					m_unit.PlaySound (m_projectile.m_fireSound);
				}
				m_lastShot = Time.time;
			}

			// The round is consumed even when the muzzle is inactive and no projectile spawned.
			// With m_magazines at 0 or 1, every magazine ends in a full reload.
			if (++m_round >= m_rounds) {
				m_round = 0;
				if (++m_magazine >= m_magazines) {
					m_magazine = 0;
					m_nextShot = m_reload;
					m_fire = false;
				} else {
					m_nextShot = m_cycleRate;
				}
			} else {
				m_nextShot = m_fireRate;
				if (!m_fullAuto) {
					m_fire = false;
				}
			}
		} else if (!m_fullAuto && !m_fire && m_lastShot + 0.1 < Time.time) {
			float refillRate = m_reload > 0.001f ? m_rounds / m_reload : 0;
			if (m_round > 0 && m_reload > 0.001f) {
				if ((m_reloaded += refillRate * Time.deltaTime) > 0.999f) {
					m_round--;
					m_reloaded = 0;
				}
			}
		}
	}

	public virtual bool Fire(bool secondary = false)
	{
		if (m_unit == null || m_unit.isDead) {
			return false;
		}

		bool ret = false;
		bool ready = isReady;

		// The chained weapon is tried regardless of this weapon's readiness, and the result is
		// true if any weapon in the chain was armed.
		if (m_next) {
			ret |= m_next.Fire (secondary);
		}

		if (!ready || !gameObject.activeInHierarchy) {
			return ret;
		}

		m_fire = true;
		return true;
	}

	public virtual Vector3 GetTargetPosition()
	{
		return m_unit ? m_unit.aimPos : Vector3.zero;
	}
}
