/*
 * While the player carries the nozzle, spawns a water drop every 0.1 seconds and gives it the
 * nozzle, speed and callback.
 */
using UnityEngine;

public class GardenHose : MonoBehaviour 
{

	public GameObject nozzle;
	private float timer = 0;
	private const float WATER_INTERVAL = 0.1f;
	private const float WATER_SPEED = 6f;
	
	// Update is called once per frame
	void Update () 
	{
		if (Player.instance.GetCarriedObject() == nozzle)
		{
			timer+= Time.deltaTime;
			if (timer > WATER_INTERVAL)
			{
				// Subtracting the interval keeps leftover time, but only one drop spawns per
				// frame.
				timer -= WATER_INTERVAL;
				GameObject spray=(GameObject)Instantiate(Resources.Load("Prefabs/Effects/GardenHoseWater"));
				spray.transform.parent= transform;
				spray.transform.position= nozzle.transform.position;
				GardenHoseWater water = spray.GetComponent<GardenHoseWater>();
				water.callback= WaterHit;
				water.nozzle= nozzle;
				water.speed= WATER_SPEED;
			}
		}
		else
		{
			timer = 0;
		} 
	}

	public void WaterHit(GameObject go)
	{
	}
}
