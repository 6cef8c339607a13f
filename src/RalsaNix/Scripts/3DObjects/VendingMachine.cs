/*
 * Runs a coin-operated dispenser. Coins add credits, and a buy spends one credit and plays the
 * slot's pusher animation, then the lid. When the lid is nearly done, every bought slot is
 * refilled from its pool. Items are child objects of a per-slot pool transform, and a slot whose
 * pool is empty cannot be bought. Only the credit count is saved.
 */
using UnityEngine;
using System.Collections.Generic;

public class VendingMachine : Singleton<VendingMachine>, IPersistent {

	public AnimateLocalPosition[] pushers;

	public AnimateLocalScale[] pusherTubes;

	public AnimateLocalRotation lid;

	public Transform[] spawnPoints;

	public GameObject[] itemLights;

	public Light creditsLight;

	public TypogenicText creditsText;

	/// <summary>
	/// Slots whose item was pushed out and must be refilled when the lid next passes 90% of its
	/// animation.
	/// </summary>
	bool[] respawnFlags;
	float prevLidPhase = 0.0f;

	/// <summary>
	/// True from a purchase until the refill, and it blocks further purchases.
	/// </summary>
	bool working;
	int slot = 0;

	int credits;

	public int startingCredits = 1;

	public Color creditTextNoCredits;
	public Color creditTextCredits;

	public Transform[] pools;
	public bool[] itemAtSlot;

	public void InitPersistent()
	{
		credits = startingCredits;

		Singleton<SaveManager>.instance.AddPersistentObject(this);

		// VendingMachine lid needs these settings because OnEnable on LedLight screws them up.
		lid.sound = "vending_machine_refill_close";
		lid.reverseSound = "vending_machine_refill_open";

		// Filled by SpawnItem, and a false entry blocks BuyItemAtSlot for that slot.
		itemAtSlot = new bool[pools.Length];
	}

	// Use this for initialization
	void Start ()
	{
		respawnFlags = new bool[pushers.Length];
		for (int i = 0; i < respawnFlags.Length; i++)
		{
			respawnFlags[i] = false;
			SpawnItem(i);
		}
		UpdateStatus();
	}

	void UpdateStatus()
	{
		UpdateCreditsText();
		ShowLights(true);
	}

	void OnDestroy()
	{
		SaveManager.RemovePersistentObject(this);
	}

	// Decorative item buys
	public void BuyItem1()
	{
		BuyItemAtSlot(0);
	}

	public void BuyItem2()
	{
		BuyItemAtSlot(1);
	}

	public void BuyItem3()
	{
		BuyItemAtSlot(2);
	}

	public void BuyItem4()
	{
		BuyItemAtSlot(3);
	}

	void BuyItemAtSlot(int index)
	{
		// A buy needs a credit, no purchase in progress, a resting lid and an item present in the
		// slot.
		if (credits > 0 && !working && !lid.IsAnimating() && itemAtSlot[index])
		{
			pushers[index].StartAnimating();
			pusherTubes[index].StartAnimating();
			respawnFlags[index] = true;
			working = true;
			slot = index;
			credits--;
			UpdateCreditsText();
			if (credits == 0)
			{
				ShowLights(false);
			}
			Sound.PlaySound("vending_machine_pusher", gameObject);
		}
		
	}

	void Update()
	{
		if (working && !pushers[slot].IsAnimating())
		{
			if (!lid.IsAnimating())
			{
				lid.StartAnimating();
			}
			float pos = lid.GetAnimationPhase();
			// Compares with the previous frame's phase so the refill runs once, in the frame the
			// lid crosses 0.9.
			if (prevLidPhase < 0.9f && pos >= 0.9f)
			{
				for (int i = 0; i < respawnFlags.Length; i++)
				{
					if (respawnFlags[i])
					{
						SpawnItem(i);
						respawnFlags[i] = false;
					}
				}
				working = false;
			}
			prevLidPhase = pos;
		}
	}

	void SpawnItem(int index)
	{
		GameObject go = GetItemFromPool(index);
		if (go != null)
		{
			go.transform.position = spawnPoints[index].position;
			// Adds a small random tilt of up to ±1 degree on X and Z and ±10 degrees on Y.
			go.transform.eulerAngles = spawnPoints[index].eulerAngles + new Vector3(Random.value * 2.0f - 1.0f, Random.value * 20.0f - 10.0f, Random.value * 2.0f - 1.0f);
			go.GetComponent<Collectable>().SetParentRoom(Utils.GetComponentFromParent<Room>(this.transform), true);
			go.GetComponent<Collectable>().isUsedInGame = true;
			go.SetActive(true);
			itemAtSlot[index] = true;
		}
		else
		{
			// When the pool is empty, the slot is marked empty so it can no longer be bought.
			itemAtSlot[index] = false;
		}
	}

	GameObject GetItemFromPool(int poolIndex)
	{
		if (pools[poolIndex].childCount > 0)
		{
			return pools[poolIndex].GetChild(0).gameObject;
		}
		return null;
	}

	public void AddCoin()
	{
		credits++;
		UpdateCreditsText();
		// Any coin brings the item lights back, since credits are now above zero.
		ShowLights(true);
	}

	void ShowLights(bool show)
	{
		foreach (GameObject g in itemLights)
		{
			g.SetActive(show);
		}
	}

	void UpdateCreditsText()
	{
		creditsText.Text = credits.ToString();

		if (credits <= 0)
		{
			creditsText.ColorBottomLeft = creditTextNoCredits;
			creditsText.ColorBottomRight = creditTextNoCredits;
			creditsText.ColorTopLeft = creditTextNoCredits;
			creditsText.ColorTopRight = creditTextNoCredits;
			creditsLight.color = creditTextNoCredits;
		}
		else
		{
			creditsText.ColorBottomLeft = creditTextCredits;
			creditsText.ColorBottomRight = creditTextCredits;
			creditsText.ColorTopLeft = creditTextCredits;
			creditsText.ColorTopRight = creditTextCredits;
			creditsLight.color = creditTextCredits;
		}
	}

	/*** IPersistent Interface ***/
	public string GetUniqueID()
	{
		// This ID is fixed, so the game saves a single vending machine state.
		return "vendingmachine";
	}

	public Dictionary<string, string> GetSaveData()
	{
		Dictionary<string, string> data = new Dictionary<string, string>();
		SaveManager.SavePersistentInt(credits, "credits", ref data);
		return data;
	}

	public void Load(Dictionary<string, string> data)
	{
		// Overrides the starting credits set in InitPersistent, then refreshes the text and
		// lights.
		credits = SaveManager.LoadPersistentInt("credits", ref data);
		UpdateStatus();
	}

	public MonoBehaviour GetMonoBehaviour()
	{
		return this;
	}
	/*** IPersistent Interface ***/
}
