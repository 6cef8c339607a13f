// Stand-in of Fluidity (GPU fluids): volumes, simulations, effectors and the controller hold their settings; nothing is simulated or drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Fluidity.Auxilliary {
	public class Singleton<T> : MonoBehaviour where T : MonoBehaviour {
		static T current;

		public static T instance {
			get {
				if (current == null) current = FindObjectOfType<T>();
				return current;
			}
		}
	}
}

namespace Fluidity {
	public class Controller : Auxilliary.Singleton<Controller> {
		public enum QualitySettings { Low, Medium, High }

		public static QualitySettings GlobalRenderQuality = QualitySettings.Medium;
		public static List<Fluidity.Physics.Simulation> Simulations = new List<Fluidity.Physics.Simulation>();

		// The scene's simulations (set in the inspector), the ones its volumes reach from its Awake on.
		public List<Fluidity.Physics.Simulation> simulations = new List<Fluidity.Physics.Simulation>();

		void Awake() {
			Simulations = simulations;
		}
	}
}

namespace Fluidity.Physics {
	public class Simulation {
		public string name;
		public bool emitFluid;
		public float emitterForce;
		public bool isHighQuality = true;

		public static int NameToIndex(string name) {
			return Controller.Simulations.FindIndex(s => s.name == name);
		}
	}
}

namespace Fluidity.Volume {
	public class FluidVolume : MonoBehaviour {
		public int SimulationIndex = -1;
		public float OpacityModifier = 1f;
		public bool IsTranslatingFixedGrid;

		public Fluidity.Physics.Simulation Simulation {
			get { return SimulationIndex >= 0 && SimulationIndex < Controller.Simulations.Count ? Controller.Simulations[SimulationIndex] : null; }
		}
	}
}

namespace Fluidity.Tools {
	public class Effector : MonoBehaviour {
		public float Power;
	}
}

namespace Fluidity.Simulation {
	// Marks the namespace the game's files name in a using directive.
	static class NamespaceMarker { }
}
