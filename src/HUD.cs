using UnityEngine;

// Heads Up Display, for menus options, game level information and dialogues
public class HUD: MonoBehaviour
{
	// Root of the HUD, it translates lines
	public Transform	m_textRoot;

	// A line in the HUD
	public HUDElement	m_text;
	public HUDElement	m_textBig;
	public HUDElement	m_textPlayer;

	// In-game lines presented as text mesh
	public TextMesh		m_textWorld;
	
	// Delay adds for a new line
	public float		m_newLineDelay = 0;
	
	// HUD audio source
	public AudioSource	m_audio;
	public AudioClip	m_defaultSound;

	// Private vars
	private bool	m_freeze = false;
	private float	m_offset = 0;
	private float	m_nextDelay = 0;
	private float	m_fade = 0;

	// HUD always on screen center?
	public bool		m_stayOnCenter = true;

	// Extra Y-space added for a new line
	public float	m_newLineOffset = 1;

	// HUD slide distance on the X axis for any new line
	public float	m_slide = 100;

	private static HUD s_active = null;

	/// <summary>
	/// True while any HUDElement is enabled, since each enabled element records itself as the most
	/// recent one.
	/// </summary>
	public static bool isActive		{ get { return HUDElement.isActive; } }
	/// <summary>
	/// Gameplay input waits while any menu button exists or while the active HUD is frozen; with no
	/// HUD at all only the button check applies.
	/// </summary>
	public static bool canPlay		{ get { return !HUDElement.isButtonActive && (s_active? !s_active.m_freeze: true); } }

	// Called when entering the scene
	private void OnEnable()
	{
		s_active = this;
	}

	// Reposition HUD on center, if requested
	// Fade-off text
	private void Update()
	{
		if(m_stayOnCenter && GameManager.isActive)
		{
			transform.position = CamController.centerOnPlane;
		}

		if(m_fade > 0.001f)
		{
			// Fade counts down on unscaled time, so a paused or slowed timeline still clears the
			// text on schedule.
			if((m_fade -= Time.unscaledDeltaTime) < 0.001f)
			{
				ClearText();
			}
		}
	}
	
	// Clean all HUD components
	private void ClearText()
	{
		if(m_textRoot == null) return;
			
		m_freeze = false;
		m_offset = 0;
		// The first line printed after a clear still waits a tenth of a second before it starts
		// sliding in.
		m_nextDelay = 0.1f;
		m_fade = 0;
		transform.position = CamController.centerOnPlane;

		// Children are destroyed only at the end of the frame, so the child count stays stable
		// during this loop.
		for(int i = 0, n = m_textRoot.childCount; i < n; i++)
		{
			// Switched off at once, so the old buttons leave the button chain before new ones link.
			m_textRoot.GetChild(i).gameObject.SetActive(false);
			Destroy(m_textRoot.GetChild(i).gameObject);
		}
	}

	// Prints a new HUD or in-game text
	// May have audio-sync
	private HUDElement PrintText(HUDElement prefab, string text)
	{
		if(m_textRoot == null) return null;
		
		Vector3 pos = m_textRoot.position;
		pos.z += m_offset;
		
		HUDElement elem = Instantiate(prefab, pos, prefab.transform.rotation) as HUDElement;
		if(elem == null) return null;
		
		elem.text = text;

		Transform trans = elem.transform;
		trans.SetParent(m_textRoot, true);
		
		Vector3 ipos = trans.localPosition;
		ipos.x += m_slide;
		trans.localPosition = ipos;
		
		elem.gameObject.SetActive(true);
		// A negative transition is a wait; each new line waits for the lines above it to finish,
		// giving a staggered reveal.
		elem.m_transition -= m_nextDelay;

		// HUD root translation: keep the printed lines centered
		Vector3 lpos = m_textRoot.localPosition;
		// The root moves up by half of the total printed height, so the block of lines stays
		// centered.
		lpos.z = m_offset * -0.5f;
		m_textRoot.localPosition = lpos;

		// Lines stack toward negative Z; for example, two lines of height 2 leave the offset at -4
		// and the root at +1.
		m_offset -= elem.height;
		m_nextDelay += elem.m_transitionTime;
		
		return elem;
	}

	public static void Clear() { if(s_active) s_active.ClearText(); }
	public static void Fade(float wait) { if(s_active) s_active.m_fade = wait; }

	public static void Freeze() { if(s_active) s_active.m_freeze = true; }
	public static void NewLine() 
	{
		if(s_active == null) return;

		float offset = s_active.m_offset;
		// A blank line is added only after something has been printed, so leading blank lines
		// never push the text down.
		if(offset * offset < 0.001f) return;

		s_active.m_offset -= s_active.m_newLineOffset;
		s_active.m_nextDelay += s_active.m_newLineDelay;
	}

	public static HUDElement Print(string text) { return s_active? s_active.PrintText(s_active.m_text, text): null; }
	public static HUDElement PrintBig(string text) { return s_active? s_active.PrintText(s_active.m_textBig, text): null; }
	public static HUDElement PrintPlayer(string text) { return s_active? s_active.PrintText(s_active.m_textPlayer, text): null; }
		
	public static TextMesh PrintWorld(string text, Vector3 pos, float duration)
	{
		TextMesh text_mesh = s_active? s_active.m_textWorld: null;
		if(text_mesh == null) return null;

		TextMesh text_instance = Instantiate(text_mesh, pos, text_mesh.transform.rotation) as TextMesh;
		if(text_instance == null) return null;

		text_instance.text = text;
		text_instance.gameObject.SetActive(true);

		// A duration of zero or less keeps the world text until someone destroys it.
		if(duration > 0.001f) Destroy(text_instance.gameObject, duration);

		return text_instance;
	}

	public static void PlaySound(AudioClip clip = null)
	{
		if(s_active == null || s_active.m_audio == null) return;

		s_active.m_audio.PlayOneShot(clip? clip: s_active.m_defaultSound);
	}
}
