/*
 * Moves the player through a list of destinations on a timer, staying at each one for its own wait
 * time. The T key pauses and resumes the cycle, and saves are turned off when it starts. A
 * destination either starts a rift transition, or a tenth of a second later sets the room's spawn
 * point and teleports the player there through TeleportMove.
 */
using UnityEngine;

public class MuseoTour : MonoBehaviour
{
	[System.Serializable]
	public class Destination
	{
		public Transform pos;
		public Room room;
		public bool changeDimension;
		public float waitTime = 20.0f;
	}

	public Destination[] destinations;
	
	float waitTimer = 0.0f;
	int currentDestination = 0;
	bool tourOn = true;

	TeleportMove teleportMove;

	void Start()
	{
		waitTimer = 0.0f;
		currentDestination = 0;
		tourOn = true;

		SaveManager.instance.disableSaves = true;

		teleportMove = Player.instance.GetComponent<TeleportMove>();

		if (teleportMove == null)
		{
			Debug.LogError("No teleport move selected! Can't use museo tour.");
			enabled = false;
			return;
		}

		teleportMove.teleportDurationIn = 0.01f;
		teleportMove.teleportDurationOut = 0.1f;
	}

    void Update()
    {
		if (Input.GetKeyDown(KeyCode.T))
			tourOn = !tourOn;
        
		if (tourOn && Time.time > waitTimer)
        {
            // The index advances before it is used, and waitTimer starts at 0. So the first stop,
            // taken on the first frame, is index 1, and index 0 comes only after wrapping.
            currentDestination++;

            if (currentDestination >= destinations.Length)
                currentDestination = 0;

			waitTimer = Time.time + destinations[currentDestination].waitTime;

            if (destinations[currentDestination].changeDimension)
            {
				Debug.Log("Changing dimension");
                Player.instance.StartRiftTransition(null);
            }
			else
				Invoke("DoTeleport", 0.1f);
        }
    }

	void DoTeleport()
	{
		Debug.Log("Teleporting into destination number " + currentDestination);

		destinations[currentDestination].room.SetSpawnPoint(destinations[currentDestination].pos);	
		RoomManager.instance.TeleportToRoom(destinations[currentDestination].room);
		teleportMove.TeleportTo(destinations[currentDestination].pos.position);	
	}
}
