/*
 * Spreads book texture rendering over frames. Books queue in order, and Update renders the oldest
 * one at low resolution each frame. Entries whose object was destroyed fail Unity's null check and
 * are dropped without rendering.
 */
using UnityEngine;
using System.Collections.Generic;

public class BookGeneratorPooler : Singleton<BookGeneratorPooler>
{
	// Generate one book per frame
	const int NUM_BGS_PER_FRAME = 1;
	List<BookGenerator> bgPool = new List<BookGenerator>();

	public void AddBookBenerator(BookGenerator bg)
	{
		bgPool.Add( bg );
	}

	public void RemoveBookGenerator(BookGenerator bg)
	{
		if( bgPool.Contains(bg) )
			bgPool.Remove(bg);
	}

	void Update()
	{
		if(bgPool.Count == 0)
			return;

		for(int i = 0; i < NUM_BGS_PER_FRAME; i++)
		{
			BookGenerator bg = bgPool[0];
			if(bg != null)
				bg.CreateTexture(false);
			bgPool.RemoveAt(0);
		}
	}
}
