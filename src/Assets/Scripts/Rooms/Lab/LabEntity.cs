/*
 * Spins the object and advances its material's _MyTime after it is hit. Each collision raises the
 * target speed by 1, capped at maxSpeed. FixedUpdate ramps the speed up toward the target and then
 * lets it decay back to zero.
 */
using UnityEngine;

[RequireComponent (typeof(MeshRenderer))]
public class LabEntity : MonoBehaviour
{
	private Material material;
	private float animationSpeed;
	private float animationSpeedTarget;
	
	public float speedIncrease = 0.1f;
	public float speedDecrease = 0.25f;
	public float maxSpeed = 1f;
	public float rotationSpeed = 1f;
	public float materialAnimationSpeed = 0.1f;
	public Vector3 timeMultiplier = Vector3.one;
	
	/// <summary>
	/// The material is fetched on first visibility, so _MyTime does not advance until the object
	/// has been rendered once.
	/// </summary>
	void OnBecameVisible ()
	{
		if (material == null) {
			MeshRenderer mr = GetComponent<MeshRenderer> ();
			material = mr.material;
		}
	}
	
	void OnCollisionEnter (Collision collision)
	{
		animationSpeedTarget++;
		animationSpeedTarget = Mathf.Clamp (animationSpeedTarget, 0f, maxSpeed);
	}
	
	void FixedUpdate ()
	{
		if (animationSpeed < animationSpeedTarget) {
			animationSpeed += speedIncrease;
			// Overshooting the target resets it to 0 so the speed then decays. E.g. with target 1
			// and speedIncrease 0.1, speed passes 1 after about ten steps, then falls by 0.25 per
			// step.
			if (animationSpeed > animationSpeedTarget) {
				animationSpeedTarget = 0f;
			}
		} else {
			animationSpeed -= speedDecrease;
			animationSpeed = Mathf.Max (animationSpeed, 0f);
		}
		
		if (animationSpeed <= 0f)
			return;
		
		animationSpeed = Mathf.Clamp (animationSpeed, 0f, maxSpeed);
		Vector3 tiltAroundZ = new Vector3 (360f * Mathf.Sin (Time.time * timeMultiplier.x), 360f * Mathf.Sin (Time.time * timeMultiplier.y), 360f * Mathf.Sin (Time.time * timeMultiplier.z));
		// The angle per step is speed to the fourth power times rotationSpeed, e.g. speed 0.5
		// turns 0.0625 degrees.
		transform.Rotate (tiltAroundZ, (Mathf.Pow (animationSpeed, 4f) * rotationSpeed), Space.World);
		
		if (material != null) {
			float time = material.GetFloat ("_MyTime");
			time += animationSpeed * materialAnimationSpeed;
			material.SetFloat ("_MyTime", time);
		}
	}
}
