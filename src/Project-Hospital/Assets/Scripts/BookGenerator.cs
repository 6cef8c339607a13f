/*
 * Builds a book's cover texture from text. ConstructBook fills the four text objects, either from
 * the BookData/BookData.json entry keyed by id or from the inspector fields. CreateTexture then
 * moves those objects in front of a shared offscreen camera and renders them into a temporary
 * texture. It blits that texture through m_blitMaterial into a pooled texture and binds the result
 * to the mesh as _TextTex. RoomActivation queues the book with BookGeneratorPooler when its room
 * turns on and returns its pool slot when the room turns off.
 */
using UnityEngine;
using System.IO;

public class BookGenerator : RoomBehaviour
{
	[Header("Values for generating the book from file by id.")]
	public bool generateFromFile = true;
	public string id;

	[Header("Values for manual book creation.")]
	[Multiline]
	public string bookTitle;
	[Multiline]
	public string authorText;
	public float mainTextFontSize = 1.0f;

	[Multiline]
	public string sideText;

	[Multiline]
	public string backgroundText;

	[Header("Do not change values below this when generating books.")]
	public TypogenicText typoTitle;
    public TypogenicText typoAuthor;
    public TypogenicText typoSide;
    public TypogenicText typoBg;

	public MeshRenderer m_bookMesh;
	public Material m_blitMaterial;
	/// <summary>
	/// Used only as the blit source; the material reads the text through _SourceTex.
	/// </summary>
	Texture2D m_emptyTex;
    public RenderTexture m_textRenderTexture;
	bool m_generated = false;
	/// <summary>
	/// The slot in BookTexturePool owned by this book, or -1 while it holds none.
	/// </summary>
	int m_texturePoolIndex = -1;
	public BookType m_bookType = BookType.NONE;

	/// <summary>
	/// One render camera shared by every book, created on first use.
	/// </summary>
	static Camera bookCamera = null;

	bool waitingForGeneration = false;

	void Awake()
	{
		// The text objects start hidden; CreateTexture shows them only while it renders.
		m_emptyTex = new Texture2D(16, 16, TextureFormat.RGB24, false, true);

		typoTitle.gameObject.SetActive(false);
		typoAuthor.gameObject.SetActive(false);
		typoSide.gameObject.SetActive(false);
		typoBg.gameObject.SetActive(false);
	}

	public override void RoomActivation(bool enabled)
	{
		// Noppein, mutta create it if it doesn't exist yet ;_;
		if(BookGeneratorPooler.instance == null)
		{
			// The pooler is created on demand on the room manager's object, so the first book
			// activated brings it into existence.
			RoomManager.instance.gameObject.AddComponent<BookGeneratorPooler>();
		}

		if(enabled)
		{
			BookGeneratorPooler.instance.AddBookBenerator(this);
			waitingForGeneration = true;
		}
		else
		{
			FreeFromPool();
			// Removing an entry that is not queued does nothing, because RemoveBookGenerator
			// checks Contains first.
			if(waitingForGeneration && !m_generated)
				BookGeneratorPooler.instance.RemoveBookGenerator(this);
		}
	}

	public void ConstructBook()
	{
		Debug.Log("Construct book");

		if(generateFromFile)
		{
			string jsonString = string.Empty;
			// Paths are relative to the process's working directory.
			if( Directory.Exists("BookData/") )
			{
				DirectoryInfo dir = new DirectoryInfo("BookData/");
				FileInfo[] info = dir.GetFiles("BookData.json");
				if( info.Length > 0 && info[0].Exists )
				{
					using (FileStream fs = info[0].Open(FileMode.Open))
					{
						using (StreamReader reader = new StreamReader(fs))
						{
							jsonString = reader.ReadToEnd();
							reader.Close();
							reader.Dispose();
						}
						fs.Close();
						fs.Dispose();
					}
				}
				else
				{
					Debug.LogError("Book construction failed! Couldn't find book data file.", this.gameObject);
					return;
				}
			}
			else
			{
				Debug.LogError("Book construction failed! Couldn't find book data folder.", this.gameObject);
				return;
			}

			JSONObject obj = new JSONObject(jsonString, -2, false, false);

			// The root must be an object with a key equal to id; that key's value replaces obj, so
			// the fields below are read from that entry.
			if(obj.HasField(id) && obj.type == JSONObject.Type.OBJECT)
			{
				for (int i = 0; i < obj.list.Count; i++) 
				{
					string key = obj.keys[i];
					if(key == id)
					{
						JSONObject dataObj = obj.list[i];
						obj = dataObj;
						break;
					}
				}
			}
			else
			{
				Debug.LogError("Book construction failed! Invalid ID.", this.gameObject);
				return;
			}

			obj.GetField(ref bookTitle, "title text");
			obj.GetField(ref authorText, "author text");
			// This one size is the base for the other texts: the author text uses 1.1× and the
			// side text 0.8×, so a size of 1.0 gives 1.1 and 0.8.
			obj.GetField(ref mainTextFontSize, "title text size");

			obj.GetField(ref backgroundText, "background text");
			obj.GetField(ref sideText, "side text");
		}

		typoTitle.gameObject.SetActive(true);
		// All texts are lowercased before display.
		typoTitle.Text = bookTitle.ToLower();
		typoTitle.Size = mainTextFontSize;

        typoAuthor.Text = authorText.ToLower();
        typoAuthor.Size = mainTextFontSize*1.1f;

        typoSide.Text = sideText.ToLower();

		typoBg.Text = backgroundText.ToLower();
        typoSide.Size = mainTextFontSize*0.8f;
	}

	public void CreateTexture(bool hires)
	{
		// Without the blit material or the mesh, nothing is rendered and no pool slot is taken.
		if(m_blitMaterial == null)
			return;

		if(m_bookMesh == null)
			return;

		typoTitle.gameObject.SetActive(true);
		typoAuthor.gameObject.SetActive(true);
		typoSide.gameObject.SetActive(true);
		typoBg.gameObject.SetActive(true);

		if(bookCamera == null)
		{
			GameObject cameraObject = new GameObject();
			// Hidden and not saved; disabled so that it renders only on the explicit Render call
			// below.
			cameraObject.hideFlags = HideFlags.HideAndDontSave;
			cameraObject.name = "_BookTextureRenderCamera";
			bookCamera = cameraObject.AddComponent<Camera>();
			bookCamera.enabled = false;
			// The mask 1 << 26 lets the camera see only layer 26.
			bookCamera.cullingMask = 1 << 26;
			bookCamera.backgroundColor = Color.clear;
			bookCamera.clearFlags = CameraClearFlags.SolidColor;
			bookCamera.fieldOfView = 30f;
			bookCamera.useOcclusionCulling = false;
			bookCamera.hdr = false;
			bookCamera.renderingPath = RenderingPath.Forward;
		}

		int textLayer = LayerMask.NameToLayer("BookText");
		Camera cam = bookCamera;
		// The camera sits 1 unit behind the origin looking along +Z; with a 30° field of view it
		// sees about ±0.27 units vertically at z = 0, which holds the text positions set below.
		cam.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
		cam.transform.position = new Vector3(0f, 0f, -1f);

        // World poses are saved so the texts can be put back after rendering.
        Vector3 titlePos = typoTitle.transform.position;
        Quaternion titleRot = typoTitle.transform.rotation;

        Vector3 authorPos = typoAuthor.transform.position;
        Quaternion authorRot = typoAuthor.transform.rotation;

		Vector3 sidePos = typoSide.transform.position;
		Quaternion sideRot = typoSide.transform.rotation;

		Vector3 factPos = typoBg.transform.position;
		Quaternion factRot = typoBg.transform.rotation;

		// NONE uses the regular layout; THIN and RESEARCH differ from each other only in the
		// height of the author text.
		if( m_bookType == BookType.REGULAR || m_bookType == BookType.NONE )
		{
	        typoTitle.gameObject.layer = textLayer;
			typoTitle.transform.position = new Vector3( 0.15f, 0.16f, 0f );
			typoTitle.transform.rotation = Quaternion.Euler( 0f, 0f, 0f );

	        // Author text
	        typoAuthor.gameObject.layer = textLayer;
	        typoAuthor.transform.position = new Vector3( 0.15f, 0.24f, 0f );
	        typoAuthor.transform.rotation = Quaternion.Euler( 0f, 0f, 0f );

	        // Side text
	        typoSide.gameObject.layer = textLayer;
	        typoSide.transform.position = new Vector3( -0.25f,-0.14f, 0f );
	        typoSide.transform.rotation = Quaternion.Euler( 0f, 0f, 0f );

	        // Bg texts
	        typoBg.gameObject.layer = textLayer;
	        typoBg.transform.position = new Vector3( -0.24f, 0.24f, 0f );
	        typoBg.transform.rotation = Quaternion.Euler( 0f, 0f, 0f );
	        
		}
		else if(m_bookType == BookType.THIN)
		{
				typoTitle.gameObject.layer = textLayer;
				typoTitle.transform.position = new Vector3( 0.025f, 0.23f, 0f );
				typoTitle.transform.rotation = Quaternion.Euler( 0f, 0f, 0f );

		        // Author text
		        typoAuthor.gameObject.layer = textLayer;
		        typoAuthor.transform.position = new Vector3( 0.025f, -0.02f, 0f );
		        typoAuthor.transform.rotation = Quaternion.Euler( 0f, 0f, 0f );

		        // Side text
		        typoSide.gameObject.layer = textLayer;
		        typoSide.transform.position = new Vector3( -0.05f, -0.14f, 0f );
		        typoSide.transform.rotation = Quaternion.Euler( 0f, 0f, 0f );

		        // Bg texts
		        typoBg.gameObject.layer = textLayer;
		        typoBg.transform.position = new Vector3( -0.24f, 0.24f, 0f );
		        typoBg.transform.rotation = Quaternion.Euler( 0f, 0f, 0f );
		}
		else if(m_bookType == BookType.RESEARCH)
		{
				typoTitle.gameObject.layer = textLayer;
				typoTitle.transform.position = new Vector3( 0.025f, 0.23f, 0f );
				typoTitle.transform.rotation = Quaternion.Euler( 0f, 0f, 0f );

		        // Author text
		        typoAuthor.gameObject.layer = textLayer;
		        typoAuthor.transform.position = new Vector3( 0.025f, -0.005f, 0f );
		        typoAuthor.transform.rotation = Quaternion.Euler( 0f, 0f, 0f );

		        // Side text
		        typoSide.gameObject.layer = textLayer;
		        typoSide.transform.position = new Vector3( -0.05f, -0.14f, 0f );
		        typoSide.transform.rotation = Quaternion.Euler( 0f, 0f, 0f );

		        // Bg texts
		        typoBg.gameObject.layer = textLayer;
		        typoBg.transform.position = new Vector3( -0.24f, 0.24f, 0f );
		        typoBg.transform.rotation = Quaternion.Euler( 0f, 0f, 0f );
		}

        // Get a render texture
        RenderTexture resultTexture = null;

        int size = 64;
        if(hires)
        {
        	// Hi-res mode draws into the pool's single shared hi-res texture and takes no slot, so
        	// the next hi-res render overwrites it.
        	resultTexture = BookTexturePool.GetInstance().GetHiTexture();
        	size = resultTexture.width;
        }
        else
        {
        	// GetFreeSlot grows the pool when all slots are taken, so it returns a slot index of 0
        	// or more.
        	int slot = BookTexturePool.GetInstance().GetFreeSlot();
        	if(slot != -1)
        	{
        		BookTexturePool.GetInstance().SetInUse(slot);
				resultTexture = BookTexturePool.GetInstance().GetTexture(slot);
				m_texturePoolIndex = slot;
				m_generated = true;
				size = resultTexture.width;
			}
        }

        // The intermediate texture matches the target's size: 1024 for pooled slots and 2048 for
        // the hi-res texture under the pool's constructor setup.
        m_textRenderTexture = RenderTexture.GetTemporary(size, size, 0, RenderTextureFormat.ARGB32);

        cam.targetTexture = m_textRenderTexture;
        cam.Render();

        m_blitMaterial.SetTexture("_SourceTex", m_textRenderTexture);
        Graphics.Blit(m_emptyTex, resultTexture, m_blitMaterial);

        // Reading material gives this renderer its own material instance, so other books that
        // share the material are not changed.
        m_bookMesh.material.SetTexture("_TextTex", resultTexture);

        typoTitle.transform.position = titlePos;
        typoTitle.transform.rotation = titleRot;

        typoAuthor.transform.position = authorPos;
        typoAuthor.transform.rotation = authorRot;

		typoSide.transform.position = sidePos;
		typoSide.transform.rotation = sideRot;

		typoBg.transform.position = factPos;
		typoBg.transform.rotation = factRot;

        typoTitle.gameObject.SetActive(false);
        typoAuthor.gameObject.SetActive(false);
        typoSide.gameObject.SetActive(false);
        typoBg.gameObject.SetActive(false);

        // Released here because the blit has already copied its contents into resultTexture.
        RenderTexture.ReleaseTemporary(m_textRenderTexture);
	}

	public void SwapToLowresTexture()
	{
		// A book that never got a pooled texture renders one now before rebinding.
		if(m_texturePoolIndex == -1)
		{
			CreateTexture(false);
		}
		RenderTexture rt = BookTexturePool.GetInstance().GetTexture(m_texturePoolIndex);
		m_bookMesh.material.SetTexture("_TextTex", rt);
	}

	public void FreeFromPool()
	{
		if(m_texturePoolIndex != -1)
		{
			BookTexturePool.GetInstance().SetNotInUse(m_texturePoolIndex);
			m_texturePoolIndex = -1;
			// Clearing m_generated makes IsGenerated report false until the next low-res render.
			m_generated = false;
		}
	}

	public bool IsGenerated
	{
		get
		{
			return m_generated;
		}
	}
}
