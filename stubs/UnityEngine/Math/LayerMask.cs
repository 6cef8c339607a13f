// Engine stand-in: LayerMask, a bit mask of layers, and the table of layer names (Unity's built-in ones and the game's own).
using System;

namespace UnityEngine {
	[Serializable]
	public struct LayerMask {
		int m_Mask;

		static readonly string[] s_Names = new string[32];

		static LayerMask() {
			// In this stub the layer names are a fixed table, unlike Unity, which reads them from
			// the project's tag and layer settings.
			string[] names = {
				"Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
				"Player", "ObjectInHands", "Collectable", "InteractiveObject", "Trigger", "PlayerOnlyCollision", "TeleportBlocker", "TeleportSurface",
				"TeleportOnlySurface", "Outdoor", "Terrain", "MoveThrough", "DefaultOnlyCollision", "OnlyCollectableCollision", "Default (No Sun)", "Solo Render",
				"Terminal", "BookText", "VRUI"
			};
			Array.Copy(names, s_Names, names.Length);
		}

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) {
			LayerMask m;
			m.m_Mask = intVal;
			return m;
		}

		public static int NameToLayer(string layerName) { return Array.IndexOf(s_Names, layerName); }
		public static string LayerToName(int layer) { return layer >= 0 && layer < 32 ? s_Names[layer] ?? "" : ""; }
		public static int GetMask(params string[] layerNames) {
			int mask = 0;
			foreach (string name in layerNames) {
				int layer = NameToLayer(name);
				if (layer != -1) mask |= 1 << layer;
			}
			return mask;
		}
	}
}
