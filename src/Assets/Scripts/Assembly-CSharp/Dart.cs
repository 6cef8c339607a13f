/*
 * Saves a dart's active flag under an ID derived from its Collectable. While the dart is in
 * flight, it turns the dart so its forward axis follows its velocity. Throwed enables this
 * turning, and the first collision with anything other than the player stops it. PickedUp detaches
 * the dart from any surface or board holding it.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class Dart : MonoBehaviour, IPersistent
{
	public string GetUniqueID()
	{
		return this.saveId;
	}

	public Dictionary<string, string> GetSaveData()
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		SaveManager.SavePersistentBool(this.active, "active", ref dictionary);
		return dictionary;
	}

	public void Load(Dictionary<string, string> data)
	{
		this.active = SaveManager.LoadPersistentBool("active", ref data);
	}

	public MonoBehaviour GetMonoBehaviour()
	{
		return this;
	}

	public void InitPersistent()
	{
		Collectable component = base.GetComponent<Collectable>();
		if (component != null)
		{
			// Without a Collectable, the dart is never registered and saveId stays null.
			this.saveId = component.collectableId + "_dart";
			Singleton<SaveManager>.instance.AddPersistentObject(this);
		}
		else
		{
			Debug.LogError(Utils.GetFullPathToObject(base.gameObject, ".") + ": no Collectable. Saving disabled.");
		}
		this.rb = base.GetComponent<Rigidbody>();
	}

	private void OnDestroy()
	{
		SaveManager.RemovePersistentObject(this);
	}

	private void FixedUpdate()
	{
		this.UpdateRotation();
	}

	private void UpdateRotation()
	{
		if (this.updateRotation && !this.rb.IsSleeping())
		{
			Vector3 velocity = this.rb.velocity;
			if (velocity.magnitude > 0.1f)
			{
				// Each physics step turns forward a quarter of the way toward the reverse of the
				// velocity. Speeds below 0.1 are skipped so a nearly still dart does not flip.
				this.rb.transform.forward = Vector3.Slerp(this.rb.transform.forward, -this.rb.velocity.normalized, 0.25f);
			}
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		if (collision.gameObject != Player.instance.gameObject)
		{
			this.updateRotation = false;
		}
	}

	private void PickedUp()
	{
		if (this.dartSurface != null)
		{
			this.dartSurface.RemoveFromSurface(this);
		}
		if (this.dartBoard != null)
		{
			this.dartBoard.DartDrop(this);
		}
	}

	private void Throwed()
	{
		this.updateRotation = true;
	}

	private Rigidbody rb;

	private bool updateRotation = false;

	[HideInInspector]
	public int myScore;

	public DartBoard dartBoard;

	public DartSurface dartSurface;

	private string saveId;

	public bool active = true;
}
