/*
 * Counts basketball shots through a hoop and saves the count. A shot scores when the top and
 * bottom hoop triggers fire within 0.3 real seconds. After more than 13 hoops, a long shot may
 * start a fake count that speeds up for 20 seconds and then leaves the counter broken until
 * ResetHoops. Ball velocity is damped when a ball hits this object's collider, and only hoops and
 * broken are saved through SaveManager.
 */
using UnityEngine;
using System.Collections.Generic;

public class BasketballHoop : MonoBehaviour, IPersistent
{
	public GameObject[] basketballs;
	public UnityEngine.UI.Text counter;

	Vector3 BASKETBALL_COLLISION_SLOWDOWN = new Vector3(0.5f, 0.8f, 0.5f);
	float topTriggerTime;
	float lastCarriedDistance;
	int hoops;
	int magicHoops;
	bool summingNaturalNumbers;
	float summingTimer;
	bool broken;

	Sound.SoundRef sumSound;
	float lastSumSoundTime;

	public void InitPersistent()
	{
		SaveManager.instance.AddPersistentObject(this);
		// The counter stays hidden from registration until Start turns it on.
		counter.enabled = false;
	}

	void Start()
	{
		foreach(GameObject bb in basketballs)
		{
			var col = bb.GetComponent<Collectable>();
			// Gives every listed ball a backboard sound for hits on this object.
			col.objectSpecificCollisionSounds = new Collectable.ObjectSpecificCollisionSound[1];
			col.objectSpecificCollisionSounds[0] = new Collectable.ObjectSpecificCollisionSound();
			col.objectSpecificCollisionSounds[0].gameobject = gameObject;
			col.objectSpecificCollisionSounds[0].sound = "basketball_collision_backboard";
			col.objectSpecificCollisionSounds[0].addon = true;
		}

		counter.enabled = true;
	}

	void OnDestroy()
	{
		SaveManager.RemovePersistentObject(this);
	}

	void Update()
	{
		if(broken) return;

		var g = Player.instance.GetCarriedObject();
		if(IsBasketBall(g))
		{
			// Updated only while the ball is carried, so after a throw it holds the distance at
			// release.
			lastCarriedDistance = Vector3.Distance(g.transform.position, transform.position);
		}
		if(summingNaturalNumbers)
		{
			if(sumSound == null)
			{
				sumSound = Sound.PlaySound("basketball_score", gameObject);
				lastSumSoundTime = Time.time;
			}
			else if(!sumSound.IsPlaying() && Time.time - lastSumSoundTime > (1f-summingTimer/20f)*(1f-summingTimer/20f)*2f)
			{
				// Replays only after the previous sound ends and a gap of 2·(1 − t/20)² seconds
				// has passed: 2 s at t = 0 and 0.5 s at t = 10.
				sumSound = Sound.PlaySound("basketball_score", gameObject, 0.5f, 0.9f+Random.value*0.2f);
			}
			summingTimer += Time.deltaTime;
			var prev = magicHoops;
			// Adds t³/4 to the real count: at t = 10 that is 250 extra, and at t = 20 it is 2000.
			magicHoops = hoops + (int)(summingTimer*summingTimer*summingTimer/4f);

			// Past three digits the display shows random digits, and StatsTracker stops being
			// updated.
			if(magicHoops > 999)
			{
				counter.text = ""+ Random.Range(0, 10) + Random.Range(0, 10) + Random.Range(0, 10);
			}
			else if(magicHoops > prev)
			{
				counter.text = "" + magicHoops;
				StatsTracker.hoops = magicHoops;
			}

			if(summingTimer > 20f)
			{
				SetBroken();

				summingNaturalNumbers = false;
				Sound.PlaySound("basketball_crowd_cheer", gameObject, 1f, 0.3f);
			}
		}
	}

	bool IsBasketBall(GameObject go)
	{
		foreach(var ball in basketballs)
		{
			if(ball == go) return true;
		}
		return false;
	}

	void SetBroken()
	{
		counter.text = "-1/12";
		broken = true;
	}

	public void ResetHoops()
	{
		hoops = 0;
		magicHoops = 0;
		summingNaturalNumbers = false;
		summingTimer = 0f;
		broken = false;
		counter.text = "0";
	}

	void TopTrigger()
	{
		topTriggerTime = Time.realtimeSinceStartup;
	}

	void BottomTrigger()
	{
		Debug.Log("Realtime : " + Time.realtimeSinceStartup);
		Debug.Log("Toptime : " + topTriggerTime);
		// Uses unscaled real time, so the 0.3 s window does not change with timeScale.
		if((Time.realtimeSinceStartup - topTriggerTime) < 0.3f && !broken)
		{
			Sound.PlaySound("basketball_score", gameObject);
			if(lastCarriedDistance > 6f)
			{
				Sound.PlaySoundDelayed("basketball_crowd_cheer", 0.2f+Random.value*0.05f, gameObject);
			}
			++hoops;
			StatsTracker.hoops++;
			if(!summingNaturalNumbers) counter.text = "" + hoops;
			// The chance rises with distance and count: at 8 units and 15 hoops it is 0.08 + 0.15
			// = 0.23.
			if(hoops > 13 && lastCarriedDistance > 6f && Random.value < lastCarriedDistance*0.01f + hoops*0.01f)
			{
				summingNaturalNumbers = true;
			}
		}

		if(Random.value < 0.4f) Sound.PlaySound("basketball_through_hoop", gameObject);
	}

	void OnCollisionEnter(Collision collision)
	{
		if(IsBasketBall(collision.gameObject))
		{
			Vector3 vec = collision.gameObject.GetComponent<Rigidbody>().velocity;
			vec.x *= BASKETBALL_COLLISION_SLOWDOWN.x;
			vec.y *= BASKETBALL_COLLISION_SLOWDOWN.y;
			vec.z *= BASKETBALL_COLLISION_SLOWDOWN.z;
			collision.gameObject.GetComponent<Rigidbody>().velocity = vec;
		}
	}

	#region Persitence implementation

	public string GetUniqueID()
	{
		// The ID depends on the parent's name, so hoops need differently named parents to keep
		// separate save entries.
		return "basketballhoop_" + transform.parent.name;
	}

	public Dictionary<string, string> GetSaveData()
	{
		var dic = new Dictionary<string, string>();
		SaveManager.SavePersistentInt(hoops, "hoops", ref dic);
		SaveManager.SavePersistentBool(broken, "broken", ref dic);
		return dic;
	}

	public void Load(Dictionary<string, string> data)
	{
		hoops = SaveManager.LoadPersistentInt("hoops", ref data);
		counter.text = "" + hoops;
		// The fake count is not saved, so loading always resumes from the real count.
		summingNaturalNumbers = false;
		broken = SaveManager.LoadPersistentBool("broken", ref data);
		if(broken)
		{
			SetBroken();
		}
	}

	public MonoBehaviour GetMonoBehaviour()
	{
		return this;
	}

	#endregion
}
