// Engine stand-in: joints, which hold their settings; a hinge reports its angle from the bodies' rotations.
namespace UnityEngine {
	public struct JointLimits {
		public float min { get; set; }
		public float max { get; set; }
	}

	public struct JointSpring {
		public float targetPosition;
	}

	public class Joint : Component {
		Rigidbody connected;
		internal bool restTaken;

		public Rigidbody connectedBody {
			get => connected;
			set { connected = value; restTaken = false; }
		}

		public Vector3 anchor { get; set; }
		public Vector3 axis { get; set; } = Vector3.right;
		public bool autoConfigureConnectedAnchor { get; set; } = true;
	}

	public class FixedJoint : Joint { }

	public class HingeJoint : Joint {
		Quaternion rest;

		public JointLimits limits { get; set; }
		public JointSpring spring { get; set; }

		// Degrees about the axis that the body turned, relative to its connected body (or the world), since the joint was first measured.
		public float angle {
			get {
				if (!restTaken) {
					rest = Relative();
					restTaken = true;
				}
				Quaternion q = Quaternion.Inverse(rest) * Relative();
				Vector3 a = axis.normalized;
				float s = q.x * a.x + q.y * a.y + q.z * a.z;
				float deg = 2f * (float)System.Math.Atan2(s, q.w) * (180f / (float)System.Math.PI);
				if (deg > 180f)
					deg -= 360f;
				else if (deg < -180f)
					deg += 360f;
				return deg;
			}
		}

		Quaternion Relative() {
			Rigidbody other = connectedBody;
			return other != null ? Quaternion.Inverse(other.transform.rotation) * transform.rotation : transform.rotation;
		}
	}
}
