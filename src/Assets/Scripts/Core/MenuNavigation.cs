/*
 * Moves keyboard, gamepad and stick focus between PlayerInteraction elements while a main menu is
 * showing. Each frame Update calls NavigationUpdate, which refreshes the shared static direction
 * flags through UpdateNavigation. It then either picks a starting element or walks keyFocus along
 * the native neighbour links. Moving the mouse or using a hand controller clears key focus, and
 * the result is copied into focusElement.
 */
using UnityEngine;

public class MenuNavigation : Singleton<MenuNavigation> {
	public static PlayerInteraction focus;
	private static PlayerInteraction _keyFocus;
	/// <summary>
	/// The setter calls GotFocus only when the value actually changes; assigning null just clears
	/// the focus.
	/// </summary>
	public static PlayerInteraction keyFocus {
		get { return _keyFocus; }
		set {
			if(_keyFocus != value) {
				_keyFocus = value;
				if(keyFocus != null) keyFocus.GotFocus();
			}
		}
	}
	private bool nativeNaviLastFrame;
	private Vector3? lastMousePosition;
	public PlayerInteraction focusElement;

	private void Update() {
		NavigationUpdate();
	}

	/// <summary>
	/// Returns false while either input-scanning flag is set, so a key pressed during scanning is
	/// not also read as accept.
	/// </summary>
	public static bool GetMenuAcceptButtonDown() {
		if(InputMenu.wasScanning)
			return false;
		if(cInput.scanning)
			return false;
		return Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.JoystickButton0) || Input.GetMouseButtonDown(0);
	}

	public static bool GetMenuBackButtonDown() {
		if(InputMenu.wasScanning)
			return false;
		if(cInput.scanning)
			return false;
		// Joystick button 1 and the hand-controller menu buttons count as back only while a menu
		// is showing; Escape and joystick button 7 always count.
		return Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.JoystickButton7) || (Input.GetKeyDown(KeyCode.JoystickButton1) && Singleton<MainMenu>.instance.IsAnyMenuShowing()) || ((Singleton<HandControls>.instance.GetMenuDown(0) || Singleton<HandControls>.instance.GetMenuDown(1)) && Singleton<MainMenu>.instance.IsAnyMenuShowing());
	}

	// Debounce

	private static float prevVertical = 0f, prevHorizontal = 0f;
	private static float verticalHeld = 0f, horizontalHeld = 0f;
	private static float lastUpTime = 0f, lastDownTime = 0f, lastLeftTime = 0f, lastRightTime = 0f;
	private static bool navUp, navDown, navLeft, navRight;

	/// <summary>
	/// Without hold, a direction fires on the frame it crosses 0.4 and then repeats after being
	/// held over 0.7 s, at most every 0.3 s. For example, holding up fires at first press, then
	/// again at about 0.7 s and every 0.3 s after that.
	/// </summary>
	private static void UpdateNavigation(bool enableHold) {
		navRight = navLeft = navDown = navUp = false;
		if(InputMenu.wasScanning) return;
		if(cInput.scanning) return;
		float horizontal = 0f;
		float vertical = 0f;
		horizontal += cInput.GetAxisRaw("MenuStickLeftRight");
		// Positive vertical means up, as the arrow and DPad lines show, so the stick axis is
		// subtracted.
		vertical -= cInput.GetAxisRaw("MenuStickUpDown");
		// The 0.8 dead zone applies only to the stick; keys and DPad add whole steps afterwards,
		// and the clamp makes opposite presses cancel to 0.
		float t = 0.8f;
		if(horizontal < t && horizontal > -t) horizontal = 0f;
		if(vertical < t && vertical > -t) vertical = 0f;

		horizontal += (Input.GetKey(KeyCode.RightArrow) ? 1 : 0);
		horizontal -= (Input.GetKey(KeyCode.LeftArrow) ? 1 : 0);
		vertical += (Input.GetKey(KeyCode.UpArrow) ? 1 : 0);
		vertical -= (Input.GetKey(KeyCode.DownArrow) ? 1 : 0);

		horizontal += (DPadButtons.right ? 1 : 0);
		horizontal -= (DPadButtons.left ? 1 : 0);
		vertical += (DPadButtons.up ? 1 : 0);
		vertical -= (DPadButtons.down ? 1 : 0);

		horizontal = Mathf.Clamp(horizontal, -1f, 1f);
		vertical = Mathf.Clamp(vertical, -1f, 1f);

		if(!enableHold) {

			navUp = (vertical > 0.4f && (prevVertical <= 0.4f || (verticalHeld > 0.7f && Time.time - lastUpTime > 0.3f)));
			navDown = (vertical < -0.4f && (prevVertical >= -0.4f || (verticalHeld > 0.7f && Time.time - lastDownTime > 0.3f)));
			navLeft = (horizontal < -0.4f && (prevHorizontal >= -0.4f || (horizontalHeld > 0.7f && Time.time - lastLeftTime > 0.3f)));
			navRight = (horizontal > 0.4f && (prevHorizontal <= 0.4f || (horizontalHeld > 0.7f && Time.time - lastRightTime > 0.3f)));

			if(vertical < 0.4f && vertical > -0.4f) verticalHeld = 0f;
			if(horizontal < 0.4f && horizontal > -0.4f) horizontalHeld = 0f;

			// Held time grows only while the sign matches the previous frame; a release or
			// reversal resets it.
			if((vertical > 0f && prevVertical > 0f) || (vertical < 0f && prevVertical < 0f)) {
				verticalHeld += Time.deltaTime;
			} else {
				verticalHeld = 0f;
			}
			if((horizontal > 0f && prevHorizontal > 0f) || (horizontal < 0f && prevHorizontal < 0f)) {
				horizontalHeld += Time.deltaTime;
			} else {
				horizontalHeld = 0f;
			}

			prevVertical = vertical;
			prevHorizontal = horizontal;

			if(navUp) lastUpTime = Time.time;
			if(navDown) lastDownTime = Time.time;
			if(navLeft) lastLeftTime = Time.time;
			if(navRight) lastRightTime = Time.time;
		} else {
			// Hold mode reports the raw state every frame and leaves the debounce state untouched.
			navUp = vertical > 0.4f;
			navDown = vertical < -0.4f;
			navLeft = horizontal < -0.4f;
			navRight = horizontal > 0.4f;
		}
	}

	/// <summary>
	/// Without enableHold this returns the flags from the last UpdateNavigation call; with it, it
	/// recomputes and overwrites those shared flags.
	/// </summary>
	public static bool GetNavigation(out bool up, out bool down, out bool left, out bool right, bool enableHold = false) {
		if(enableHold) UpdateNavigation(true);
		up = navUp;
		down = navDown;
		left = navLeft;
		right = navRight;
		return up || down || left || right;
	}

	private void NavigationUpdate() {
		// If MainMenu.instance is null, navigation still runs.
		if(MainMenu.instance != null && !MainMenu.instance.IsAnyMenuShowing()) {
			return;
		}
		bool focusLost = false;
		// A focus on an inactive object is dropped, and focusLost forces a new choice even without
		// input.
		if(keyFocus != null && !keyFocus.gameObject.activeInHierarchy) {
			keyFocus = null;
			focusLost = true;
		}
		UpdateNavigation(false);
		bool up, down, left, right;
		// nativeNaviLastFrame blocks further moves until every direction is released.
		if((GetNavigation(out up, out down, out left, out right) && !nativeNaviLastFrame) || focusLost) {
			if(keyFocus == null) {
				// Only default-focus elements with priority 0 or more qualify, and a tie keeps the
				// first one found; otherwise the first selectable native element is used.
				int maxPriority = -1;
				PlayerInteraction[] all = FindObjectsOfType<PlayerInteraction>();
				PlayerInteraction firstInteraction = null;
				foreach(PlayerInteraction inter in all) {
					if(inter.selectable && inter.useNativeInterface) {
						if(firstInteraction == null) firstInteraction = inter;
						if(inter.native.isDefaultFocus && inter.native.priority > maxPriority) {
							keyFocus = inter;
							maxPriority = inter.native.priority;
						}
					}
				}
				if(keyFocus == null) {
					keyFocus = firstInteraction;
				}
			} else {
				PlayerInteraction old = keyFocus;
				if(up) {
					keyFocus = keyFocus.native.naviNextUp ?? keyFocus;
					// Up and down take up to three more steps past unselectable elements; ?? keeps
					// the current element when there is no neighbour.
					for(int i = 0; i < 3; ++i) {
						if(!keyFocus.selectable) keyFocus = keyFocus.native.naviNextUp ?? keyFocus;
					}
				}
				if(down) {
					keyFocus = keyFocus.native.naviNextDown ?? keyFocus;
					for(int i = 0; i < 3; ++i) {
						if(!keyFocus.selectable) keyFocus = keyFocus.native.naviNextDown ?? keyFocus;
					}
				}
				if(left) {
					keyFocus = keyFocus.native.naviNextLeft ?? keyFocus;
				}
				if(right) {
					keyFocus = keyFocus.native.naviNextRight ?? keyFocus;
				}
				// While focus is still unselectable, it tries the left or right neighbour, then
				// down or up, and finally falls back to old, for at most 100 passes.
				int count = 0;
				while(!keyFocus.selectable && count++ < 100) {
					PlayerInteraction current = keyFocus;
					keyFocus = current.native.naviNextLeft ?? current.native.naviNextRight;
					if(keyFocus == null) {
						keyFocus = current.native.naviNextDown ?? current.native.naviNextUp;
						if(keyFocus == null) {
							keyFocus = old;
						}
					}
				}
			}
			nativeNaviLastFrame = true;
		}
		if(!up && !down && !left && !right) {
			nativeNaviLastFrame = false;
		}
		Vector3 pos = Input.mousePosition;
		if(lastMousePosition != null) {
			// Any mouse movement clears key focus.
			if((pos - lastMousePosition.Value).sqrMagnitude > 0f) {
				keyFocus = null;
			}
		}
		lastMousePosition = pos;
		if(Player.instance.GetHandControlMode() != FirstPersonCharacter.HandControlMode.none && Singleton<HandControls>.instance.WasHandControllerLastController()) {
			keyFocus = null;
		}

		// The value is written through the singleton instance, not this component.
		Singleton<MenuNavigation>.instance.focusElement = keyFocus;
	}
}
