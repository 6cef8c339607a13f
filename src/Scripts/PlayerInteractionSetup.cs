/*
 * Gives each configured object a PlayerInteraction that reports back to this object with the
 * entry's message, then optionally adds a sphere, mesh or convex mesh collider to it.
 */
using UnityEngine;

public class PlayerInteractionSetup : MonoBehaviour
{
	public InteractionSetup[] interactionSetup;
	
	void Start ()
	{
		if(interactionSetup != null)
		{
			foreach(InteractionSetup st in interactionSetup)
			{
				PlayerInteraction pInter;
					
				if(st.go != null)
				{
					pInter = st.go.AddComponent<PlayerInteraction>();
					// The callback target is this component's own object, so every entry reports
					// to the same receiver.
					pInter.SetupSingleCallback(gameObject, st.message);
				}
				
				switch(st.collider)
				{
					case ColliderSetup.None:
						break;
					case ColliderSetup.Sphere:
						SphereCollider col = st.go.AddComponent<SphereCollider>();
						// Scales the radius the new collider starts with; e.g. 0.5 with scale 2
						// gives 1.
						col.radius = col.radius * st.sphereColliderScale;
						break;
					case ColliderSetup.Mesh:
						st.go.AddComponent<MeshCollider>();
						break;
					case ColliderSetup.MeshConvex:
						MeshCollider meshCol = st.go.AddComponent<MeshCollider>();
						meshCol.convex = true;
						break;
				}
			}
		}
	}

	[System.Serializable]
	public class InteractionSetup
	{
		public GameObject go;
		public ColliderSetup collider;
		/// <summary>
		/// 1 leaves the sphere radius unchanged.
		/// </summary>
		public float sphereColliderScale = 1f;
		public string message = "PlayerInteraction";
	}
	
	public enum ColliderSetup
	{
		None,
		Sphere,
		Mesh,
		MeshConvex, //much faster colliders.
	}
}
