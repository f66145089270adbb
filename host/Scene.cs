// The game's one scene, built in code as the engine would load it from a scene file: every object
// is made inactive, its components get their public fields, and then the scene is switched on.
// Art and sound are blank placeholders.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityStandardAssets.ImageEffects;

public static class Scene
{
	/// <summary>
	/// Copied into the GameManager's m_serverURL when the scene is built, so the host's --server
	/// argument must be set before Engine.LoadFirstScene runs Build; it stays empty when the
	/// argument is not given.
	/// </summary>
	public static string serverURL = string.Empty;
	/// <summary>
	/// The objects to switch on at the end of Build, in the order they were made; Obj fills it and
	/// Build clears it after use, so a second Build starts with an empty list.
	/// </summary>
	static readonly List<GameObject> s_activate = new List<GameObject>();

	/// <summary>
	/// Every object is made inactive first, so its components' Awake and OnEnable wait until their
	/// fields are set; with active false it is never queued and stays off until game code turns it
	/// on, as with Prefabs, Wing, the waves and OnDeath.
	/// </summary>
	static GameObject Obj(string name, Transform parent = null, bool active = true, int layer = 0)
	{
		GameObject go = new GameObject(name) { layer = layer };
		go.SetActive(false);
		// SetParent with false keeps the transform's values as local ones under the parent; a null
		// parent leaves the object at the scene root.
		if (parent) go.transform.SetParent(parent, false);
		if (active) s_activate.Add(go);
		return go;
	}

	static TextMesh Text(string name, Transform parent, Vector3 localPosition, int layer = 0)
	{
		GameObject go = Obj(name, parent, true, layer);
		go.transform.localPosition = localPosition;
		// Turned the same way as the camera, which looks straight down, so the text lies flat and
		// reads from above.
		go.transform.localRotation = Quaternion.Euler(90, 0, 0);
		// The renderer is added before the TextMesh; the host's screen listing shows a text only
		// while this renderer is enabled.
		go.AddComponent<MeshRenderer>();
		return go.AddComponent<TextMesh>();
	}

	/// <summary>
	/// A HUD text template under Prefabs: the text and its renderer are wired into a HUDElement
	/// with the given m_customHeight and a 0.1 transition time, all on layer 5.
	/// </summary>
	static HUDElement Line(string name, Transform prefabs, float height)
	{
		TextMesh text = Text(name, prefabs, Vector3.zero, 5);
		HUDElement line = text.gameObject.AddComponent<HUDElement>();
		line.m_text = text;
		line.m_textMesh = text.GetComponent<MeshRenderer>();
		line.m_customHeight = height;
		line.m_transitionTime = 0.1f;
		return line;
	}

	/// <summary>
	/// The muzzle sits 3 units ahead of the gun along its local z, and it is the only fire
	/// position; the player's gun has 20 rounds, 0.1 fire rate, 1 reload and a 10 lock cone, while
	/// each fighter's has 3, 0.2, 2 and 20.
	/// </summary>
	static Weapon Gun(Transform parent, BaseUnit unit, BaseProjectile projectile, int rounds, float fireRate, float reload, float lockCone)
	{
		Weapon weapon = Obj("Gun", parent).AddComponent<Weapon>();
		Transform muzzle = Obj("Muzzle", weapon.transform).transform;
		muzzle.localPosition = new Vector3(0, 0, 3);
		weapon.m_unit = unit;
		weapon.m_projectile = projectile;
		weapon.m_firePos = new[] { muzzle };
		weapon.m_rounds = rounds;
		weapon.m_fireRate = fireRate;
		weapon.m_reload = reload;
		weapon.m_lockCone = lockCone;
		return weapon;
	}

	static Critical Hull(Transform parent, BaseUnit unit, float health, int hullPoints, int layer, Vector3 size)
	{
		GameObject go = Obj("Hull", parent, true, layer);
		go.AddComponent<BoxCollider>().size = size;
		Critical critical = go.AddComponent<Critical>();
		critical.m_unit = unit;
		critical.m_health = health;
		critical.m_hullPoints = hullPoints;
		// The "hit" label must match a shake in the camera's m_shakes list; there it is the one
		// that fades and accumulates.
		critical.m_camShake = "hit";
		return critical;
	}

	/// <summary>
	/// Each fighter is turned 180 degrees about y, so it faces world -z, toward the player's craft,
	/// which sits at the origin. It is 80 units ahead of that craft inside the wing.
	/// </summary>
	static void Fighter(Transform wing, Vector3 position, Bullet bullet)
	{
		GameObject go = Obj("Jet", wing);
		go.transform.localPosition = position;
		go.transform.localRotation = Quaternion.Euler(0, 180, 0);
		Rigidbody body = go.AddComponent<Rigidbody>();
		body.useGravity = false;
		body.drag = 1;
		body.angularDrag = 4;
		AIAngel ai = go.AddComponent<AIAngel>();
		ai.m_label = "JET";
		ai.m_factionID = 1;
		ai.m_body = body;
		ai.m_thrust = 15;
		ai.m_thrustAft = 30;
		ai.m_rotation = 90;
		ai.m_rotationAft = 180;
		ai.m_engageRange = 80;
		ai.m_boostEffect = new ParticleSystem[0];
		// Health 2 with 1 hull point on layer 9, against the player's 3 and 3 on layer 0.
		ai.m_critical = Hull(go.transform, ai, 2, 1, 9, new Vector3(3, 2, 3));
		ai.m_weapon = Gun(go.transform, ai, bullet, 3, 0.2f, 2, 20);
	}

	public static void Build()
	{
		// One clip serves as both the HUD's default sound and the only combo sound.
		AudioClip blip = new AudioClip("blip", 0.2f);
		// Prefabs stays inactive, so the templates under it never run even though Obj queues most
		// of them as active; they are only active in themselves.
		GameObject prefabs = Obj("Prefabs", null, false);

		HUDElement text = Line("Text", prefabs.transform, 2), textBig = Line("TextBig", prefabs.transform, 3), textPlayer = Line("TextPlayer", prefabs.transform, 3);
		textPlayer.m_textB = Text("TextB", textPlayer.transform, new Vector3(30, 0, 0), 5);
		textPlayer.m_textC = Text("TextC", textPlayer.transform, new Vector3(30, -1.5f, 0), 5);
		textPlayer.m_textBMesh = textPlayer.m_textB.GetComponent<MeshRenderer>();
		textPlayer.m_textCMesh = textPlayer.m_textC.GetComponent<MeshRenderer>();
		// TextB and TextC sit 30 units right of the player line and start with their renderers
		// off, so the screen listing leaves them out until something enables them.
		textPlayer.m_textBMesh.enabled = textPlayer.m_textCMesh.enabled = false;
		TextMesh worldText = Text("WorldText", prefabs.transform, Vector3.zero);

		Bullet bullet = Obj("Bullet", prefabs.transform).AddComponent<Bullet>();
		bullet.m_speed = bullet.m_range = 300;
		bullet.m_force = 0;
		bullet.m_radius = 0.5f;
		bullet.m_mesh = Obj("Mesh", bullet.transform);
		// The impact object starts inactive inside the bullet template.
		bullet.m_impact = Obj("Impact", bullet.transform, false);

		GameObject cameraGO = Obj("Main Camera");
		// The tag lets Camera.main find this camera, which the host uses to turn world positions
		// into pixels.
		cameraGO.tag = "MainCamera";
		cameraGO.transform.position = new Vector3(0, 100, 0);
		cameraGO.transform.rotation = Quaternion.Euler(90, 0, 0);
		cameraGO.AddComponent<Camera>();
		CamController cam = cameraGO.AddComponent<CamController>();
		cam.m_AA = cameraGO.AddComponent<Antialiasing>();
		cam.m_vignette = cameraGO.AddComponent<VignetteAndChromaticAberration>();
		cam.m_black = Obj("Black", cameraGO.transform, false);
		cam.m_target = Obj("CamTarget").transform;
		// The labels are looked up by name: "burn" and "fire" by the player's craft, and "hit" by
		// each Hull.
		cam.m_shakes = new[] {
			new CamController.ShakeType { m_label = "burn", m_dist = 1, m_life = 0.2f },
			new CamController.ShakeType { m_label = "fire", m_dist = 0.5f, m_life = 0.1f },
			new CamController.ShakeType { m_label = "hit", m_dist = 3, m_life = 0.5f, m_fade = 0.3f, m_accumulate = true },
		};

		GameObject hudGO = Obj("HUD");
		HUD hud = hudGO.AddComponent<HUD>();
		hud.m_textRoot = Obj("Lines", hudGO.transform).transform;
		hud.m_text = text;
		hud.m_textBig = textBig;
		hud.m_textPlayer = textPlayer;
		hud.m_textWorld = worldText;
		hud.m_audio = hudGO.AddComponent<AudioSource>();
		hud.m_defaultSound = blip;

		InputController input = Obj("Input").AddComponent<InputController>();
		GameObject cursor = Obj("Cursor");
		cursor.AddComponent<MeshFilter>();
		input.m_cursorMesh = cursor.AddComponent<MeshRenderer>();

		Obj("Sun").AddComponent<Sun>();
		GameObject musicGO = Obj("Music");
		Music music = musicGO.AddComponent<Music>();
		music.m_audio = musicGO.AddComponent<AudioSource>();
		music.m_track = new AudioClip("track", 120);

		GameManager game = Obj("GameManager").AddComponent<GameManager>();
		game.m_serverURL = serverURL;
		// The count label matches the fighters' m_label and the endless wave's count label.
		game.m_count = new[] { new GameManager.Count { label = "JET" } };
		game.m_comboSound = new[] { blip };
		game.m_playerClientPlate = new Material();
		game.m_playerActivePlate = new Material();

		// The player's craft.
		GameObject angelGO = Obj("Angel");
		Rigidbody angelBody = angelGO.AddComponent<Rigidbody>();
		angelBody.useGravity = false;
		Angel angel = angelGO.AddComponent<Angel>();
		angel.m_label = "ANGEL";
		angel.m_body = angelBody;
		angel.m_audio = angelGO.AddComponent<AudioSource>();
		angel.m_camTarget = cam.m_target;
		angel.m_viewSizeOnBoost = 120;
		angel.m_viewSizeOnFire = 90;
		angel.m_camShakeOnBurn = "burn";
		angel.m_camShakeOnFire = "fire";
		TriggerEvent onDeath = Obj("OnDeath", angelGO.transform, false).AddComponent<TriggerEvent>();
		onDeath.m_wait = 2;
		onDeath.m_event = new UnityEvent();
		// When OnDeath is switched on, after its m_wait of 2, its event ends the game with "CRAFT
		// LOST"; the object starts inactive so nothing fires before the craft dies.
		onDeath.m_event.AddPersistentListener(delegate () { game.EndGame("CRAFT LOST"); });
		angel.m_onDeath = onDeath.gameObject;

		AngelBody body = Obj("Body", angelGO.transform).AddComponent<AngelBody>();
		body.m_ID = 1;
		body.m_hull = 3;
		body.m_drag = 1;
		body.m_angularDrag = 4;
		body.m_rollAngle = body.m_rollAngleOnBurn = 30;
		body.m_camForward = 10;
		body.m_scoreLeftToUpgrade = 0;
		// The player's hull collider is 4 by 2 by 4, larger than a fighter's 3 by 2 by 3.
		body.m_critical = Hull(body.transform, angel, 3, 3, 0, new Vector3(4, 2, 4));
		body.m_engine = Obj("Engine", body.transform).AddComponent<AngelEngine>();
		body.m_engine.m_thrustNominal = 20;
		body.m_engine.m_thrustOnBurn = 60;
		body.m_engine.m_rotationOnBurn = 90;
		body.m_engine.m_unit = angel;
		body.m_engine.m_boostEffect = new[] { Obj("Boost", body.m_engine.transform).AddComponent<ParticleSystem>() };
		body.m_weapon = Gun(body.transform, angel, bullet, 20, 0.1f, 1, 10);

		ClientControls controls = Obj("Controls", angelGO.transform).AddComponent<ClientControls>();
		// Local z -8 puts the hint toward the bottom of the screen, since the downward camera's up
		// is world +z; the label sits 2 units above the hint's own origin.
		controls.m_HUDText = Text("Hint", controls.transform, new Vector3(0, 0, -8));
		controls.m_HUDLabel = Text("HintLabel", controls.m_HUDText.transform, new Vector3(0, 2, 0));
		GameObject arrow = Obj("Arrow", controls.transform);
		arrow.AddComponent<MeshFilter>();
		controls.m_arrowMesh = arrow.AddComponent<MeshRenderer>();
		controls.m_arrowSmall = new Mesh();
		controls.m_arrowMed = new Mesh();
		controls.m_arrowBig = new Mesh();
		controls.m_arrowFrames = new Mesh[0];

		// Two enemy fighters; the first wave spawns them once, then an endless wave on the same wing
		// goes on until the craft is lost.
		Wing wing = Obj("Wing", null, false).AddComponent<Wing>();
		// The fighters are queued as active but stay hidden until a wave switches the inactive
		// wing on.
		Fighter(wing.transform, new Vector3(-20, 0, 80), bullet);
		Fighter(wing.transform, new Vector3(20, 0, 80), bullet);
		WaveEndless endless = Obj("Endless Wave", null, false).AddComponent<WaveEndless>();
		endless.m_nextWing = wing;
		endless.m_count = new[] { new WaveEndless.WaveCount { label = "JET" } };
		// The endless wave reuses the same wing with a wait of 20 and fires its target only when
		// both conditions of waitForBoth hold.
		endless.m_fireTarget = Wave.FireTarget.waitForBoth;
		endless.m_wait = 20;
		WaveSimple first = Obj("First Wave", null, false).AddComponent<WaveSimple>();
		first.m_wings = new[] { wing };
		// The first wave waits for its wing to be cleared, then turns on the endless wave; the
		// GameManager starts the whole chain through m_onStart.
		first.m_fireTarget = Wave.FireTarget.waitForClear;
		first.m_target = endless.gameObject;
		game.m_onStart = first.gameObject;

		// Parents were made before their children, so this loop switches them on in that same
		// order.
		foreach (GameObject go in s_activate)
			go.SetActive(true);
		s_activate.Clear();
	}
}
