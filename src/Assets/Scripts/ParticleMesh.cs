/*
 * Holds per-particle arrays (a position with a w value, a normal, a color and a 4×4 rotation) and
 * copies each non-null array into a ComputeBuffer. CreateBuffers releases any buffer it replaces,
 * and ReleaseBuffers frees them all and clears the references. The binary format is a string
 * header, a byte and the count, followed by optional chunks. Each chunk is a one-letter tag
 * followed by count elements of floats. ReadFromStream reads chunks until the stream ends or one
 * fails.
 */
using UnityEngine;
using System.IO;


public class ParticleMesh
{
	public Vector4[] particles;
	public Vector3[] normals;
	public Color[] colors;
	public Matrix4x4[] rotation;

	public ComputeBuffer bufferPoints;
	public ComputeBuffer bufferNormals;
	public ComputeBuffer bufferColors;
	public ComputeBuffer bufferRotation;

	/// <summary>
	/// The count comes from particles alone; WriteToStream writes every other array with this
	/// count, so those arrays must be at least this long.
	/// </summary>
	public int particleCount => particles != null ? particles.Length : 0;

	/// <summary>
	/// Every point is set to origo with w of 0. Only the points buffer is created, since the other
	/// arrays stay null.
	/// </summary>
	public static ParticleMesh CreateEmptyParticles(int count, Vector3 origo)
	{
		var mesh = new ParticleMesh();
		mesh.particles = new Vector4[count];

		for(var i=0; i<count; i++)
		{
			mesh.particles[i] = origo;
		}

		mesh.CreateBuffers();

		return mesh;

	}

	public void CreateBuffers()
	{
		if(particles != null)
		{
			if(bufferPoints != null)
			{
				bufferPoints.Release();
			}

			// Strides are 16 bytes for Vector4 and Color, 12 for Vector3 and 64 for a matrix; they
			// must match the element layout the shaders read.
			bufferPoints = new ComputeBuffer(particles.Length, sizeof(float) * 4);
			bufferPoints.SetData(particles);	
		}

		if(normals != null)
		{
			if(bufferNormals != null)
			{
				bufferNormals.Release();
			}

			bufferNormals = new ComputeBuffer(normals.Length, sizeof(float) * 3);
			bufferNormals.SetData(normals);
		}

		if(colors != null)
		{
			if(bufferColors != null)
			{
				bufferColors.Release();
			}

			bufferColors = new ComputeBuffer(colors.Length, sizeof(float) * 4);
			bufferColors.SetData(colors);	
		}

		if(rotation != null)
		{
			if(bufferRotation != null)
			{
				bufferRotation.Release();
			}

			bufferRotation = new ComputeBuffer(rotation.Length, sizeof(float) * 4 * 4);
			bufferRotation.SetData(rotation);
		}
	}

	public void ReleaseBuffers()
	{
		if(bufferPoints != null)
		{
			bufferPoints.Release();
		}
		
		if(bufferNormals != null)
		{
			bufferNormals.Release();
		}
		
		if(bufferColors != null)
		{
			bufferColors.Release();
		}
		
		if(bufferRotation != null)
		{
			bufferRotation.Release();
		}


		// Cleared so that a later CreateBuffers or ReleaseBuffers does not release the same buffer
		// again.
		bufferPoints = null;
		bufferNormals = null;
		bufferColors = null;
		bufferRotation = null;
	}

	public void UpdateParticleBuffer()
	{
		// Re-uploads only positions into the existing buffer, so particles must keep the length
		// the buffer was created with.
		if(bufferPoints != null && particles != null)
		{
			bufferPoints.SetData(particles);	
		}
	}

	public void WriteToStream(BinaryWriter writer)
	{
		// Simple header
		writer.Write("ptree");
		writer.Write((byte)0);
		writer.Write(particleCount);

		// Points
		if(particles != null)
		{
			writer.Write("p");

			for(var i=0; i<particleCount; i++)
			{
				var v = particles[i];
				writer.Write(v.x);
				writer.Write(v.y);
				writer.Write(v.z);
				writer.Write(v.w);
			}
		}

		// Normals
		if(normals != null)
		{
			writer.Write("n");

			for(var i=0; i<particleCount; i++)
			{
				var v = normals[i];
				writer.Write(v.x);
				writer.Write(v.y);
				writer.Write(v.z);
			}
		}

		// Colors
		if(colors != null)
		{
			writer.Write("c");

			for(var i=0; i<particleCount; i++)
			{
				var v = colors[i];
				writer.Write(v.r);
				writer.Write(v.g);
				writer.Write(v.b);
				writer.Write(v.a);
			}
		}

		// Rotation
		if(rotation != null)
		{
			// Matrix elements are written row by row (m00 to m33), the same order ReadChunk reads
			// them.
			writer.Write("r");

			for(var i=0; i<particleCount; i++)
			{
				var v = rotation[i];

				writer.Write(v.m00);
				writer.Write(v.m01);
				writer.Write(v.m02);
				writer.Write(v.m03);

				writer.Write(v.m10);
				writer.Write(v.m11);
				writer.Write(v.m12);
				writer.Write(v.m13);
				
				writer.Write(v.m20);
				writer.Write(v.m21);
				writer.Write(v.m22);
				writer.Write(v.m23);
				
				writer.Write(v.m30);
				writer.Write(v.m31);
				writer.Write(v.m32);
				writer.Write(v.m33);
			}
		}

		writer.Flush();
	}

	public void ReadFromStream(BinaryReader reader)
	{
		// Simple header
		reader.ReadString();
		reader.ReadByte();
		
		var count = reader.ReadInt32();
		
		// Stops at the end of the stream or at the first chunk that fails to read.
		while(reader.PeekChar() != -1)
		{
			if(!ReadChunk(reader, count))
			{
				break;
			}
		}
	}

	private bool ReadChunk(BinaryReader reader, int count)
	{
		try
		{
			// An unrecognised tag consumes only the tag itself and still returns true.
			var id = reader.ReadString();

			// Points
			if(id.Equals("p"))
			{
				// Each chunk is read with the count from the header, so it must contain exactly
				// that many elements.
				particles = new Vector4[count];
				for(var i=0; i<count; i++)
				{
					particles[i] = new Vector4(
					                         	reader.ReadSingle(), 
												reader.ReadSingle(), 
												reader.ReadSingle(), 
												reader.ReadSingle()
					                         );
				}
			}
			
			// Normals
			else if(id.Equals("n"))
			{	
				normals = new Vector3[count];

				for(var i=0; i<count; i++)
				{
					normals[i] = new Vector3(
		                                 		reader.ReadSingle(), 
		                                 		reader.ReadSingle(), 
		                                 		reader.ReadSingle()
		                         				);
				}
			}
			
			// Colors
			else if(id.Equals("c"))
			{	
				colors = new Color[count];

				for(var i=0; i<count; i++)
				{
					colors[i] = new Color(
		                                 		reader.ReadSingle(), 
		                                 		reader.ReadSingle(), 
		                                 		reader.ReadSingle(),
		                                 		reader.ReadSingle()
		                         				);
				}
			}
			
			// Rotation
			else if(id.Equals("r"))
			{
				rotation = new Matrix4x4[count];

				for(var i=0; i<count; i++)
				{
					Matrix4x4 m = new Matrix4x4();
					
					m.m00 = reader.ReadSingle();
					m.m01 = reader.ReadSingle();
					m.m02 = reader.ReadSingle();
					m.m03 = reader.ReadSingle();

					m.m10 = reader.ReadSingle();
					m.m11 = reader.ReadSingle();
					m.m12 = reader.ReadSingle();
					m.m13 = reader.ReadSingle();

					m.m20 = reader.ReadSingle();
					m.m21 = reader.ReadSingle();
					m.m22 = reader.ReadSingle();
					m.m23 = reader.ReadSingle();

					m.m30 = reader.ReadSingle();
					m.m31 = reader.ReadSingle();
					m.m32 = reader.ReadSingle();
					m.m33 = reader.ReadSingle();

					rotation[i] = m;
				}

				
			}

			
			return true;
		}

		catch(System.Exception e)
		{
			// Logs the failure and returns false; arrays filled by earlier chunks are kept.
			Debug.Log("Failed to deserialize particles\n" + e);
		}
		return false;
	}
}
