// Tests of interaction: aiming at and using an interaction; picking up, carrying, rotating and throwing a collectable; snapping it into a slot; the hold-and-drag controls; punching and kicking.
using System;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The scene the interaction tests run in: the start's managers and player (with its crosshair), a room with its floor, the helmet, `build`'s objects,
// and PersistentObjects listing the persistent ones (so the SaveManager inits them).
static class InteractionScene {
	/// <summary>
	/// "Interaction" does not contain "Main", so this scene is never given a save.
	/// </summary>
	public static Player Load(Action build = null, params string[] sounds) => Load("Interaction", build, sounds);

	// A scene named "...Main..." is a game scene: the SaveManager loads the last save into it.
	public static Player Load(string scene, Action build, params string[] sounds) {
		Scenes.RegisterPrefabs();
		Host.RegisterScene(scene, () => {
			Scenes.BuildManagerLoader();
			Scenes.BuildSceneInitializer();
			var managers = Scenes.Go("RoomManager");
			Scenes.Add<RoomManager>(managers);
			Scenes.Add<DimensionManager>(managers);
			var room = Scenes.Add<Room>(Scenes.Go("Room"), r => r.connectedPortals = new List<RoomPortal>());
			var floor = Scenes.Go("Floor", room.transform);
			// A centre 0.05 below 0 and a thickness of 0.1 put the top of the floor at y = 0.
			floor.transform.position = new Vector3(0, -0.05f, 0);
			Scenes.Add<BoxCollider>(floor, b => b.size = new Vector3(50, 0.1f, 50));
			Scenes.BuildHelmet();
			Scenes.BuildPlayer(new Vector3(0, 0.95f, 0));
			Scenes.Add<BreathingSound>(Scenes.Go("BreathingSound"));
			// Build runs once the player and helmet exist but before PersistentObjects is filled,
			// so the IPersistent objects it adds are listed.
			build?.Invoke();
			// The scene's list of persistent objects, as the editor generates it: every object holding an IPersistent.
			Scenes.Add<PersistentObjects>(managers, p => p.peristentObjects = Object.FindObjectsOfType<GameObject>().Where(g => g.GetComponents<MonoBehaviour>().Any(m => m is IPersistent)).ToList());
		});
		SceneManager.LoadScene(scene);
		// Each sound becomes a 1 s group on the loaded scene's MasterAudio before any frame runs.
		foreach (string s in sounds) Scenes.SoundGroup(MasterAudio.Instance.transform, s, 1f);
		Host.RunFrames(2);
		return Player.instance;
	}

	// An object with a box collider and a mesh at eye height `distance` ahead of the player (who looks along +z).
	public static GameObject Box(string name, float distance, float size = 0.3f) {
		var go = Scenes.Go(name);
		go.transform.position = new Vector3(0, 1.65f, distance);
		Scenes.Add<BoxCollider>(go, b => b.size = Vector3.one * size);
		Scenes.Add<MeshFilter>(go);
		Scenes.Add<MeshRenderer>(go);
		return go;
	}

	// A collectable at eye height `distance` ahead, floating (no gravity) until picked up.
	public static T Item<T>(string name, float distance, float size = 0.2f) where T : Collectable {
		var go = Box(name, distance, size);
		Scenes.Add<Rigidbody>(go, r => r.useGravity = false);
		// For example, size 0.2 gives a bounding radius of 0.16.
		return Scenes.Add<T>(go, c => c.boundingRadius = size * 0.8f);
	}

	// Turns the player's body (yaw) and head (pitch) to look at `point`, as the mouse would (the eyes move as the head turns: aimed again until they stay).
	public static void LookAt(Vector3 point) {
		// Four steps of 1/60 s each; nothing checks that the aim has settled.
		for (int i = 0; i < 4; i++) {
			Vector3 dir = point - Player.instance.GetCameraPos();
			// Yaw takes the direction flattened onto the floor; the head takes the full direction,
			// pitch included.
			Player.instance.bodyRotator.SetLookDir(new Vector3(dir.x, 0, dir.z));
			Player.instance.headRotator.SetLookDir(dir);
			Host.Step(1f / 60f);
		}
	}

	// The menus (GeneralInteraction asks them whether the game is paused).
	public static void Menus() => Scenes.BuildMenus(GameObject.Find("Player"));

	// A hold-and-drag control: looked at, Interact held, `input(frame)` set on each of `frames` frames, then all let go.
	public static void Drag(PlayerInteraction control, int frames, Action<int> input) {
		LookAt(control.transform.position);
		Assert.Same(control, Player.instance.targetedInteraction);
		// One frame with Interact down before any axis is set, so the control is grabbed before it
		// is moved.
		Host.SetKey(KeyCode.E, true);
		Host.Step(1f / 60f);
		for (int i = 0; i < frames; i++) {
			input(i);
			Host.Step(1f / 60f);
		}
		// All four axes the drags use are zeroed, whichever one `input` set, before Interact is
		// let go.
		foreach (string axis in new[] { "Mouse X", "Mouse Y", "Joy Axis 4", "Joy Axis 5" }) Host.SetAxis(axis, 0f);
		Host.SetKey(KeyCode.E, false);
		Host.RunFrames(2);
	}

	// A control's box in the room, on a ring at eye height 1.1 m around the player, `degrees` to the right of straight ahead.
	public static GameObject Control(string name, float degrees) {
		var go = Box(name, 0f);
		// For example, 0 degrees gives (0, 1.65, 1.1) and 90 gives (1.1, 1.65, 0); the controls
		// below sit 20 degrees apart.
		go.transform.position = new Vector3(0, 1.65f, 0) + Quaternion.Euler(0, degrees, 0) * Vector3.forward * 1.1f;
		// worldPositionStays true keeps the position just set through the reparenting.
		go.transform.SetParent(GameObject.Find("Room").transform, true);
		return go;
	}

	// A punchable in the room at `position`: its rigidbody (floating), its persistent rigidbody and Punchable.
	public static Punchable Punchable(string name, Vector3 position, float size) {
		var go = Box(name, 0f, size);
		go.transform.position = position;
		go.transform.SetParent(GameObject.Find("Room").transform, true);
		Scenes.Add<Rigidbody>(go, r => r.useGravity = false);
		Scenes.Add<PersistentRigidbody>(go, p => p.id = name);
		return Scenes.Add<Punchable>(go, p => p.forceMultiplier = 100);
	}

	// One press of the Interact input (E), then a frame with it released.
	public static void Press(KeyCode key = KeyCode.E) {
		Host.SetKey(key, true);
		Host.Step(1f / 60f);
		Host.SetKey(key, false);
		Host.Step(1f / 60f);
	}
}

public class InteractionTests : GameTest {
	[Fact]
	public void AimAndInteract() {
		PlayerInteraction button = null, door = null;
		InteractionEnabler enabler = null;
		Player player = InteractionScene.Load(() => {
			var doorGo = InteractionScene.Box("Door", 6f);
			door = Scenes.Add<PlayerInteraction>(doorGo);
			// enabledAtStart false makes the door start disabled; the button press then enables
			// it.
			enabler = Scenes.Add<InteractionEnabler>(doorGo, e => { e.interaction = door; e.enabledAtStart = false; });
			button = Scenes.Add<PlayerInteraction>(InteractionScene.Box("Button", 1f), b => {
				b.callbacks = new[] { doorGo };
				b.message = "ToggleInteraction";
				b.interactionSound = "button_press";
			});
		}, "button_press");
		Host.RunFrames(2);
		Assert.Same(button, PlayerInteraction.GetInteractionForCollider(button.GetComponent<Collider>()));
		Assert.Equal(LayerMask.NameToLayer("InteractiveObject"), button.gameObject.layer);
		Assert.True(door.disabled);
		Assert.Same(button, player.targetedInteraction);
		Assert.True(button.IsBeingTargeted());
		Assert.Equal("handOpen", Crosshair.lastUsedIcon.name);
		Assert.Contains(button.GetComponent<HighlightObject>(), Highlight.highlightObjects);

		InteractionScene.Press();
		Assert.False(door.disabled);
		Assert.True(Playing("button_press"));
	}
	[Fact]
	public void PickUpCarryRotateAndThrow() {
		Collectable mug = null;
		Rigidbody spoon = null;
		Player player = InteractionScene.Load(() => {
			mug = InteractionScene.Item<Collectable>("Mug", 1f);
			// Turned off so that any rotation of the mug comes only from the Rotate input below.
			mug.rotateOnPickup = false;
			var cup = Scenes.Go("Cup", mug.transform);
			Scenes.Add<BoxCollider>(cup, b => { b.isTrigger = true; b.size = new Vector3(0.15f, 0.2f, 0.15f); });
			Scenes.Add<Cup>(cup);
			var spoonGo = Scenes.Go("Spoon");
			// 0.05 above the mug's centre, which is inside the cup's trigger since its half-height
			// is 0.1.
			spoonGo.transform.position = mug.transform.position + new Vector3(0, 0.05f, 0);
			Scenes.Add<BoxCollider>(spoonGo, b => b.size = Vector3.one * 0.05f);
			spoon = Scenes.Add<Rigidbody>(spoonGo, r => r.useGravity = false);
		});
		// The spoon lies in the cup: the engine told the cup's trigger.
		Assert.Contains(spoon.gameObject, mug.GetComponentInChildren<Cup>().gameObjects);

		InteractionScene.Press();
		Assert.Same(mug.gameObject, player.GetCarriedObject());
		Assert.Same(player.objectCarryJoint.transform, mug.transform.parent);
		Assert.Equal(LayerMask.NameToLayer("ObjectInHands"), mug.gameObject.layer);
		Rigidbody body = mug.GetComponent<Rigidbody>();
		Assert.False(body.useGravity);
		Assert.Equal(RigidbodyConstraints.FreezeRotation, body.constraints);
		Assert.True(Playing("plastic_pickup"));

		// Carried: it follows the carry joint, the spoon stays where it is in the cup.
		Host.RunSeconds(1f);
		Assert.True(Vector3.Distance(mug.transform.position, player.objectCarryJoint.transform.position) < 0.1f);
		// Kept in the mug's own space, so it must not change when the mug turns.
		Vector3 spoonInMug = mug.transform.InverseTransformPoint(spoon.transform.position);

		// Holding Rotate (right mouse) the mouse turns the object (the spoon with it), not the view.
		Quaternion before = mug.transform.rotation;
		Vector3 look = player.GetLookDir();
		// Button 1 is the right mouse button.
		Host.SetMouseButton(1, true);
		Host.SetAxis("Mouse X", 1f);
		Host.RunSeconds(0.2f);
		Host.SetMouseButton(1, false);
		Host.SetAxis("Mouse X", 0f);
		Assert.True(Quaternion.Angle(before, mug.transform.rotation) > 5f);
		Assert.True(Vector3.Distance(spoonInMug, mug.transform.InverseTransformPoint(spoon.transform.position)) < 0.01f);
		Assert.True(Vector3.Angle(look, player.GetLookDir()) < 0.01f);

		// Held Interact for most of a second, released: thrown forward with its sound, back into the room.
		Host.SetKey(KeyCode.E, true);
		Host.RunSeconds(0.8f);
		Host.SetKey(KeyCode.E, false);
		Host.RunFrames(2);

		Assert.False(player.IsCarryingObject());
		Assert.Equal("Room", mug.transform.parent.name);
		Assert.True(body.useGravity);
		Assert.True(body.velocity.z > 3f);
		Assert.True(Playing("throw_medium"));
		Assert.NotEqual(LayerMask.NameToLayer("ObjectInHands"), mug.gameObject.layer);
	}

	[Fact]
	public void CarriedObjectSnapsIntoItsSlotAndIsTakenOut() {
		Collectable fuse = null;
		CollectableSnapPosition slot = null;
		PlayerInteraction door = null;
		Player player = InteractionScene.Load(() => {
			// The door is disabled both directly and by its enabler, so only the slot's message
			// can enable it.
			door = Scenes.Add<PlayerInteraction>(InteractionScene.Box("Door", 6f), d => d.disabled = true);
			Scenes.Add<InteractionEnabler>(door.gameObject, e => { e.interaction = door; e.enabledAtStart = false; });
			fuse = InteractionScene.Item<Collectable>("Fuse", 1f);
			fuse.rotateOnPickup = false;
			var slotGo = Scenes.Go("FuseSlot");
			// Lower and farther than the carry point and turned 90 degrees, so the fuse must both
			// turn and move to fit.
			slotGo.transform.position = new Vector3(0, 0.9f, 1.6f);
			slotGo.transform.rotation = Quaternion.Euler(0, 90, 0);
			slot = Scenes.Add<CollectableSnapPosition>(slotGo, s => {
				s.snapSettings = new CollectableSnapPosition.SnapSettings();
				s.acceptedObjects = new[] { fuse };
				// With sendOnRelease, ToggleInteraction is sent on snapping and again on taking
				// out, so the door is enabled and then disabled.
				s.messages = new[] { new CollectableSnapPosition.SnapMessage { target = door.gameObject, message = "ToggleInteraction", sendOnRelease = true } };
			});
		}, "plastic_drop");
		InteractionScene.Press();
		Assert.Same(fuse.gameObject, player.GetCarriedObject());
		// Half a second of carrying before the fuse is offered to the slot.
		Host.RunSeconds(0.5f);

		// Carried near the slot, facing it: Interact puts it in, it turns and slides into place and is held there.
		InteractionScene.Press();
		Assert.False(player.IsCarryingObject());
		Assert.Same(slot, fuse.snapPosition);
		Assert.Same(slot.transform, fuse.transform.parent);
		Assert.False(door.disabled);
		Assert.True(Logged("Snapped: Fuse"));
		Host.RunSeconds(1f);
		Assert.True(Vector3.Distance(slot.transform.position, fuse.transform.position) < 0.001f);
		Assert.True(Quaternion.Angle(slot.transform.rotation, fuse.transform.rotation) < 0.1f);
		Rigidbody body = fuse.GetComponent<Rigidbody>();
		Assert.True(body.isKinematic);
		Assert.Equal(RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotation, body.constraints);
		Assert.Same(fuse, slot.GetSnappedbject());
		// Taken now, while the fuse sits in the slot, and loaded after the fuse has been taken
		// out.
		var saved = slot.GetSaveData();

		// Picked up again: released from the slot, its release message sent.
		InteractionScene.LookAt(slot.transform.position);
		InteractionScene.Press();
		Assert.Same(fuse.gameObject, player.GetCarriedObject());
		Assert.Null(slot.GetSnappedbject());
		Assert.True(door.disabled);
		Assert.True(Logged("Released: Fuse"));

		// The save taken while it sat in the slot snaps it back in when loaded.
		slot.Load(saved);
		Assert.Same(fuse, slot.GetSnappedbject());
	}

	[Fact]
	public void LeverDraggedToMaximumSendsItsMessageAndIsSaved() {
		GeneralInteraction lever = null;
		PlayerInteraction door = null;
		Action build = () => {
			InteractionScene.Menus();
			door = Scenes.Add<PlayerInteraction>(InteractionScene.Box("Door", 6f));
			Scenes.Add<InteractionEnabler>(door.gameObject, e => { e.interaction = door; e.enabledAtStart = false; });
			var go = InteractionScene.Box("Lever", 1f);
			go.transform.SetParent(GameObject.Find("Room").transform, true);
			lever = Scenes.Add<GeneralInteraction>(go, g => {
				g.actionType = GeneralInteraction.ActionType.LeverVertical;
				g.origTransform = GeneralInteraction.GetButtonTransform(go.transform);
				g.targetTransform = GeneralInteraction.GetButtonTransform(go.transform);
				g.targetTransform.rotation = g.targetTransform.worldRotation = Quaternion.Euler(-60, 0, 0);
				// With Maximum, the message goes only at full travel, so the door stays disabled
				// while the lever is part way.
				g.trigger = NaturalInteraction.Trigger.Maximum;
				g.triggerMessages = new[] { new NaturalInteraction.TriggerMessage { go = door.gameObject, message = "EnableInteraction" } };
			});
		};
		// The name contains "Main", so the SaveManager loads the last save into this scene.
		Player player = InteractionScene.Load("InteractionMain", build);
		Assert.Same(lever, player.targetedInteraction);

		// Interact held, the mouse pulls the lever down to its end instead of turning the view.
		Host.SetKey(KeyCode.E, true);
		// One frame with Interact down before the mouse moves, so the lever is grabbed first.
		Host.Step(1f / 60f);
		Vector3 look = player.GetLookDir();
		Host.SetAxis("Mouse Y", 1f);
		Host.RunSeconds(0.5f);
		Assert.True(lever.IsInteracting());
		Assert.False(player.IsMouseLookEnabled());
		Assert.True(lever.GetCompletionPercentage() > 0.2f && lever.GetCompletionPercentage() < 1f);
		Assert.True(door.disabled);
		Host.RunSeconds(1f);
		Assert.Equal(1f, lever.GetCompletionPercentage());
		Assert.True(Quaternion.Angle(Quaternion.Euler(-60, 0, 0), lever.transform.rotation) < 0.1f);
		Assert.False(door.disabled);
		Assert.True(Vector3.Angle(look, player.GetLookDir()) < 0.01f);
		Host.SetAxis("Mouse Y", 0f);
		Host.SetKey(KeyCode.E, false);
		Host.RunFrames(2);
		Assert.False(lever.IsInteracting());
		Assert.True(player.IsMouseLookEnabled());

		// Saved, then loaded into the scene anew: the lever stands where it was left.
		SaveManager.instance.Save("Manual save");
		// Set by hand, so the reload reads the save instead of starting a new game.
		SaveManager.isNewGame = false;
		// `build` runs again and points lever and door at the new scene's objects, so the checks
		// below are made on the reloaded lever.
		InteractionScene.Load("InteractionMain", build);
		Assert.True(Logged("Finished save load"));
		Assert.Equal(1f, lever.GetCompletionPercentage());
		Assert.True(Quaternion.Angle(Quaternion.Euler(-60, 0, 0), lever.transform.rotation) < 0.1f);
	}

	[Fact]
	public void LeverFiringOnLetGoSendsItsMessageAndTurnsItselfOff() {
		GeneralInteraction lever = null;
		PlayerInteraction door = null;
		InteractionScene.Load(() => {
			InteractionScene.Menus();
			door = Scenes.Add<PlayerInteraction>(InteractionScene.Box("Door", 6f));
			Scenes.Add<InteractionEnabler>(door.gameObject, e => { e.interaction = door; e.enabledAtStart = false; });
			var go = InteractionScene.Box("Lever", 1f);
			lever = Scenes.Add<GeneralInteraction>(go, g => {
				g.actionType = GeneralInteraction.ActionType.LeverVertical;
				// Start and target are the same transform, so there is no travel; the lever fires
				// on being let go.
				g.origTransform = g.targetTransform = GeneralInteraction.GetButtonTransform(go.transform);
				g.trigger = NaturalInteraction.Trigger.StopInteraction;
				g.disableWhenDone = true;
				g.triggerMessages = new[] { new NaturalInteraction.TriggerMessage { go = door.gameObject, message = "EnableInteraction" } };
			});
		});
		InteractionScene.Drag(lever, 10, i => Host.SetAxis("Mouse Y", 1f));
		Assert.False(door.disabled);
		// disableWhenDone leaves the lever unselectable.
		Assert.False(lever.selectable);
		Assert.False(lever.IsInteracting());
	}

	[Fact]
	public void EachKindOfControlMovesWithMouseOrStick() {
		LeverInteraction lever = null;
		WheelInteraction wheel = null;
		JoystickInteraction joystick = null;
		AnimatedInteraction drawer = null;
		GeneralInteraction slider = null, handle = null;
		HandleInteraction door = null;
		WireInteraction wire = null;
		PhysicsForceInteraction crate = null;
		Draggable cart = null;
		GeneralInteraction button = null;
		PlayerInteraction gate = null;
		InteractionScene.Load(() => {
			InteractionScene.Menus();
			gate = Scenes.Add<PlayerInteraction>(InteractionScene.Box("Gate", 6f));
			Scenes.Add<InteractionEnabler>(gate.gameObject, e => { e.interaction = gate; e.enabledAtStart = false; });
			// The controls sit on the ring from -100 to 80 degrees, 20 degrees apart, each reached
			// by turning the view.
			var buttonGo = InteractionScene.Control("Button", -100);
			button = Scenes.Add<GeneralInteraction>(buttonGo, g => {
				g.actionType = GeneralInteraction.ActionType.Button;
				g.origTransform = GeneralInteraction.GetButtonTransform(buttonGo.transform);
				g.targetTransform = GeneralInteraction.GetButtonTransform(buttonGo.transform);
				// The target lies 2 cm farther along the line from the world origin through the
				// button.
				g.targetTransform.position += buttonGo.transform.position.normalized * 0.02f;
				g.transitionTime = 0.2f;
				// The gate is toggled only once the button is fully in.
				g.trigger = NaturalInteraction.Trigger.Maximum;
				g.triggerMessages = new[] { new NaturalInteraction.TriggerMessage { go = gate.gameObject, message = "ToggleInteraction" } };
			});
			// Turns about x; full travel is checked as 90 degrees about x.
			lever = Scenes.Add<LeverInteraction>(InteractionScene.Control("Lever", -80), l => { l.leverDirection = LeverInteraction.LeverDirection.Vertical; l.rotationEulerAngles = Vector3.right; });
			// Turns about z; its rotation is checked as 360 degrees times its completion.
			wheel = Scenes.Add<WheelInteraction>(InteractionScene.Control("Valve", -60), w => w.rotationEulerAngles = Vector3.forward);
			joystick = Scenes.Add<JoystickInteraction>(InteractionScene.Control("Joystick", -40), j => { j.xRange = 30; j.zRange = 30; });
			// Marked legacy because the Animation component plays only legacy clips.
			var clip = new AnimationClip { name = "Open", legacy = true };
			// Linear, moving local z from 0 to 0.3 over one second.
			clip.SetCurve("", typeof(Transform), "localPosition.z", AnimationCurve.Linear(0, 0, 1, 0.3f));
			var drawerGo = InteractionScene.Control("Drawer", -20);
			var anim = Scenes.Add<Animation>(drawerGo, a => { a.clip = clip; a.AddClip(clip, "Open"); });
			drawer = Scenes.Add<AnimatedInteraction>(drawerGo, d => { d.anim = anim; d.animationName = "Open"; d.autoPlay = false; d.speed = 0.1f; });
			var sliderGo = InteractionScene.Control("Slider", 0);
			slider = Scenes.Add<GeneralInteraction>(sliderGo, g => {
				g.actionType = GeneralInteraction.ActionType.LeverHorizontal;
				g.origTransform = GeneralInteraction.GetButtonTransform(sliderGo.transform);
				g.targetTransform = GeneralInteraction.GetButtonTransform(sliderGo.transform);
				g.targetTransform.position += Vector3.right * 0.2f;
			});
			Scenes.Add<AutoMoveGeneral>(sliderGo);
			var doorGo = InteractionScene.Control("CabinetDoor", 80);
			Scenes.Add<Rigidbody>(doorGo, r => r.useGravity = false);
			// The minimum starts at 3; after the door has been swung it is expected at 0.
			Scenes.Add<HingeJoint>(doorGo, h => h.limits = new JointLimits { min = 3, max = 90 });
			var handleGo = Scenes.Go("Handle", doorGo.transform);
			// 0.4 m along the door's local -z.
			handleGo.transform.localPosition = new Vector3(0, 0, -0.4f);
			Scenes.Add<BoxCollider>(handleGo, b => b.size = Vector3.one * 0.1f);
			Scenes.Add<MeshFilter>(handleGo);
			Scenes.Add<MeshRenderer>(handleGo);
			handle = Scenes.Add<GeneralInteraction>(handleGo, g => {
				g.actionType = GeneralInteraction.ActionType.LeverVertical;
				g.origTransform = GeneralInteraction.GetButtonTransform(handleGo.transform);
				g.targetTransform = GeneralInteraction.GetButtonTransform(handleGo.transform);
				g.targetTransform.rotation = Quaternion.Euler(0, 0, -45);
			});
			door = Scenes.Add<HandleInteraction>(doorGo, d => { d.colliders = new[] { doorGo.GetComponent<Collider>() }; d.forceMultiplier = 20; d.forceDirection = Vector3.right; });
			var wireGo = InteractionScene.Control("Wire", 40);
			Scenes.Add<Rigidbody>(wireGo, r => r.useGravity = false);
			var wireRoot = Scenes.Go("WireRoot", wireGo.transform.parent);
			// The root is 1 m and the pick-up point 0.5 m below the wire's start.
			wireRoot.transform.position = wireGo.transform.position + new Vector3(0, -1, 0);
			var pickUp = Scenes.Go("PickUp", wireGo.transform.parent);
			pickUp.transform.position = wireGo.transform.position + new Vector3(0, -0.5f, 0);
			var area = Scenes.Add<BoxCollider>(Scenes.Go("WireArea", wireGo.transform.parent), b => { b.isTrigger = true; b.center = wireGo.transform.position; b.size = Vector3.one; });
			area.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
			wire = Scenes.Add<WireInteraction>(wireGo, w => { w.rootJoint = wireRoot.transform; w.pickUpPosition = pickUp.transform; w.moveArea = area; });
			var crateGo = InteractionScene.Control("Crate", 60);
			Scenes.Add<Rigidbody>(crateGo, r => r.useGravity = false);
			crate = Scenes.Add<PhysicsForceInteraction>(crateGo, p => p.forceMultiplier = 20);
			cart = Scenes.Add<Draggable>(InteractionScene.Control("Cart", 20), d => d.letGoDistance = 3);
			Scenes.Add<Rigidbody>(cart.gameObject, r => r.useGravity = false);
		});

		// Button: pressed in, it sends its message once.
		InteractionScene.LookAt(button.transform.position);
		Assert.Equal("fingerOpen", Crosshair.lastUsedIcon.name);
		InteractionScene.Press();
		// 0.3 s outlasts the 0.2 s transition, so the button is fully in.
		Host.RunSeconds(0.3f);
		Assert.True(button.IsPressed());
		// targetTransform holds a local position, so it is compared with localPosition.
		Assert.True(Vector3.Distance(button.targetTransform.position, button.transform.localPosition) < 0.001f);
		Assert.False(gate.disabled);

		// Lever: pulled down with the mouse to its full angle.
		InteractionScene.Drag(lever, 40, i => Host.SetAxis("Mouse Y", -1f));
		Assert.Equal(1f, lever.GetCompletionPercentage());
		Assert.True(Quaternion.Angle(Quaternion.Euler(90, 0, 0), lever.transform.localRotation) < 0.5f);

		// Wheel: the stick turned round in circles turns it.
		InteractionScene.Drag(wheel, 60, i => {
			// At 0.3 rad per frame, 60 frames take the stick round about 2.9 times (18 rad).
			Host.SetAxis("Joy Axis 4", Mathf.Sin(i * 0.3f));
			Host.SetAxis("Joy Axis 5", -Mathf.Cos(i * 0.3f));
		});
		Host.RunSeconds(1f);
		Assert.True(wheel.GetCompletionPercentage() > 0.2f, "wheel at " + wheel.GetCompletionPercentage());
		Assert.True(Quaternion.Angle(Quaternion.Euler(0, 0, 360f * wheel.GetCompletionPercentage()), wheel.transform.localRotation) < 1f);

		// Joystick: tilted while held, back to the centre when let go.
		InteractionScene.LookAt(joystick.transform.position);
		Host.SetKey(KeyCode.E, true);
		Host.Step(1f / 60f);
		Host.SetAxis("Mouse X", 1f);
		Host.RunSeconds(0.5f);
		Assert.True(joystick.GetHorizontal() > 0.4f);
		Assert.True(Quaternion.Angle(Quaternion.identity, joystick.transform.localRotation) > 10f);
		Host.SetAxis("Mouse X", 0f);
		Host.SetKey(KeyCode.E, false);
		Host.RunSeconds(1f);
		// After being let go and one second passing, completion is back to exactly 0.
		Assert.Equal(0f, joystick.GetCompletionPercentage());

		// Animated drawer: pulled past half way, let go, it plays on to its end.
		InteractionScene.Drag(drawer, 7, i => Host.SetAxis("Mouse Y", 1f));
		// 7 frames at speed 0.1 take the drawer past half way but not to its end.
		Assert.True(drawer.GetCompletionPercentage() > 0.5f && drawer.GetCompletionPercentage() < 1f);
		Host.RunSeconds(5f, 0.1f);
		Assert.Equal(1f, drawer.GetCompletionPercentage());

		// Slider: pushed past its middle, let go, AutoMoveGeneral carries it to the end.
		InteractionScene.Drag(slider, 20, i => Host.SetAxis("Mouse X", 1f));
		Host.RunSeconds(0.5f);
		Assert.Equal(1f, slider.GetCompletionPercentage());
		Assert.True(Vector3.Distance(slider.targetTransform.position, slider.transform.localPosition) < 0.001f);

		// Wire: taken most of the way to its pick-up point, then moved up with the mouse, no farther than its cable reaches.
		float wireY = wire.transform.position.y;
		InteractionScene.Drag(wire, 60, i => Host.SetAxis("Mouse Y", 1f));
		// The wire must end between 0.06 and 0.3 m below its start.
		Assert.True(wire.transform.position.y > wireY - 0.3f && wire.transform.position.y < wireY - 0.06f, "wire at " + wire.transform.position);
		Assert.False(wire.GetComponent<Rigidbody>().isKinematic);

		// Crate and cart: pushed by forces the mouse gives.
		InteractionScene.Drag(crate, 10, i => Host.SetAxis("Mouse X", 1f));
		Assert.True(Vector3.Dot(crate.GetComponent<Rigidbody>().velocity, crate.transform.forward) > 0.5f);
		InteractionScene.Drag(cart, 5, i => Host.SetAxis("Mouse Y", 1f));
		// Only the horizontal part of the direction from player to cart counts.
		Vector3 away = (cart.transform.position - Player.instance.transform.position);
		Assert.True(Vector3.Dot(cart.GetComponent<Rigidbody>().velocity, new Vector3(away.x, 0, away.z)) > 0.5f);

		// Cabinet door: locked until its handle is turned down, then the mouse swings it.
		InteractionScene.LookAt(door.transform.position);
		// The door cannot be selected before its handle is turned.
		Assert.False(door.selectable);
		InteractionScene.Drag(handle, 40, i => Host.SetAxis("Mouse Y", 1f));
		Assert.True(handle.GetCompletionPercentage() > 0.9f);
		Assert.True(door.selectable);
		InteractionScene.Drag(door, 10, i => Host.SetAxis("Mouse X", 1f));
		Assert.Equal(0f, door.GetComponent<HingeJoint>().limits.min);
		Assert.True(door.GetComponent<Rigidbody>().velocity.x > 0.5f);
	}

	[Fact]
	public void PunchTheBagAndKickTheCan() {
		Punchable bag = null, can = null;
		Player player = InteractionScene.Load(() => {
			// At eye height 0.8 m ahead, above the feet, so it gets punched.
			bag = InteractionScene.Punchable("PunchingBag", new Vector3(0, 1.65f, 0.8f), 0.4f);
			Scenes.Add<PunchingBag>(bag.gameObject, b => b.bag = bag.GetComponent<Rigidbody>());
			bag.callbacks = new[] { bag.gameObject };
			bag.message = "Punch";
			// Near the floor (y 0.05) and off to the side, so it gets kicked.
			can = InteractionScene.Punchable("Can", new Vector3(0.3f, 0.05f, 1.2f), 0.1f);
		});

		// Above the player's feet it is punched: pushed along the look, its bag swings away, the player breathes harder.
		InteractionScene.LookAt(bag.transform.position);
		Assert.Equal("punch", Crosshair.lastUsedIcon.name);
		InteractionScene.Press();
		Vector3 velocity = bag.GetComponent<Rigidbody>().velocity;
		Assert.True(velocity.z > 5f && velocity.y > 0f, "bag " + velocity);
		// excitement is private, so it is read through reflection.
		Assert.True((float)typeof(BreathingSound).GetField("excitement", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(BreathingSound.instance) > 0.5f);
		Assert.True(Playing("punch_bag_chain"));

		// At the feet it is kicked: along the player's facing, and higher; not within half a second of the last blow.
		InteractionScene.LookAt(can.transform.position);
		Assert.Equal("kick", Crosshair.lastUsedIcon.name);
		InteractionScene.Press();
		// This kick comes right after the punch and does nothing; the can stays still.
		Assert.Equal(Vector3.zero, can.GetComponent<Rigidbody>().velocity);
		// After half a second has passed, the next kick lands.
		Host.RunSeconds(0.5f);
		InteractionScene.Press();
		velocity = can.GetComponent<Rigidbody>().velocity;
		Assert.True(Vector3.Dot(velocity, player.transform.forward) > 0.5f && velocity.y > 0f, "can " + velocity);
	}
}
