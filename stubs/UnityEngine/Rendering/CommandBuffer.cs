// Engine stand-in: UnityEngine.Rendering.CommandBuffer, recording the names of the commands given to it.
using System.Collections.Generic;

namespace UnityEngine.Rendering {
	public class CommandBuffer : System.IDisposable {
		public string name = "";
		internal readonly List<string> commands = new List<string>();

		public void DrawProcedural(Matrix4x4 matrix, Material material, int shaderPass, MeshTopology topology, int vertexCount) { commands.Add("DrawProcedural"); }
		public void Clear() { commands.Clear(); }
		public void Release() { commands.Clear(); }
		public void Dispose() { Release(); }
	}
}
