// Engine stand-in: the object model (Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform), lifecycle messages, Invoke timers, coroutines, deferred Destroy, Instantiate, scene
// loading and the frame loop that a host drives through Engine.Step. Nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
	[AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public class DisallowMultipleComponent : Attribute { }

	public class Object
	{
		internal bool m_destroyed;
		public virtual string name { get; set; } = string.Empty;

		static bool IsNull(Object o) { return (object)o == null || o.m_destroyed; }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b) { return IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object other) { return other == null ? m_destroyed : ReferenceEquals(this, other) || (other is Object o && o.m_destroyed && m_destroyed); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name; }

		public static void Destroy(Object obj, float t = 0) { if (obj) Engine.s_destroys.Add((obj, Time.time + t)); }
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target is Component c ? c.gameObject : target as GameObject;
			if (go) go.transform.root.gameObject.m_keep = true;
		}
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.Clone(original, position, rotation); }
		public static T[] FindObjectsOfType<T>()
		{
			return Engine.s_components.Where(c => c is T && !c.m_destroyed && c.gameObject.activeInHierarchy).Cast<T>().ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true, m_keep;
		public int layer;
		public string tag = "Untagged";
		public Transform transform { get; }

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform();
			Engine.Attach(this, transform);
			Engine.s_objects.Add(this);
		}

		public bool activeSelf { get { return m_activeSelf; } }
		public bool activeInHierarchy { get { return m_activeSelf && !m_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		public void SetActive(bool value)
		{
			if (value == m_activeSelf) return;
			m_activeSelf = value;
			Engine.SyncHierarchy(this);
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T c = new T();
			Engine.Attach(this, c);
			Engine.Sync(c);
			return c;
		}
		public T GetComponent<T>() { return transform.GetComponent<T>(); }
		public T GetComponentInParent<T>() { return transform.GetComponentInParent<T>(); }
	}

	public class Component : Object
	{
		internal GameObject m_gameObject;
		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject.transform; } }
		public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }

		public T GetComponent<T>()
		{
			foreach (Component c in m_gameObject.m_components)
				if (c is T t && !c.m_destroyed) return t;
			return default(T);
		}
		public T GetComponentInParent<T>()
		{
			// The engine looks at this object, then up the parents, active objects only.
			for (Transform t = transform; t != null; t = t.parent)
				if (t.gameObject.activeInHierarchy) {
					T found = t.GetComponent<T>();
					if (found != null) return found;
				}
			return default(T);
		}
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true, m_awake, m_on, m_started;
		public bool enabled { get { return m_enabled; } set { if (m_enabled != value) { m_enabled = value; Engine.Sync(this); } } }
		public bool isActiveAndEnabled { get { return m_on; } }
	}

	public class Coroutine
	{
		internal IEnumerator m_routine;
		internal MonoBehaviour m_owner;
		internal int m_frame;
	}

	public class MonoBehaviour : Behaviour
	{
		public void Invoke(string methodName, float time) { Engine.s_invokes.Add((this, methodName, Time.time + time)); }
		public void CancelInvoke() { Engine.s_invokes.RemoveAll(i => i.owner == this); }
		public void CancelInvoke(string methodName) { Engine.s_invokes.RemoveAll(i => i.owner == this && i.method == methodName); }
		public bool IsInvoking() { return Engine.s_invokes.Any(i => i.owner == this); }
		public bool IsInvoking(string methodName) { return Engine.s_invokes.Any(i => i.owner == this && i.method == methodName); }
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine co = new Coroutine { m_routine = routine, m_owner = this, m_frame = Engine.frameCount };
			// Only MoveNext is used. Whatever the routine yields is ignored, so a yield of
			// WaitForSeconds or of another coroutine resumes on the next frame, unlike Unity,
			// which waits for it. The routine also starts here on an inactive object, where Unity
			// refuses and logs an error.
			if (routine.MoveNext()) Engine.s_coroutines.Add(co);
			return co;
		}
	}

	public class Transform : Component
	{
		Vector3 m_localPosition = Vector3.zero;
		Quaternion m_localRotation = Quaternion.identity;
		Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();

		public Transform parent { get { return m_parent; } }
		public Transform root { get { return m_parent == null ? this : m_parent.root; } }
		public int childCount { get { return m_children.Count; } }
		public Transform GetChild(int index) { return m_children[index]; }

		public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
		public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }
		public Vector3 localEulerAngles { get { return m_localRotation.eulerAngles; } set { m_localRotation = Quaternion.Euler(value.x, value.y, value.z); } }
		public Vector3 position
		{
			get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value.x, value.y, value.z); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		/// <summary>
		/// This stub's Transform has no scale, so points and positions are mapped by rotation and
		/// translation only, where Unity also applies each parent's scale.
		/// </summary>
		public Vector3 TransformPoint(Vector3 p) { return position + rotation * p; }
		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
		public Vector3 InverseTransformPoint(Vector3 p) { return Quaternion.Inverse(rotation) * (p - position); }
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 InverseTransformVector(Vector3 v) { return Quaternion.Inverse(rotation) * v; }

		public void SetParent(Transform newParent) { SetParent(newParent, true); }
		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			Vector3 pos = position;
			Quaternion rot = rotation;
			if (m_parent != null) m_parent.m_children.Remove(this);
			m_parent = newParent;
			if (newParent != null) newParent.m_children.Add(this);
			if (worldPositionStays) { position = pos; rotation = rot; }
			Engine.SyncHierarchy(gameObject);
		}
	}

	public static class Time
	{
		public static float time, deltaTime, unscaledTime, unscaledDeltaTime, fixedDeltaTime = 0.02f;
		static float s_timeScale = 1;
		public static float timeScale { get { return s_timeScale; } set { s_timeScale = Mathf.Max(0, value); } }
	}

	/// <summary>
	/// The frame loop and the few calls a host (or a test) uses to drive the stand-in.
	/// </summary>
	public static class Engine
	{
		internal static readonly List<GameObject> s_objects = new List<GameObject>();
		internal static readonly List<Component> s_components = new List<Component>();
		internal static readonly List<(MonoBehaviour owner, string method, float time)> s_invokes = new List<(MonoBehaviour, string, float)>();
		internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		internal static readonly List<(Object obj, float time)> s_destroys = new List<(Object, float)>();
		internal static readonly List<Action> s_scenes = new List<Action>();
		internal static int s_loadScene = -1, s_loadedScene;
		static float s_fixedTime;
		static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

		internal static int frameCount { get; private set; }
		public static bool quitRequested { get; internal set; }
		/// <summary>Fired after physics in each fixed step; the physics stand-in hooks here.</summary>
		internal static Action<float> s_simulate;

		/// <summary>A file of the project's ProjectSettings/ folder, found upward from the working or the program's folder.</summary>
		public static string Settings(string file)
		{
			foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
				for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
					if (File.Exists(Path.Combine(d.FullName, "ProjectSettings", file))) return Path.Combine(d.FullName, "ProjectSettings", file);
			throw new FileNotFoundException("ProjectSettings/" + file + " not found");
		}

		/// <summary>Adds a scene builder; its index is the level number for Application.LoadLevel.</summary>
		public static void RegisterScene(Action builder) { s_scenes.Add(builder); }

		/// <summary>Unloads everything, kept objects too, and resets the clocks: a fresh start.</summary>
		public static void Reset()
		{
			foreach (GameObject go in s_objects.ToList())
				if (go.transform.parent == null) DestroyNow(go);
			s_invokes.Clear(); s_coroutines.Clear(); s_destroys.Clear(); s_scenes.Clear();
			s_loadScene = -1; s_loadedScene = 0; s_fixedTime = 0; frameCount = 0; quitRequested = false;
			Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = 0;
			Time.timeScale = 1;
			Input.Reset();
		}

		/// <summary>Loads scene 0 at once.</summary>
		public static void LoadFirstScene() { s_loadScene = 0; LoadPending(); }

		/// <summary>Runs one frame of dt real seconds.</summary>
		public static void Step(float dt)
		{
			frameCount++;
			Time.unscaledDeltaTime = dt;
			Time.unscaledTime += dt;
			Time.deltaTime = dt * Time.timeScale;
			Time.time += Time.deltaTime;
			float frameDelta = Time.deltaTime;

			StartAll();
			// Every fixed step that fits in the accumulated time runs, with no cap, where Unity
			// limits how far one frame can catch up through Time.maximumDeltaTime.
			for (s_fixedTime += Time.deltaTime; s_fixedTime >= Time.fixedDeltaTime; s_fixedTime -= Time.fixedDeltaTime)
			{
				// Time.time keeps the frame's time during FixedUpdate here, unlike Unity, where it
				// reads as the fixed-step time inside FixedUpdate.
				Time.deltaTime = Time.fixedDeltaTime;
				SendAll("FixedUpdate");
				if (s_simulate != null) s_simulate(Time.fixedDeltaTime);
			}
			Time.deltaTime = frameDelta;

			StartAll();
			// No LateUpdate is ever sent here, unlike Unity, which calls it on live behaviours
			// after every Update.
			SendAll("Update");
			foreach (var inv in s_invokes.Where(i => i.time <= Time.time).OrderBy(i => i.time).ToList())
			{
				if (!s_invokes.Remove(inv) || inv.owner.m_destroyed) continue;
				Call(inv.owner, inv.method);
			}
			foreach (Coroutine co in s_coroutines.ToList())
			{
				if (co.m_frame == frameCount || !s_coroutines.Contains(co)) continue;
				try { if (!co.m_routine.MoveNext()) s_coroutines.Remove(co); }
				catch (Exception e) { s_coroutines.Remove(co); Debug.LogException(e); }
			}
			Input.EndFrame();

			foreach (var d in s_destroys.Where(d => d.time <= Time.time).ToList())
			{
				s_destroys.Remove(d);
				DestroyNow(d.obj);
			}
			LoadPending();
		}

		static void LoadPending()
		{
			if (s_loadScene < 0) return;
			int scene = s_loadScene;
			s_loadScene = -1;
			foreach (GameObject go in s_objects.ToList())
				if (go.transform.parent == null && !go.m_keep) DestroyNow(go);
			s_loadedScene = scene;
			s_scenes[scene]();
		}

		static void StartAll()
		{
			foreach (Component c in s_components.ToList())
				if (c is Behaviour b && b.m_on && !b.m_started && !b.m_destroyed)
				{
					b.m_started = true;
					Call(b, "Start");
				}
		}

		static void SendAll(string message)
		{
			foreach (Component c in s_components.ToList())
				if (c is Behaviour b && b.m_on && b.m_started && !b.m_destroyed)
					Call(b, message);
		}

		/// <summary>
		/// Finds an instance method by name on the type or its bases, private ones too, taking no
		/// arguments or the given ones; statics are never messages.
		/// </summary>
		internal static MethodInfo Find(Type type, string name, Type arg = null)
		{
			if (s_methods.TryGetValue((type, name + arg), out MethodInfo found)) return found;
			for (Type t = type; t != null && found == null; t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == (arg == null ? 0 : 1) && (arg == null || m.GetParameters()[0].ParameterType.IsAssignableFrom(arg)));
			return s_methods[(type, name + arg)] = found;
		}

		internal static void Call(Component target, string message, object arg = null)
		{
			MethodInfo m = Find(target.GetType(), message, arg?.GetType());
			if (m == null) return;
			try { m.Invoke(target, arg == null ? null : new[] { arg }); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}

		/// <summary>Sends a message to every live behaviour on the object.</summary>
		internal static void Send(GameObject go, string message, object arg)
		{
			foreach (Component c in go.m_components.ToList())
				if (c is Behaviour b && b.m_on && !b.m_destroyed) Call(b, message, arg);
		}

		internal static void Attach(GameObject go, Component c)
		{
			c.m_gameObject = go;
			go.m_components.Add(c);
			s_components.Add(c);
		}

		/// <summary>Brings a behaviour's Awake/OnEnable/OnDisable state in line with its object.</summary>
		internal static void Sync(Component c)
		{
			if (!(c is Behaviour b)) return;
			bool active = !b.m_destroyed && b.gameObject.activeInHierarchy;
			if (active && !b.m_awake)
			{
				b.m_awake = true;
				Call(b, "Awake");
				active = !b.m_destroyed && b.gameObject.activeInHierarchy;
			}
			bool on = active && b.m_enabled;
			if (on == b.m_on) return;
			b.m_on = on;
			if (!on) s_coroutines.RemoveAll(co => co.m_owner == b);
			Call(b, on ? "OnEnable" : "OnDisable");
		}

		internal static void SyncHierarchy(GameObject go)
		{
			foreach (Transform t in Walk(go.transform).ToList())
				foreach (Component c in t.gameObject.m_components.ToList())
					Sync(c);
		}

		static IEnumerable<Transform> Walk(Transform t)
		{
			yield return t;
			foreach (Transform child in t.m_children.ToList())
				foreach (Transform d in Walk(child)) yield return d;
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null) return;
			if (obj is Transform tr) obj = tr.gameObject;
			if (obj is GameObject go)
			{
				List<Transform> all = Walk(go.transform).ToList();
				foreach (Transform t in all) foreach (Component c in t.gameObject.m_components.ToList()) Remove(c);
				foreach (Transform t in all) t.gameObject.m_destroyed = true;
				go.transform.SetParent(null, true);
				foreach (Transform t in all) s_objects.Remove(t.gameObject);
			}
			else if (obj is Component c)
			{
				Remove(c);
				c.gameObject.m_components.Remove(c);
			}
		}

		static void Remove(Component c)
		{
			if (c.m_destroyed) return;
			Behaviour b = c as Behaviour;
			if (b != null && b.m_on) { b.m_on = false; s_coroutines.RemoveAll(co => co.m_owner == b); Call(b, "OnDisable"); }
			if (b != null && b.m_awake) Call(b, "OnDestroy");
			c.m_destroyed = true;
			s_components.Remove(c);
			s_invokes.RemoveAll(i => i.owner == c);
		}

		/// <summary>
		/// Copies the whole hierarchy of the original's GameObject: public fields, [Serializable]
		/// classes and collections inside them are copied, references into the hierarchy point to
		/// the copy; the copy has no parent and the original's activeSelf.
		/// </summary>
		internal static Object Clone(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject src = original is Component oc ? oc.gameObject : (GameObject)original;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<Transform> sources = Walk(src.transform).ToList();
			foreach (Transform t in sources)
			{
				GameObject copy = new GameObject(t.gameObject.name) { layer = t.gameObject.layer, tag = t.gameObject.tag };
				copy.m_activeSelf = t == src.transform || t.gameObject.m_activeSelf;
				map[t.gameObject] = copy;
				map[t] = copy.transform;
				foreach (Component c in t.gameObject.m_components)
					if (!(c is Transform) && !c.m_destroyed)
					{
						Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
						Attach(copy, cc);
						map[c] = cc;
					}
			}
			// Hold the root inactive until every field is in place, so Awake/OnEnable see the copy.
			GameObject root = (GameObject)map[src];
			bool rootActive = src.m_activeSelf;
			root.m_activeSelf = false;
			foreach (Transform t in sources)
			{
				Transform ct = (Transform)map[t];
				if (t != src.transform)
				{
					ct.SetParent((Transform)map[t.parent], false);
					ct.localPosition = t.localPosition;
					ct.localRotation = t.localRotation;
				}
				foreach (Component c in t.gameObject.m_components)
					if (map.TryGetValue(c, out Object cc) && !(c is Transform))
					{
						CopyFields(c, cc, map);
						if (c is Behaviour b) ((Behaviour)cc).m_enabled = b.m_enabled;
					}
			}
			root.transform.position = position;
			root.transform.rotation = rotation;
			root.m_activeSelf = rootActive;
			SyncHierarchy(root);
			return map[original];
		}

		static bool IsEngineType(Type t) { return t.Assembly == typeof(Engine).Assembly; }

		static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != null && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// The stand-in's own components keep their state in private fields; the game's
					// scripts are copied as the engine serializes them: public fields only.
					if (f.IsNotSerialized || (!f.IsPublic && !IsEngineType(t))) continue;
					// Private fields marked with SerializeField on game scripts are skipped here
					// too, unlike Unity, which copies them on Instantiate.
					f.SetValue(to, CopyValue(f.GetValue(from), map));
				}
		}

		static object CopyValue(object value, Dictionary<Object, Object> map)
		{
			switch (value)
			{
				case null: return null;
				case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
				case Array a:
					Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
					return copy;
				case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
					IList listCopy = (IList)Activator.CreateInstance(value.GetType());
					foreach (object item in list) listCopy.Add(CopyValue(item, map));
					return listCopy;
			}
			Type type = value.GetType();
			if (type.IsClass && type.IsSerializable && !(value is string) && !(value is Delegate))
			{
				object copy = Activator.CreateInstance(type, true);
				CopyFields(value, copy, map);
				return copy;
			}
			return value;
		}
	}
}
