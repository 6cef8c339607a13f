// Stand-in of Mantis LOD Editor: ProgressiveMeshRuntime holds its maximum LOD level.
using UnityEngine;

namespace MantisLODEditor {
	public class ProgressiveMeshRuntime : MonoBehaviour {
		public int maxLod;
	}
}
