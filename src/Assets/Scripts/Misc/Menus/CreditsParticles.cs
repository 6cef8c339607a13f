/*
 * Drives a GPU particle cloud whose positions are held in a square floating-point render texture,
 * with one texel per particle. Start builds the materials, then the textures, then the meshes; the
 * meshes must come after the textures because their shared material binds the copy texture. Each
 * frame, the simulation shader reads the copy texture and writes the main texture, and the result
 * is copied back into the copy texture, which the particle material samples. SetTexture seeds both
 * buffers with new start positions, and SetAmount and SetSpeed feed the simulation shader.
 */
using UnityEngine;

public class CreditsParticles : MonoBehaviour
{
	public Material m_particleMaterial;
    public CreditsParticlesSettings.ParticleImageSizes m_particleBufferSize = CreditsParticlesSettings.ParticleImageSizes.Buffer1024;
	public float m_particleSize = 0.01f;
	public float m_particleSpeed = 0.1f;
    public float m_curlFrequency = 0.1f;
    private int m_totalParticleCount;
	private MeshRenderer[] m_particleMeshes;
    public Texture2D noiseTexture;

    public Material m_velPosShader;
    private Material m_copyBlitMaterial;

	public RenderTexture m_positionRT;
    public RenderTexture m_positionRTCopy;
    private Texture2D m_emptyTex;

    public float m_depth = 0.01f;
    public int m_depthDensity = 10;
    public float m_scale = 10.0f;

    // Use this for initialization
	void Start () {
        m_velPosShader = new Material(Shader.Find("GPUParticles/PositionBlit"));
        m_copyBlitMaterial = new Material(Shader.Find("GPUParticles/CopyBlit"));
        // Works on a copy of the assigned material, so colour changes made through
        // m_particleMaterial affect only this instance. All chunk meshes share this one copy.
        m_particleMaterial = Object.Instantiate(m_particleMaterial) as Material;
		CreateTextures();
		CreateParticleMeshes();
	}
	
	/// <summary>
	/// Maps the three enum values to 256, 512 or 1024 texels per side, so the cloud holds that size
	/// squared of particles.
	/// </summary>
	void CreateTextures(){
        int textureSize = 0;
        if (m_particleBufferSize == CreditsParticlesSettings.ParticleImageSizes.Buffer256)
        {
            textureSize = 256;
        }
        if (m_particleBufferSize == CreditsParticlesSettings.ParticleImageSizes.Buffer512)
        {
            textureSize = 512;
        }
        if (m_particleBufferSize == CreditsParticlesSettings.ParticleImageSizes.Buffer1024)
        {
            textureSize = 1024;
        }

		// Positions are kept in two buffers because the simulation shader reads from one while
		// writing the other. A blit cannot read and write the same texture.
		m_positionRT = new RenderTexture(textureSize,textureSize,0, RenderTextureFormat.ARGBHalf);
		m_positionRT.Create();

        m_positionRTCopy = new RenderTexture(textureSize, textureSize, 0, RenderTextureFormat.ARGBHalf);
        m_positionRTCopy.Create();

        // Serves only as the source argument for blits. The shaders sample the textures they are
        // given by name.
        m_emptyTex = new Texture2D(16, 16, TextureFormat.RGB24, false, true);

        SetTextureSettings(m_positionRT);
        SetTextureSettings(m_positionRTCopy);
	}
    
	/// <summary>
	/// Point filtering makes each texel return exactly one particle's stored value, with no
	/// blending between neighbouring particles. Repeat wrapping applies at the edges.
	/// </summary>
	void SetTextureSettings(Texture t){
		t.wrapMode = TextureWrapMode.Repeat;
		t.filterMode = FilterMode.Point;
	}
	
	void CreateParticleMeshes(){
		m_totalParticleCount = 1026;
        if (m_particleBufferSize == CreditsParticlesSettings.ParticleImageSizes.Buffer256)
        {
            m_totalParticleCount = System.Convert.ToInt32(Mathf.Pow(256, 2.0F));
        }
        if (m_particleBufferSize == CreditsParticlesSettings.ParticleImageSizes.Buffer512)
        {
            m_totalParticleCount = System.Convert.ToInt32(Mathf.Pow(512, 2.0F));
        }
        if (m_particleBufferSize == CreditsParticlesSettings.ParticleImageSizes.Buffer1024)
        {
            m_totalParticleCount = System.Convert.ToInt32(Mathf.Pow(1024, 2.0F));
        }
		// Each chunk mesh carries 8192 particles, so the chunk count is the particle count divided
		// by 8192. For example, 1024 squared is 1048576 particles, which gives 128 chunks; 512
		// gives 32 chunks and 256 gives 8.
		int count = m_totalParticleCount/2048/4;
		
		m_particleMeshes = new MeshRenderer[count];
		for(int i=0;i<count;i++){
            GameObject go = null;
            if (m_particleBufferSize == CreditsParticlesSettings.ParticleImageSizes.Buffer256)
            {
                go = CreateParticleMesh(i, 256);
            }
            if (m_particleBufferSize == CreditsParticlesSettings.ParticleImageSizes.Buffer512)
            {
                go = CreateParticleMesh(i, 512);
            }
            if (m_particleBufferSize == CreditsParticlesSettings.ParticleImageSizes.Buffer1024)
            {
                go = CreateParticleMesh(i, 1024);
            }
		}
		
	}
	
	GameObject CreateParticleMesh(int particleMeshIndex, int bufferSize){
		GameObject go = new GameObject();
		go.name = string.Format("ParticleChunk_{0:000}",particleMeshIndex);
		go.transform.position = Vector3.zero;
		go.transform.rotation = Quaternion.identity;
		go.transform.parent = transform;
		
		// 8192 quads of 4 vertices and 6 indices each give 32768 vertices and 49152 indices. This
		// stays below the 65535 vertex limit of 16-bit mesh indices.
		Vector3[] vertices = new Vector3[32768];
		int[] indices = new int[49152];
		Vector2[] uv0 = new Vector2[vertices.Length];
		Vector2[] uv1 = new Vector2[vertices.Length];

        for (int i = 0; i < 8192; i++)
        {
            // Vertex positions are left at the origin. The particle shader places each quad by
            // sampling _PositionTex at the texel stored in uv2.
            Vector3 nullVert = new Vector3(0.0f, 0.0f, 0.0f);
            vertices[i * 4] = nullVert;
            vertices[i * 4 + 1] = nullVert;
            vertices[i * 4 + 2] = nullVert;
            vertices[i * 4 + 3] = nullVert;

            indices[i * 6 + 0] = i * 4 + 0;
            indices[i * 6 + 1] = i * 4 + 2;
            indices[i * 6 + 2] = i * 4 + 1;
            indices[i * 6 + 3] = i * 4 + 1;
            indices[i * 6 + 4] = i * 4 + 2;
            indices[i * 6 + 5] = i * 4 + 3;

            // The ±1 corner values let the shader tell each corner of the quad apart when it
            // spreads the quad out to its size.
            uv0[i * 4 + 0] = new Vector2(1.0f, -1.0f);
            uv0[i * 4 + 1] = new Vector2(1.0f, 1.0f);
            uv0[i * 4 + 2] = new Vector2(-1.0f, -1.0f);
            uv0[i * 4 + 3] = new Vector2(-1.0f, 1.0f);
            // use this information to determine the position in the position texture
            int particleIndex = particleMeshIndex * 2048 * 4 + i;
            float column = Mathf.Floor(particleIndex / bufferSize);
            int iColumn = System.Convert.ToInt32(column);
            int row = particleIndex % bufferSize;
            float x = System.Convert.ToSingle(row) / bufferSize;
            float y = System.Convert.ToSingle(iColumn) / bufferSize;
            uv1[i * 4 + 0] = new Vector2(x, y);
            uv1[i * 4 + 1] = new Vector2(x, y);
            uv1[i * 4 + 2] = new Vector2(x, y);
            uv1[i * 4 + 3] = new Vector2(x, y); 
        }

        Mesh mesh = new Mesh();
        mesh.vertices = vertices;
        mesh.triangles = indices;
        mesh.uv = uv0;
        mesh.uv2 = uv1;
        // All vertices sit at the origin, so automatic bounds would collapse to a point and the
        // chunk could be culled. The large box keeps it visible.
        mesh.bounds = new Bounds(Vector3.zero, new Vector3(10000.0F, 10000.0F, 10000.0F));

        MeshFilter mf = go.AddComponent<MeshFilter>();
        mf.mesh = mesh;

        MeshRenderer mr = go.AddComponent < MeshRenderer>();
        mr.sharedMaterial = m_particleMaterial;

        mr.sharedMaterial.SetFloat("_ParticleSize", m_particleSize);
        // The renderer samples the copy texture, which always holds the finished result of the
        // last simulation step.
        mr.sharedMaterial.SetTexture("_PositionTex", m_positionRTCopy);

        mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

        m_particleMeshes[particleMeshIndex] = mr;
        return go;
	}
	
	public void SetInitialTexture(Texture2D tex){
        m_velPosShader.SetTexture("_InitialTex", tex);        
    }

	/// <summary>
	/// Sets the normal texture on the shared material. It then blits the new positions into both
	/// buffers, so the next simulation step starts from them whichever buffer it reads.
	/// </summary>
	public void SetTexture(Texture2D tex, Texture2D ntex){
        for (int i = 0; i < m_particleMeshes.Length; i++)
        {
            MeshRenderer mr = m_particleMeshes[i];
            mr.sharedMaterial.SetTexture("_NormalTex", ntex);
            mr.sharedMaterial.SetFloat("_ParticleSize", m_particleSize);
        }

        m_copyBlitMaterial.SetTexture("_SourceTex", tex);
        Graphics.Blit(m_emptyTex, m_positionRTCopy, m_copyBlitMaterial);
        Graphics.Blit(m_emptyTex, m_positionRT, m_copyBlitMaterial);
    }

	public void SetAmount(float c){
		m_velPosShader.SetFloat("_Amount",c);
	}

    public void SetSpeed(float s){
		m_velPosShader.SetFloat("_Speed",s);
	}

	void Update () {
        UpdatePositions();
    }

    void UpdatePositions()
    {
        // With the defaults, _Scale is 0.1 × 10 = 1.
        m_velPosShader.SetFloat("_Scale", m_curlFrequency * m_scale);
        m_velPosShader.SetTexture("_ControlTexture", noiseTexture);
        m_velPosShader.SetTexture("_PositionTex", m_positionRTCopy);
        m_velPosShader.SetFloat("_DeltaTime", Time.deltaTime);

        // Runs one simulation step with shader pass 0. Time.deltaTime makes the motion independent
        // of the frame rate.
        Graphics.Blit(m_emptyTex, m_positionRT, m_velPosShader, 0);
        
        // Copies the result back so that both the next step and the particle material read the new
        // positions.
        CopyRenderTexture(m_positionRT, m_positionRTCopy);
    }

    void CopyRenderTexture(RenderTexture source, RenderTexture dest)
    {
        m_copyBlitMaterial.SetTexture("_SourceTex", source);
        Graphics.Blit(m_emptyTex, dest, m_copyBlitMaterial);
    }
}
