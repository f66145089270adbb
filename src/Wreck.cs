/*
 * A damageable piece of a unit that passes a fraction of any damage on to listed criticals and can
 * break off as a physics object. With a positive m_mass, it unparents itself after m_detachDelay,
 * inherits the parent body's velocity and picks up a small random spin. It is then destroyed ten
 * seconds later unless m_stay is set. Queries are answered from the owning unit, or with -1 or
 * false when there is none.
 */
using UnityEngine;

public class Wreck : MonoBehaviour, IDamageable
{
	[Tooltip("true to keep the (detached) wreck around for the game session.")]
	public bool m_stay;
	[Tooltip("if > 0 the wreck will detach from its parent with its own rigidbody.")]
	public float m_mass;
	public float m_drag = 0.1f;
	public float m_angularDrag = 0.05f;
	public float m_detachDelay;
	public BaseUnit m_unit;
	public Critical[] m_forwardDamageTo;
	[Tooltip("How much of wreck damage forward to the criticals below, each.")]
	public float m_forwardDamage = 0.1f;

	void OnEnable()
	{
		if (m_mass > 0.001f) {
			Invoke ("Detach", m_detachDelay);
		}
	}

	void OnDisable()
	{
		// Disabling drops any detach still pending; enabling again schedules it anew.
		CancelInvoke ("Detach");
	}

	void Detach()
	{
		// The velocity source is looked up before unparenting, from the unit's body or otherwise
		// the nearest parent Rigidbody.
		Rigidbody rb = m_unit ? m_unit.m_body : gameObject.GetComponentInParent<Rigidbody>();
		// Keeping world position means the wreck stays exactly where it was when it breaks off.
		transform.SetParent (null, true);
		Rigidbody body = gameObject.AddComponent<Rigidbody>();
		if (body) {
			body.mass = m_mass;
			body.drag = m_drag;
			body.angularDrag = m_angularDrag;
			body.useGravity = true;
			body.interpolation = RigidbodyInterpolation.Interpolate;

			if (rb) {
				body.velocity = rb.velocity;
				body.angularVelocity = rb.angularVelocity;
			}

			body.AddRelativeTorque (Random.onUnitSphere * 0.6f, ForceMode.VelocityChange);
		}
		if (!m_stay) {
			Destroy (gameObject, 10);
		}
	}

	public bool IsDead()
	{
		return m_unit ? m_unit.isDead : false;
	}

	public int GetFactionID()
	{
		return m_unit ? m_unit.m_factionID : -1;
	}

	public int GetScore()
	{
		return m_unit ? m_unit.m_score : -1;
	}

	public GameObject GetGameObject()
	{
		return gameObject;
	}

	public BaseUnit GetAsUnit()
	{
		return m_unit;
	}

	public Vector3 GetCenter()
	{
		return transform.position;
	}

	public bool OnDamage(BaseUnit shooter, float damage, int damageType)
	{
		bool ret = false;

		for (int i = 0, n = m_forwardDamageTo.Length; i < n; i++) {
			Critical c = m_forwardDamageTo [i];
			if (c) {
				// The wreck has no health of its own. For example, 50 damage with m_forwardDamage
				// 0.1 sends 5 to each critical, and the result is true if any critical returns
				// true.
				ret |= c.OnDamage (shooter, damage * m_forwardDamage, damageType);
			}
		}

		return ret;
	}
}
