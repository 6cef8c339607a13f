/*
 * Runs the door animation only when the open state changes, and closes the door by itself once the
 * player is more than 2.5 units away.
 */
using UnityEngine;

public class ReactorDoor : MonoBehaviour
{
	public AnimateLocalPosition opener;
	
	bool open = false;
	
	public void Open()
	{
		if (!open)
		{
			opener.StartAnimating();
			open = true;
		}
	}
	
	public void Close()
	{
		if (open)
		{
			opener.StartAnimating(true);
			open = false;
		}
	}
	
	public bool IsOpen()
	{
		return open;
	}
	
	void Update()
	{
		if (open && Vector3.Distance(transform.position, Player.instance.transform.position) > 2.5f)
		{
			Close();
		}
	}
}
