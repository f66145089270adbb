using UnityEngine;

// Input controller
public class InputController: MonoBehaviour
{
	// Cursor position inside the game - it treats the Camera ray against an invisible plain
	public MeshRenderer	m_cursorMesh;
	private MeshFilter	m_cursorMeshFilter;

	// HUD buttons control
	private bool		m_HUDSelect				= false;
	private int			m_HUDUpDown				= 0;

	// Allow mouse action, if any movement is detected
	private bool		m_mouseActive			= false;

	// Cursor position inside the game - it treats the Camera ray against an invisible plain
	private Vector3		m_lastMousePos			= Vector3.zero;
	private Vector3		m_lastStick				= Vector3.zero;

	// Detect objects touched by the cursor
	private Collider		m_cursorCollider	= null;
	private ICursorCollider	m_cursorColliderI	= null;

	private static InputController s_me = null;
	public static bool mouseActive
	{
		get { return s_me? s_me.m_mouseActive: false; }
	}

	// Scene on screen
	private void OnEnable()
	{
		s_me = this;

		m_mouseActive = false;
		m_lastMousePos = Input.mousePosition;

		m_cursorMeshFilter = m_cursorMesh? m_cursorMesh.GetComponent<MeshFilter>(): null;
	}

	// Cursor position inside the game - it treats the Camera ray against an invisible plain
	private void SetCursorCollider(Collider collider)
	{
		if(collider == m_cursorCollider) return;

		// Equals(null) catches a Unity object that was destroyed behind the interface reference.
		if(m_cursorColliderI != null && !m_cursorColliderI.Equals(null))
		{
			m_cursorColliderI.OnCursorHit(false);
		}

		m_cursorColliderI = collider? collider.GetComponent<ICursorCollider>(): null;
		if(m_cursorColliderI != null)
		{
			m_cursorColliderI.OnCursorHit(true);
		}

		m_cursorCollider = collider;
	}
	
	// Update client input from user
	// Keyboard, mouse or joystick
	private void Update()
	{
		// Hide the cursor - it is replaced by a simple 3D mesh controlled by m_cursorMesh script
		Cursor.visible = false;
		Cursor.lockState = CursorLockMode.Confined;

		// NOP while Steam overlay is active
		if(SteamInterface.steamOverlay) return;

		bool isPlaying = GameManager.isActive;
		BaseUnit client = BaseUnit.client;
		Vector3 forward = client? client.forward: Vector3.forward;

		// Camera position, at screen center
		Camera cam = Camera.main;
		Transform camTrans = cam.transform;
		// These are camera-relative axes flattened onto the XZ plane, so movement ignores camera
		// pitch.
		Vector3 screenRight = -Vector3.Cross(camTrans.right, Vector3.up);
		Vector3 screenUp = Vector3.Cross(screenRight, Vector3.up);
		
		// Movement on XZ plane, keyb or joystick D-PAD pressed
		float fVertical = Input.GetAxisRaw("verticalK") + Input.GetAxisRaw("verticalJ");
		float fHorizont = Input.GetAxisRaw("horizontalK") + Input.GetAxisRaw("horizontalJ");
		Vector3 vMove = screenUp * fHorizont + screenRight * fVertical; // projected aim
		float moveLen = vMove.magnitude;

		// Cache data for next joystick update, it stops units moving inside walls, if any: try move unit to a wall vector, it will slip aside.
		// But users do not know where it will, so xterminate is smooth left or right inside the wall as when using mouse
		if(moveLen > 0.001f)
		{
			vMove /= moveLen;
			// The unit's current facing is stored, not the stick direction, and it is kept as the
			// aim once the stick is released.
			m_lastStick = forward;
		}

		// process input, if any
		bool stickPressed = moveLen > 0.001f;
		bool mouseLDown = Input.GetButton("shoot");
		bool mouseRDown =
			(moveLen > 0.67f && Vector3.Dot(vMove, forward) > 0.67f) ||
			(Input.GetButton("thrust"));
		
		// Treat mouse only once the mouse moves, not playing joystick buttons pressed
		if(stickPressed)
		{
			// Stick input takes control away from the mouse until the mouse moves again.
			m_mouseActive = false;
		}
		else
		{
			Vector3 dist = m_lastMousePos - Input.mousePosition;
			if(dist.sqrMagnitude > 0.001f)
			{
				m_mouseActive = true;
			}
		}
		
		// Cache mouse position
		m_lastMousePos = Input.mousePosition;

		// Check mouse/joy pos on the “screen invisible plane” (normally at Y=0)
		Vector3 vTarget = Vector3.zero;
		if(m_mouseActive)
		{
			Plane pl = new Plane(Vector3.up, Vector3.zero);
			Ray mr = cam.ScreenPointToRay(m_lastMousePos);
			float dist;
			
			if(pl.Raycast(mr, out dist))
			{
				vTarget = mr.GetPoint(dist);
			}

			bool cursorHit = false;

			// Check out if there is anything between the ray and the point on the cursor mesh (the plain)
			if(!isPlaying)
			{
				RaycastHit hit;
				Vector3 hdist = vTarget - camTrans.position;
				// This block runs only while not playing, so the UI layer mask is always the one
				// used; the 25 extra units reach past the plane.
				if(Physics.Raycast(mr, out hit, hdist.magnitude + 25, isPlaying? GameManager.bulletsLayerMask: GameManager.UILayerMask))
				{
					SetCursorCollider(hit.collider);
					vTarget = hit.point;
					cursorHit = true;
				}
			}

			if(!cursorHit) SetCursorCollider(null);
		}

		// On joystick or keyboard input, HUD processes it first
		if(HUDElement.isButtonActive)
		{
			// Joystick pad UP and DOWN seek prev/next menu selection
			int updown = Mathf.RoundToInt(fVertical * 10);
			// A menu step happens only when the stick leaves neutral, so holding it does not
			// repeat.
			if(updown != m_HUDUpDown)
			{
				if(m_HUDUpDown == 0)
				{
					if(updown > 0) HUDElement.SelectNext();
					else
					if(updown < 0) HUDElement.SelectPrev();
				}
				m_HUDUpDown = updown;
			}
			else
			// Joystick buttons or keyboard chose the menu selection
			if(mouseLDown != m_HUDSelect)
			{
				// A click fires on the press edge, not on release.
				if(!m_HUDSelect)
				{
					HUDElement.ClickSelected();
				}
				m_HUDSelect = mouseLDown;
			}
		}
		else
		// Process input to players overall actions (shoot and move)
		if(isPlaying && client)
		{
			Vector3 vPoint;
			if(stickPressed)
			{
				vPoint = client.position + vMove * 100;
			}
			else
			if(m_mouseActive)
			{
				vPoint = vTarget;
			}
			else
			{
				// With no fresh input, aiming continues along the last stored facing.
				vPoint = client.position + m_lastStick * 100;
			}

			// Target in angel visor?
			IDamageable target = vPoint.sqrMagnitude > 0.001f? Angel.GetBestTarget(): null;
			if(target != null && !target.Equals(null))
			{
				// Assist aiming over target
				Vector3 cpos = client.position;
				Vector3 aimdir = vPoint - cpos;
				Vector3 epos = target.GetCenter();
				Vector3 proj = Vector3.Project(aimdir, (epos - cpos).normalized);
				// Only the height of the aim is corrected toward the target; the horizontal aim
				// stays with the player.
				vPoint.y += proj.y;
				client.targetLock = target;

				Debug.DrawLine(cpos, epos, Color.green);
			}
			else
			{
				client.targetLock = null;
			}

			client.OnInput(vPoint, mouseRDown, mouseLDown);
		}
		else
		// Starts game, if thrusting
		if(mouseRDown)
		{
			GameManager.StartGame();
		}

		// Extra command keys; reset game
		if(Input.GetButtonDown("restart"))
		{
			GameManager.RestartGame();
		}
		else
		// Pause game
		if(Input.GetButtonDown("escape"))
		{
			GameManager.PauseGame();
		}
		else
		// "Hidden" command, for screenshots
		if(Input.GetKeyDown(KeyCode.F5))
		{
			int count = 0;
			string path = Application.persistentDataPath + "/screenshot";
			string full;

			while(System.IO.File.Exists(full = path + count + ".jpg")) count++;

			Application.CaptureScreenshot(full);
		}

		// Move cursor on the screen, if any
		if(m_cursorMesh)
		{
			if(m_cursorMesh.enabled != m_mouseActive)
			{
				m_cursorMesh.enabled = m_mouseActive;
			}

			if(m_mouseActive)
			{
				Transform trans = m_cursorMesh.transform;
				trans.position = vTarget;
				trans.rotation = Quaternion.Euler(-90, 0, 0); // spin sprite vertical
			}
		}
	}
}
