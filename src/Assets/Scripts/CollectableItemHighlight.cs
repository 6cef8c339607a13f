using UnityEngine;

public class CollectableItemHighlight : ItemHighlightBase 
{
	private enum VISIBLE
	{
		HIDDEN,
		VISIBLE,
		JUSTHIDDEN
	}

	public float m_startingTime;
	public float m_duration = 1.0f;
	private VISIBLE m_visible;


	// Update is called once per frame
	void Update () 
	{
		
		if(m_enabled)
		{
			float t = (Time.realtimeSinceStartup - m_startingTime) * m_duration;
		
			for(int i=0; i<m_renderer.sharedMaterials.Length; i++)
			{
				if(m_renderer.sharedMaterials[i]!=null)
				{
					float f = m_questItemHighlightFade.Evaluate(t);
					m_renderer.sharedMaterials[i].SetFloat("_Fade", f);

				}
			}
		}
		else
		{
			for(int i=0; i<m_renderer.sharedMaterials.Length; i++)
			{
				if(m_renderer.sharedMaterials[i]!=null)
				{
					m_renderer.sharedMaterials[i].SetFloat("_Fade", 0);
				}
			}
		}
			
		if (m_visible == VISIBLE.JUSTHIDDEN)
			m_visible = VISIBLE.HIDDEN;

		if (m_visible == VISIBLE.VISIBLE)
			m_visible = VISIBLE.JUSTHIDDEN;
	}

	void OnWillRenderObject()
	{
		// if we are rendering in the player's camera then set the starting visibility time.
		// this will be used to calculate whether we show an item as hightlighted or not.
		if (Camera.current.gameObject.layer == LayerMask.NameToLayer("Player"))
		{
			if(m_visible == VISIBLE.HIDDEN)
				m_startingTime = Time.realtimeSinceStartup;

			m_visible = VISIBLE.VISIBLE;
		}
	}
}
