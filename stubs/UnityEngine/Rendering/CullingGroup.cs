// Engine stand-in: CullingGroup, testing its bounding spheres against the target camera's frustum each frame and reporting changes.
using System.Collections.Generic;

namespace UnityEngine {
	public struct CullingGroupEvent {
		public int index { get; internal set; }
		public bool isVisible { get; internal set; }
		public bool wasVisible { get; internal set; }
		public bool hasBecomeVisible { get { return isVisible && !wasVisible; } }
		public bool hasBecomeInvisible { get { return !isVisible && wasVisible; } }
	}

	public class CullingGroup : System.IDisposable {
		public delegate void StateChanged(CullingGroupEvent sphere);

		static readonly List<CullingGroup> live = new List<CullingGroup>();

		public Camera targetCamera;
		public StateChanged onStateChanged;
		BoundingSphere[] spheres;
		int count;
		bool[] visible = new bool[0];

		static CullingGroup() {
			Host.FrameStepped += dt => { foreach (CullingGroup g in live.ToArray()) g.Update(); };
			Host.Resetting += () => live.Clear();
		}

		public CullingGroup() { live.Add(this); }

		public void SetBoundingSpheres(BoundingSphere[] array) { spheres = array; }
		public void SetBoundingSphereCount(int count) { this.count = count; }
		public bool IsVisible(int index) { return index < visible.Length && visible[index]; }
		public void Dispose() { live.Remove(this); }

		void Update() {
			int n = spheres == null ? 0 : System.Math.Min(count, spheres.Length);
			if (visible.Length != n) System.Array.Resize(ref visible, n);
			if (targetCamera == null) return;
			Matrix4x4 m = targetCamera.projectionMatrix * targetCamera.worldToCameraMatrix;
			for (int i = 0; i < n; i++) {
				bool now = InFrustum(m, spheres[i]);
				if (now == visible[i]) continue;
				visible[i] = now;
				if (onStateChanged != null) onStateChanged(new CullingGroupEvent { index = i, isVisible = now, wasVisible = !now });
			}
		}

		// The six frustum planes read off the view-projection matrix's rows (w+x, w-x, w+y, w-y, w+z, w-z).
		static bool InFrustum(Matrix4x4 m, BoundingSphere s) {
			Vector4 w = m.GetRow(3);
			for (int r = 0; r < 3; r++) {
				Vector4 row = m.GetRow(r);
				for (int sign = -1; sign <= 1; sign += 2) {
					Vector3 n = new Vector3(w.x + sign * row.x, w.y + sign * row.y, w.z + sign * row.z);
					float d = w.w + sign * row.w, len = n.magnitude;
					// Visibility here comes from this frustum test alone, whereas Unity's
					// CullingGroup also applies occlusion culling when the target camera uses it,
					// so a sphere hidden behind other objects can still count as visible here.
					if (len > 0f && (Vector3.Dot(n, s.position) + d) / len < -s.radius) return false;
				}
			}
			return true;
		}
	}
}
