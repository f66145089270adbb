/*
 * Holds the tuning and per-frame logic for one body of an `Angel`. Thrust and rotation values come
 * from a chain of `AngelEngine` parts, and the active weapon is either the primary or the
 * alternate. `Fire` flags firing each frame, and `OnUpdateAlive` uses that flag to heat up and
 * cool down a switch to the alternate weapon. `OnScore` counts down to an upgrade, which
 * `OnUpdateAlive` shows through a short countdown before it activates `m_onUpgrade`.
 */
using UnityEngine;

public class AngelBody : MonoBehaviour
{
	public int    m_ID;
	public bool   m_instantiate;

	public int    m_hull = 1;
	[Tooltip("How long is invulnerable when enabled.")]
	public float  m_invulnerableTime = 1.0f;

	public float  m_drag;
	[Tooltip("Extra drag on the Y axis. Roll is important.")]
	public float  m_lift;
	public float  m_forceBurn;
	public float  m_mass = 1.0f;
	public float  m_angularDrag = 0.05f;

	public float  m_rollAngle = 60.0f;
	public float  m_rollAngleOnBurn = 60.0f;
	[Tooltip("How much thrust % when firing, 1.0 = 100%.")]
	public float  m_thrustOnFire = 1.0f;
	public float  m_ramSpeed;
	public float  m_ramDamage;

	public float  m_camForward;
	public Angel  m_angel;
	public Critical m_critical;
	public AngelEngine m_engine;
	public Weapon m_weapon;
	public Weapon m_weaponAlt;
	public GameObject m_onUpgrade;
	public Transform  m_transOverride;
	public AudioClip  m_boostSound;
	public int    m_scoreLeftToUpgrade = 10;

	private static int s_notifyUpgrade;
	public HUDSprite m_repairSprite;

	public bool   m_firing;
	public bool   m_useAlt;
	private float m_overheat;
	private float m_activateUpgrade;

	/// <summary>
	/// Engine values add up over the whole `m_next` chain, and each is zero when no engine is
	/// assigned.
	/// </summary>
	public float  thrustNominal { get { return this.m_engine ? this.m_engine.thrustNominal : 0.0f; } }
	public float  thrustOnBurn  { get {
		if (!this.m_engine)
			return 0.0f;
		float burn = this.m_engine.thrustOnBurn;
		// Example: an engine chain giving 100 with `m_thrustOnFire` 0.5 yields 50 while the
		// current weapon is firing.
		if (this.isFiring)
			burn *= this.m_thrustOnFire;
		return burn;
	}}
	public float  rotation      { get { return this.m_engine ? this.m_engine.rotation : 0.0f; } }
	public float  rotationOnBurn{ get { return this.m_engine ? this.m_engine.rotationOnBurn : 0.0f; } }
	public bool   isFiring      { get {
		Weapon weapon = this.weapon;
		return weapon ? weapon.isFiringAny : false;
	} }

	/// <summary>
	/// `m_useAlt` is set only by the overheat logic in `OnUpdateAlive`.
	/// </summary>
	private	Weapon weapon { get { return this.m_useAlt ? this.m_weaponAlt : this.m_weapon; } }


	private void OnEnable()
	{
		// The body registers itself with the `Angel` above it each time it is enabled.
		Angel angel = this.GetComponentInParent<Angel>();
		if (angel)
			angel.BodyEnabled(this);
	}

	public bool ReplaceBody(AngelBody b)
	{
		// True when this body's ID is below 1, when there is no other body, or when this ID is
		// higher than the other's.
		return this.m_ID < 1 || b == null || this.m_ID > b.m_ID;
	}

	public void OnUpdateAlive()
	{
		if (this.m_weaponAlt != null)
		{
			// `m_firing` is raised by `Fire` and cleared here every frame. Roughly 1 s of summed
			// firing time on the primary switches to the alternate. Once firing stops, the heat
			// drains at the same rate until the primary is used again. Example: 1 s of firing
			// needs about 1 s of rest.
			if (this.m_firing)
			{
				if (!this.m_useAlt)
				{
					if ((this.m_overheat += Time.deltaTime) > (1.0f - 0.001f))
						this.m_useAlt = true;
				}
				this.m_firing = false;
			}
			else if (!this.m_useAlt || (this.m_overheat -= Time.deltaTime) < 0.001f)
			{
				this.m_useAlt = false;
				this.m_overheat = 0.0f;
			}
		}

		// `m_activateUpgrade` is set to 1 by `OnScore`, which gives about one second of on-screen
		// countdown before the upgrade object is enabled.
		if (this.m_activateUpgrade > 0.001f)
		{
			if ((this.m_activateUpgrade -= Time.deltaTime) < 0.001f)
			{
				this.m_onUpgrade.SetActive(true);
				ClientControls.ShowText(string.Empty, string.Empty, false);
			}
			else
				ClientControls.ShowText(this.m_activateUpgrade.ToString("0.0"), "UPGRADING", false);
		}

		if (this.m_critical)
		{
			// The repair sprite is only written when its state changes.
			bool repair = this.m_critical.isRepairingAny;
			if (this.m_repairSprite && this.m_repairSprite.active != repair)
				this.m_repairSprite.active = repair;
		}
	}

	public void OnScore(int scored, int scoredRaw)
	{
		if (this.m_scoreLeftToUpgrade > 0)
		{
			// Raw score counts down, and reaching zero or below starts the upgrade timer.
			// `s_notifyUpgrade` is static, so it is shared by every body. Example: with 10 left,
			// scoring 3 leaves 7 with no text and a notify total of 3. Scoring 2 more leaves 5 and
			// shows "UPGRADE IN 5".
			this.m_scoreLeftToUpgrade -= scoredRaw;
			if (this.m_scoreLeftToUpgrade > 0)
			{
				if (this.m_scoreLeftToUpgrade <= 5 || (s_notifyUpgrade += scoredRaw) >= 5)
				{
					ClientControls.ShowText(this.m_scoreLeftToUpgrade.ToString("0"), "UPGRADE IN", false);
					s_notifyUpgrade = 0;
				}
			}
			else
				this.m_activateUpgrade = 1.0f;
		}
	}

	public void OnDeath()
	{
		if (this.m_repairSprite)
			this.m_repairSprite.active = false;
		// Clears any countdown or upgrade text still on screen.
		ClientControls.ShowText(string.Empty, string.Empty, false);
	}

	public bool Fire(bool secondary=false)
	{
		// The flag is set even when there is no weapon, so overheat still builds.
		this.m_firing = true;
		Weapon weapon = this.weapon;
		return weapon ? weapon.Fire(secondary) : false;
	}

	public void ActivateBoost(bool activate)
	{
		if (this.m_engine)
			this.m_engine.PlayBoost(activate);
		if (this.m_angel && activate)
			this.m_angel.PlaySound(this.m_boostSound);
	}
}
