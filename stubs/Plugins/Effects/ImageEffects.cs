// Stand-ins of the camera image effects (HBAO+, SSAO Pro, Wilberforce VAO, FxPro, Bloom, DepthOfFieldScatter, FXAA, Cinematic Effects): components holding their settings; nothing is drawn.
using UnityEngine;

public class HBAOPlus : MonoBehaviour {
	public float radius = 1f;
}

public class SSAOPro : MonoBehaviour {
	public float Radius = 0.125f;
	public float Distance = 1f;
}

public class FxPro : MonoBehaviour { }

public class Bloom : MonoBehaviour {
	public Material blurMaterial;
}

public class DepthOfFieldScatter : MonoBehaviour {
	public float maxBlurSize = 2f;
}

public class AntialiasingAsPostEffect : MonoBehaviour { }

namespace Wilberforce {
	public class VAOEffect : MonoBehaviour { }
}

namespace UnityStandardAssets.CinematicEffects {
	public class AntiAliasing : MonoBehaviour {
		[System.Serializable]
		public class TemporalSettings {
			public bool enabled;
		}

		public TemporalSettings temporal = new TemporalSettings();
	}

	public class ScreenSpaceReflection : MonoBehaviour { }
}
