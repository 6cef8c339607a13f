// Engine stand-in: the enums of rendering, textures, text and lights, with Unity's values.
namespace UnityEngine {
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum TextAlignment { Left, Center, Right }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGBAHalf = 17 }
	public enum RenderTextureFormat { ARGB32 = 0, ARGBHalf = 2, Default = 7, ARGB2101010 = 8, ARGBFloat = 11 }
	public enum RenderTextureReadWrite { Default, Linear, sRGB }
	public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
	[System.Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
	public enum ColorSpace { Uninitialized = -1, Gamma = 0, Linear = 1 }
	public enum AnisotropicFiltering { Disable, Enable, ForceEnable }
	public enum LightShadows { None, Hard, Soft }
	public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }
	public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
	public enum NPOTSupport { None, Restricted, Full }
}

namespace UnityEngine.Rendering {
	public enum CameraEvent { BeforeDepthTexture, AfterDepthTexture, BeforeDepthNormalsTexture, AfterDepthNormalsTexture, BeforeGBuffer, AfterGBuffer }
	public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
	public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4 }
}
