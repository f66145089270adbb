/*
 * Implements an instant-hit beam that resolves its whole hit inside `Fired` with a single
 * 1000-unit ray or sphere cast. Start and end points are stored in the shooter's local space, so
 * `OnUpdateDestroyed` redraws the line attached to the shooter as it moves, then hides it after
 * `m_life` seconds. Every branch with a shooter ends in the destroyed state, and the object is
 * removed 1 s later.
 */
using UnityEngine;

public class BulletBeam : BaseProjectile
{
	[Tooltip("values > 0.0f for sphere casting.")]
	public	float		m_radius;

	public	LineRenderer m_beam;
	public	float		m_life = 1.0f;
	public  string      m_shakeOnImpact = string.Empty;
	private float		m_hideBeam;

	private Vector3		m_localStart = Vector3.zero;
	private Vector3		m_localEnd = Vector3.zero;

	public override float range { get { return float.PositiveInfinity; } }

	public override void Fired(BaseUnit shooter)
	{
		base.Fired(shooter);
		// Only matters when there is no shooter, since every other branch sets the destroyed state
		// immediately.
		this.m_expire = Time.time + 1.0f;
		this.m_hideBeam = this.m_life;
		// The assignment stores the shooter and tests it at once. With a null shooter no cast is
		// made and the object simply expires.
		if ((this.m_shooter = shooter))
		{
			Transform shooterT = this.m_shooter.transform;
			this.m_localStart = shooterT.InverseTransformPoint(this.transform.position);
			Vector3   pos = this.transform.position;
			Vector3   dir = this.transform.forward;
			// Fixed cast length, which is also where the line ends on a miss.
			float     mag = 1000.0f;
			if (mag > 0.001f)
			{
				RaycastHit hit;
				bool hitSomething = this.m_radius > 0.001f ? Physics.SphereCast(pos, this.m_radius, dir, out hit, mag, GameManager.bulletsLayerMask) : Physics.Raycast(pos, dir, out hit, mag, GameManager.bulletsLayerMask);
				if (hitSomething)
				{
					this.m_localEnd = shooterT.InverseTransformPoint(hit.point);
					IDamageable unit = hit.collider.GetComponentInParent<IDamageable>();
					if (this.ApplyDamage(unit))
					{
						this.Impact(hit.rigidbody, hit.point, hit.normal, unit);
						if (this.m_shakeOnImpact.Length > 0)
							CamController.Shake(this.m_shakeOnImpact);
					}
					else
					{
						// The beam still ends at the hit point but deals no damage.
						Destroy(this.gameObject, 1.0f);
						this.m_destroyed = true;
					}
				}
				else
				{
					this.m_localEnd = shooterT.InverseTransformPoint(pos + dir * mag);
					Destroy(this.gameObject, 1.0f);
					this.m_destroyed = true;
				}
			}
		}
	}

	/// <summary>
	/// A counted hit reaches this state through Impact; a hit that does not count enters it at
	/// once, so the beam is drawn up to the ally.
	/// </summary>
	public override void OnUpdateDestroyed()
	{
		if (this.m_beam == null || !this.m_beam.enabled)
			return;
		if (this.m_shooter)
		{
			Transform shooter = this.m_shooter.transform;
			this.m_beam.SetPosition(0, shooter.TransformPoint(this.m_localStart));
			this.m_beam.SetPosition(1, shooter.TransformPoint(this.m_localEnd));
		}
		// `m_hideBeam` is set from `m_life` in `Fired` and counts down only once the beam is in
		// the destroyed state.
		if (this.m_hideBeam > 0.001f)
		{
			if ((this.m_hideBeam -= Time.deltaTime) < 0.001f)
				this.m_beam.enabled = false;
		}
	}
}
