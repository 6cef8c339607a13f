using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Fluidity.Volume;
using Fluidity.Physics;

public class BreathVapor : RoomItem
{
	public Vector3 breathVaporLocalPositionOffset = Vector3.zero;
	const int NUM_FLUIDS = 3;

	Queue<FluidVolume> fluidPool = new Queue<FluidVolume>();

	void Awake()
	{
		Object main = Resources.Load("Prefabs/Effects/Breath Vapor"); //game object

		if (null == main)
		{
			Debug.LogError("Failed to load breath vapor.");
			Object.Destroy(this);
			return;
		}

		for (int i = 0; i < NUM_FLUIDS; i++)
		{
			GameObject obj = Instantiate(main) as GameObject; //Instantiating vapor
			FluidVolume fluid = obj.GetComponent<FluidVolume>(); //Getting the fluidVolume on the vapor
			if (fluid != null)
			{
				fluid.SimulationIndex = Simulation.NameToIndex("Breath Vapor " + (i+1)); //Selecting the vapor simulation
				fluid.transform.parent = transform;
				fluid.GetComponent<MeshRenderer>().enabled = false; //Turning off Visibility
				fluidPool.Enqueue(fluid); //And adding one vapor to the pool
			}
		}
	}

	void OnEnable()
	{
		if (fluidPool != null)
		{
			foreach (FluidVolume fluid in fluidPool)
			{
				if (fluid != null)
				{
					fluid.gameObject.SetActive(true);
				}
			}

			StartCoroutine(InitializeFluids());
		}
	}

	void OnDisable()
	{
		if (fluidPool != null)
		{
			foreach (FluidVolume fluid in fluidPool)
			{
				if (fluid != null)
				{
					fluid.gameObject.SetActive(false);
				}
			}
		}
	}

	void OnDestroy()
	{
		if (BreathingSound.instance != null)
		{
			BreathingSound.instance.RemoveExhaleCallback(Exhale);
		}
	}

	IEnumerator InitializeFluids()
	{
		if (fluidPool != null)
		{
			foreach (FluidVolume fluid in fluidPool)
			{
				if (fluid != null && fluid.Simulation != null)
				{
					fluid.Simulation.emitFluid = true;
					yield return null;
					fluid.Simulation.emitFluid = false;
				}
			}
		}

		yield return null;
	}

	void OnTriggerEnter(Collider other)
	{
		if (Player.instance == null)
			return;

		if (other.gameObject == Player.instance.gameObject && BreathingSound.instance != null) //if player enters vapor collider
		{
			BreathingSound.instance.AddExhaleCallback(Exhale);
			Collider col = GetComponent<Collider>();
			if (col != null)
			{
				col.enabled = false;
			}
		}
	}

	void Exhale(string sound)
	{
		Camera activeCamera = Player.instance.GetActiveCamera();
		if (activeCamera != null && fluidPool.Count > 0)
		{
			//Releasing vapor
			FluidVolume fluid = fluidPool.Dequeue(); //taking one vapor from pool
			fluid.transform.position = activeCamera.transform.position + activeCamera.transform.rotation * breathVaporLocalPositionOffset;
			fluid.transform.rotation = activeCamera.transform.rotation;

			StartCoroutine(Animate(fluid));
		}
	}

	IEnumerator Animate(FluidVolume fluid)
	{
		if (fluid == null || fluid.Simulation == null)
			yield break;

		fluid.GetComponent<MeshRenderer>().enabled = true; //turning on vapor visibility
		fluid.Simulation.emitFluid = true;
		yield return new WaitForSeconds(0.4f + 0.2f * Random.value); //Emitting for 0.4 sec plus a little random delay
		fluid.Simulation.emitFluid = false;

		yield return new WaitForSeconds(5); //waiting 5 sec of vapor animation
		fluid.GetComponent<MeshRenderer>().enabled = false; //to then turn off visibility again
		fluidPool.Enqueue(fluid); //and returning vapor to pool
	}
}
