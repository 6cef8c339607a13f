/*
 * Activates or deactivates go according to setEnabled when triggered, finishing within the same
 * frame.
 */
using UnityEngine;
using System.Collections;

namespace Sequence
{
	public class ObjectTriggerer : Sequence
	{
		public GameObject go;
		public bool setEnabled;

		override public IEnumerator Trigger (GameObject caller)
		{
			go.SetActive(setEnabled);
			yield break;
		}
	}
}
