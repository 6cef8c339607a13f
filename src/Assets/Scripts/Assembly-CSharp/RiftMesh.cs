/*
 * Draws the attached mesh every frame with a material shared by all instances, fading its
 * brightness by player distance and passing inverse view-projection matrices for the camera and
 * its right stereo eye through a per-object property block.
 */
using UnityEngine;

[
RequireComponent(typeof(MeshFilter)),
ExecuteInEditMode
]
public class RiftMesh : MonoBehaviour
{
	static Material material;

	public float visibilityDistance = 5f;
	public float fadeDistance = 3f;
	
	private MeshFilter mf;
	private float brightness = 0f;
	private MaterialPropertyBlock props;

	public float GetBrightness() { return brightness; }

	void Start ()
	{
		mf = GetComponent<MeshFilter>();
		props = new MaterialPropertyBlock();
	}

	void LateUpdate()
	{
		if (material == null)
		{
			// Loaded once on the first LateUpdate of any instance; if missing, this component
			// disables itself and draws nothing.
			material = Resources.Load("Materials/Rift Mesh") as Material;
			if (material == null)
			{
				Debug.LogError("Unable to load RiftMesh material (Materials/Rift Mesh). Rift mesh disabled.");
				enabled = false;
				return;
			}
		}

		brightness = 0f;

		if(Player.instance == null){
			// Without a player, as in edit mode, the mesh shows at full brightness.
			brightness = 1f;
		}else{

			float dist = Vector3.Distance(Player.instance.transform.position, transform.position);

			if(dist < visibilityDistance){
				// With visibilityDistance 5 and fadeDistance 3: dist 1 gives 1, dist 3.5 gives
				// (5-3.5)/3 = 0.5, dist 5 or more stays 0.
				brightness = dist < visibilityDistance-fadeDistance ? 1f : (visibilityDistance-dist)/fadeDistance;
			}
		}

		Camera c = Camera.current != null ? Camera.current : Camera.main;
		if (c != null)
		{
			Matrix4x4 v = c.worldToCameraMatrix;
			Matrix4x4 p = c.projectionMatrix;

			Matrix4x4 vp = p * v;

			Matrix4x4 vpInv = vp.inverse;

			props.SetMatrix("_VP_INV", vpInv);
			props.SetFloat("_Brightness", brightness);

			Matrix4x4 vpInvR = (c.GetStereoProjectionMatrix(Camera.StereoscopicEye.Right)*c.worldToCameraMatrix).inverse;
			props.SetMatrix("_VP_INV_R", vpInvR);
		}

		Graphics.DrawMesh(mf.sharedMesh, transform.localToWorldMatrix, material, 0, null, 0, props);

	}
}
