// Engine stand-in: Physics queries (rays, sphere casts, overlaps) against enabled colliders' world bounds, the fixed step's
// contacts and trigger messages from those bounds, and RaycastHit.
using System.Collections.Generic;

namespace UnityEngine {
	public struct RaycastHit {
		internal Collider hitCollider;

		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider => hitCollider;
		public Rigidbody rigidbody => hitCollider != null ? hitCollider.attachedRigidbody : null;

		public Transform transform {
			get {
				Rigidbody body = rigidbody;
				if (body != null)
					return body.transform;
				return hitCollider != null ? hitCollider.transform : null;
			}
		}
	}

	public static class Physics {
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = ~0;

		static readonly Vector3 defaultGravity = new Vector3(0f, -9.81f, 0f);
		public static Vector3 gravity { get; set; } = defaultGravity;
		// The project's "Queries Hit Triggers" setting: when off, rays, casts and overlaps pass through trigger colliders.
		public static bool queriesHitTriggers { get; set; } = true;

		static readonly bool[,] ignoredLayers = new bool[32, 32];
		static readonly HashSet<(Collider, Collider)> ignoredPairs = new HashSet<(Collider, Collider)>();
		// Trigger pairs that overlapped at the last fixed step, and solid pairs touching since they met (keyed by instance ids).
		static Dictionary<(int, int), (Collider, Collider)> triggerPairs = new Dictionary<(int, int), (Collider, Collider)>();
		static readonly Dictionary<(int, int), (Collider, Collider)> contacts = new Dictionary<(int, int), (Collider, Collider)>();
		// How far bounds may overlap and still count as only touching.
		const float Skin = 1e-4f;

		static Physics() {
			Host.Resetting += () => {
				gravity = defaultGravity;
				queriesHitTriggers = true;
				System.Array.Clear(ignoredLayers);
				ignoredPairs.Clear();
				triggerPairs.Clear();
				contacts.Clear();
			};
		}

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) {
			ignoredLayers[layer1, layer2] = ignore;
			ignoredLayers[layer2, layer1] = ignore;
		}

		public static bool GetIgnoreLayerCollision(int layer1, int layer2) => ignoredLayers[layer1, layer2];

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true) {
			if (ignore) {
				ignoredPairs.Add((collider1, collider2));
				ignoredPairs.Add((collider2, collider1));
			} else {
				ignoredPairs.Remove((collider1, collider2));
				ignoredPairs.Remove((collider2, collider1));
			}
		}

		// Whether contacts between the two colliders are switched off (by IgnoreCollision or the layer matrix).
		internal static bool IsCollisionIgnored(Collider a, Collider b) =>
			ignoredPairs.Contains((a, b)) || ignoredLayers[a.gameObject.layer, b.gameObject.layer];

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
			Raycast(origin, direction, out _, maxDistance, layerMask);

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
			Nearest(Cast(origin, direction, Vector3.zero, maxDistance, layerMask, false, null), out hitInfo);

		public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
			Raycast(ray.origin, ray.direction, out _, maxDistance, layerMask);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
			Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers) {
			Vector3 d = end - start;
			return Raycast(start, d, out hitInfo, d.magnitude, layerMask);
		}

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
			Nearest(Cast(origin, direction, Vector3.one * radius, maxDistance, layerMask, false, null), out hitInfo);

		public static bool SphereCast(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
			SphereCast(ray.origin, radius, ray.direction, out _, maxDistance, layerMask);

		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
			SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask);

		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
			Cast(origin, direction, Vector3.one * radius, maxDistance, layerMask, true, null).ToArray();

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers) {
			List<Collider> result = new List<Collider>();
			foreach (Collider c in Colliders(layerMask))
				if ((c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius)
					result.Add(c);
			return result.ToArray();
		}

		// The fixed step: bodies move and stop at the solid colliders in their way, then the trigger messages are sent.
		internal static void Simulate(float dt) {
			List<Collider> live = Live();
			foreach (var pair in new List<(int, int)>(contacts.Keys)) {
				(Collider a, Collider b) = contacts[pair];
				if (!live.Contains(a) || !live.Contains(b) || !Touch(a.bounds, b.bounds))
					contacts.Remove(pair);
			}
			foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
				body.Integrate(dt, live);
			SendTriggers(Live());
		}

		// Enabled colliders with a shape, on active objects.
		static List<Collider> Live() {
			List<Collider> live = new List<Collider>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
				if (c.enabled && c.HasShape)
					live.Add(c);
			return live;
		}

		static (int, int) Key(Collider a, Collider b) =>
			a.GetInstanceID() < b.GetInstanceID() ? (a.GetInstanceID(), b.GetInstanceID()) : (b.GetInstanceID(), a.GetInstanceID());

		static bool Touch(Bounds a, Bounds b) {
			for (int i = 0; i < 3; i++)
				if (a.min[i] > b.max[i] + Skin || b.min[i] > a.max[i] + Skin)
					return false;
			return true;
		}

		// The part of `delta` a body moves before one of its solid colliders meets a solid collider in its way, on `axis`
		// (not one it is already inside of); -1 when none is.
		internal static float Sweep(Rigidbody body, List<Collider> live, Vector3 delta, out Collider own, out Collider other, out int axis) {
			own = other = null;
			axis = -1;
			float first = float.PositiveInfinity;
			foreach (Collider c in live) {
				if (c.isTrigger || c.attachedRigidbody != body)
					continue;
				Bounds box = c.bounds;
				foreach (Collider o in live) {
					Rigidbody b = o.attachedRigidbody;
					if (o.isTrigger || b == body || (b != null && !b.detectCollisions) || IsCollisionIgnored(c, o))
						continue;
					float t = Impact(box, delta, o.bounds, out int i);
					if (t >= 0f && t < first) {
						first = t;
						own = c;
						other = o;
						axis = i;
					}
				}
			}
			return other != null ? first : -1f;
		}

		static float Impact(Bounds box, Vector3 delta, Bounds other, out int axis) {
			float enter = float.NegativeInfinity, exit = float.PositiveInfinity, depth = 0f;
			axis = -1;
			for (int i = 0; i < 3; i++) {
				float lo = other.min[i] - box.max[i], hi = other.max[i] - box.min[i];
				if (System.Math.Abs(delta[i]) < 1e-9f) {
					if (lo > -Skin || hi < Skin)
						return -1f;
					continue;
				}
				float t1 = lo / delta[i], t2 = hi / delta[i];
				if (t1 > t2)
					(t1, t2) = (t2, t1);
				if (t1 > enter) {
					enter = t1;
					depth = t1 * System.Math.Abs(delta[i]);
					axis = i;
				}
				exit = System.Math.Min(exit, t2);
			}
			if (enter > exit || enter > 1f || exit <= 0f || depth < -Skin)
				return -1f;
			return System.Math.Max(enter, 0f);
		}

		// A body's collider met another: OnCollisionEnter to both on the first step of their contact.
		internal static void Hit(Collider own, Collider other, Vector3 relativeVelocity) {
			if (contacts.TryAdd(Key(own, other), (own, other)))
				Host.Collide(own, other, relativeVelocity);
		}

		// Enter on the first step a trigger and another collider overlap (one of them with a Rigidbody), Stay while they do,
		// Exit once they part while both stay enabled and active (none when one is disabled, deactivated or destroyed, as in Unity);
		// to both, each with the other's collider.
		static void SendTriggers(List<Collider> live) {
			int n = live.Count;
			Bounds[] bounds = new Bounds[n];
			Rigidbody[] bodies = new Rigidbody[n];
			for (int i = 0; i < n; i++) {
				bounds[i] = live[i].bounds;
				bodies[i] = live[i].attachedRigidbody;
			}
			var now = new Dictionary<(int, int), (Collider, Collider)>();
			for (int i = 0; i < n; i++) {
				if (!live[i].isTrigger)
					continue;
				for (int j = 0; j < n; j++) {
					if (j == i || (live[j].isTrigger && j < i) || (bodies[i] == null && bodies[j] == null) || bodies[i] == bodies[j])
						continue;
					if (bounds[i].Intersects(bounds[j]) && !IsCollisionIgnored(live[i], live[j]))
						now[Key(live[i], live[j])] = (live[i], live[j]);
				}
			}
			var before = triggerPairs;
			triggerPairs = now;
			foreach (var pair in now)
				Send(pair.Value, before.ContainsKey(pair.Key) ? "OnTriggerStay" : "OnTriggerEnter");
			foreach (var pair in before)
				if (!now.ContainsKey(pair.Key) && live.Contains(pair.Value.Item1) && live.Contains(pair.Value.Item2))
					Send(pair.Value, "OnTriggerExit");
		}

		static void Send((Collider a, Collider b) pair, string message) {
			pair.a.gameObject.SendMessage(message, pair.b, SendMessageOptions.DontRequireReceiver);
			pair.b.gameObject.SendMessage(message, pair.a, SendMessageOptions.DontRequireReceiver);
		}

		static IEnumerable<Collider> Colliders(int layerMask) {
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
				if (c.enabled && c.HasShape && ((layerMask >> c.gameObject.layer) & 1) != 0 && (queriesHitTriggers || !c.isTrigger))
					yield return c;
		}

		static bool Nearest(List<RaycastHit> hits, out RaycastHit hitInfo) {
			hitInfo = hits.Count > 0 ? hits[0] : default;
			return hits.Count > 0;
		}

		// Sweeps a box of half size halfSize (zero for a ray) from origin along direction; nearest hits first.
		internal static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, Vector3 halfSize, float maxDistance, int layerMask, bool all, Rigidbody exclude) {
			List<RaycastHit> hits = new List<RaycastHit>();
			if (direction.sqrMagnitude < 1e-12f)
				return hits;
			Vector3 dir = direction.normalized;
			foreach (Collider c in Colliders(layerMask)) {
				if (exclude != null && c.attachedRigidbody == exclude)
					continue;
				if (CastOne(c, origin, dir, halfSize, maxDistance, all, out RaycastHit hit))
					hits.Add(hit);
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits;
		}

		// A shape starting inside the collider is not hit, unless `overlapsCount` (then at distance 0, as Unity's *All casts report it).
		internal static bool CastOne(Collider c, Vector3 origin, Vector3 dir, Vector3 halfSize, float maxDistance, bool overlapsCount, out RaycastHit hit) {
			hit = default;
			Bounds shape = c.bounds;
			Bounds b = new Bounds(shape.center, shape.size + halfSize * 2f);
			Vector3 min = b.min, max = b.max;
			if (b.Contains(origin)) {
				if (!overlapsCount)
					return false;
				hit = new RaycastHit { hitCollider = c, point = Vector3.zero, normal = -dir, distance = 0f };
				return true;
			}
			float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
			int axis = -1;
			for (int i = 0; i < 3; i++) {
				if (System.Math.Abs(dir[i]) < 1e-9f) {
					if (origin[i] < min[i] || origin[i] > max[i])
						return false;
					continue;
				}
				float t1 = (min[i] - origin[i]) / dir[i];
				float t2 = (max[i] - origin[i]) / dir[i];
				if (t1 > t2)
					(t1, t2) = (t2, t1);
				if (t1 > tMin) {
					tMin = t1;
					axis = i;
				}
				if (t2 < tMax)
					tMax = t2;
				if (tMin > tMax)
					return false;
			}
			if (axis < 0 || tMin < 0f || tMin > maxDistance)
				return false;
			Vector3 normal = Vector3.zero;
			normal[axis] = dir[axis] > 0f ? -1f : 1f;
			hit = new RaycastHit { hitCollider = c, point = shape.ClosestPoint(origin + dir * tMin), normal = normal, distance = tMin };
			return true;
		}
	}
}
