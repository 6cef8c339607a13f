/*
 * Makes a light flicker: its intensity follows Perlin noise over time, and its position jitters
 * inside a box around where it started.
 */
using UnityEngine;

public class FireLight : MonoBehaviour {
	public float minIntensity = 2;
	public float maxIntensity = 4;
	public float speed = 7;
	public float maxMovementInX = 0.1f;
	public float maxMovementInY = 0.1f;
	public float maxMovementInZ = 0.1f;

	private Vector3 startingPosition;
	private float random;

	// Use this for initialization
	void Start () {
		startingPosition = transform.position;
		// Picks a random row of the noise, so each light flickers on its own pattern.
		random = Random.Range (0f, 65535f);
	}
	
	// Update is called once per frame
	void Update () {
		float perlinNoise = Mathf.PerlinNoise(random, Time.time * speed);
		GetComponent<Light>().intensity = Mathf.Lerp(minIntensity, maxIntensity, perlinNoise);

		float xz = Random.Range(-maxMovementInX, maxMovementInX);
		float cy = Random.Range(-maxMovementInY, maxMovementInY);
		float zw = Random.Range(-maxMovementInZ, maxMovementInZ);
		Vector3 newPosition = startingPosition + new Vector3(xz, cy, zw);
		// The noise value decides how far the light moves toward this frame's random point, so the
		// brightest moments also move the most.
		transform.position = Vector3.Lerp (transform.position, newPosition, perlinNoise);
	}
}
