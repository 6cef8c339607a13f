/*
 * Coroutine-based step: Begin runs Trigger by default, and End and Trigger do nothing unless
 * overridden.
 */
using System;
using UnityEngine;
using System.Collections;

namespace Sequence
{
	public class Sequence : MonoBehaviour
	{
		public virtual IEnumerator Begin( GameObject caller )
		{
			return Trigger(caller);
		}
		
		public virtual IEnumerator End( GameObject caller )
		{
			yield break;
		}
		
		public virtual IEnumerator Trigger( GameObject caller )
		{
			yield break;
		}

		/// <summary>
		/// Reports progress from 0 up to below 1 each frame, then exactly 1, even when the duration
		/// is zero.
		/// </summary>
		public static IEnumerator Animation( float duration, Action<float> callback )
		{
			for( float t = 0; t < duration; t += Time.deltaTime )
			{
				callback(t / duration);
				yield return null;
			}
			callback(1);
		}
	}
}
