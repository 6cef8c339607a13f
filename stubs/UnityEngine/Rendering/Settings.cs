// Engine stand-in: Screen, Resolution, Cursor, QualitySettings, RenderSettings and SystemInfo, holding the settings of a Windows PC.
namespace UnityEngine {
	public struct Resolution {
		public int width;
		public int height;
		public int refreshRate;
	}

	public static class Screen {
		static readonly Resolution[] modes = {
			new Resolution { width = 1280, height = 720, refreshRate = 60 },
			new Resolution { width = 1600, height = 900, refreshRate = 60 },
			new Resolution { width = 1920, height = 1080, refreshRate = 60 },
		};

		public static int width { get; private set; }
		public static int height { get; private set; }
		public static bool fullScreen { get; set; }
		public static float dpi { get { return 96f; } }
		public static Resolution[] resolutions { get { return (Resolution[])modes.Clone(); } }
		public static Resolution currentResolution { get { return modes[modes.Length - 1]; } }

		static Screen() {
			Defaults();
			Host.Resetting += Defaults;
		}

		static void Defaults() {
			width = 1920;
			height = 1080;
			fullScreen = true;
		}

		/// <summary>
		/// preferredRefreshRate is ignored here, and only width, height and fullScreen change,
		/// whereas Unity applies the refresh rate when the display supports it.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) {
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}

	public enum CursorLockMode { None, Locked, Confined }

	public static class Cursor {
		public static CursorLockMode lockState;
		public static bool visible = true;

		static Cursor() { Host.Resetting += () => { lockState = CursorLockMode.None; visible = true; }; }
	}

	public static class QualitySettings {
		/// <summary>
		/// Always Linear here, whereas Unity follows the project's color space setting.
		/// </summary>
		public static ColorSpace activeColorSpace { get { return ColorSpace.Linear; } }
		public static AnisotropicFiltering anisotropicFiltering;
		public static int masterTextureLimit;
		public static float shadowDistance;
		public static int vSyncCount;

		static QualitySettings() {
			Defaults();
			Host.Resetting += Defaults;
		}

		static void Defaults() {
			anisotropicFiltering = AnisotropicFiltering.Enable;
			masterTextureLimit = 0;
			shadowDistance = 150f;
			vSyncCount = 1;
		}
	}

	public static class RenderSettings {
		public static bool fog;
		public static Color fogColor;
		public static float fogDensity;
		public static Material skybox;

		static RenderSettings() {
			Defaults();
			Host.Resetting += Defaults;
		}

		static void Defaults() {
			fog = false;
			fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
			fogDensity = 0.01f;
			skybox = null;
		}
	}

	public static class SystemInfo {
		/// <summary>
		/// Each value is fixed except processorCount, which comes from the .NET runtime, whereas
		/// Unity reports the real operating system, processor and graphics hardware.
		/// </summary>
		public static string operatingSystem { get { return "Windows 10  (10.0.0) 64bit"; } }
		public static string processorType { get { return "Stand-in CPU"; } }
		public static int processorCount { get { return System.Environment.ProcessorCount; } }
		public static int systemMemorySize { get { return 16384; } }
		public static int graphicsDeviceID { get { return 0; } }
		public static string graphicsDeviceName { get { return "Stand-in GPU"; } }
		public static Rendering.GraphicsDeviceType graphicsDeviceType { get { return Rendering.GraphicsDeviceType.Direct3D11; } }
		public static string graphicsDeviceVendor { get { return "Stand-in"; } }
		public static int graphicsDeviceVendorID { get { return 0; } }
		public static string graphicsDeviceVersion { get { return "Direct3D 11.0 [level 11.0]"; } }
		public static int graphicsMemorySize { get { return 4096; } }
		public static bool graphicsMultiThreaded { get { return true; } }
		public static int graphicsShaderLevel { get { return 50; } }
		public static NPOTSupport npotSupport { get { return NPOTSupport.Full; } }
		public static int supportedRenderTargetCount { get { return 8; } }
		public static bool supportsComputeShaders { get { return true; } }
		public static bool supportsInstancing { get { return true; } }
		public static bool supportsSparseTextures { get { return false; } }
	}
}
