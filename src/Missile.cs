/*
 * Moves a projectile forward each frame at a speed that blends from m_speed to m_speedFinal over
 * its lifetime along a power curve. Before each move it sweeps a ray or sphere from the previous
 * frame's position to the current one to find hits, and it turns toward the shooter's locked
 * target. Fired must run first, since it sets the expiry time, the target and the starting sweep
 * position. The missile can itself be damaged, and OnDamage expires it once its health runs out.
 */
using UnityEngine;

public class Missile : BaseProjectile, IDamageable {
	// Configuration.
	[Tooltip("values > 0.0f for sphere casting.")]		public float m_radius;
	public Rigidbody m_body;
	public int m_score = 1;
	public float m_health = 1.0f;
	public float m_lifetime = 1.0f;
	public float m_speed = 10.0f;
	public float m_speedFinal = 100.0f;
	public float m_rotation = 90.0f;
	public float m_rotationFinal = 90.0f;
	[Tooltip("The normalized lifetime is elevated to 'acceleration'.")]
		public float m_acceleration = 1.0f;

	// Implements BaseProjectile.
	public override float range { get { return( m_speed + m_speedFinal ) * 0.5f * m_lifetime; } }
	public override void OnUpdateActive () {
		// Cast shot from behind.
		Vector3 lastPos = m_lastRayPos;
		Transform trans = transform;
		Vector3 thisPos = trans.position;
		Vector3 dir = thisPos - lastPos;
		float len = dir.magnitude;
		// Skips a zero-length cast, as on the first update after Fired, which sets m_lastRayPos to
		// the current position.
		if( len > 0.001f ) {
			dir /= len;

			// Check for hit.
			RaycastHit hit;
			if( (m_radius > 0.001f)
				? Physics.SphereCast( lastPos, m_radius, dir, out hit, len, GameManager.bulletsLayerMask )
				: Physics.Raycast( lastPos, dir, out hit, len, GameManager.bulletsLayerMask ) ) {
				// Hit something besides shooter.
				if( hit.rigidbody != m_body ) {
					// Apply damage, check if limb was hit.
					IDamageable target = hit.collider.GetComponentInParent<IDamageable>();
					// Only a hit that ApplyDamage accepts ends the update early. Otherwise
					// movement and steering continue as if nothing was hit.
					if( ApplyDamage(target) ) {
						// Update for effect/removal.
						Impact( hit.rigidbody, hit.point, hit.normal, target );
						return;
					}
				}
			}
		}

		// Movement.
		float time = m_lifetime > 0.001f ? Mathf.Clamp01( 1.0f - (m_expire-Time.time)/m_lifetime ) : 0.0f;
		// With m_acceleration 2, an age of 0.75 becomes 0.5625, so speed and turn rate ramp up
		// late. Values below 1 ramp them up early.
		float tVal = Mathf.Pow( time, m_acceleration );
		// Stored before moving, so the next frame's sweep starts here.
		m_lastRayPos = thisPos;
		Vector3 pos = thisPos + trans.forward * (Mathf.Lerp( m_speed, m_speedFinal, tVal ) * Time.deltaTime);
		trans.position = pos;

		// Steering.
		if( (m_target != null) && !m_target.Equals(null) ) {
			// Steer towards target.
			Vector3 targetDir = (m_target.GetCenter() - thisPos).normalized;
			// Turn limit in degrees per second, blended with the same curve as speed.
			Quaternion rot = Quaternion.RotateTowards( trans.rotation, Quaternion.LookRotation(targetDir), Mathf.Lerp( m_rotation, m_rotationFinal, tVal ) * Time.deltaTime );
			trans.rotation = rot;
		}

		// Proximity check.
		if( m_body ) {
			Angel.EvalTarget( this );
		}
	}
	public override void Fired ( BaseUnit shooter ) {
		base.Fired( shooter );

		// Life span.
		m_expire = Time.time + m_lifetime;

		// Track.
		m_target = shooter.targetLock;

		// Uhhh for firing speed.
		m_lastRayPos = transform.position;
	}
	/// <summary>
	/// Hides the mesh, shows the impact object, destroys the object after one second, and sets
	/// m_destroyed so OnDamage ignores any later hits.
	/// </summary>
	public override void OnExpiration () {
		// Hide mesh, show impact.
		if( m_mesh ) m_mesh.SetActive( false );
		if( m_impact ) m_impact.SetActive( true );

		// Clean up.
		Destroy( gameObject, 1.0f );
		m_destroyed = true;
	}

	// Implements IDamageable.
	public bool IsDead () { return m_shooter ? m_shooter.isDead : false; }
	public int GetFactionID () { return m_shooter ? m_shooter.m_factionID : -1; }
	public int GetScore () { return m_score; }
	public GameObject GetGameObject () { return gameObject; }
	public BaseUnit GetAsUnit () { return null; }
	public Vector3 GetCenter() { return transform.position; }
	public bool OnDamage ( BaseUnit shooter, float damage, int damageType ) {
		// Apply damage.
		if( !m_destroyed ) {
			// Any damage that leaves health below 0.001 expires the missile. The method returns
			// true for every hit taken before destruction, even one it survives, and false
			// afterwards.
			if( (m_health -= damage) < 0.001f ) {
				OnExpiration();
			}
			return true;
		}
		return false;
	}

	// Internal.
	private IDamageable m_target;
	private Vector3 m_lastRayPos = Vector3.zero;
	private Vector3 m_vel = Vector3.zero;
}
