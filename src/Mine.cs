using UnityEngine;

// Objective inside the game
// Protect the Mine from damage, it explodes and kills client player
public class Mine: BaseProjectile, IDamageable
{
	// Mine physics body
	public Rigidbody	m_body;
	
	// If TRUE, target is not affected by enemy mines
	[Tooltip("Detonate only with target?")]
	public bool			m_onlyTargetHit	= true;
	
	// Victoty points, on destroying mine
	public int			m_score			= 1;

	// Damage level, for anyway mine this is fatal
	public float		m_health		= 1;

	// Time for mine explosion
	public float		m_lifetime		= 10;

	// Mine forward for push via thrusters
	// Thrust settings: power, lifetime and damping
	public float m_thrust			= 10;
	public float m_thrustDuration	= 10;
	public float m_velocityDamp		= 0.6f;

	// Real time for thrust stop
	// Absolute expiration / explosion time
	private float		m_thrustStop;
	private float		m_detonation;

	// On only target hit, define mine target
	private IDamageable	m_target;

	// Mine the best distance while in flight
	public override float range			{ get { return (m_thrust - m_velocityDamp * m_thrust) * m_thrustDuration; } }
	
	// Add push forcefields and expiration
	private void Start()
	{
		// Start overwrites the expiry that Fired set, so lifetime counts from the first frame.
		m_thrustStop = Time.time + m_thrustDuration;
		m_expire = Time.time + m_lifetime;
	}
	
	// Use mine thrusters to seek target, also used as a means for OnlyTargetHit check if it stops accelerating
	private void FixedUpdate()
	{
		if(m_destroyed) return;
		
		// Check mine IA
		Transform trans = transform;
		// The mine steers only while it has a live locked target and its thrust time has not run
		// out.
		if(m_target != null && !m_target.Equals(null) && m_thrustStop > Time.time)
		{
			Vector3 velocity = m_body.velocity;
			Vector3 toTarget = m_target.GetCenter() - trans.position;
			
			// Damped push to target, not drag as a fluid
			Vector3 force = (toTarget.normalized - velocity.normalized * m_velocityDamp).normalized * m_thrust * Time.deltaTime;
			m_body.AddForce(force, ForceMode.VelocityChange);
		}
		
		// Handle mine as target for angel
		Angel.EvalTarget(this);
	}
	
	// The mine only impacts on units
	// With friendly damage it hits any unit but its shooter, otherwise only units of another faction
	private void OnCollisionEnter(Collision collision)
	{
		if(m_destroyed) return;
		
		IDamageable idam = collision.collider.GetComponentInParent<IDamageable>();
		BaseUnit unit = idam == null? null: idam.GetAsUnit();
		
		bool impact =
			(m_friendlyDamage) ? (unit && unit != m_shooter) :		// friend fire?
			(unit && unit.m_factionID != m_shooter.m_factionID);	// enemy unit
		
		if(impact)
		{
			ContactPoint contact = collision.contacts[0];
			Impact(collision.rigidbody, contact.point, contact.normal, idam);
		}
	}
	
	// Bullet fired
	public override void Fired(BaseUnit shooter)
	{
		base.Fired(shooter);
		
		m_expire = Time.time + m_lifetime;
		m_shooter = shooter;
		// The target is fixed when the mine is fired; later lock changes do not retarget it.
		m_target = shooter.targetLock;
		
		if(shooter)
		{
			m_body.velocity = shooter.velocity;
		}
	}
	
	// Bullet expired
	public override void OnExpiration()
	{
		// Activate explosion and destroy instance after 1 second (enough to explosion Wisps to animate sprites)
		if(m_mesh) m_mesh.SetActive(false);
		if(m_impact) m_impact.SetActive(true);
		// The object is kept for one second so the explosion effect can play out.
		Destroy(gameObject, 1);

		// Expiration do not apply for just fired bullet, only for enabled ones
		m_destroyed = true;
	}
	
	// Returns TRUE if the shooter is dead
	public bool IsDead()			{ return m_shooter ? m_shooter.isDead : false; }
	
	// Collider can send shooter faction
	public int GetFactionID()		{ return m_shooter ? m_shooter.m_factionID : -1; }
	
	// Collider can send victory points
	public int GetScore()			{ return m_score; }
	
	// Sending collider object
	public GameObject GetGameObject()	{ return gameObject; }
	
	// Collider could be a target for angel eyes, once used as mine
	// Mines aren’t units per se, just projectiles as any other bullet, which only works as target for units
	public BaseUnit GetAsUnit()		{ return null; }
	
	// Target center for anyway in this case is just its position
	public Vector3 GetCenter()		{ return transform.position; }
	
	// Mine can receive damage from other sources: power sources, bullets, etc.
	public bool OnDamage(BaseUnit shooter, float damage, int damageType)
	{
		if(m_destroyed == false)
		{
			// Reduce damage (integrity) in function of bullet damage, if any
			if((m_health -= damage) < 0.001f)
			{
				// If destroyed, end level
				OnExpiration();
				// Destroying a mine ends the level.
				GameManager.OnDestroy(null, shooter, "MINE");
			}
			
			return true;
		}
		return false;
	}
}
