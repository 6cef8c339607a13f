/*
 * Opens both door halves and the room portal when the player comes within 3 units, and reverses
 * the doors once the player leaves. The portal closes only when the first door's animation ends
 * while the door is closed.
 */
using UnityEngine;

public class MedbayDoor : MonoBehaviour
{
	public AnimateLocalPosition door1;
	public AnimateLocalPosition door2;
	
	public RoomPortal roomPortal;

	bool open = false;
	
	void Start()
	{
		door1.SetAnimationDoneDelegate(AnimationDone);
	}

	void Update()
	{
		if (Vector3.Distance(Player.instance.transform.position, transform.position) < 3.0f)
		{
			if (!open)
			{
				open = true;
				
				door1.StartAnimating();
				door2.StartAnimating();
				roomPortal.SetOpen(true);
			}
		}
		else if (open)
		{
			open = false;
				
			door1.StartAnimating(true);
			door2.StartAnimating(true);
		}
	}

	public void AnimationDone(SimpleAnimator animator)
	{
		if (!open)
		{
			roomPortal.SetOpen(false);
		}
	}

}
