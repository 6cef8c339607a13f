// Stand-in of the Tobii EyeTracking SDK: no eye tracker is present, so no gaze is tracked and gaze points are invalid.
using UnityEngine;

namespace Tobii.EyeTracking {
	public enum GazeTrackingStatus { Unknown, NotSupported, GazeNotTracked, GazeTracked }

	public enum SortAxis { X, Y }

	public enum PointValueMode { Raw, Mean, Median }

	public struct GazeTracking {
		public GazeTrackingStatus Status;

		public bool IsTrackingEyeGaze {
			get { return Status == GazeTrackingStatus.GazeTracked; }
		}
	}

	public struct GazePoint {
		public Vector2 Screen;
		public bool IsValid;
	}

	public static class EyeTracking {
		public static void Initialize() { }

		public static GazePoint GetGazePoint() {
			return new GazePoint();
		}

		public static GazeTracking GetGazeTrackingStatus() {
			return new GazeTracking { Status = GazeTrackingStatus.GazeNotTracked };
		}
	}
}
