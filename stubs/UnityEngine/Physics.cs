// Engine stand-in: plain physics (rigidbodies, box colliders, casts, contacts) and the camera's projection
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Simulate runs Integrate on each body (pending forces, gravity, drag, then position and
	/// rotation) and then Contacts, which pairs live colliders by overlapping world boxes and sends
	/// enter and exit messages. Casts test rays against those same boxes. The camera's rays,
	/// viewport points and frustum planes all come from the vertical field of view and the screen's
	/// aspect.
	/// </summary>
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
	[Flags] public enum RigidbodyConstraints { None = 0, FreezeRotation = 112 }
	public enum RigidbodyInterpolation { None, Interpolate }

	public class Rigidbody : Component {
		public Vector3 velocity, angularVelocity;
		public float mass = 1, drag, angularDrag = 0.05f;
		public bool useGravity = true;
		public RigidbodyConstraints constraints;
		public RigidbodyInterpolation interpolation;
		// Pending changes: dt-scaled accelerations and instant velocity changes, linear and angular.
		[NonSerialized] Vector3 m_accel, m_deltaV, m_angAccel, m_deltaW;
		[NonSerialized] bool m_moveRot;
		[NonSerialized] Quaternion m_moveRotTo;

		public Rigidbody() { Engine.s_simulate = Physics.Simulate; }

		// Force and Impulse divide by mass; the moment of inertia is taken as mass * 1 on every axis for simplicity.
		void Add(ref Vector3 accel, ref Vector3 delta, Vector3 v, ForceMode mode) {
			switch (mode) {
				case ForceMode.Force: accel += v / mass; break;
				case ForceMode.Acceleration: accel += v; break;
				case ForceMode.Impulse: delta += v / mass; break;
				default: delta += v; break;
			}
		}
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { Add(ref m_accel, ref m_deltaV, force, mode); }
		public void AddRelativeForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddForce(transform.rotation * new Vector3(x, y, z), mode); }
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) {
			AddForce(force, mode);
			Add(ref m_angAccel, ref m_deltaW, Vector3.Cross(position - transform.position, force), mode);
		}
		public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { Add(ref m_angAccel, ref m_deltaW, transform.rotation * torque, mode); }
		public void AddRelativeTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddRelativeTorque(new Vector3(x, y, z), mode); }
		public void MoveRotation(Quaternion rot) { m_moveRot = true; m_moveRotTo = rot; }

		internal void Integrate(float dt) {
			velocity += m_accel * dt + m_deltaV;
			if (useGravity) velocity += Physics.gravity * dt;
			velocity *= 1f / (1f + drag * dt);
			angularVelocity += m_angAccel * dt + m_deltaW;
			angularVelocity *= 1f / (1f + angularDrag * dt);
			if ((constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation) angularVelocity = Vector3.zero;
			m_accel = m_deltaV = m_angAccel = m_deltaW = Vector3.zero;
			Transform t = transform;
			t.position += velocity * dt;
			float w = angularVelocity.magnitude;
			if (w > 1e-6f) {
				Quaternion q = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity / w) * t.rotation;
				float n = Mathf.Sqrt(Quaternion.Dot(q, q));
				t.rotation = new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
			}
			if (m_moveRot) { m_moveRot = false; t.rotation = m_moveRotTo; }
		}
	}

	public class Collider : Component {
		static int s_nextId;
		[NonSerialized] internal readonly int m_id = ++s_nextId;
		public bool enabled { get; set; } = true;
		public bool isTrigger;

		public Collider() { Engine.s_simulate = Physics.Simulate; }
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
		internal bool live { get { return !m_destroyed && enabled && gameObject.activeInHierarchy; } }
	}

	public class BoxCollider : Collider {
		public Vector3 center = Vector3.zero, size = Vector3.one;

		public override Bounds bounds { get {
			Transform t = transform;
			Vector3 e = size * 0.5f, lo = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), hi = -lo;
			for (int i = 0; i < 8; i++) {
				Vector3 p = t.TransformPoint(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z));
				lo = new Vector3(Mathf.Min(lo.x, p.x), Mathf.Min(lo.y, p.y), Mathf.Min(lo.z, p.z));
				hi = new Vector3(Mathf.Max(hi.x, p.x), Mathf.Max(hi.y, p.y), Mathf.Max(hi.z, p.z));
			}
			return new Bounds((lo + hi) * 0.5f, hi - lo);
		} }
	}

	public struct RaycastHit {
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
		public Rigidbody rigidbody { get { return collider ? collider.attachedRigidbody : null; } }
	}

	public struct ContactPoint {
		public Vector3 point, normal;
	}

	public class Collision {
		public Collider collider;
		public Rigidbody rigidbody;
		public ContactPoint[] contacts;
	}

	public static class Physics {
		/// <summary>
		/// Gravity is fixed here, whereas Unity's Physics.gravity is a public property that scripts
		/// can set.
		/// </summary>
		internal static readonly Vector3 gravity = new Vector3(0, -9.81f, 0);
		// Overlapping pairs keyed by the two colliders' ids (lower first), with whether it is a trigger pair.
		static readonly Dictionary<(int, int), (Collider a, Collider b, bool trigger)> s_pairs = new Dictionary<(int, int), (Collider, Collider, bool)>();

		public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask) { return Cast(ray, 0, out hit, maxDistance, layerMask); }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask) { return Cast(new Ray(origin, direction), 0, out hit, maxDistance, layerMask); }
		// The sphere is cast as a ray against each box grown by the radius (rounded corners ignored).
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask) { return Cast(new Ray(origin, direction), radius, out hit, maxDistance, layerMask); }

		static float Get(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }

		// Nearest hit of a ray on live colliders in the mask (triggers too); colliders the ray starts inside are skipped.
		static bool Cast(Ray ray, float radius, out RaycastHit hit, float maxDistance, int layerMask) {
			hit = default(RaycastHit);
			Vector3 o = ray.origin, d = ray.direction;
			float best = maxDistance;
			bool found = false;
			foreach (Component c in Engine.s_components) {
				if (!(c is Collider col) || !col.live || ((1 << col.gameObject.layer) & layerMask) == 0) continue;
				// Every collider, a rotated BoxCollider included, is tested as its world
				// axis-aligned bounds. A rotated box is therefore hit over a larger area, and
				// sometimes sooner, than Unity's oriented box would be.
				Bounds b = col.bounds;
				Vector3 lo = b.min - Vector3.one * radius, hi = b.max + Vector3.one * radius;
				float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
				int axis = -1;
				bool miss = false;
				for (int i = 0; i < 3 && !miss; i++) {
					float oi = Get(o, i), di = Get(d, i), l = Get(lo, i), h = Get(hi, i);
					if (Mathf.Abs(di) < 1e-12f) { miss = oi <= l || oi >= h; continue; }
					float t1 = (l - oi) / di, t2 = (h - oi) / di;
					if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
					if (t1 > tmin) { tmin = t1; axis = i; }
					if (t2 < tmax) tmax = t2;
				}
				if (miss || tmin > tmax || tmin < 0 || tmin > best || axis < 0) continue;
				Vector3 n = Vector3.zero;
				float s = Get(d, axis) > 0 ? -1 : 1;
				if (axis == 0) n.x = s; else if (axis == 1) n.y = s; else n.z = s;
				best = tmin;
				found = true;
				hit = new RaycastHit { point = ray.GetPoint(tmin) - n * radius, normal = n, distance = tmin, collider = col };
			}
			return found;
		}

		internal static void Simulate(float dt) {
			foreach (Component c in Engine.s_components.ToList())
				if (c is Rigidbody rb && !rb.m_destroyed && rb.gameObject.activeInHierarchy) rb.Integrate(dt);
			Contacts();
		}

		/// <summary>
		/// Only messages come out of this step: overlapping solid colliders are not pushed apart
		/// and bodies keep their velocity, whereas Unity resolves the contact. Overlap is judged on
		/// axis-aligned bounds, as in Cast.
		/// </summary>
		static void Contacts() {
			// Sweep along x over the live colliders, in creation order for equal starts.
			var items = Engine.s_components.OfType<Collider>().Where(c => c.live)
				.Select(c => (col: c, b: c.bounds, rb: c.attachedRigidbody)).OrderBy(i => i.b.min.x).ToList();
			var now = new List<(int, int)>();
			var entered = new List<(Collider a, Collider b, Bounds ba, Bounds bb, bool trigger)>();
			for (int i = 0; i < items.Count; i++)
				for (int j = i + 1; j < items.Count && items[j].b.min.x <= items[i].b.max.x; j++) {
					var p = items[i]; var q = items[j];
					if (ReferenceEquals(p.rb, q.rb) || !p.b.Intersects(q.b)) continue;
					var key = p.col.m_id < q.col.m_id ? (p.col.m_id, q.col.m_id) : (q.col.m_id, p.col.m_id);
					now.Add(key);
					if (s_pairs.ContainsKey(key)) continue;
					bool trigger = p.col.isTrigger || q.col.isTrigger;
					s_pairs[key] = (p.col, q.col, trigger);
					entered.Add((p.col, q.col, p.b, q.b, trigger));
				}
			HashSet<(int, int)> current = new HashSet<(int, int)>(now);
			var exited = s_pairs.Where(kv => !current.Contains(kv.Key)).ToList();
			foreach (var kv in exited) s_pairs.Remove(kv.Key);

			foreach (var e in entered) {
				if (e.trigger) { Notify(e.a, "OnTriggerEnter", e.b); Notify(e.b, "OnTriggerEnter", e.a); }
				else { Notify(e.a, "OnCollisionEnter", Describe(e.b, e.bb, e.ba)); Notify(e.b, "OnCollisionEnter", Describe(e.a, e.ba, e.bb)); }
			}
			// Only trigger pairs get an exit message, and no stay message is sent for any pair.
			// Unity also sends OnCollisionExit and the OnTriggerStay and OnCollisionStay messages.
			foreach (var kv in exited)
				if (kv.Value.trigger) { Notify(kv.Value.a, "OnTriggerExit", kv.Value.b); Notify(kv.Value.b, "OnTriggerExit", kv.Value.a); }
		}

		// The collision as seen by the receiver: the other side, and a contact at the centre of the
		// overlap with the normal from the other toward the receiver along the axis of least penetration.
		static Collision Describe(Collider other, Bounds ob, Bounds mb) {
			Vector3 lo = Vector3.zero, hi = Vector3.zero, n = Vector3.zero;
			float least = float.MaxValue;
			for (int i = 0; i < 3; i++) {
				float l = Mathf.Max(Get(ob.min, i), Get(mb.min, i)), h = Mathf.Min(Get(ob.max, i), Get(mb.max, i));
				if (i == 0) { lo.x = l; hi.x = h; } else if (i == 1) { lo.y = l; hi.y = h; } else { lo.z = l; hi.z = h; }
				if (h - l < least) {
					least = h - l;
					float s = Get(mb.center, i) >= Get(ob.center, i) ? 1 : -1;
					n = i == 0 ? new Vector3(s, 0, 0) : i == 1 ? new Vector3(0, s, 0) : new Vector3(0, 0, s);
				}
			}
			return new Collision { collider = other, rigidbody = other.attachedRigidbody, contacts = new[] { new ContactPoint { point = (lo + hi) * 0.5f, normal = n } } };
		}

		// To the collider's object, and to its body's object when that is another one.
		static void Notify(Collider receiver, string message, object arg) {
			if (receiver.m_destroyed) return;
			GameObject go = receiver.gameObject;
			Rigidbody rb = receiver.attachedRigidbody;
			Engine.Send(go, message, arg);
			if (rb != null && !ReferenceEquals(rb.gameObject, go)) Engine.Send(rb.gameObject, message, arg);
		}
	}

	public class Camera : Behaviour {
		public float fieldOfView = 60, nearClipPlane = 0.3f, farClipPlane = 1000;
		public float aspect { get { return Screen.height > 0 ? Screen.width / (float)Screen.height : 1; } }

		public static Camera main { get {
			foreach (Component c in Engine.s_components)
				if (c is Camera cam && !cam.m_destroyed && cam.enabled && cam.gameObject.activeInHierarchy && cam.gameObject.tag == "MainCamera") return cam;
			return null;
		} }

		internal float tanY { get { return MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

		public Ray ScreenPointToRay(Vector3 position) {
			float ty = tanY, tx = ty * aspect;
			Vector3 d = new Vector3((position.x / Screen.width * 2 - 1) * tx, (position.y / Screen.height * 2 - 1) * ty, 1);
			Transform t = transform;
			return new Ray(t.TransformPoint(d * nearClipPlane), t.rotation * d);
		}

		public Vector3 WorldToViewportPoint(Vector3 position) {
			Vector3 p = transform.InverseTransformPoint(position);
			float ty = tanY, tx = ty * aspect;
			return new Vector3(p.x / (p.z * tx) * 0.5f + 0.5f, p.y / (p.z * ty) * 0.5f + 0.5f, p.z);
		}
	}

	public static class GeometryUtility {
		// Left, right, bottom, top, near, far; normals point into the frustum.
		public static Plane[] CalculateFrustumPlanes(Camera camera) {
			Transform t = camera.transform;
			Vector3 pos = t.position, fwd = t.forward;
			Quaternion r = t.rotation;
			float ty = camera.tanY, tx = ty * camera.aspect;
			return new[] {
				new Plane(r * new Vector3(1, 0, tx), pos), new Plane(r * new Vector3(-1, 0, tx), pos),
				new Plane(r * new Vector3(0, 1, ty), pos), new Plane(r * new Vector3(0, -1, ty), pos),
				new Plane(fwd, pos + fwd * camera.nearClipPlane), new Plane(-fwd, pos + fwd * camera.farClipPlane)
			};
		}

		// True unless the box lies wholly behind one of the planes.
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds) {
			foreach (Plane p in planes) {
				Vector3 e = bounds.extents, n = p.normal;
				Vector3 v = bounds.center + new Vector3(n.x >= 0 ? e.x : -e.x, n.y >= 0 ? e.y : -e.y, n.z >= 0 ? e.z : -e.z);
				if (p.GetDistanceToPoint(v) < 0) return false;
			}
			return true;
		}
	}
}
