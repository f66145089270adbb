/*
 * Implements a moving projectile that advances along its forward axis each frame. Before moving,
 * it casts along the segment it travelled since the last check, using a ray or, with a radius, a
 * sphere. A counted hit calls `Impact` and stops the bullet; otherwise it flies until `range /
 * speed` seconds have passed.
 */
using UnityEngine;

public class Bullet : BaseProjectile
{
	public	float		m_kick;
	[Tooltip("values > 0.0f for sphere casting.")]
	public	float		m_radius;
	public	float		m_speed = 1000.0f;
	public	float		m_range = 1000.0f;
	private Vector3		m_lastRayPos = Vector3.zero;

	public override float range { get { return this.m_range; } }
	public override float speed { get { return this.m_speed; } }

	public override void Fired(BaseUnit shooter)
	{
		base.Fired(shooter);
		// Example: range 1000 and speed 1000 give a lifetime of 1 s.
		this.m_expire = Time.time + (this.m_range / this.m_speed);
		this.m_shooter = shooter;
		this.m_lastRayPos = this.transform.position;
		if (shooter)
		{
			if (this.m_kick > 0.001f)
				shooter.AddForce(this.transform.forward * -this.m_kick, ForceMode.Impulse, this.transform.position); // Kick
			if (shooter.isClient)
				GameManager.shotsFired++;
		}
	}

	public override void OnUpdateActive()
	{
		Transform transform = this.transform;
		Vector3 pos = transform.position;
		// Each check covers the previous frame's movement from `m_lastRayPos` to the current
		// position, so a fast bullet cannot skip past thin colliders.
		Vector3 dir = pos - this.m_lastRayPos;
		float   mag = dir.magnitude;

		if (mag > 0.001f)
		{
			dir /= mag;
			RaycastHit hit;
			bool hitSomething = this.m_radius > 0.001f ? Physics.SphereCast(this.m_lastRayPos, this.m_radius, dir, out hit, mag, GameManager.bulletsLayerMask) : Physics.Raycast(this.m_lastRayPos, dir, out hit, mag, GameManager.bulletsLayerMask);
			if (hitSomething)
			{
				IDamageable unit = hit.collider.GetComponentInParent<IDamageable>();
				// A hit that does not count leaves the bullet flying on through it.
				if (this.ApplyDamage(unit))
				{
					this.Impact(hit.rigidbody, hit.point, hit.normal, unit);
					if (this.m_shooter && this.m_shooter.isClient)
						GameManager.shotsImpacted++;
					return;
				}
			}
		}
		// The current position becomes the start of next frame's cast before the bullet moves.
		this.m_lastRayPos = pos;
		transform.position += transform.forward * (this.m_speed * Time.deltaTime);
	}
}
