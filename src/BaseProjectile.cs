/*
 * Serves as the base for projectiles. `Update` routes each frame to a subclass hook chosen by
 * state: destroyed, active until `m_expire`, or expired. `Fired` stores the shooter, `ApplyDamage`
 * decides whether a hit counts, and `Impact` applies force and damage, moves the projectile to the
 * hit point and switches it to the destroyed state.
 */
using UnityEngine;

public class BaseProjectile : MonoBehaviour
{
	public	float		m_damage = 1.0f;
	public	float		m_force = 100.0f;
	public	bool		m_friendlyDamage;
	public	AudioClip	m_fireSound;
	public	GameObject	m_mesh;
	public	GameObject	m_impact;
	protected bool		m_destroyed;
	protected float		m_expire;
	protected BaseUnit	m_shooter;

	public	virtual float	range { get { return 0.0f; } }
	public	virtual float	speed { get { return 0.0f; } }

	private void Update()
	{
		// `m_expire` starts at 0, so a subclass must set it in `Fired`, or the projectile expires
		// on its first update.
		if (this.m_destroyed)
			OnUpdateDestroyed();
		else if (this.m_expire > Time.time)
			OnUpdateActive();
		else
			OnExpiration();
	}

	protected bool ApplyDamage(IDamageable hit)
	{
		BaseUnit unit = (hit == null) ? null : hit.GetAsUnit();
		// With friendly damage on, anything except the shooter counts. Otherwise hits on non-units
		// count, as do hits on units of another faction.
		return this.m_friendlyDamage ? unit != this.m_shooter : unit == null || unit.m_factionID != this.m_shooter.m_factionID;
	}

	protected void Impact(Rigidbody body, Vector3 point, Vector3 normal, IDamageable hit)
	{
		// The impulse points against the surface normal, pushing the hit body away from the
		// projectile.
		if (body && this.m_force > 0.001f)
			body.AddForceAtPosition(normal * -this.m_force, point, ForceMode.Impulse);
		if (hit != null)
			hit.OnDamage(this.m_shooter, this.m_damage, 0);

		Transform transform = this.transform;
		transform.rotation = Quaternion.LookRotation(normal);
		transform.position = point;
		if (this.m_mesh)
			this.m_mesh.SetActive(false);
		if (this.m_impact)
			this.m_impact.SetActive(true);
		// The object lingers for 1 s so the impact effect can play, and the flag moves `Update` to
		// `OnUpdateDestroyed`.
		Destroy(this.gameObject, 1.0f);
		this.m_destroyed = true;
	}

	/* SUBCLASS */
	public virtual void Fired(BaseUnit shooter)
	{
		this.m_shooter = shooter;
	}
	public virtual void OnUpdateActive() {}
	public virtual void OnUpdateDestroyed() {}
	public virtual void OnExpiration()
	{
		Destroy(this.gameObject);
	}
}
