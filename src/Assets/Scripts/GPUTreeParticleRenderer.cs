/*
 * Supplies a GPUParticleRenderer with leaf particles, either loaded from a deflate-compressed
 * TextAsset or scattered procedurally. Start runs the base Start and then GenerateParticlesAsync.
 * That coroutine decompresses and parses the data on a thread-pool thread, polls once per frame
 * until the work is done, then creates the compute buffers and binds them on the main thread. When
 * there is no data and no existing mesh, RandomizeParticles places particleAmount leaves instead.
 * particlesReady is false while either path builds and becomes true once the buffers are bound.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading; 
using Ionic.Zlib;

[ExecuteInEditMode]
public class GPUTreeParticleRenderer : GPUParticleRenderer
{
    public float floorYLimit;
    public bool fallenLeaves;

    public TextAsset data;
    /// <summary>
    /// Read through ParticlesReady; it is false while particles are being built.
    /// </summary>
    private bool particlesReady = false;

    /// <summary>
    /// Sizes of the two boxes centred on the transform that RandomizeParticles casts rays against;
    /// tempBounds is also the footprint kept clear of fallen leaves.
    /// </summary>
    public Vector3 tempBounds = new Vector3(30, 10, 10);
    public Vector3 tempBounds2 = new Vector3(5, 15, 15);
    public float roofYLimit = 20;
    public float sphereCoordPow = 1;
    public float bounds1YMult = 1;
    public Color color1 = Color.white;
    public Color color2 = Color.white;
    public float scaleMin = 1;
    public float scaleMax = 1;
    public float scaleLerpPow = 1;

    public void Start()
    {
        // In edit mode the assigned material is used directly, so the buffers bound later are set
        // on that material.
        if(Application.isPlaying)
        {
            material = Object.Instantiate(material);
        }
		base.Start();
        StartCoroutine(GenerateParticlesAsync());
    }

    public bool ParticlesReady()
    {
        return particlesReady;
    }

    public IEnumerator GenerateParticlesAsync()
    {
        // load 
        if(data != null)
        {
            particlesReady = false;

            // An existing ParticleMesh is reused, but its GPU buffers are released first because
            // ReadFromStream replaces the arrays they were built from.
            if(particleMesh == null)
            {
                particleMesh = new ParticleMesh();
            }
            else
            {
                particleMesh.ReleaseBuffers();
            }

            // Fist unzip, and convert to data on thread
            byte[] rawData = data.bytes;
            // Set by the worker thread and polled by the coroutine once per frame.
            bool done = false;
            ThreadPool.QueueUserWorkItem((o) => {  
                byte[] uncpressedData = DeflateStream.UncompressBuffer(rawData);
                // Only the arrays are filled off the main thread; buffer creation and material
                // binding wait until done is true.
                particleMesh.ReadFromStream(new BinaryReader(new MemoryStream(uncpressedData)));
                done = true;
            });

            // Wait for it to finnish
            while(!done)
            {
                yield return null;
            }

            // Recreate buffers on the main thread
            particleMesh.CreateBuffers();

            // Pass to shaders
            SetMaterialBuffers();
            particlesReady = true;
        }
        else if (particleMesh == null)
        {
            // Randomizes only when there is neither data nor an existing mesh, so an existing mesh
            // is kept.
            RandomizeParticles();
        }


        yield break;
    }

    /// <summary>
    /// Builds particleAmount leaves, each allowed several placement attempts. An accepted leaf
    /// stores its position with the type in w, a rotation matrix, a normal flattened to one
    /// horizontal axis, and a color whose alpha carries a scale. A leaf that is never accepted gets
    /// a fully transparent color.
    /// </summary>
    public void RandomizeParticles()
    {
        particlesReady = false;

        particleMesh = new ParticleMesh();

        Bounds bounds1 = new Bounds();
        bounds1.SetMinMax(base.transform.position + -0.5f * tempBounds, base.transform.position + 0.5f * tempBounds);
        Bounds bounds2 = new Bounds();
        bounds2.SetMinMax(base.transform.position + -0.5f * tempBounds2, base.transform.position + 0.5f * tempBounds2);

        particleMesh.particles = new Vector4[particleAmount];
        particleMesh.normals = new Vector3[particleAmount];
        particleMesh.rotation = new Matrix4x4[particleAmount];
        particleMesh.colors = new Color[particleAmount];

        for (int i = 0; i < particleAmount; i++)
        {
            float size = 1f;
            // The type is 8 × a random value, truncated, with 4 folded into 3 and 6 into 5, so 3
            // and 5 come up twice as often. The attempt loop always picks it again.
            int type = (int)(8f * Random.value);

            if(type == 4)
            {
                type--;
            }
            if(type == 6)
            {
                type--;
            }

            Vector3 normal = Vector3.zero;
            Quaternion rotation = Quaternion.Euler(-20+40 * Random.value, 360f * Random.value, -20+40 * Random.value);
            Color color = Color.white;
            Vector3 pos = new Vector3();
            // Drawn once per particle, so every attempt for that leaf uses the same branch: about
            // 65% use bounds1 and the rest use bounds2.
            float lbtest = Random.value;
            bool isRemoved = true;
            int num = 0;

            while (isRemoved)
            {
                // Because the check is on ++num >= 25, at most 24 attempts are made before the
                // leaf is given up.
                if (++num >= 25)
                {
                    break;
                }

                type = (int)(8f * Random.value);
                if(type == 4)
                {
                    type--;
                }
                if(type == 6)
                {
                    type--;
                }
                
                if(fallenLeaves)
                {
                    // Uniform within ±0.525·tempBounds2 on x and z; for example, tempBounds2.x of
                    // 5 gives x in [-2.625, 2.625].
                    pos.x = (-0.5f * tempBounds2.x * 1.05f) + Random.value * tempBounds2.x * 1.05f;
                    pos.y = floorYLimit;
                    pos.z = (-0.5f * tempBounds2.z * 1.05f) + Random.value * tempBounds2.z * 1.05f;

                    // Rejects points inside the tempBounds footprint, which leaves a ring of floor
                    // leaves around it.
                    if(pos.x > (-0.5f * tempBounds.x) && pos.x < (0.5f * tempBounds.x) && pos.z > (-0.5f * tempBounds.z) && pos.z < (0.5f * tempBounds.z))
                    {
                        isRemoved = true;
                    }
                    else
                    {
                        rotation = Quaternion.Euler(0f, 360f * Random.value, 0f);
                        // Applies the yaw first, then lays the leaf flat with a 90° pitch plus up
                        // to ±5° of tilt.
                        rotation = Quaternion.Euler(90f, -5f+10f * Random.value, -5f+10f * Random.value) * rotation;
                        normal = Vector3.up;
                        isRemoved = false;
                    }
                }
                else
                {
                    pos = Random.onUnitSphere;

                    float dist = 100f;
                    
                    if(lbtest < 0.65f)
                    {
                        // With sphereCoordPow 1 this just mirrors the direction vertically (y
                        // becomes -y).
                        pos.y = -Mathf.Pow(pos.y, sphereCoordPow);
                        pos = pos.normalized;

                        // When the ray from the transform hits bounds1, the direction is scaled by
                        // the reported distance, giving an offset from the transform.
                        if (bounds1.IntersectRay(new Ray(transform.position, pos), out dist))
                        {
                            pos *= dist;
                            pos.y *= bounds1YMult;
                            isRemoved = false;

                            normal.x = pos.x;
                            normal.z = pos.z;
                            // The normal points outward horizontally, with an upward component of
                            // 10–50% of the larger horizontal magnitude.
                            normal.y = (0.1f + 0.4f * Random.value) * Mathf.Max(Mathf.Abs(normal.x), Mathf.Abs(normal.z));

                            // Built from the fractional part of the height: for y = 2.5, frac =
                            // 0.5 and s3 = 0.75.
                            float s3 = 1f - Mathf.Pow(pos.y % 1f, 2f);

                            if(Mathf.Abs(pos.x) > Mathf.Abs(pos.z))
                            {
                                float s2 = pos.x > 1 ? -1 : 1;
                                pos.x -= s2 * (-0.35f + 0.5f * s3);
                            }
                            else
                            {
                                float s2 = pos.z > 1 ? -1 : 1;
                                pos.z -= s2 * (-0.35f + 0.5f * s3);
                            }

                            color *= 0.5f + 0.5f * s3;

                            // Drops points where both |x| and |z| exceed 2.
                            if(Mathf.Abs(pos.x) > 2f && Mathf.Abs(pos.z) > 2f)
                            {
                                isRemoved = true;
                            }
                        }

                        // Compared in world height, which is why the transform's y is added.
                        if(transform.position.y + pos.y > roofYLimit)
                        {
                            isRemoved = true;
                        }
                    }
                    else
                    {
                        if (bounds2.IntersectRay(new Ray(transform.position, pos), out dist))
                        {
                            pos *= dist;
                            if(pos.y >= floorYLimit)
                            {
                                // Points at or above floorYLimit are reflected to
                                // 0.5·tempBounds2.y − y; with the default height of 15, a hit at y
                                // 6 moves to 1.5.
                                pos.y = 0.5f * tempBounds2.y - pos.y;

                            }
                            isRemoved = false;
                            // The checks that follow reject points in several regions: x in (-2.5,
                            // 2.5) with z > 4.5; y below 0.5; both |x| and |z| above 5.5; and x >
                            // -5 with |z| < 2.5. Kept points get an inward horizontal normal.
                            if(pos.x > -2.5f && pos.x < 2.5f && pos.z > 4.5f)
                            {
                                isRemoved = true;
                            }

                            if(pos.y < 0.5f)
                            {
                                isRemoved = true;
                            }
                            else
                            {
                                normal.x = -pos.x;
                                normal.z = -pos.z;
                                if(Mathf.Abs(pos.x) > 5.5f && Mathf.Abs(pos.z) > 5.5f)
                                {
                                    isRemoved = true;
                                }
                                if(pos.x > -5f && Mathf.Abs(pos.z) < 2.5f)
                                {
                                    isRemoved = true;
                                }
                            }
                        }
                    }

                    // In both non-floor branches, any point below the transform's height is
                    // rejected.
                    if(pos.y < 0)
                    {
                        isRemoved = true;
                    }
                }
            }

            // Remove leaf
            if(isRemoved)
            {
                // A rejected leaf keeps the array defaults for position, normal and rotation; only
                // its color is set, to fully transparent.
                particleMesh.colors[i] = new Color(0, 0, 0, 0);
            }
            else
            {
                // Adds the same random offset in [-0.05, 0.05] to all three axes.
                pos = pos + (-0.05f+Random.value*0.1f) * Vector3.one;

                particleMesh.particles[i] = new Vector4(pos.x, pos.y, pos.z, type); 

                particleMesh.rotation[i] = Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one);

                // Keeps only the dominant horizontal axis and leaves y as it is; for example, (3,
                // 0.5, 1) becomes (3, 0.5, 0) before normalizing.
                if(Mathf.Abs(normal.x) > Mathf.Abs(normal.z))
                {
                    normal.z = 0;
                }
                else
                {
                    normal.x = 0;
                }
                particleMesh.normals[i] = normal.normalized;
                
                Color finalColor = Color.Lerp(color1, color2, Random.value);
                // Alpha holds a scale between scaleMin and scaleMax; a scaleLerpPow above 1 biases
                // the scale toward scaleMin.
                finalColor.a = size * Mathf.Lerp(scaleMin, scaleMax, Mathf.Clamp01(Mathf.Pow(Random.value, scaleLerpPow)));
                
                // Setting alpha to 1 keeps the scale intact in the multiply below, while the rgb
                // carries the s3 darkening.
                color.a = 1.0f;
                
                finalColor *= color;
                particleMesh.colors[i] = finalColor;
            }
        }

        // Buffers are created only after every array is filled.
        particleMesh.CreateBuffers();
        SetMaterialBuffers();
        particlesReady = true;
    }
}
