/*
 * Moves the main camera toward a target while keeping its current height, and eases the field of
 * view so that a horizontal span of m_targetSize fits the screen at the target. Labelled shake
 * entries are started by the static Shake method and wear off in Update. Their strength is scaled
 * by a three-step setting stored in PlayerPrefs, next to an on/off post-process toggle. Most
 * static members reach the most recently enabled instance through s_me, and return a fallback or
 * do nothing while it is null.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityStandardAssets.ImageEffects;
using System;

public class CamController : MonoBehaviour {
	[Serializable]
	public class ShakeType {
		public string	m_label			= string.Empty;
		public bool		m_accumulate	= false;
		public float	m_frequency		= 30f;

		public float	m_dist			= 0f;
		public float	m_life			= 1f;
		public float	m_fade			= 0f;
		[HideInInspector]
		public float	m_timeLeft		= 0f;
	}
	
	static CamController s_me = null;
	void OnEnable () {
		s_me = this;
		
		// A missing "pp" key counts as 1, so post effects start enabled.
		int	ppEffect = PlayerPrefs.GetInt("pp", 1);
		if (m_AA) {
			m_AA.enabled = ppEffect == 0 ? false : true;
		}
		if (m_vignette) {
			m_vignette.enabled = ppEffect == 0 ? false : true;
		}
		
		m_camShake = PlayerPrefs.GetInt("camShake", 1);
	}
	
	public Transform	m_target;
	public float		m_camAccel	= 1f;
	public float		m_fovAccel	= 1f;
	public GameObject	m_black;
	
	public Antialiasing						m_AA;
	public VignetteAndChromaticAberration	m_vignette;
	public ShakeType[]						m_shakes;
	
	bool	m_firstFrame	= false;
	int		m_camShake		= 0;
	
	float		m_targetSize	= 100;
	Vector3		m_targetPos		= Vector3.zero;
	
	Vector3		m_centerOnPlane	= Vector3.zero;
	
	public static Vector3	centerOnPlane {
		get {
			Transform	tm = Camera.main.transform;
			Vector3		pos = tm.position;
			Vector3		nor = tm.forward;
			float		an = Mathf.Abs(nor.y);
			// Distance along the forward ray from the camera down to the y = 0 plane, giving the
			// point the camera looks at on that plane. It falls back to the camera position when
			// the view is almost horizontal.
			float		t = an > 0.001f ? pos.y / an : 0f;
			return pos + nor * t;
		}
	}
	
	void Update() {
		bool	isActive	= GameManager.isActive;
		float	timeScale	= Time.timeScale;
		float	time		= Time.time;
		float	dtime		= Time.deltaTime;
		Camera	cam			= Camera.main;
		Transform	tm		= cam.transform;
		Vector3		pos		= tm.position;
		Vector3		nor		= tm.forward;
		
		// Without a target, or while the game is inactive, the camera keeps easing toward the last
		// known target position.
		m_targetPos = m_target && isActive ? m_target.position : m_targetPos;
		
		float	an = Mathf.Abs(nor.y);
		float	py = pos.y;
		// Distance along forward between the camera's height and the target's height. Subtracting
		// nor * t from the target gives the point on the target's line of sight at the camera's
		// current height, so the camera only slides sideways.
		float	t = an > 0.001f ? (py - m_targetPos.y) / an : 0f;
		
		// The first frame after SetTarget snaps the camera straight to the target.
		float	amt = m_firstFrame ? 1f : m_camAccel * dtime;
		
		tm.position = Vector3.Lerp(pos, m_targetPos - nor * t, amt);
		
		float	fovAmt	= m_fovAccel * dtime;
		float	sz = m_targetSize / cam.aspect;
		// Vertical view angle whose frustum at distance t is sz tall. For example, with
		// m_targetSize 100 and aspect 2, sz is 50, and at t = 50 this gives 2·atan(0.5) ≈ 53.1°.
		float	angle = 2f * Mathf.Atan(sz * 0.5f / t) * Mathf.Rad2Deg;
		
		cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, angle, fovAmt);
		
		if (isActive) {
			// Setting 0 is half strength (0.6), 1 is normal, and 2 turns shaking off, matching the
			// labels in GetCamShake.
			float	camShakerScale = m_camShake == 2 ? 0f : m_camShake == 0 ? 0.6f : 1f;
			
			int	length = m_shakes.Length;
			for (int i=0; i<length; i++) {
				ShakeType	shake = m_shakes[i];
				if (shake.m_timeLeft < 0.001f) {
					continue;
				}
				float	dist = shake.m_dist * camShakerScale;
				float	freq = shake.m_frequency;
				// Distance fades linearly over the last m_fade seconds. With m_fade 0.5 and 0.25 s
				// left, the shake uses half its distance.
				if (shake.m_timeLeft < shake.m_fade) {
					dist *= shake.m_timeLeft / shake.m_fade;
				}
				// Two Perlin samples shifted into −0.5..0.5 give a jitter along the camera's right
				// and up axes. Zeroing y keeps the camera height unchanged.
				Vector3	disp = tm.rotation * new Vector3(dist * (Mathf.PerlinNoise(time * freq, 0f) - 0.5f), dist * (Mathf.PerlinNoise(0f, time * freq) - 0.5f), 0);
				disp.y = 0f;
				tm.position += disp;
				shake.m_timeLeft -= dtime;
			}
		}
		
		m_firstFrame = false;
	}
	
	public void				SetTarget(Transform target) {
		// This is an assignment: the camera snaps on the next frame only when a non-null target is
		// given.
		if (m_target = target) {
			m_firstFrame = true;
		}
	}
	
	public static void		GoBlack(bool activate) {
		if (s_me && s_me.m_black) { s_me.m_black.SetActive(activate); }
	}
	
	public static string	GetPostProcess() {
		Antialiasing	afx = s_me ? s_me.m_AA : null;
		return afx && afx.enabled ? "POSTPROCESS:FULL" : "POSTPROCESS:MIN";
	}
	
	public static void		CyclePostProcess() {
		Antialiasing	afx = s_me ? s_me.m_AA : null;
		VignetteAndChromaticAberration	vignette = s_me ? s_me.m_vignette : null;
		// Flips the state: if antialiasing is on, both effects are turned off and 0 is saved,
		// otherwise both are turned on and 1 is saved.
		int				ppEffect = afx && afx.enabled ? 0 : 1;
		if (afx) { afx.enabled = ppEffect == 0 ? false : true; }
		if (vignette) { vignette.enabled = ppEffect == 0 ? false : true; }
		PlayerPrefs.SetInt("pp", ppEffect);
	}
	
	public static string	GetCamShake() {
		int	camShake = s_me ? s_me.m_camShake : 1;
		switch (camShake) {
			case 0: return "CAMSHAKE:HALF";
			case 2: return "CAMSHAKE:OFF";
			default: return "CAMSHAKE:NORMAL";
		}
	}
	
	public static void		CycleCamShake() {
		if (s_me == null) { return; }
		
		// Cycles 0 → 1 → 2 → 0: half, normal, off.
		if (++s_me.m_camShake > 2) {
			s_me.m_camShake = 0;
		}
		PlayerPrefs.SetInt("camShake", s_me.m_camShake);
	}
	
	public static bool		InFrustum(Vector3 point) {
		Vector3	dir = Camera.main.WorldToViewportPoint(point);
		float	x	= dir.x;
		float	y 	= dir.y;
		// Viewport coordinates strictly between 0 and 1 on both axes.
		return x > 0f && x < 1f && y > 0f && y < 1f;
	}
	
	public static bool		InFrustum(Bounds bounds) {
		Plane[]	list = GeometryUtility.CalculateFrustumPlanes(Camera.main);
		return GeometryUtility.TestPlanesAABB(list, bounds);
	}
	
	public static void		Zoom(float sizeTarget) {
		if (s_me) {
			s_me.m_targetSize = sizeTarget;
		}
	}
	
	public static void		Shake(string label) {
		// An empty label starts no shake.
		if (s_me == null || label.Length < 1) { return; }
		
		int	length = s_me.m_shakes.Length;
		for (int i=0; i<length; i++) {
			ShakeType	shake = s_me.m_shakes[i];
			// Every entry with this label is started. Accumulating entries add another m_life to
			// their remaining time, and the others restart at m_life.
			if (shake.m_label == label) {
				if (shake.m_accumulate) {
					shake.m_timeLeft += shake.m_life;
				} else {
					shake.m_timeLeft = shake.m_life;
				}
			}
		}
	}
}
