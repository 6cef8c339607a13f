// Stand-in of Ultimate Rope Editor: the rope holds its nodes, link lengths and extension; no physics links are built.
using System.Collections.Generic;
using UnityEngine;

public class UltimateRope : MonoBehaviour {
	public enum ERopeExtensionMode { CoilRotationIncrement, LinearExtensionIncrement }

	[System.Serializable]
	public class RopeNode {
		public GameObject[] segmentLinks = new GameObject[0];
	}

	public List<RopeNode> RopeNodes = new List<RopeNode>();
	public float[] LinkLengths = new float[0];
	public float m_fCurrentExtension;

	public void ExtendRope(ERopeExtensionMode eRopeExtensionMode, float fIncrement) {
		m_fCurrentExtension += fIncrement;
	}
}
