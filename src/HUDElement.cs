using UnityEngine;
using UnityEngine.Events;

// A block displayed on the HUD
// HUD blocks handle input from the mouse, interact with buttons and apply transitions (from and to screen) when used.
public class HUDElement: MonoBehaviour, ICursorCollider
{
	// Main text for HUD options, can be null when only using extra text, this is for HUD menus and texts
	public TextMesh		m_text;

	// Secondary text, can be null.  Used for option names and data in the options panel, only (i.e. 60 FPS)
	public TextMesh		m_textB;
	public TextMesh		m_textC;

	public MeshRenderer	m_textMesh;
	public MeshRenderer	m_textBMesh;
	public MeshRenderer	m_textCMesh;

	// Can be null, for buttons with a state.  It is shown on selection, hide when not
	public MeshRenderer	m_marker;

	// Can be null, used only on buttons.  Changes color on selection
	public MeshRenderer	m_plate;

	// Sound for textB or textC, on reveal.  Can be null
	public AudioClip	m_activateSound;

	// May be used to override mesh extent (z-axis) for height
	public float		m_customHeight = 0;

	// Scaled time for a new block to be completely shown
	public float		m_transition		= 0;
	
	// Scaled time for this HUD element to transit from offscreen onto position
	public float		m_transitionTime	= 1;
	
	// Cache color and !selected color
	private Color		m_textColor;

	// Menus can blink (e.g. instructions screens)
	private bool		m_blink			= false;
	private bool		m_blinking		= false;

	// Can be null, link to neighbor HUD blocks, only used on screens with buttons
	private HUDElement	m_prevButton;
	private HUDElement	m_nextButton;

	// HUD buttons (enabled or not) are linked from first → last
	private static HUDElement	s_last			= null;
	private static HUDElement	s_firstButton	= null;
	private static HUDElement	s_lastButton	= null;
	private static HUDElement	s_selected		= null;

	private static float		s_nextActivationDelay = 0;

	// Callback once HUD is clicked
	// Can be null for blocks with no clicking action
	private UnityEvent	m_onClick;
	
	// Blink state of a Menu (IA screens for instructions)
	// Can be true or false
	public bool blink			{ get { return m_blinking; } set { m_blinking = value; } }

	// HUD block height
	public float height			{ get { return m_customHeight > 0.001f? m_customHeight: m_textMesh? m_textMesh.bounds.extents.z * 2: 0; } }

	// Sets or gets primary HUD text
	public string text			{ get { return m_text? m_text.text: string.Empty; } set { if(m_text) m_text.text = value; } }

	// Sets or gets secondary HUD text
	public string textB			{ get { return m_textB? m_textB.text: string.Empty; } set { if(m_textB) m_textB.text = value; if(m_textBMesh) { m_textBMesh.enabled = true; } } }
	public string textC			{ get { return m_textC? m_textC.text: string.Empty; } set { if(m_textC) m_textC.text = value; if(m_textCMesh) { m_textCMesh.enabled = true; } } }

	// Sets or gets HUD colors
	public Color textColor		{ get { return m_text? m_text.color: Color.white; } set { if(m_text) m_text.color = value; if(m_textB) m_textB.color = value; if(m_textC) m_textC.color = value; } }

	// Active flag
	public static bool isActive			{ get { return s_last != null; } }
	
	// Buttons flag
	public static bool isButtonActive	{ get { return s_firstButton != null; } }

	// Time for activation sound effects, chain effects
	public static float nextActivationDelay { get { return s_nextActivationDelay; } set { s_nextActivationDelay = value; } }
	
	// Cache HUD color and enable activation chain
	private void OnEnable()
	{
		if(m_text) m_textColor = m_text.color;

		s_last = this;
	}

	// Clean activation chain
	private void OnDisable()
	{
		if(s_last == this) s_last = null;
		if(s_firstButton == this) s_firstButton = null;
		if(s_lastButton == this) s_lastButton = null;
		if(s_selected == this) s_selected = null;
	}
	
	// Blink or fadeout HUD
	private void Update()
	{
		// blink menu display
		if(m_blinking)
		{
			// Over each one-second cycle the text shows for about 0.6 seconds and hides for about
			// 0.4.
			bool blink = Mathf.RoundToInt(Time.unscaledTime * 10) % 10 < 6;
			if(blink != m_blink)
			{
				if(m_textMesh) m_textMesh.enabled = blink;
				m_blink = blink;
			}
		}

		// HUD transition
		if(m_transition < -0.001f)
		{
			// The wait runs out on unscaled time; the activation sound plays once, when the wait
			// reaches zero.
			if((m_transition += Time.unscaledDeltaTime) > -0.001f)
			{
				m_transition = 0;
				if(m_activateSound) HUD.PlaySound(m_activateSound);
			}
			return;
		}
		else
		if(m_transition > 0.999f)
		{
			return;
		}

		// Current transform
		Vector3 pos = transform.localPosition;

		// Translate
		float invTime = m_transitionTime > 0.001f? 1.0f / m_transitionTime: 1;
		// Progress runs from 0 to 1 over the transition time; a time of zero or less makes it last
		// one second.
		if((m_transition += Time.unscaledDeltaTime * invTime) > 0.999f)
		{
			pos.x = 0;
			transform.localPosition = pos;

			// The collider is added only after the slide ends, so the mouse cannot select a moving
			// button; a click also waits for the transition to finish.
			if(m_onClick != null) gameObject.AddComponent<BoxCollider>();
		}
		else
		{
			// Lerping from the current position with a squared factor eases toward zero, slowly at
			// first and then faster.
			pos.x = Mathf.Lerp(pos.x, 0, Mathf.Pow(m_transition, 2)); // smooth out to target posiion
			transform.localPosition = pos;
		}
	}

	// Select next menu item by cursor over, press block or joystick stick up/down
	private void Select()
	{
		if(gameObject.activeInHierarchy == false || s_selected == this) return;

		if(s_selected) s_selected.Deselect();
			
		if(m_marker) m_marker.enabled = true;
		if(m_text) m_text.color = m_textColor;
			
		HUD.PlaySound();

		s_selected = this;
	}

	// Deselect highlighted menu item, if requested
	private void Deselect()
	{
		if(m_marker) m_marker.enabled = false;
		// A deselected element shows its cached color dimmed to 76 percent.
		if(m_text) m_text.color = m_textColor * 0.76f;
	}

	// Call only the highlighted menu item, if declared
	private void Click()
	{
		// Once transition is completed, HUDElement becomes clickable
		if(m_onClick == null || m_transition < 0.999f) return;

		m_onClick.Invoke();
	}

	// Set HUD plate
	public void SetPlateMaterial(Material mat) { if(m_plate) m_plate.material = mat; }

	// Flags for a HUDElement as a clickable button, chain it to next HUDElement (if any) and sets up a callable function.
	public void MakeButton(UnityAction onClickAction)
	{
		// Link HUDelement prev/next, on selection
		if(s_lastButton)
		{
			// Buttons link up in the order MakeButton is called, which fixes the up and down
			// navigation order.
			s_lastButton.m_nextButton = this;
			m_prevButton = s_lastButton;
		}

		// Mark previous and the very first button for screen
		s_lastButton = this;
		
		if(s_firstButton == null)
		{
			s_firstButton = this;

			// Enable menu/options button selection
			if(!InputController.mouseActive)
			{
				Select();
			}
		}
		
		if(this != s_selected)
		{
			Deselect();
		}
	
		// Only once callback per HUDElement
		if(onClickAction != null && (m_onClick != null || (m_onClick = new UnityEvent()) != null))
		{
			m_onClick.AddListener(onClickAction);
		}
	}
	
	// Detect mouse cursor hit by HUDElement
	public bool OnCursorHit(bool onEnter)
	{
		if(onEnter)
		{
			Select();
		}
		else
		if(this == s_selected)
		{
			Deselect();
			s_selected = null;
		}
		
		return true;
	}

	// Call any click action from highlighted menu item (if any)
	public static void ClickSelected()
	{
		if(s_selected) s_selected.Click();
	}

	// Detect user joystick up from current HUDElement
	// Select prev button or first, if any
	public static void SelectPrev()
	{
		if(s_selected)
		{
			if(s_selected.m_prevButton) s_selected.m_prevButton.Select();
		}
		else
		if(s_firstButton)
		{
			s_firstButton.Select();
		}
	}
	
	// Detect user joystick down from current HUDElement
	// Select next button or first, if any
	public static void SelectNext()
	{
		if(s_selected)
		{
			if(s_selected.m_nextButton) s_selected.m_nextButton.Select();
		}
		else
		if(s_firstButton)
		{
			s_firstButton.Select();
		}
	}
}
