// Engine stand-in: Transform, the object hierarchy and its spaces; RectTransform.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public enum Space { World = 0, Self = 1 }

	public class Transform : Component, IEnumerable {
		internal Vector3 localPositionValue = Vector3.zero, localScaleValue = Vector3.one;
		internal Quaternion localRotationValue = Quaternion.identity;
		internal Transform parentValue;
		internal readonly List<Transform> children = new List<Transform>();

		internal Transform() { }

		public bool hasChanged { get; set; } = true;
		void Changed() {
			hasChanged = true;
			foreach (var c in children) c.Changed();
		}

		public Vector3 localPosition { get => localPositionValue; set { localPositionValue = value; Changed(); } }
		public Quaternion localRotation { get => localRotationValue; set { localRotationValue = value; Changed(); } }
		public Vector3 localScale { get => localScaleValue; set { localScaleValue = value; Changed(); } }
		public Vector3 localEulerAngles { get => localRotationValue.eulerAngles; set => localRotation = Quaternion.Euler(value); }

		public Vector3 position {
			get => parentValue == null ? localPositionValue : parentValue.localToWorldMatrix.MultiplyPoint3x4(localPositionValue);
			set => localPosition = parentValue == null ? value : parentValue.worldToLocalMatrix.MultiplyPoint3x4(value);
		}
		public Quaternion rotation {
			get => parentValue == null ? localRotationValue : parentValue.rotation * localRotationValue;
			set => localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 lossyScale => parentValue == null ? localScaleValue : Vector3.Scale(parentValue.lossyScale, localScaleValue);

		public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
		public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
		public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

		public Matrix4x4 localToWorldMatrix {
			get {
				var local = Matrix4x4.TRS(localPositionValue, localRotationValue, localScaleValue);
				return parentValue == null ? local : parentValue.localToWorldMatrix * local;
			}
		}
		public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

		public Vector3 TransformPoint(Vector3 position) => localToWorldMatrix.MultiplyPoint3x4(position);
		public Vector3 InverseTransformPoint(Vector3 position) => worldToLocalMatrix.MultiplyPoint3x4(position);
		public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
		public Vector3 TransformDirection(float x, float y, float z) => TransformDirection(new Vector3(x, y, z));
		public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;
		public Vector3 TransformVector(Vector3 vector) => localToWorldMatrix.MultiplyVector(vector);
		public Vector3 InverseTransformVector(Vector3 vector) => worldToLocalMatrix.MultiplyVector(vector);

		public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
		public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
		public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
			Vector3 dir = worldPosition - position;
			if (dir != Vector3.zero) rotation = Quaternion.LookRotation(dir, worldUp);
		}

		public void Rotate(Vector3 eulers, Space relativeTo) {
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRotation = localRotationValue * q;
			else rotation = q * rotation;
		}
		public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
		public void Rotate(Vector3 axis, float angle, Space relativeTo) {
			if (relativeTo == Space.Self) localRotation = localRotationValue * Quaternion.AngleAxis(angle, axis);
			else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}
		public void RotateAround(Vector3 point, Vector3 axis, float angle) {
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public void Translate(Vector3 translation) => Translate(translation, Space.Self);
		public void Translate(Vector3 translation, Space relativeTo) =>
			position += relativeTo == Space.World ? translation : TransformDirection(translation);

		public Transform parent { get => parentValue; set => SetParent(value, true); }
		public void SetParent(Transform parent) => SetParent(parent, true);
		public void SetParent(Transform parent, bool worldPositionStays) {
			if (parent == parentValue) return;
			for (Transform p = parent; p != null; p = p.parentValue) if (p == this) return;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			DetachFromParent();
			if (parent != null) {
				parentValue = parent;
				parent.children.Add(this);
			}
			if (worldPositionStays) {
				rotation = rot;
				position = pos;
				if (parent != null) {
					Vector3 ps = parent.lossyScale;
					localScale = new Vector3(ps.x != 0 ? scale.x / ps.x : 0, ps.y != 0 ? scale.y / ps.y : 0, ps.z != 0 ? scale.z / ps.z : 0);
				} else localScale = scale;
			}
			Changed();
			gameObject.RefreshTree();
		}
		internal void DetachFromParent() {
			if (parentValue != null) parentValue.children.Remove(this);
			parentValue = null;
		}
		public void DetachChildren() {
			foreach (var c in children.ToArray()) c.SetParent(null);
		}

		public Transform root {
			get {
				Transform t = this;
				while (t.parentValue != null) t = t.parentValue;
				return t;
			}
		}
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public bool IsChildOf(Transform parent) {
			for (Transform t = this; t != null; t = t.parentValue) if (t == parent) return true;
			return false;
		}
		public Transform Find(string name) {
			Transform t = this;
			foreach (var part in name.Split('/')) {
				Transform found = null;
				foreach (var c in t.children) if (c.name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}
		public Transform FindChild(string name) => Find(name);
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
	}

	public sealed class RectTransform : Transform {
		/// <summary>
		/// In this stub the rect is built from sizeDelta and pivot alone, with no anchors, unlike
		/// Unity, where the rect also depends on the anchors and the parent's size.
		/// </summary>
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
	}
}
