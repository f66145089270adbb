/*
 * Adds player-side HUD behaviour to the unit it sits under. Each frame it marks that unit as the
 * client and keeps a floating text above it, which hides once its timer passes. While the unit's
 * target is off-screen, it shows an arrow 50 units from the unit, pointing at the target. Other
 * code reaches ShowText and clientUnit through s_me, the most recently enabled instance.
 */
using UnityEngine;

public class ClientControls : MonoBehaviour {
	static ClientControls s_me = null; 
	public static BaseUnit	clientUnit {
		get { return s_me ? s_me.m_myUnit : null; }
	}
	
	void OnEnable () {
		s_me = this;
		if (m_myUnit = GetComponentInParent<BaseUnit>()) {
		}
		if (m_HUDText) {
			// The text's local offset at enable time is later applied in world space above the
			// unit.
			m_HUDTextOffset = m_HUDText.transform.localPosition;
			m_HUDText.gameObject.SetActive(false);
		}
		m_arrowMeshFilter = m_arrowMesh ? m_arrowMesh.GetComponent<MeshFilter>() : null;
	}
	void TakeoffMessage() {
		// Shows a prompt that stays up, and only while the unit is not thrusting.
		if (m_myUnit && !m_myUnit.isThrusting) {
			ShowText("[MOUSE 2] OR [W] TO TAKEOFF", string.Empty, true);
		}
	}
	
	BaseUnit	m_myUnit;
	public Mesh	m_arrowSmall;
	public Mesh	m_arrowMed;
	public Mesh	m_arrowBig;
	public Mesh[]	m_arrowFrames;
	public MeshRenderer m_arrowMesh;
	public TextMesh		m_HUDText;
	public TextMesh		m_HUDLabel;
	
	float	m_showText = 0f;
	Vector3	m_HUDTextOffset = Vector3.zero;
	MeshFilter	m_arrowMeshFilter;
	
	void Update() {
		bool	isActive	= GameManager.isActive;
		if (m_myUnit == null) return;
		
		m_myUnit.MakeClient();
		
		if (m_HUDText && m_HUDText.gameObject.activeInHierarchy) {
			Transform tm = m_HUDText.transform;
			// Kept facing straight down regardless of the unit's rotation.
			tm.rotation = Quaternion.Euler(90f, 0f, 0f);
			tm.position = transform.position + m_HUDTextOffset;
			if (m_showText < Time.time) {
				m_HUDText.gameObject.SetActive(false);
			}
		}
		
		BaseUnit	target = m_myUnit.m_target;
		if (m_arrowMesh && target) {
			if (!CamController.InFrustum(target.position)) {
				Vector3	pos = m_myUnit.position;
				Vector3	vec = (target.position - pos).normalized;
				// Animated frames cycle six per second when any are set. Otherwise the arrow
				// blinks about five times per second and its size follows the target's score:
				// above 9 is big, 3 to 9 is medium, and below 3 is small.
				if (m_arrowFrames.Length > 0) {
					m_arrowMeshFilter.mesh = m_arrowFrames[Mathf.RoundToInt(Time.time * 6f) % m_arrowFrames.Length];
				} else if (Mathf.RoundToInt(Time.time * 5f) % 2 == 0) {
					m_arrowMeshFilter.mesh = null;
				} else if (target.m_score > 9) {
					m_arrowMeshFilter.mesh = m_arrowBig;
				} else if (target.m_score > 2) {
					m_arrowMeshFilter.mesh = m_arrowMed;
				} else {
					m_arrowMeshFilter.mesh = m_arrowSmall;
				}
				m_arrowMesh.enabled = true;
				m_arrowMesh.transform.position = pos + vec * 50f;
				// The extra 90° about X turns the mesh to point along vec.
				m_arrowMesh.transform.rotation = Quaternion.LookRotation(vec) * Quaternion.Euler(90f, 0f, 0f);
			} else {
				m_arrowMesh.enabled = false;
			}
		} else if (m_arrowMesh) {
			m_arrowMesh.enabled = false;
		}
	}
	
	public static void ShowText(string text, string label = "", bool stay = false) {
		if (s_me == null || s_me.m_HUDText == null || !GameManager.showHUD) {
			return;
		}
		bool objActive = s_me.m_HUDText.gameObject.activeInHierarchy;
		if (text.Length > 0) {
			s_me.m_HUDText.text = text;
			// A staying text gets an infinite deadline, so Update never hides it. Other texts hide
			// after 3 seconds.
			s_me.m_showText = Time.time + (stay ? Mathf.Infinity : 3f);
			if (s_me.m_HUDLabel) {
				s_me.m_HUDLabel.text = label;
			}
			if (!objActive) {
				s_me.m_HUDText.gameObject.SetActive(true);
			}
		} else if (objActive) {
			s_me.m_HUDText.gameObject.SetActive(false);
		}
	}
}
