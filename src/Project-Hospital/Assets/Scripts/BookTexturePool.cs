/*
 * Keeps a lazily created pool of low-res render textures, handed out by slot index, plus one
 * shared hi-res texture. A caller asks GetFreeSlot for an index, marks it with SetInUse, reads it
 * with GetTexture and returns it with SetNotInUse. The pool grows by 25 when every slot is taken,
 * and a realtime timer is kept alongside for callers to measure elapsed time.
 */
using UnityEngine;

/// <summary>
/// Pairs a texture with its in-use flag; as a struct it is copied on read, so the pool changes
/// flags through the array element itself.
/// </summary>
public struct BookTexture
{
	RenderTexture m_texture;
	bool m_inUse;

	public BookTexture(RenderTexture t, bool inUse)
	{
		m_texture = t;
		m_inUse = inUse;
	}

	public bool InUse
	{
		get
		{
			return m_inUse;
		}
		set
		{
			m_inUse = value;
		}
	}

	public RenderTexture Texture
	{
		get
		{
			return m_texture;
		}
	}
}

public class BookTexturePool
{
	BookTexture[] m_textures;
	RenderTexture m_hiTexture;

	static BookTexturePool m_instance = null;

	int m_increaseAmount = 25;
	int m_lowResSize = 256;
	int m_hiResSize = 1024;
	float m_timer = 0;
	RenderTextureFormat m_rtFormat;

	private BookTexturePool()
	{
		// Replaces the field defaults with 50 low-res slots at 1024 and one hi-res texture at
		// 2048.
		InitPool(50, 1024, 2048);
	}

	public static BookTexturePool GetInstance()
	{
		if(m_instance == null)
		{
			m_instance = new BookTexturePool();
		}
		return m_instance;
	}

	public void InitPool(int poolSize, int lowResSize, int hiResSize)
	{
		m_lowResSize = lowResSize;
		m_hiResSize = hiResSize;

		m_rtFormat = RenderTextureFormat.ARGB32;

		m_hiTexture = new RenderTexture(hiResSize, hiResSize, 0, m_rtFormat);
		m_hiTexture.hideFlags = HideFlags.HideAndDontSave;
		m_hiTexture.anisoLevel = 16;
        m_hiTexture.filterMode = FilterMode.Trilinear;

        m_hiTexture.useMipMap = true;
        m_hiTexture.autoGenerateMips = true;

		m_textures = new BookTexture[poolSize];
		for(int i = 0; i < m_textures.Length; i++)
		{
			RenderTexture rt = new RenderTexture(lowResSize, lowResSize, 0, m_rtFormat);
			rt.hideFlags = HideFlags.HideAndDontSave;
			rt.anisoLevel = 16;
			rt.filterMode = FilterMode.Trilinear;

			rt.useMipMap = true;
           	rt.autoGenerateMips = true;

			m_textures[i] = new BookTexture(rt, false);
		}
	}

	// Return new pool size
	int IncreasePoolSize()
	{
		Debug.Log("Increasing book texture pool size.");
		// Existing entries keep their textures and flags; only the 25 new slots get new textures.
		int newSize = m_textures.Length + m_increaseAmount;
		BookTexture[] oldTextures = new BookTexture[m_textures.Length];
		for(int i = 0; i < m_textures.Length; i++)
		{
			oldTextures[i] = m_textures[i];
		}

		m_textures = new BookTexture[newSize];
		for(int i = 0; i < newSize; i++)
		{
			if(i < oldTextures.Length)
			{
				m_textures[i] = oldTextures[i];
			}
			else
			{
				RenderTexture rt = new RenderTexture(m_lowResSize, m_lowResSize, 0, m_rtFormat);
				rt.hideFlags = HideFlags.HideAndDontSave;
				rt.anisoLevel = 16;
				rt.filterMode = FilterMode.Trilinear;

				rt.useMipMap = true;
            	rt.autoGenerateMips = true;

				m_textures[i] = new BookTexture(rt, false);
			}
		}
		return m_textures.Length;
	}

	public int GetFreeSlot()
	{
		for(int i = 0; i < m_textures.Length; i++)
		{
			if(!m_textures[i].InUse)
			{
				return i;
			}
		}
		// With all 50 slots full, the pool grows to 75 and the recursive call returns index 50.
		IncreasePoolSize();
		return GetFreeSlot();
	}

	public void SetAllFree()
	{
		for(int i = 0; i < m_textures.Length; i++)
		{
			// Only the flags change; any m_texturePoolIndex a book holds is left as it is.
			m_textures[i].InUse = false;
		}
	}

	public void SetInUse(int i)
	{
		m_textures[i].InUse = true;
	}

	public RenderTexture GetTexture(int i)
	{
		return m_textures[i].Texture;
	}

	public RenderTexture GetHiTexture()
	{
		return m_hiTexture;
	}

	public void SetNotInUse(int i)
	{
		m_textures[i].InUse = false;
	}

	public void ResetTimer()
	{
		m_timer = Time.realtimeSinceStartup;
	}

	public float ElapsedTime
	{
		get
		{
			return Time.realtimeSinceStartup - m_timer;
		}
	}

	public float Timer
	{
		get
		{
			return m_timer;
		}
	}
}
