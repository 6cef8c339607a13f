/*
 * Each LateUpdate, and in the editor too, this rebuilds every particle of the attached system as a
 * scrolling tunnel centred on the parent's position. The tunnel is made of numCircles rings spaced
 * along z, with numSegments particles per ring. Ring radius, twist, wobble and rotation all vary
 * with time.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(ParticleSystem))]
public class DeitiesTunnel : MonoBehaviour {
	private ParticleSystem ps;
	private ParticleSystem.Particle[] particles;
	public int numSegments = 64;
	public int numCircles = 256;
	public float radius = 5.0f;
	public float length = 128.0f;
	public float particleSize = 0.25f;
	public float wobbleRadius = 1.0f;
	public float rotation = 1.0f;
	public Material particleMaterial;
	public int radiusDivides;
	public float roundness;
	public Color color;

	void Start () {
		ps = GetComponent<ParticleSystem>();
	}
	
	void LateUpdate () {
		UpdateParticles();
	}

	void UpdateParticles()
	{
		if (numSegments * numCircles <= 0)
			return;
		// The array is reallocated only when the segment or circle count changes.
		if (particles == null || particles.Length != numSegments * numCircles)
		{
			particles = new ParticleSystem.Particle[numSegments*numCircles];
		}
		Vector3 pos2 = new Vector3();
		Vector3 cameraPos = transform.parent != null ? transform.parent.position : Vector3.zero;
		int particleCounter = 0;
		for (int i = 0; i < numCircles; i++)
		{
			float v = (float)i/(float)numCircles;
			for (int j = 0; j < numSegments; j++)
			{
				float u = (float)j / (float)numSegments;
				// The radius swings between half and the full radius, with radiusDivides lobes
				// around each ring.
				float r2 = 0.5f*radius + 0.5f*radius*Mathf.Abs(Mathf.Cos(radiusDivides * u * Mathf.PI));
				// Shifting u by a sine of ring position and time twists each ring around the axis.
				u += Mathf.Sin(v + roundness*Time.time*3.234f);
				float x = r2*Mathf.Sin(u*Mathf.PI*2.0f);
				float y = r2*Mathf.Cos(u*Mathf.PI*2.0f);
				
				// Scrolls the rings toward −z at 15.5 units per second, wraps them into [0,
				// length) and then centres them. For example, with length 128, v = 0.5 and time 2,
				// z = 64 − 31 = 33, which becomes −31.
				float z = (float)v*length-((Time.time*15.5f)%length);
				if (z < 0)
					z += length;
				z -= length*0.5f;
				float wobbleDisplaceX = wobbleRadius *Mathf.Sin(z*0.05532f+Time.time*1.75f);
				float wobbleDisplaceY = wobbleRadius *Mathf.Sin(z*0.06942f+Time.time*1.24f);
				
				pos2.x = x+wobbleDisplaceX;
				pos2.y = y+wobbleDisplaceY;
				pos2.z = z;
				
				particles[particleCounter].position = cameraPos + pos2;
				particles[particleCounter].size = particleSize;
				// The large per-index factor scatters the starting angles, and the time term
				// slowly spins each particle.
				particles[particleCounter].rotation = rotation*(particleCounter*659.234f+180.0f*Mathf.Sin(particleCounter*0.2342f+Time.time*0.234f));
				particles[particleCounter].color = color;
				particleCounter++;
			}
		}
		
		ps.maxParticles = particles.Length;
		ps.SetParticles(particles, particles.Length);
		
		if (particleMaterial != null)
			GetComponent<Renderer>().material = particleMaterial;
	}
}
