// Engine stand-in: input from held keys and the axes in ProjectSettings/, PlayerPrefs in a file,
// Screen, QualitySettings, Application, WWW (a real HTTP POST), events, Animator trigger events,
// and the render and sound components as flags only (nothing is drawn or heard).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine.Events;

namespace UnityEngine
{
	/// <summary>
	/// Key and mouse state comes from the host through Input's setters, and EndFrame clears the
	/// per-frame part. Axes load once from the settings JSON. PlayerPrefs keeps ints in a text file
	/// under persistentDataPath, and Screen and QualitySettings store their values there. Key codes
	/// are numbered in declaration order, not with Unity's values, so casting between ints and keys
	/// gives different results.
	/// </summary>
	public enum KeyCode
	{
		None, Backspace, Return, Escape, Space,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow, DownArrow, RightArrow, LeftArrow, F1, F2, F3, F4, F5,
		Mouse0, Mouse1, Mouse2, JoystickButton0, JoystickButton1,
	}

	public static class Input
	{
		class Axis { public string name = string.Empty; public string[] positive = new string[0], negative = new string[0]; }
		static Dictionary<string, Axis> s_axes;
		static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>(), s_down = new HashSet<KeyCode>();
		static string s_typed = string.Empty;

		public static Vector3 mousePosition { get; private set; }
		public static string inputString { get { return s_typed; } }

		static Axis Get(string name)
		{
			if (s_axes == null)
				s_axes = JsonSerializer.Deserialize<Axis[]>(File.ReadAllText(Engine.Settings("InputManager.json")), new JsonSerializerOptions { IncludeFields = true })
					.ToDictionary(a => a.name);
			if (!s_axes.TryGetValue(name, out Axis axis)) throw new ArgumentException("Input Axis " + name + " is not setup.");
			return axis;
		}
		static bool Any(string[] keys, HashSet<KeyCode> set) { return keys.Any(k => set.Contains(Enum.Parse<KeyCode>(k))); }

		public static float GetAxisRaw(string axisName) { Axis a = Get(axisName); return (Any(a.positive, s_held) ? 1 : 0) - (Any(a.negative, s_held) ? 1 : 0); }
		public static bool GetButton(string buttonName) { return Any(Get(buttonName).positive, s_held); }
		public static bool GetButtonDown(string buttonName) { return Any(Get(buttonName).positive, s_down); }
		public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }

		/// <summary>Host: presses or releases a key or mouse button.</summary>
		public static void SetKey(KeyCode key, bool down)
		{
			if (down && s_held.Add(key)) s_down.Add(key);
			if (!down) s_held.Remove(key);
		}
		/// <summary>Host: moves the mouse, in pixels from the bottom left.</summary>
		public static void SetMousePosition(Vector3 position) { mousePosition = position; }
		/// <summary>Host: characters typed in the next frame.</summary>
		public static void Type(string text) { s_typed += text; }

		internal static void EndFrame() { s_down.Clear(); s_typed = string.Empty; }
		internal static void Reset() { s_held.Clear(); EndFrame(); mousePosition = Vector3.zero; }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, int> s_values;
		static string s_file;

		static Dictionary<string, int> values
		{
			get {
				string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
				if (file != s_file) {
					s_file = file;
					s_values = File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1])) : new Dictionary<string, int>();
				}
				return s_values;
			}
		}
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { return values.TryGetValue(key, out int v) ? v : defaultValue; }
		public static void SetInt(string key, int value)
		{
			values[key] = value;
			Directory.CreateDirectory(Path.GetDirectoryName(s_file));
			// Each SetInt rewrites the whole file at once, whereas Unity keeps changes in memory
			// until PlayerPrefs.Save or quitting.
			File.WriteAllLines(s_file, s_values.Select(p => p.Key + "=" + p.Value));
		}
	}

	public struct Resolution { public int width, height, refreshRate; }

	public static class Screen
	{
		/// <summary>The host's display.</summary>
		public static Resolution currentResolution = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
		/// <summary>
		/// The size is read from the stored prefs (1280 by 720 when unset), and SetResolution
		/// changes it immediately. In Unity, width and height give the actual window size.
		/// </summary>
		public static int width { get { return PlayerPrefs.GetInt("Screenmanager Resolution Width", 1280); } }
		public static int height { get { return PlayerPrefs.GetInt("Screenmanager Resolution Height", 720); } }
		public static bool fullScreen { get { return PlayerPrefs.GetInt("Screenmanager Is Fullscreen mode", 0) != 0; } }
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			PlayerPrefs.SetInt("Screenmanager Resolution Width", width);
			PlayerPrefs.SetInt("Screenmanager Resolution Height", height);
			PlayerPrefs.SetInt("Screenmanager Is Fullscreen mode", fullscreen ? 1 : 0);
		}
	}

	public static class QualitySettings
	{
		static string[] s_names;
		public static string[] names { get { return s_names ?? (s_names = JsonSerializer.Deserialize<string[]>(File.ReadAllText(Engine.Settings("QualitySettings.json")))); } }
		public static int GetQualityLevel() { return PlayerPrefs.GetInt("UnityGraphicsQuality", names.Length - 1); }
		/// <summary>
		/// applyExpensiveChanges is ignored and only the index is stored; nothing else changes,
		/// unlike Unity, which applies the level's settings.
		/// </summary>
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { PlayerPrefs.SetInt("UnityGraphicsQuality", index); }
	}

	public static class Application
	{
		public static bool isWebPlayer { get { return false; } }
		public static bool isEditor { get { return false; } }
		public static int levelCount { get { return Engine.s_scenes.Count; } }
		public static int loadedLevel { get { return Engine.s_loadedScene; } }
		/// <summary>GAME_DATA_PATH points it elsewhere (tests).</summary>
		public static string persistentDataPath
		{
			get { return Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "flight-shooter"); }
		}
		public static void LoadLevel(int index) { Engine.s_loadScene = index; }
		public static void Quit() { Engine.quitRequested = true; }
		/// <summary>Nothing is rendered: a blank 1x1 image is written.</summary>
		public static void CaptureScreenshot(string filename)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filename)));
			File.WriteAllBytes(filename, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGNgAAAAAgABSK+kcQAAAABJRU5ErkJggg=="));
		}
	}

	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) { m_fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
	}

	/// <summary>Posts the form in the background; isDone turns true with text or error.</summary>
	public class WWW : IDisposable
	{
		static readonly HttpClient s_client = new HttpClient();
		readonly Task<string> m_task;

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			m_task = Task.Run(async () => {
				HttpResponseMessage response = await s_client.PostAsync(url, new FormUrlEncodedContent(form.m_fields));
				response.EnsureSuccessStatusCode();
				return await response.Content.ReadAsStringAsync();
			});
		}
		public string url { get; }
		public bool isDone { get { return m_task.IsCompleted; } }
		public string error { get { return m_task.IsFaulted ? m_task.Exception.GetBaseException().Message : null; } }
		public string text { get { return m_task.IsCompletedSuccessfully ? m_task.Result : string.Empty; } }
		public void Dispose() { }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogException(Exception exception) { Console.Error.WriteLine(exception); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
	}

	/// <summary>
	/// Triggers play clips whose events call methods of that name on the object's components; the
	/// scene gives each trigger its clip length and timed events (AddTrigger).
	/// </summary>
	public class Animator : Behaviour
	{
		[Serializable] public class Clip { public string trigger; public float length; public (float time, string method)[] events; }
		List<Clip> m_clips = new List<Clip>();
		[NonSerialized] List<(float time, string method)> m_pending = new List<(float, string)>();
		[NonSerialized] float m_clipEnd;

		public void AddTrigger(string trigger, float length, params (float time, string method)[] events) { m_clips.Add(new Clip { trigger = trigger, length = length, events = events }); }
		public void SetTrigger(string name)
		{
			Clip clip = m_clips.FirstOrDefault(c => c.trigger == name);
			if (clip == null) return;
			// A trigger set while a clip plays starts its clip when that one ends.
			float start = Mathf.Max(Time.time, m_clipEnd);
			m_pending.AddRange(clip.events.Select(e => (start + e.time, e.method)));
			m_clipEnd = start + clip.length;
		}
		void Update()
		{
			foreach (var e in m_pending.Where(e => e.time <= Time.time).ToList()) {
				m_pending.Remove(e);
				Engine.Send(gameObject, e.method, null);
			}
		}
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public Material material { get; set; }
		/// <summary>Art is blank: every renderer is a unit box at its object.</summary>
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.one); } }
	}
	public class MeshRenderer : Renderer { }
	public class LineRenderer : Renderer
	{
		public Vector3[] m_positions = new Vector3[2];
		public void SetPosition(int index, Vector3 position) { m_positions[index] = position; }
	}
	public class MeshFilter : Component { public Mesh mesh { get; set; } }
	public class Mesh : Object { }
	public class Material : Object { }
	public class TextMesh : Component
	{
		public string text { get; set; } = string.Empty;
		public Color color { get; set; } = Color.white;
	}
	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public void Play(bool withChildren) { isPlaying = true; }
		public void Stop(bool withChildren) { isPlaying = false; }
	}
	public class AudioClip : Object
	{
		public AudioClip(string name, float length) { this.name = name; this.length = length; }
		public float length { get; }
	}
	public class AudioSource : Behaviour
	{
		[NonSerialized] bool m_playing;
		public AudioClip clip { get; set; }
		public float time { get; set; }
		public float volume { get; set; } = 1;
		public float pitch { get; set; } = 1;
		public bool ignoreListenerVolume { get; set; }
		public bool isPlaying { get { return m_playing && isActiveAndEnabled; } }
		public void Play() { m_playing = isActiveAndEnabled; }
		public void Stop() { m_playing = false; }
		public void PlayOneShot(AudioClip clip) { }
		void OnDisable() { m_playing = false; }
	}
	public static class AudioListener { public static float volume = 1; }
	public static class RenderSettings { public static Color fogColor = Color.white; }
	public enum CursorLockMode { None, Locked, Confined }
	public static class Cursor
	{
		public static bool visible = true;
		public static CursorLockMode lockState;
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>Persistent listeners are the ones a scene file sets; the host adds them here.</summary>
	[Serializable]
	public class UnityEventBase<TAction> where TAction : Delegate
	{
		List<TAction> m_persistent = new List<TAction>(), m_runtime = new List<TAction>();
		public int GetPersistentEventCount() { return m_persistent.Count; }
		public void AddPersistentListener(TAction call) { m_persistent.Add(call); }
		public void AddListener(TAction call) { m_runtime.Add(call); }
		protected IEnumerable<TAction> calls { get { return m_persistent.Concat(m_runtime).ToList(); } }
	}
	[Serializable] public class UnityEvent : UnityEventBase<UnityAction> { public void Invoke() { foreach (UnityAction a in calls) a(); } }
	[Serializable] public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>> { public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in calls) a(arg0); } }
}

namespace UnityEngine.SceneManagement
{
	// The scripts import this namespace; scenes load through Application.LoadLevel.
	public static class SceneManager { }
}

namespace UnityEngine.Rendering
{
	// Imported by CamController; nothing in it is called.
	public enum ShadowCastingMode { Off, On }
}

namespace UnityStandardAssets.ImageEffects
{
	// Image effects: components with enabled only, no rendering.
	public class Antialiasing : UnityEngine.MonoBehaviour { }
	public class VignetteAndChromaticAberration : UnityEngine.MonoBehaviour { }
}
