/*
 * Switches the wire's connected state and runs its two position and two rotation animators, each
 * given the opposite of the new state.
 */
using UnityEngine;

public class WireBoxWire : MonoBehaviour {

	public AnimateLocalPosition posAnimatorA;

	public AnimateLocalPosition posAnimatorB;

	public AnimateLocalRotation rotAnimatorA;

	public AnimateLocalRotation rotAnimatorB;

	public bool connected = true;

	public void Toggle()
	{
		SetConnected(!connected);
	}

	public void SetConnected(bool connected)
	{
		this.connected = connected;
		posAnimatorA.StartAnimating(!connected);
		posAnimatorB.StartAnimating(!connected);
		rotAnimatorA.StartAnimating(!connected);
		rotAnimatorB.StartAnimating(!connected);
	}
}
