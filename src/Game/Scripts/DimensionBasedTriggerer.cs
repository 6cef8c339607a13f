/*
 * Waits each frame until the DimensionManager reports the chosen dimension, then applies the
 * inherited object toggle.
 */
using UnityEngine;
using System.Collections;

namespace Sequence
{
	public class DimensionBasedTriggerer : ObjectTriggerer
	{
		public DimensionManager.Dimension dimension;

		public override IEnumerator Trigger (GameObject caller)
		{
			while(dimension != Singleton<DimensionManager>.instance.currentDimension)
				yield return null;

			go.SetActive(setEnabled);
		}
	}
}
