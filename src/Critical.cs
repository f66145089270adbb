/*
 * Acts as one damageable part of a unit. Damage lowers m_health, and reaching zero wrecks the
 * part, reports the hull loss to the unit and starts a camera shake. A hit the part survives
 * starts a regen timer, after which health snaps back to its value at enable. Parts are chained
 * through m_next: hits on an inactive part pass down the chain, and the "Any" and "All" properties
 * recurse through it. The mesh flashes on hits involving the client or its allies, and keeps
 * blinking while it is critical and regenerating.
 */
using UnityEngine;

public class Critical : MonoBehaviour, IDamageable {
	public enum RegenMode {
		disabled = -1,
		normal = 0,
		onTriggerHold,
		shield
    }

	[Tooltip("how many hull points the unit will lose on destruction.")]
    public int				m_hullPoints	= 1;
	[Tooltip("the mesh will flash when the hull goes below this value.")]
    public int				m_criticalLimit	= 10;
    public float			m_health		= 1f;
	public RegenMode		m_regenMode		= RegenMode.normal;
	public BaseUnit			m_unit			= null;
	public GameObject		m_wreck			= null;
	public AudioClip		m_deathSound	= null;
	public AudioClip		m_warningSound	= null;
	public MeshRenderer[]	m_mesh			= null;
	public Material			m_material		= null;
	public Material			m_materialHit	= null;
	public Critical			m_next			= null;
	public string			m_camShake		= string.Empty;
	
	static float s_nextWarningSound = 0;
	
    public bool	isDamaged {
        get { return m_health > 0.001f && m_regen > 0.001f; }
    }
	public bool isCritical {
		// Uses rounded health, so with a limit of 10, a health of 9.4 counts as critical and 9.6
		// does not.
		get { return Mathf.Round(m_health) < m_criticalLimit; }
	}
	public bool isDestroyedAll {
		get {
			// True only when this part and every later part in the chain are at zero health.
			return m_health < 0.001f && (m_next ? m_next.isDestroyedAll : true);
		}
	}
	public bool isRepairingAny {
		get {
			if (gameObject.activeInHierarchy && m_repairing) { return true; }
			return m_next ? m_next.isRepairingAny : false; 
		}
	}
	public float regenLeftAny {
		get {
			if (gameObject.activeInHierarchy) {
				return Mathf.Max(m_regen, m_next ? m_next.regenLeftAny : 0f);
			}
			return m_next ? m_next.regenLeftAny : 0f;
		}
	}
	
	void OnEnable() {
        // Whatever health the part has when enabled becomes the value regen restores.
        m_healthMax = m_health;
		
		if (m_collider == null) {
			m_collider = GetComponent<Collider>();
		}
    }
	
	bool	m_repairing		= false;
	int		m_blinking		= 0;
	float	m_healthMax		= 0f;
	float	m_regen			= 0f;
	float	m_restoreMaterial	= 0f;
	float	m_clientBlink		= 0f;
	float	m_fireTime			= 0f;
	
	Collider	m_collider	= null;
	
    void Update() {
		if (m_regenMode == RegenMode.shield && m_unit && m_unit.isFiring) {
			m_fireTime = Time.time;
		}
		m_repairing = false;
		if (m_regen > 0.001f) {
            // onTriggerHold parts count down only while their unit is not firing. For shield parts
            // and disabled parts a hit sets the timer to infinity, so health is never restored.
            if (m_regenMode != RegenMode.onTriggerHold) {
				m_repairing = true;
				m_regen -= Time.deltaTime;
			} else if (m_unit == null || !m_unit.isFiring) {
				m_repairing = true;
				m_regen -= Time.deltaTime;
			}
            if (m_regen < 0.001f) {
                m_health = m_healthMax;
            }
        }
		// m_blinking 1 means the hit material is showing until m_restoreMaterial. A value of 2
		// means the part waits 0.25 s and then flashes again, which repeats while it is critical
		// and regenerating.
		if (m_blinking == 2 && m_clientBlink < Time.time) {
			Blink();
		}
		if (m_blinking == 1 && m_restoreMaterial < Time.time) {
			SetMeshMaterial(m_material);
			if (isCritical && m_regen > 0.001f) {
				m_blinking = 2;
				m_clientBlink = Time.time + 0.25f;
			} else {
				m_blinking = 0;
			}
		}
		Angel.EvalTarget(this);
    }
	
	void	Blink() {
		if (m_mesh == null || m_material == null || m_materialHit == null) { return; }
		if (m_blinking != 1) {
			SetMeshMaterial(m_materialHit);
		}
		m_blinking = 1;
		m_restoreMaterial = Time.time + 0.066f;
	}
	
	void	SetMeshMaterial(Material mat) {
		int	meshCount = m_mesh.Length;
		for (int i=0; i<meshCount; i++) {
			MeshRenderer	mr = m_mesh[i];
			if (mr) {
				mr.material = mat;
			}
		}
	}
	
	//
	// IDamageable
	//
	public bool	IsDead() {
		return m_unit ? m_unit.isDead : false;
	}
	public int	GetFactionID() {
		return m_unit ? m_unit.m_factionID : -1;
	}
	public int	GetScore() {
		return m_unit ? m_unit.m_score : -1;
	}
	public GameObject	GetGameObject() {
		return gameObject;
	}
	public BaseUnit	GetAsUnit() {
		return m_unit;
	}
	public Vector3	GetCenter() {
		return m_collider ? m_collider.bounds.center : transform.position;
	}
	
	public bool	OnDamage(BaseUnit shooter, float damage, int damageType) {
		if (!gameObject.activeInHierarchy) {
			// A destroyed, inactive part hands the hit to the next part in the chain.
			return m_next ? m_next.OnDamage(shooter, damage, damageType) : false;
		}
		if (m_unit && m_unit.isInvulnerable) {
			return false;
		}
		// Shield parts take damage only within 0.1 s of their unit last firing. Otherwise the hit
		// is reported as not taken.
		if (m_regenMode == RegenMode.shield && m_fireTime + 0.1f < Time.time) {
			return false;
		}
		if ((m_health -= damage) < 0.001f) {
			if (m_unit) {
				m_unit.OnWreck(m_hullPoints, shooter, damageType);
				m_unit.PlaySound(m_deathSound);
			}
			gameObject.SetActive(false);
			if (m_wreck) {
				m_wreck.SetActive(true);
			}
			CamController.Shake(m_camShake);
		} else {
            // Regen time after a surviving hit: 1 s for onTriggerHold, 5 s for normal, and
            // infinite for the other modes.
            if (m_regenMode == RegenMode.onTriggerHold) {
                m_regen = 1f;
            } else if (m_regenMode == RegenMode.normal) {
                m_regen = 5f;
            } else {
                m_regen = Mathf.Infinity;
            }
			if (m_unit) {
				m_unit.OnDamage(shooter);
			}
			bool	isClient = BaseUnit.IsClient(m_unit);
			bool	wasClient = shooter ? shooter.isClient : false;
			if (wasClient || isClient || BaseUnit.IsClientAlly(m_unit)) {
				Blink();
			}
			if (isClient && isCritical && m_warningSound && s_nextWarningSound < Time.time) {
				HUD.PlaySound(m_warningSound);
				// The timer is static and shared by all parts, so a new warning waits until the
				// previous clip's length has passed.
				s_nextWarningSound = Time.time + m_warningSound.length;
			}
		}
		return true;
    }
}
