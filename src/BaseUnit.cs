/*
 * Provides the base for units: faction, score, hull, an optional rigidbody and audio source. A
 * single static client unit is tracked. Unity callbacks route to virtual hooks that run only while
 * the unit is alive, and physics hooks additionally require a body. Damage paths record the last
 * attacker: `OnDamage` only tracks and retargets, while `OnWreck` removes hull and triggers death.
 * Enemy searches scan every `BaseUnit` in the scene, skipping its own faction, negative faction
 * IDs and dead units.
 */
using UnityEngine;

public class BaseUnit : MonoBehaviour
{
	public	int			 m_factionID;
	public	int			 m_score = 1;
	public	int			 m_hull = 1;
	public	bool		 m_stayAfterDeath;
	public	Rigidbody	 m_body;
	public	AudioSource  m_audio;
	/// <summary>
	/// Set from `m_hull` in `OnStart`. Overrides that skip the base call leave it at 0, and
	/// `hullNormalized` then returns 0.
	/// </summary>
	private int			 m_hullMax;
	public  string		 m_label = string.Empty;
	// Attacker
	public	BaseUnit	 m_target;
	private float		 m_damageTime;
	private BaseUnit	 m_lastAttacker;

	/// <summary>
	/// Only one unit is the client at a time, and the last one to call `MakeClient` wins.
	/// </summary>
	private static BaseUnit s_client = null;
	public	  bool	isClient		{ get { return this == s_client; } }
	public	  bool  isAlive			{ get { return this.m_hull > 0; } }
	public	  bool  isDead			{ get { return this.m_hull < 1; } }
	public virtual bool isShredded	{ get { return false; } }
	public virtual bool isRammed	{ get { return false; } }
	public virtual bool isInvulnerable		{ get { return false; } }
	public	float hullNormalized	{ get { return this.m_hullMax > 0 ? (float)this.m_hull / this.m_hullMax : 0.0f; } }
	public virtual Vector3 position	{ get { return this.transform.position; } }
	public virtual Vector3 forward	{ get { return this.transform.forward; } }
	public	Quaternion rotation		{ get { return this.transform.rotation; } }
	public	Vector3 velocity		{ get { return this.m_body ? this.m_body.velocity : Vector3.zero; } }
	public	float	angularDrag		{ get { return this.m_body ? this.m_body.angularDrag : 0.0f; } }
	public virtual bool isThrusting	{ get { return false; } }
	public virtual bool isFiring	{ get { return false; } }
	public virtual bool hasFired	{ get { return false; } }
	/// <summary>
	/// The attacker is reported only for 5 s after the last recorded damage.
	/// </summary>
	public	BaseUnit lastAttacker	{ get { return this.m_damageTime + 5.0f > Time.time ? this.m_lastAttacker : null; } }
	/// <summary>
	/// The default aim point is 100 units ahead in local space.
	/// </summary>
	public virtual Vector3 aimPos	{ get { return this.transform.TransformPoint(0.0f, 0.0f, 100.0f); } }
	public virtual Vector3 aimDir	{ get { return this.transform.forward; } }
	public	virtual IDamageable critical		{ get { return null; } set {} }
	public	virtual IDamageable targetLock		{ get { return null; } set {} }
	public	Vector3				criticalPos		{ get { return this.critical == null ? this.transform.position : this.critical.GetCenter(); } }
	public	static BaseUnit		client			{ get { return s_client; } }

	private void Start()
	{
		this.OnStart();
	}

	private void Update()
	{
		if (this.isAlive)
			this.OnUpdateAlive();
	}

	private void FixedUpdate()
	{
		if (this.m_body && this.isAlive)
			this.OnBodyUpdateAlive();
	}

	public void MakeClient()
	{
		s_client = this;
	}

	public static bool IsClient(BaseUnit unit) { return unit && unit == s_client; }
	public static bool IsClientAlly(BaseUnit unit) { return unit && s_client && unit.m_factionID == s_client.m_factionID; }

	public void AddForce(Vector3 force, ForceMode forceMode)
	{
		if (this.m_body)
			this.m_body.AddForce(force, forceMode);
	}
	public void AddForce(Vector3 force, ForceMode forceMode, Vector3 pos)
	{
		if (this.m_body)
			this.m_body.AddForceAtPosition(force, pos, forceMode);
	}
	public void RotateBody(Quaternion newRot)
	{
		if (this.m_body)
			this.m_body.MoveRotation(newRot);
	}
	public void PlaySound(AudioClip sound)
	{
		if (sound == null || this.m_audio == null)
			return;
		this.m_audio.PlayOneShot(sound);
	}

	public virtual void OnInput(Vector3 lookAt, bool thrust, bool fire) {}
	public virtual void OnStart()
	{
		this.m_hullMax = this.m_hull;
	}
	public virtual void OnUpdateAlive()
	{
		// Audio pitch follows the time scale, so slow motion also lowers pitch.
		if (this.m_audio && !Mathf.Approximately(Time.timeScale, this.m_audio.pitch))
			this.m_audio.pitch = Time.timeScale;
	}
	public virtual void OnBodyUpdateAlive() {}

	/// <summary>
	/// Hull is not reduced here. The method records who hit, and a non-client unit with no target
	/// takes a hostile shooter as its target.
	/// </summary>
	public virtual void OnDamage(BaseUnit shooter)
	{
		if (this.isDead)
			return;
		if (shooter)
		{
			bool friendly = shooter.m_factionID == this.m_factionID;
			this.m_damageTime = Time.time;
			this.m_lastAttacker = shooter;
			if (this.m_target == null && !friendly && !this.isClient)
				this.m_target = shooter;
		}
	}

	public virtual void OnWreck(int points, BaseUnit shooter, int damageType)
	{
		if (this.isDead)
			return;
		this.m_damageTime = Time.time;
		this.m_lastAttacker = shooter;
		// Example: a hull of 3 wrecked for 3 points reaches 0 and dies, while 2 points leaves 1
		// and is reported as a "WRECK".
		if ((this.m_hull -= points) < 1)
			this.OnDeath(shooter);
		else
			GameManager.OnDestroy(this, shooter, "WRECK");
	}

	public virtual void OnDeath(BaseUnit killer)
	{
		this.m_lastAttacker = killer;
		GameManager.OnKill(this, killer);
		// Units not marked to stay are removed 10 s after death.
		if (!this.m_stayAfterDeath)
			Destroy(this.gameObject, 10.0f);
	}

	public virtual void OnScore(int scored, int scoredRaw)
	{
	}

	public BaseUnit GetClosestEnemy(float range)
	{
		return this.GetClosestEnemy(range, this.position);
	}
	public BaseUnit GetClosestEnemy(float range, Vector3 from)
	{
		// Squared distances avoid square roots, and the strict test excludes a unit exactly at
		// `range`.
		float closestDistance = range * range;
		BaseUnit closest = null;
		foreach (BaseUnit unit in FindObjectsOfType<BaseUnit>())
		{
			if (unit.m_factionID == this.m_factionID || unit.m_factionID < 0 || unit.isDead)
				continue;
			float distance = (unit.position - from).sqrMagnitude;
			if (distance < closestDistance)
			{
				closestDistance = distance;
				closest = unit;
			}
		}
		return closest;
	}

	public BaseUnit GetRandomEnemy(float range)
	{
		return this.GetRandomEnemy(range, this.position);
	}
	public BaseUnit GetRandomEnemy(float range, Vector3 from)
	{
		float rangeSQ = range * range;
		BaseUnit[] units = FindObjectsOfType<BaseUnit>();
		// Scanning starts at a random index and wraps around, returning the first eligible unit in
		// range. An empty list skips the loop and returns null.
		int offset = Random.Range(0, units.Length);
		for (int i = 0; i < units.Length; i++)
		{
			BaseUnit test = units[offset];
			if (test.m_factionID != this.m_factionID && test.m_factionID > -1 && test.isAlive)
			{
				if ((test.position - from).sqrMagnitude < rangeSQ)
					return test;
			}
			offset = (offset + 1) % units.Length;
		}
		return null;
	}

	public BaseUnit GetBestEnemy()
	{
		// Highest `m_score` wins, and ties go to the nearer unit. Since the best starts at 0,
		// units with negative score are never chosen. Example: scores 2 at 50 m and 2 at 20 m pick
		// the second.
		int   highestScore = 0;
		float lowestDistance = float.PositiveInfinity;
		BaseUnit closest = null;
		foreach (BaseUnit unit in FindObjectsOfType<BaseUnit>())
		{
			if (unit.m_factionID == this.m_factionID || unit.m_factionID < 0 || unit.isDead)
				continue;
			float distance = (unit.position - this.position).sqrMagnitude;
			if (unit.m_score > highestScore) {
				highestScore = unit.m_score;
				lowestDistance = distance;
				closest = unit;
			} else if (unit.m_score == highestScore && distance < lowestDistance) {
				lowestDistance = distance;
				closest = unit;
			}
		}
		return closest;
	}
}
