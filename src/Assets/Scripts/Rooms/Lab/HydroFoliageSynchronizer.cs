/*
 * Reports whether the hydroponics foliage is ready for a room to show. In the LIGHT dimension,
 * Prepare activates the GPU tree particle renderer and clears ready. A coroutine then polls
 * ParticlesReady each frame until it returns true. In any other dimension it is ready at once.
 */
using UnityEngine;
using ParticlePlayground;
using System.Collections;
using System.Collections.Generic;

public class HydroFoliageSynchronizer : MonoBehaviour, IRoomObjectSynchronizer
{
	public GPUTreeParticleRenderer gpuTreeParticleRenderer;
    public float maxWaitTime = 5f;

	private bool ready = true;

	public HydroFoliageSynchronizer() {}

	public bool  IsReady()
	{
		return ready;
	}

	public void Prepare()
	{
		if(DimensionManager.instance.currentDimension == DimensionManager.Dimension.LIGHT) {
			ready = false;
			gpuTreeParticleRenderer.gameObject.SetActive(true);

			StartCoroutine(WaitAndEnable());

			return;
		}

		ready = true;
	}

	private IEnumerator WaitAndEnable()
	{
		while(!ready) {
			yield return null;
			ready = gpuTreeParticleRenderer.ParticlesReady();
		}
	}
}
