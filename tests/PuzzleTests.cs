// Tests of the puzzles: lab, hydroponics, drill, weather station, methane, wires, combination lock, reactor and typewriter.
using System;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Scene parts of the puzzles, built as the game's scene files hold them.
static class PuzzleScene {
	// Loads a scene as the game's main scene holds the puzzle: `build` makes the puzzle and returns its persistent
	// objects; the save system (RoomManager, DimensionManager, PersistentObjects listing them, and the SaveManager the
	// Manager Loader brings, awake before the rest as its clearing of the scene's registries needs) inits them;
	// the player and the menus stand in the scene as in the start's Main scene.
	// Saves are switched off in Pollen.cfg (the tests here end in an autosave, which then only logs).
	public static void Load(DimensionManager.Dimension dimension, Func<GameObject[]> build, params string[] sounds) {
		// Saves are switched off before the scene loads, so the autosave that several tests end in
		// only logs its skip message, which those tests then look for with Logged.
		Settings.SetBool(Settings.OPTION_DISABLE_SAVES, true);
		Scenes.RegisterPrefabs();
		// The callback runs on each load of "Puzzle", Reload's included. So build runs anew each
		// time, and any test variables it assigns then point at the fresh objects.
		Host.RegisterScene("Puzzle", () => {
			if (sounds.Length > 0) GameTest.Audio(4f, sounds); // else the start's MasterAudio
			Scenes.BuildMain();
			GameObject managers = GameObject.Find("Managers");
			managers.AddComponent<Vibration>();
			managers.AddComponent<ControlMethod>();
			// The dimension is set on the manager before build runs, so it is already in place
			// while build adds the puzzle's components.
			managers.GetComponent<DimensionManager>().currentDimension = dimension;
			// Only the objects build returns go into this list. Save and Reload below do not read
			// it; they search the scene for IPersistent components themselves.
			managers.GetComponent<PersistentObjects>().peristentObjects = new List<GameObject>(build());
		});
		SceneManager.LoadScene("Puzzle");
		// One 60 Hz frame lets the new scene's objects run their first frame. Tests can then
		// assert on start-up state straight after Load, such as the android lock's count of three
		// items.
		Host.Step(1f / 60f);
	}

	/// <summary>
	/// Makes a named object with one component of type T and returns the component. Setting
	/// transform.parent keeps the world position, so the child stays at the world origin rather
	/// than at its parent; callers that want it at the parent set localPosition afterwards, as the
	/// wire sockets do.
	/// </summary>
	public static T Add<T>(string name, Transform parent = null) where T : Component {
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.parent = parent;
		return go.AddComponent<T>();
	}

	// A sliding door with its front and back panels and one sliding leaf.
	public static Door Door(string name, Vector3 position) {
		GameObject go = new GameObject(name);
		go.transform.position = position;
		Door door = go.AddComponent<Door>();
		door.frontPanelRenderer = GameObject.CreatePrimitive(PrimitiveType.Cube).GetComponent<MeshRenderer>();
		door.backPanelRenderer = GameObject.CreatePrimitive(PrimitiveType.Cube).GetComponent<MeshRenderer>();
		// Both panels are parented in one chained assignment, and assigning parent leaves them at
		// the world origin.
		door.frontPanelRenderer.transform.parent = door.backPanelRenderer.transform.parent = go.transform;
		AnimateLocalPosition leaf = Add<AnimateLocalPosition>("Leaf", go.transform);
		// The leaf's animation target is 1.2 units along the door's local x.
		leaf.to = new Vector3(1.2f, 0, 0);
		door.animators = new[] { leaf };
		return door;
	}

	// A wire of a wire box, with the position and rotation animators of its two ends.
	public static WireBoxWire Wire(string name, Transform box) {
		// The wire is parented to its box. Each end is its own child object, which carries both
		// the position and the rotation animator for that end.
		WireBoxWire w = Add<WireBoxWire>(name, box);
		w.posAnimatorA = Add<AnimateLocalPosition>("EndA", w.transform);
		w.posAnimatorB = Add<AnimateLocalPosition>("EndB", w.transform);
		// The rotation animators go on the same objects as the position animators made just above.
		w.rotAnimatorA = w.posAnimatorA.gameObject.AddComponent<AnimateLocalRotation>();
		w.rotAnimatorB = w.posAnimatorB.gameObject.AddComponent<AnimateLocalRotation>();
		return w;
	}

	// A collectable object (a small cube) lying at `position`.
	public static Collectable Collectable(string name, Vector3 position) {
		GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
		go.name = name;
		go.transform.position = position;
		// The primitive keeps its box collider, so the 0.2-unit cube can be picked up, snapped and
		// hit.
		go.transform.localScale = Vector3.one * 0.2f;
		// With the Rigidbody it falls under gravity from where it is placed.
		go.AddComponent<Rigidbody>();
		Collectable c = go.AddComponent<Collectable>();
		// The ID is the object's name, so two collectables made with the same name share an ID.
		c.collectableId = name;
		return c;
	}

	// A snap position accepting `accepted`, telling `target` by `message` on snap and release.
	public static CollectableSnapPosition Slot(string name, Vector3 position, Collectable accepted, GameObject target, string message) {
		CollectableSnapPosition slot = Add<CollectableSnapPosition>(name);
		slot.transform.position = position;
		slot.snapSettings = new CollectableSnapPosition.SnapSettings();
		// The slot accepts only this one collectable, and its list of accepted names is empty.
		slot.acceptedObjects = new[] { accepted };
		slot.acceptedObjectNames = new List<string>();
		// sendOnRelease sends the same message when the object is taken out again. The methane
		// test relies on this to switch its LED back off.
		slot.messages = new[] { new CollectableSnapPosition.SnapMessage { target = target, message = message, sendOnRelease = true } };
		return slot;
	}

	// A tutorial pop-up: its container with the keyboard and the gamepad hint, each a text and an image.
	public static TutorialPopUp Tutorial(Transform parent) {
		GameObject go = new GameObject("TutorialPopUp");
		go.transform.parent = parent;
		GameObject container = new GameObject("Container");
		container.transform.parent = go.transform;
		// Two branches, KBM and JOY, get the same layout: a Text reading "Turn" and a
		// TutorialImage with a SpriteRenderer.
		foreach (string mode in new[] { "KBM", "JOY" }) {
			GameObject m = new GameObject(mode);
			m.transform.parent = container.transform;
			GameObject text = new GameObject("Text");
			text.transform.parent = m.transform;
			text.AddComponent<UnityEngine.UI.Text>().text = "Turn";
			GameObject image = new GameObject("TutorialImage");
			image.transform.parent = m.transform;
			image.AddComponent<SpriteRenderer>();
		}
		TutorialPopUp tutorial = go.AddComponent<TutorialPopUp>();
		tutorial.buttonActionName = "";
		return tutorial;
	}

	// An LED (its inspector's color pool empty).
	public static LedLight Led(string name, Transform parent = null) {
		GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
		go.name = name;
		// A null parent leaves the LED at the scene root.
		go.transform.parent = parent;
		LedLight led = go.AddComponent<LedLight>();
		led.randomColors = new Color[0];
		return led;
	}

	// A button or lever (GeneralInteraction on a cube), its messages sent to `target`.
	public static GeneralInteraction Button(string name, Transform parent, NaturalInteraction.Trigger trigger = NaturalInteraction.Trigger.Never,
			GameObject target = null, string message = null, GeneralInteraction.ActionType type = GeneralInteraction.ActionType.Button) {
		GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
		go.name = name;
		go.transform.parent = parent;
		GeneralInteraction gi = go.AddComponent<GeneralInteraction>();
		gi.actionType = type;
		// Both the target rotation and its world rotation are the identity.
		gi.targetTransform = new GeneralInteraction.InteractionTransform { rotation = Quaternion.identity, worldRotation = Quaternion.identity };
		// The trigger defaults to Never; the tests that need messages pass Maximum or Always.
		gi.trigger = trigger;
		// Without a target, triggerMessages is left as the component has it. The battery lever and
		// the lab keys set theirs afterwards.
		if (target != null) gi.triggerMessages = new[] { new NaturalInteraction.TriggerMessage { go = target, message = message } };
		return gi;
	}

	// The state of every persistent object, by its ID, as SaveManager.SavePersistentObjects gathers it.
	public static Dictionary<string, Dictionary<string, string>> Save() {
		var saved = new Dictionary<string, Dictionary<string, string>>();
		// Object.FindObjectsOfType skips inactive objects, so a persistent object that is inactive
		// when saved is left out. A later object with the same ID overwrites the earlier entry.
		foreach (MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
			if (mb is IPersistent p && p.GetUniqueID() != null) saved[p.GetUniqueID()] = p.GetSaveData();
		return saved;
	}

	// Loads the scene anew and hands each persistent object its saved state, as SaveManager.LoadPersistentObjects does.
	public static void Reload(Dictionary<string, Dictionary<string, string>> saved) {
		// Loading Puzzle again reruns the registered callback and with it build. The test's
		// captured variables are therefore reassigned to the new objects before the saved state is
		// applied to them.
		SceneManager.LoadScene("Puzzle");
		// One frame lets the fresh objects run their start before their saved state is loaded over
		// it.
		Host.Step(1f / 60f);
		foreach (MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
			if (mb is IPersistent p && p.GetUniqueID() != null && saved.TryGetValue(p.GetUniqueID(), out var data)) {
				// Coroutines the object started in its first frame are stopped, so they do not
				// keep running after the loaded state is applied.
				mb.StopAllCoroutines();
				// Each object gets a copy of its dictionary, so whatever Load does with it leaves
				// `saved` unchanged.
				p.Load(new Dictionary<string, string>(data));
			}
		// A last frame lets the loaded state take effect before the test asserts.
		Host.Step(1f / 60f);
	}
}

/// <summary>
/// Each test builds one puzzle through PuzzleScene.Load and drives it with simulated keys and mouse
/// axes or direct calls. It checks the puzzle's fields together with the sounds (Playing) and log
/// lines (Logged) it produced, and many tests then save and reload to check the state persists.
/// NoExceptions matches stack frames of the form " at Class.", so "Door" does not match a frame of
/// DoorSecurityModule.
/// </summary>
public class PuzzleTests : GameTest {
	// No exception was thrown in the puzzle's own classes.
	bool NoExceptions(params string[] classes) => !log.Any(l => l.Contains("Exception") && classes.Any(c => l.Contains(" at " + c + ".")));

	/// <summary>
	/// Typing a word one letter short plays only the key sound. A later entry that holds the word
	/// with a stray leading letter plays the jingle.
	/// </summary>
	[Fact]
	public void TypeWriterRecognisesItsSecretWords() {
		TypeWriter writer = null;
		Dictionary<string, GeneralInteraction> keys = new Dictionary<string, GeneralInteraction>();
		PuzzleScene.Load(DimensionManager.Dimension.LIGHT, () => {
			writer = PuzzleScene.Add<TypeWriter>("TypeWriter");
			// Six keys, named by the bar-button prefix plus their letter or "enter", all under the
			// typewriter.
			foreach (string k in new[] { "p", "l", "u", "t", "o", "enter" })
				keys[k] = PuzzleScene.Button("type_writer_bar_button_" + k, writer.transform);
			// The 0.15 s transition is shorter than the 0.2 s wait in Type, so each key finishes
			// its press before the next one.
			foreach (GeneralInteraction key in keys.Values) key.transitionTime = 0.15f;
			writer.buttons = keys.Values.ToArray();
			return new GameObject[0];
		});
		// Presses each character's key with 0.2 s between presses, then enter, which gets no wait,
		// so callers wait afterwards. Any character not among the keys above makes the dictionary
		// lookup throw.
		void Type(string text) {
			foreach (char c in text) {
				keys[c.ToString()].Action();
				Host.RunSeconds(0.2f);
			}
			keys["enter"].Action();
		}
		// "plut" is one letter short: the test expects the key press sound but, 0.7 s later, no
		// jingle.
		Type("plut");
		Assert.True(Playing("typewriter_press"));
		Host.RunSeconds(0.7f);
		Assert.False(Playing("the_room_psych_test_jingle"));
		// Typed after the failed try, with a stray leading p, this entry is expected to start the
		// jingle within 0.7 s.
		Type("ppluto");
		Host.RunSeconds(0.7f);
		Assert.True(Playing("the_room_psych_test_jingle"));
		Assert.True(NoExceptions("TypeWriter", "GeneralInteraction", "NaturalInteraction", "PlayerInteraction"));
	}

	/// <summary>
	/// The lock's LED comes on only when the set of items that are on equals the required set, here
	/// items 0 and 2, with item 1 off.
	/// </summary>
	[Fact]
	public void AndroidLockSendsItsMessageWhenExactlyTheRequiredItemsAreOn() {
		AndroidLock lck = null;
		GeneralInteraction[] items = new GeneralInteraction[3];
		LedLight led = null;
		PuzzleScene.Load(DimensionManager.Dimension.LIGHT, () => {
			lck = PuzzleScene.Add<AndroidLock>("AndroidLock");
			led = PuzzleScene.Led("Led");
			lck.messageObject = led.gameObject;
			lck.message = "SetOn";
			for (int i = 0; i < 3; i++) {
				// With Trigger.Maximum each Action toggles the item, as the test shows by
				// switching item 1 on and later off.
				items[i] = PuzzleScene.Button("Item" + i, lck.transform, NaturalInteraction.Trigger.Maximum);
				items[i].gameObject.AddComponent<AndroidLockItem>();
			}
			// Item 1 is left out of the required set.
			lck.requiredItems = new[] { items[0].GetComponent<AndroidLockItem>(), items[2].GetComponent<AndroidLockItem>() };
			return new GameObject[0];
		});
		// The lock is expected to know all three items, which sit under it, by its first frame.
		Assert.Equal(3, lck.allItems.Count);
		// All three are switched on 1.1 s apart. The LED stays off because item 1, which is not
		// required, is also on.
		foreach (int i in new[] { 0, 1, 2 }) {
			items[i].Action();
			Host.RunSeconds(1.1f);
		}
		Assert.True(items[1].GetComponent<AndroidLockItem>().on);
		Assert.False(led.isOn);
		// Switching item 1 off leaves exactly items 0 and 2 on, and the LED is then expected on.
		items[1].Action();
		Host.RunSeconds(1.1f);
		Assert.True(led.isOn);
		Assert.True(NoExceptions("AndroidLock", "AndroidLockItem", "GeneralInteraction", "NaturalInteraction", "PlayerInteraction", "LedLight"));
	}

	/// <summary>
	/// Dragging the wire up into socket 0 plugs it and fulfils the combination (socket 0 filled,
	/// socket 1 empty), which opens the study door once. After a reload the door stays open and no
	/// second autosave runs.
	/// </summary>
	[Fact]
	public void PluggedWiresMatchingTheCombinationOpenTheStudyDoor() {
		WireBoxPanelPuzzle panel = null;
		WireTarget[] targets = new WireTarget[2];
		WireInteraction wire = null;
		Door door = null;
		PuzzleScene.Load(DimensionManager.Dimension.LIGHT, () => {
			door = PuzzleScene.Door("StudyDoor", new Vector3(0, 0, 2));
			panel = PuzzleScene.Add<WireBoxPanelPuzzle>("WirePanel");
			// With the panel at (1, 1, 1), the wire and the sockets below get fixed world
			// positions.
			panel.transform.position = new Vector3(1, 1, 1);
			panel.studyDoor = door;
			panel.generalDiagnosticsLights = new Light[0];
			// The combination sends OpenDoor to the panel itself.
			panel.combinations = new[] { new WireBoxPanelPuzzle.Combination { combination = new[] { true, false }, targetObject = panel.gameObject, message = "OpenDoor", onlyOnce = true } };
			for (int i = 0; i < 2; i++) {
				targets[i] = PuzzleScene.Add<WireTarget>("Socket" + i, panel.transform);
				// Sockets sit 0.3 above the panel and 0.2 apart in x: socket 0 at (1, 1.3, 1) and
				// socket 1 at (1.2, 1.3, 1).
				targets[i].transform.localPosition = new Vector3(0.2f * i, 0.3f, 0);
				// Socket 0's trigger spans x 0.925 to 1.075 and y 1.05 to 1.55. A wire lifted
				// straight up from (1, 1, 1) by more than 0.2 is inside it, and it misses socket
				// 1, whose trigger starts at x 1.125.
				Scenes.Add<BoxCollider>(targets[i].gameObject, b => { b.isTrigger = true; b.size = new Vector3(0.15f, 0.5f, 0.15f); });
				// The target position is the socket itself, where the test later expects the wire
				// to rest.
				targets[i].targetPosition = targets[i].transform;
				targets[i].messageObject = panel.gameObject;
				// Each socket tells the panel to check all its combinations.
				targets[i].message = "CheckAllCombinations";
			}
			panel.wireTargets = targets;
			GameObject cable = new GameObject("Cable1");
			cable.transform.parent = panel.transform;
			// The cable, and the wire in it, start at the panel's origin, (1, 1, 1).
			cable.transform.localPosition = Vector3.zero;
			wire = GameObject.CreatePrimitive(PrimitiveType.Cube).AddComponent<WireInteraction>();
			wire.transform.parent = cable.transform;
			wire.transform.localPosition = Vector3.zero;
			wire.transform.localScale = Vector3.one * 0.05f;
			// A 5 cm cube with gravity off stays where it is moved and does not fall away from the
			// sockets.
			wire.gameObject.AddComponent<Rigidbody>().useGravity = false;
			wire.rootJoint = new GameObject("Root").transform;
			// The root joint is one unit above the panel and the pick-up point 0.25 above it.
			wire.rootJoint.position = panel.transform.position + new Vector3(0, 1, 0);
			wire.pickUpPosition = new GameObject("PickUp").transform;
			wire.pickUpPosition.position = panel.transform.position + new Vector3(0, 0.25f, 0);
			wire.moveArea = new GameObject("MoveArea").AddComponent<BoxCollider>();
			wire.moveArea.transform.position = panel.transform.position;
			// The move area is a trigger box of the default unit size, centred on the panel.
			wire.moveArea.isTrigger = true;
			// The sockets and the wire are saved along with the panel and the door, so the plugged
			// state can be restored.
			return new[] { panel.gameObject, targets[0].gameObject, targets[1].gameObject, wire.gameObject, door.gameObject };
		}, "wire_puzzle_plug_cord", "door_pressure_open");
		// 3.5 s pass before the player takes hold of the wire.
		Host.RunSeconds(3.5f, 0.1f);
		Vector3 start = wire.transform.position;
		Player.instance.StartNaturalInteraction(wire);
		Host.SetKey(KeyCode.E, true);
		// Holding E while the mouse moves up for 0.5 s lifts the wire. It must rise more than 0.2
		// to reach socket 0's trigger.
		Host.SetAxis("Mouse Y", 1f);
		Host.RunSeconds(0.5f);
		Assert.True(wire.transform.position.y > start.y + 0.2f);
		Host.SetAxis("Mouse Y", 0f);
		// Letting go of E releases the wire where it is. Two frames later socket 0 is expected to
		// be reserved, the door open and the stat set.
		Host.SetKey(KeyCode.E, false);
		Host.RunFrames(2);
		Assert.True(targets[0].IsReserved());
		Assert.True(Playing("wire_puzzle_plug_cord"));
		Assert.True(door.GetIsOpen());
		Assert.True(StatsTracker.doorRewired);
		Assert.True(Logged("Saves disabled - skipping Autosave save."));
		Host.RunSeconds(0.5f);
		// After 0.5 s the wire is expected to sit exactly at socket 0.
		Assert.Equal(targets[0].transform.position, wire.transform.position);

		// Loaded, the wire is back in its socket; the sockets' colliders come on again and the door's combination stays done.
		PuzzleScene.Reload(PuzzleScene.Save());
		// The door is open straight after the reload, before any further time passes.
		Assert.True(door.GetIsOpen());
		Host.RunSeconds(3.5f, 0.1f);
		// Only one skip line in the whole log: neither the reload nor the 3.5 s after it triggered
		// another autosave.
		Assert.Equal(1, log.Count(l => l.StartsWith("Saves disabled")));
		Assert.True(NoExceptions("WireBoxPanelPuzzle", "WireTarget", "WireInteraction", "Door", "NaturalInteraction"));
	}

	/// <summary>
	/// The buttons toggle wires until the states match the combination. Then the LED gets Toggle
	/// once, and reaching the combination again sends nothing more.
	/// </summary>
	[Fact]
	public void WireBoxButtonsToggleWiresUntilTheCombinationSendsItsMessageOnce() {
		WireBox box = null;
		GeneralInteraction[] buttons = new GeneralInteraction[3];
		LedLight led = null;
		PuzzleScene.Load(DimensionManager.Dimension.LIGHT, () => {
			box = PuzzleScene.Add<WireBox>("WireBox");
			led = PuzzleScene.Led("Led");
			box.targetObject = led.gameObject;
			box.message = "Toggle";
			// All three wires start connected (true, true, true); the combination asks for (true,
			// false, true).
			box.initialState = new[] { true, true, true };
			box.combination = new[] { true, false, true };
			box.wires = new WireBoxWire[3];
			for (int i = 0; i < 3; i++) {
				box.wires[i] = PuzzleScene.Wire("Wire" + i, box.transform);
				// Button i sends ToggleWire with i + 1, so the wire numbers in the messages start
				// at 1.
				buttons[i] = PuzzleScene.Button("Button" + i, box.transform, NaturalInteraction.Trigger.Maximum, box.gameObject, "ToggleWire" + (i + 1));
			}
			return new GameObject[0];
		});
		Assert.True(box.wires.All(w => w.connected));
		// The first press turns wire 0 off, giving (false, true, true), which does not match.
		buttons[0].Action();
		Host.RunSeconds(1.1f);
		Assert.False(box.wires[0].connected);
		Assert.False(led.isOn);
		// Button 0 turns wire 0 back on and button 1 turns wire 1 off, giving (true, false, true),
		// which matches the combination and lights the LED.
		foreach (int i in new[] { 0, 1 }) {
			buttons[i].Action();
			Host.RunSeconds(1.1f);
		}
		Assert.True(led.isOn);
		Assert.True(Logged("The combination is now correct"));
		// Toggling wire 1 twice leaves the combination and reaches it again. The LED staying on
		// shows that Toggle was not sent a second time, which would have switched it off.
		foreach (int i in new[] { 1, 1 }) {
			buttons[i].Action();
			Host.RunSeconds(1.1f);
		}
		Assert.True(led.isOn);
		Assert.True(NoExceptions("WireBox", "WireBoxWire", "GeneralInteraction", "NaturalInteraction"));
	}

	/// <summary>
	/// With a fixed seed, a box randomized at start leaves its single wire disconnected and the LED
	/// off until the wire is toggled.
	/// </summary>
	[Fact]
	public void WireBoxRandomizedAtStartStaysShutUntilSolved() {
		WireBox box = null;
		LedLight led = null;
		PuzzleScene.Load(DimensionManager.Dimension.LIGHT, () => {
			// The seed is set inside build, before the box wakes, so its random start state is the
			// same on every run.
			UnityEngine.Random.InitState(3);
			box = PuzzleScene.Add<WireBox>("WireBox");
			led = PuzzleScene.Led("Led");
			box.targetObject = led.gameObject;
			box.message = "Toggle";
			box.randomizeAtStart = true;
			box.combination = new[] { true };
			box.wires = new[] { PuzzleScene.Wire("Wire", box.transform) };
			return new GameObject[0];
		});
		Assert.False(box.wires[0].connected);
		Assert.False(led.isOn);
		// Called directly with no wait: the LED is expected on at once, as the one wire now
		// matches the combination {true}.
		box.ToggleWire1();
		Assert.True(led.isOn);
	}

	/// <summary>
	/// Holding R hides the intro's dark sphere. Its saved state records the use, and after a reload
	/// the sphere stays hidden.
	/// </summary>
	[Fact]
	public void IntroOverlayDismissedOnceStaysGoneWhenLoaded() {
		DemoStart intro = null;
		PuzzleScene.Load(DimensionManager.Dimension.LIGHT, () => {
			intro = PuzzleScene.Add<DemoStart>("DemoStart");
			intro.darkSphere = GameObject.CreatePrimitive(PrimitiveType.Sphere).GetComponent<MeshRenderer>();
			intro.darkSphere.transform.parent = intro.transform;
			intro.infoQuad = GameObject.CreatePrimitive(PrimitiveType.Quad).transform;
			intro.infoQuad.parent = intro.transform;
			return new[] { intro.gameObject };
		});
		// R is held for two frames only, then 1.5 s pass before the check.
		Host.SetKey(KeyCode.R, true);
		Host.RunFrames(2);
		Host.SetKey(KeyCode.R, false);
		Host.RunSeconds(1.5f);
		Assert.False(intro.darkSphere.gameObject.activeSelf);

		// Reloading must keep the sphere hidden, and the state saved afterwards holds "used" as
		// "1" under the intro's ID.
		PuzzleScene.Reload(PuzzleScene.Save());
		Assert.False(intro.darkSphere.gameObject.activeSelf);
		Assert.Equal("1", PuzzleScene.Save()["demostart"]["used"]);
	}

	/// <summary>
	/// Picking up one tape leaves the panel hanging. The second pickup drops it: its hinge is
	/// removed, and it becomes a free, collectable body whose moved position survives a reload.
	/// </summary>
	[Fact]
	public void DormLoosePanelDropsAfterTwoTapesArePickedUp() {
		DormLoosePanel loose = null;
		Collectable[] tapes = new Collectable[2];
		PuzzleScene.Load(DimensionManager.Dimension.LIGHT, () => {
			loose = PuzzleScene.Add<DormLoosePanel>("DormLoosePanel");
			loose.transform.position = new Vector3(0, 1, 1);
			GameObject panel = GameObject.CreatePrimitive(PrimitiveType.Cube);
			panel.name = "Panel";
			panel.transform.parent = loose.transform;
			panel.transform.localPosition = Vector3.zero;
			loose.panel = panel.AddComponent<Rigidbody>();
			// The panel starts kinematic, with its Collectable disabled, until it drops.
			loose.panel.isKinematic = true;
			Collectable c = panel.AddComponent<Collectable>();
			c.enabled = false;
			for (int i = 0; i < 2; i++) {
				GameObject tape = GameObject.CreatePrimitive(PrimitiveType.Cube);
				tape.name = "Tape" + i;
				// Both tapes hang on the panel, and each tells the loose panel when it is picked
				// up.
				tape.transform.parent = panel.transform;
				tape.transform.localScale = Vector3.one * 0.1f;
				tapes[i] = tape.AddComponent<Collectable>();
				tapes[i].onPickupMessageTarget = loose.gameObject;
				tapes[i].onPickupMessage = "TapePickup";
			}
			return new[] { loose.gameObject };
		}, "wire_puzzle_strap");
		// The hinge is expected from the first frame, though build adds none.
		Assert.NotNull(loose.panel.GetComponent<HingeJoint>());
		Player.instance.Pickup(tapes[0]);
		Host.RunSeconds(2f);
		Assert.False(Logged("Drop Panel"));
		// The first tape is dropped before the second is picked up.
		Player.instance.DropObject();
		Player.instance.Pickup(tapes[1]);
		Host.RunSeconds(2f);
		Assert.True(Logged("Drop Panel"));
		Assert.Null(loose.panel.GetComponent<HingeJoint>());
		Assert.True(loose.panel.GetComponent<Collectable>().enabled);
		Assert.False(loose.panel.isKinematic);

		// The test moves the panel to a new spot. The reload must put it back there, and Vector3
		// == allows for a tiny float error.
		loose.panel.transform.position = new Vector3(0, 0.2f, 1.5f);
		PuzzleScene.Reload(PuzzleScene.Save());
		Assert.True(new Vector3(0, 0.2f, 1.5f) == loose.panel.transform.position);
		Assert.Null(loose.panel.GetComponent<HingeJoint>());
		Assert.True(NoExceptions("DormLoosePanel", "Collectable"));
	}

	/// <summary>
	/// Each canister snapped into its slot lights that slot's LED. With both lit the puzzle logs
	/// its solution, and taking a canister out switches its LED off again.
	/// </summary>
	[Fact]
	public void MethanePuzzleLightsALedPerFilledSlot() {
		MethanePuzzle puzzle = null;
		CollectableSnapPosition[] slots = new CollectableSnapPosition[2];
		Collectable[] canisters = new Collectable[2];
		PuzzleScene.Load(DimensionManager.Dimension.LIGHT, () => {
			puzzle = PuzzleScene.Add<MethanePuzzle>("MethanePuzzle");
			puzzle.leds = new LedLight[2];
			for (int i = 0; i < 2; i++) {
				puzzle.leds[i] = PuzzleScene.Led("Led" + i, puzzle.transform);
				// Canister i lies at (i, 0.5, 1), under its own slot at (i, 1, 0.8), and each slot
				// accepts only its own canister.
				canisters[i] = PuzzleScene.Collectable("MethaneCanister" + i, new Vector3(i, 0.5f, 1));
				slots[i] = PuzzleScene.Slot("Slot" + i, new Vector3(i, 1, 0.8f), canisters[i], puzzle.gameObject, "UpdateLeds");
			}
			puzzle.snapPositions = slots;
			// Only the slots are saved.
			return slots.Select(s => s.gameObject).ToArray();
		});
		Player.instance.Pickup(canisters[0]);
		Host.RunFrames(2);
		// SnapObject is called right after the pickup, and the held canister is expected to be the
		// one snapped.
		slots[0].SnapObject();
		Host.RunSeconds(1f);
		Assert.Equal(canisters[0], slots[0].GetSnappedbject());
		Assert.True(puzzle.leds[0].isOn);
		Assert.False(puzzle.leds[1].isOn);
		// One filled slot lights its LED but does not solve the puzzle.
		Assert.False(Logged("Methane puzzle solved"));
		Player.instance.Pickup(canisters[1]);
		Host.RunFrames(2);
		slots[1].SnapObject();
		Host.RunSeconds(1f);
		Assert.True(puzzle.leds[1].isOn);
		Assert.True(Logged("Methane puzzle solved"));
		// Picking canister 0 up again takes it out of its slot. The release message updates the
		// LEDs, and LED 0 goes off.
		Player.instance.Pickup(canisters[0]);
		Host.RunFrames(2);
		Assert.Null(slots[0].GetSnappedbject());
		Assert.False(puzzle.leds[0].isOn);
		Assert.True(NoExceptions("MethanePuzzle", "CollectableSnapPosition", "LedLight"));
	}

	/// <summary>
	/// The joystick lowers the upper drill only while the controls are powered. The power button
	/// spins the drill, and the handle frees the broken bit so it can be taken.
	/// </summary>
	[Fact]
	public void DrillJoystickMovesThePoweredDrillsAndTheHandleFreesTheBrokenBit() {
		DrillControls controls = null;
		DrillPuzzle puzzle = null;
		GeneralInteraction power = null;
		PuzzleScene.Load(DimensionManager.Dimension.LIGHT, () => {
			controls = PuzzleScene.Add<DrillControls>("DrillControls");
			controls.transform.position = new Vector3(0, 1, -2); // behind the player: its button is not what the player looks at
			controls.isPowered = true;
			controls.joystick = GameObject.CreatePrimitive(PrimitiveType.Cube).AddComponent<JoystickInteraction>();
			controls.joystick.transform.parent = controls.transform;
			// Both joystick axes get a 30-unit range.
			controls.joystick.xRange = controls.joystick.zRange = 30f;
			controls.upperDrill = new GameObject("UpperDrill").transform;
			controls.upperDrill.position = new Vector3(0, 3, 3);
			controls.lowerDrill = new GameObject("LowerDrill").transform;
			controls.lowerDrill.position = new Vector3(0, 2, 3);
			controls.upperDrillArea = new GameObject("UpperArea").AddComponent<BoxCollider>();
			controls.lowerDrillArea = new GameObject("LowerArea").AddComponent<BoxCollider>();
			controls.upperDrillArea.transform.position = new Vector3(0, 3, 3);
			controls.lowerDrillArea.transform.position = new Vector3(0, 2, 3);
			// Each area is a 4-unit box around its drill: y 1 to 5 for the upper drill and y 0 to
			// 4 for the lower.
			controls.upperDrillArea.size = controls.lowerDrillArea.size = Vector3.one * 4f;
			// The rotator sits on the upper drill's own object, so spinning it turns that drill.
			controls.drillRotate = controls.upperDrill.gameObject.AddComponent<RotateGameObject>();
			power = PuzzleScene.Button("DrillPower", controls.transform, NaturalInteraction.Trigger.Maximum, controls.gameObject, "ToggleDrill");

			puzzle = PuzzleScene.Add<DrillPuzzle>("DrillPuzzle");
			// The bit sits between the drills at y 2.5. It is held kinematic and unselectable
			// until the handle is used.
			puzzle.brokenBit = PuzzleScene.Collectable("BrokenBit", new Vector3(0, 2.5f, 3));
			puzzle.brokenBit.selectable = false;
			puzzle.brokenBit.GetComponent<Rigidbody>().isKinematic = true;
			// The slot at the bit's spot accepts only the bit and stays disabled until the handle
			// frees it.
			puzzle.drillSnapPos = PuzzleScene.Slot("DrillSlot", new Vector3(0, 2.5f, 3), puzzle.brokenBit, puzzle.gameObject, "Nothing");
			puzzle.drillSnapPos.enabled = false;
			puzzle.handle = PuzzleScene.Button("Handle", puzzle.transform, NaturalInteraction.Trigger.Maximum, puzzle.gameObject, "UseHandle", GeneralInteraction.ActionType.LeverVertical);
			// Only the slot is saved.
			return new[] { puzzle.drillSnapPos.gameObject };
		});
		Vector3 upper = controls.upperDrill.position, lower = controls.lowerDrill.position;
		Player.instance.StartNaturalInteraction(controls.joystick);
		Host.SetKey(KeyCode.E, true);
		// Mouse X held at 1 for a second: the upper drill is expected more than 0.1 lower, and the
		// lower drill unmoved.
		Host.SetAxis("Mouse X", 1f);
		Host.RunSeconds(1f);
		Host.SetAxis("Mouse X", 0f);
		Host.SetKey(KeyCode.E, false);
		Host.RunFrames(2);
		Assert.True(controls.upperDrill.position.y < upper.y - 0.1f);
		Assert.Equal(lower, controls.lowerDrill.position);

		// The power button toggles the drill. Within 0.1 s the rotator's y speed is expected at
		// 1000 and the upper drill's rotation to have changed.
		power.Action();
		Quaternion spin = controls.upperDrill.rotation;
		Host.RunSeconds(0.1f);
		Assert.Equal(1000f, controls.drillRotate.rot_speed_y);
		Assert.NotEqual(spin, controls.upperDrill.rotation);

		Player.instance.StartNaturalInteraction(puzzle.handle);
		Host.SetKey(KeyCode.E, true);
		// Mouse Y held up for 1.5 s brings the vertical lever to full travel.
		Host.SetAxis("Mouse Y", 1f);
		Host.RunSeconds(1.5f);
		Host.SetAxis("Mouse Y", 0f);
		Host.SetKey(KeyCode.E, false);
		Host.RunFrames(2);
		Assert.Equal(1f, puzzle.handle.GetCompletionPercentage());
		// At full travel the handle locks itself, enables the slot and frees the bit: selectable,
		// no longer kinematic, with its RigidbodySleep disabled.
		Assert.False(puzzle.handle.selectable);
		Assert.True(puzzle.drillSnapPos.enabled);
		Assert.True(puzzle.brokenBit.selectable);
		Assert.False(puzzle.brokenBit.GetComponent<Rigidbody>().isKinematic);
		Assert.False(puzzle.brokenBit.GetComponent<RigidbodySleep>().enabled);

		// With the power flag cleared, the joystick is expected to move the upper drill no more.
		controls.isPowered = false;
		upper = controls.upperDrill.position;
		Player.instance.StartNaturalInteraction(controls.joystick);
		Host.SetKey(KeyCode.E, true);
		Host.SetAxis("Mouse X", -1f);
		Host.RunSeconds(0.5f);
		Assert.Equal(upper, controls.upperDrill.position);
		Assert.True(NoExceptions("DrillControls", "DrillPuzzle", "RotateGameObject", "JoystickInteraction", "GeneralInteraction", "NaturalInteraction"));
	}

	/// <summary>
	/// Turning the wheel raises the four masts one after another. Once the last is up, the
	/// station's machinery stops, its warning LED goes out and the power-down sound plays; the
	/// slave's switches toggle their material's emission.
	/// </summary>
	[Fact]
	public void WeatherStationWheelRaisesTheMastAndPowersTheStationDown() {
		AtmosPuzzle atmos = null;
		WeatherStationSlave slave = null;
		GeneralInteraction[] switches = new GeneralInteraction[2];
		PuzzleScene.Load(DimensionManager.Dimension.LIGHT, () => {
			atmos = PuzzleScene.Add<AtmosPuzzle>("WeatherStation");
			atmos.transform.position = new Vector3(0, 1, 1);
			WheelInteraction wheel = GameObject.CreatePrimitive(PrimitiveType.Cylinder).AddComponent<WheelInteraction>();
			wheel.transform.parent = atmos.transform;
			// The wheel reads only Mouse X.
			wheel.useOnlyMouseX = true;
			wheel.rotationEulerAngles = Vector3.forward;
			wheel.trigger = NaturalInteraction.Trigger.Always;
			// UpdateMast is the wheel's only message, sent to the station under trigger Always,
			// where the other puzzles here use Maximum.
			wheel.triggerMessages = new[] { new NaturalInteraction.TriggerMessage { go = atmos.gameObject, message = "UpdateMast" } };
			atmos.wheelInteraction = wheel;
			// Each mast animates one unit up from where it is.
			AnimateLocalPosition Mast(string name) {
				AnimateLocalPosition m = PuzzleScene.Add<AnimateLocalPosition>(name, atmos.transform);
				m.to = Vector3.up;
				return m;
			}
			atmos.mastA = Mast("MastA");
			atmos.mastB = Mast("MastB");
			atmos.mastC = Mast("MastC");
			atmos.mastD = Mast("MastD");
			atmos.heightMeter = PuzzleScene.Add<AnimateLocalRotation>("HeightMeter", atmos.transform);
			atmos.speedMeter = PuzzleScene.Add<AnimateLocalRotation>("SpeedMeter", atmos.transform);
			atmos.speedMeterChild = PuzzleScene.Add<AnimateLocalRotation>("SpeedMeterNeedle", atmos.speedMeter.transform);
			atmos.aparatus1 = PuzzleScene.Add<AnimateLocalRotation>("Aparatus1", atmos.transform);
			// The first apparatus loops from the start, so the test can see it stop.
			atmos.aparatus1.loop = atmos.aparatus1.playOnStart = true;
			atmos.aparatus2 = PuzzleScene.Add<RotateGameObject>("Aparatus2", atmos.transform);
			atmos.aparatus3 = PuzzleScene.Add<RotateGameObject>("Aparatus3", atmos.transform);
			atmos.warningLed = PuzzleScene.Led("WarningLed", atmos.transform);
			// The warning LED starts on, and the test expects it off once the masts are up.
			atmos.warningLed.isOn = true;
			atmos.tutorial = PuzzleScene.Tutorial(atmos.transform);
			atmos.machinerySound = PuzzleScene.Add<Sound>("Machinery", atmos.transform);
			atmos.machinerySound.soundToPlay = "weather_station_machinery";
			// The machinery sound starts with the scene, so the test can see it stop.
			atmos.machinerySound.playOnStart = true;

			slave = PuzzleScene.Add<WeatherStationSlave>("WeatherStationSlave");
			slave.meshRenderer = GameObject.CreatePrimitive(PrimitiveType.Cube).GetComponent<MeshRenderer>();
			// Two materials, because the test reads the emission of slot 1.
			slave.meshRenderer.materials = new[] { new Material(Shader.Find("Standard")), new Material(Shader.Find("Standard")) };
			// The slave's emission color is green, the color the test expects on slot 1 at the
			// start and after a second press.
			slave.emissionColor = Color.green;
			for (int i = 0; i < 2; i++)
				switches[i] = PuzzleScene.Button("Switch" + i, slave.transform, NaturalInteraction.Trigger.Maximum, slave.gameObject, "Switch");
			slave.switches = switches;
			return new GameObject[0];
		}, "weather_station_machinery", "weather_station_power_down");
		Host.RunFrames(2);
		Assert.True(atmos.aparatus1.IsAnimating());
		Assert.True(Playing("weather_station_machinery"));
		Player.instance.StartNaturalInteraction(atmos.wheelInteraction);
		Host.SetKey(KeyCode.E, true);
		// Mouse X at 1 for 30 frames: mast A is partly up and mast D has not moved, so the masts
		// rise in order.
		Host.SetAxis("Mouse X", 1f);
		Host.RunFrames(30);
		Assert.True(atmos.mastA.GetAnimationPhase() > 0f && atmos.mastD.GetAnimationPhase() == 0f);
		Assert.True(atmos.warningLed.isOn);
		// Then Mouse X at 6 for 30 frames and at rest for 50 more, after which mast D is past 0.9
		// of its way.
		Host.SetAxis("Mouse X", 6f);
		Host.RunFrames(30);
		Host.SetAxis("Mouse X", 0f);
		Host.RunFrames(50);
		Host.SetKey(KeyCode.E, false);
		Host.RunFrames(2);
		Assert.True(atmos.mastD.GetAnimationPhase() > 0.9f);
		Assert.False(atmos.aparatus1.IsAnimating());
		Assert.False(atmos.aparatus2.enabled);
		Assert.False(atmos.warningLed.isOn);
		Assert.True(Playing("weather_station_power_down"));
		Assert.False(Playing("weather_station_machinery"));

		Assert.Equal(Color.green, slave.meshRenderer.materials[1].GetColor("_EmissionColor"));
		// Switch 1 turns slot 1's emission black, and a second press brings back green.
		switches[1].Action();
		Host.RunSeconds(1.1f);
		Assert.Equal(Color.black, slave.meshRenderer.materials[1].GetColor("_EmissionColor"));
		switches[1].Action();
		Host.RunSeconds(1.1f);
		Assert.Equal(Color.green, slave.meshRenderer.materials[1].GetColor("_EmissionColor"));
		Assert.True(NoExceptions("AtmosPuzzle", "WeatherStationSlave", "WheelInteraction", "NaturalInteraction"));
	}

	// The hydroponics room: the nutrient pump with its two tank slots and start button, the drain and the electrified water.
	void BuildHydroponics(DimensionManager.Dimension dimension, out Hydroponics hydro, out NutrientPump pump, out GeneralInteraction start, out Collectable[] tanks) {
		// Locals first: C# does not let the build lambda assign out parameters, so the lambda
		// fills h, p, b and t, and they are copied out once Load returns.
		Hydroponics h = null;
		NutrientPump p = null;
		GeneralInteraction b = null;
		Collectable[] t = new Collectable[2];
		PuzzleScene.Load(dimension, () => {
			h = PuzzleScene.Add<Hydroponics>("Hydroponics");
			// The electrified water has a spark light, a sound, a Sparks object and a trigger
			// collider. The drain test expects the Sparks object inactive, the collider disabled
			// and later the light off.
			h.electricity = PuzzleScene.Add<ElectricityPlane>("ElectrifiedWater", h.transform);
			h.electricity.light = PuzzleScene.Add<Light>("SparkLight", h.electricity.transform);
			h.electricity.soundToPlay = h.electricity.gameObject.AddComponent<Sound>();
			h.electricity.soundToPlay.soundToPlay = "electric_sparks";
			h.electricity.disableObjects = new[] { new GameObject("Sparks") };
			h.electricity.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			p = PuzzleScene.Add<NutrientPump>("NutrientPump");
			p.gameObject.AddComponent<Sound>().soundToPlay = "nutrient_pump_loop";
			// The empty arrays give the pump no flow sounds and no sound areas.
			p.waterflowSounds = new Sound[0];
			p.soundAreas = new SoundArea[0];
			p.messageTarget = h.gameObject;
			// The pump sends DrainTunnelWater to the hydroponics.
			p.message = "DrainTunnelWater";
			// Tank i lies at (i, 0.5, 1), under its slot at (i, 1, 0.8).
			for (int i = 0; i < 2; i++) t[i] = PuzzleScene.Collectable("NutrientTank" + i, new Vector3(i, 0.5f, 1));
			p.tankASlot = PuzzleScene.Slot("TankA", new Vector3(0, 1, 0.8f), t[0], p.gameObject, "Nothing");
			p.tankBSlot = PuzzleScene.Slot("TankB", new Vector3(1, 1, 0.8f), t[1], p.gameObject, "Nothing");
			// The start button sends StartPump to the pump.
			b = PuzzleScene.Button("StartPump", p.transform, NaturalInteraction.Trigger.Maximum, p.gameObject, "StartPump");
			// The hydroponics, the pump and both slots are saved.
			return new[] { h.gameObject, p.gameObject, p.tankASlot.gameObject, p.tankBSlot.gameObject };
		}, "nutrient_pump_start", "nutrient_pump_loop", "elevator_call", "electric_sparks");
		hydro = h;
		pump = p;
		start = b;
		tanks = t;
	}

	/// <summary>
	/// In the light dimension the pump will not start without both tanks. Started with them, it
	/// drains the water and switches off the electricity, and the state survives a reload.
	/// </summary>
	[Fact]
	public void NutrientPumpDrainsTheTunnelWaterAndSwitchesTheElectricityOffInTheLightDimension() {
		BuildHydroponics(DimensionManager.Dimension.LIGHT, out Hydroponics hydro, out NutrientPump pump, out GeneralInteraction start, out Collectable[] tanks);
		// After 7 s the water is live and its sparks sound is playing.
		Host.RunSeconds(7f, 0.1f);
		Assert.True(hydro.electricity.ElectricityOn());
		Assert.True(Playing("electric_sparks"));
		// Pressed with no tanks in place: the pump stays off and the test expects the
		// elevator_call sound.
		start.Action();
		Host.RunSeconds(1.1f);
		Assert.False(pump.running);
		Assert.True(Playing("elevator_call"));
		foreach (int i in new[] { 0, 1 }) {
			Player.instance.Pickup(tanks[i]);
			Host.RunFrames(2);
			(i == 0 ? pump.tankASlot : pump.tankBSlot).SnapObject();
			Host.RunSeconds(1f);
		}
		// With both tanks snapped, a second press starts the pump within two frames.
		start.Action();
		Host.RunFrames(2);
		Assert.True(pump.running);
		Assert.True(Playing("nutrient_pump_loop"));
		Assert.False(hydro.electricity.ElectricityOn());
		Assert.False(hydro.electricity.disableObjects[0].activeSelf);
		Assert.False(hydro.electricity.GetComponent<BoxCollider>().enabled);
		Assert.True(StatsTracker.floorDryed);
		Assert.True(Logged("Saves disabled - skipping Autosave save."));
		// 7 s later the spark light is off too.
		Host.RunSeconds(7f, 0.1f);
		Assert.False(hydro.electricity.light.enabled);

		PuzzleScene.Reload(PuzzleScene.Save());
		Assert.False(hydro.electricity.ElectricityOn());
		Assert.True(pump.running);
		Assert.True(NoExceptions("Hydroponics", "NutrientPump", "ElectricityPlane", "CollectableSnapPosition"));
	}

	/// <summary>
	/// In the dark dimension the water is expected to stay live.
	/// </summary>
	[Fact]
	public void TunnelWaterStaysElectrifiedWhenThePumpRunsInTheDarkDimension() {
		BuildHydroponics(DimensionManager.Dimension.DARK, out Hydroponics hydro, out NutrientPump pump, out GeneralInteraction start, out Collectable[] tanks);
		// Called directly on the hydroponics, without the pump: the water stays live and the stat
		// is not set.
		hydro.DrainTunnelWater();
		Assert.True(hydro.electricity.ElectricityOn());
		Assert.False(StatsTracker.floorDryed);
	}

	/// <summary>
	/// In the light dimension, a portal preparing to open wakes the room's foliage renderer, and it
	/// reports ready only once the particles are ready.
	/// </summary>
	[Fact]
	public void HydroponicsRoomWaitsForItsFoliageBeforeItOpensInTheLightDimension() {
		Room room = null;
		RoomPortal portal = null;
		GPUTreeParticleRenderer trees = null;
		PuzzleScene.Load(DimensionManager.Dimension.LIGHT, () => {
			GameObject go = new GameObject("HubHydroponics");
			// The room's object stays inactive while its parts are added. Its components then wake
			// only at SetActive(true) below, after every field is set.
			go.SetActive(false);
			go.transform.position = new Vector3(0, 0, 20);
			room = go.AddComponent<Room>();
			room.connectedPortals = new List<RoomPortal>();
			HydroFoliageSynchronizer sync = PuzzleScene.Add<HydroFoliageSynchronizer>("FoliageSynchronizer", go.transform);
			trees = PuzzleScene.Add<GPUTreeParticleRenderer>("Foliage", go.transform);
			trees.material = new Material(Shader.Find("Custom/GPUTreeParticles"));
			// The foliage starts inactive, and the test expects the portal's preparing to switch
			// it on.
			trees.gameObject.SetActive(false);
			sync.gpuTreeParticleRenderer = trees;
			go.SetActive(true);
			portal = BaseScene.Portal(room, null);
			return new GameObject[0];
		});
		Host.RunFrames(2);
		// Two frames in, the room is not active yet.
		Assert.False(room.IsActive());
		portal.PrepareForOpening();
		Assert.True(trees.gameObject.activeSelf);
		Assert.False(portal.IsReady());
		Host.RunSeconds(1f);
		Assert.True(trees.ParticlesReady());
		Assert.True(portal.IsReady());
		Assert.True(NoExceptions("HydroFoliageSynchronizer", "Room", "GPUTreeParticleRenderer"));
	}

	/// <summary>
	/// Opening the portal right after preparing it, without waiting for ready, still ends with the
	/// room active and the portal ready within a second.
	/// </summary>
	[Fact]
	public void RoomActivatedBeforeItsAsyncStepStillBecomesReady() {
		Room room = null;
		RoomPortal portal = null;
		PuzzleScene.Load(DimensionManager.Dimension.LIGHT, () => {
			room = PuzzleScene.Add<Room>("Storage");
			room.connectedPortals = new List<RoomPortal>();
			room.transform.position = new Vector3(0, 0, 20);
			portal = BaseScene.Portal(room, null);
			return new GameObject[0];
		});
		Host.RunFrames(2);
		// Open is called in the same frame as prepare.
		portal.PrepareForOpening();
		portal.SetOpen(true);
		Host.RunSeconds(1f);
		Assert.True(room.IsActive());
		Assert.True(portal.IsReady());
	}

	// The reactor's sounds and rods, and the control room with its crane, monitor, lights and door security console.
	static ControlRoom BuildControlRoom(out Light roomLight, out GeneralInteraction securityButton) {
		// The reactor gets three rods, a hatch animator, a corridor door, a dark air-conditioning
		// sound and three power-on sounds. Its center is its own transform.
		ReactorAudio reactor = PuzzleScene.Add<ReactorAudio>("ReactorAudio");
		reactor.rodAnimators = new[] { 0, 1, 2 }.Select(i => PuzzleScene.Add<AnimateLocalPosition>("Rod" + i, reactor.transform)).ToArray();
		reactor.reactorHatch = PuzzleScene.Add<AnimateLocalRotation>("ReactorHatch", reactor.transform);
		reactor.center = reactor.transform;
		reactor.corridorDoor = PuzzleScene.Add<ReactorDoor>("CorridorDoor", reactor.transform);
		reactor.darkAircon = PuzzleScene.Add<Sound>("DarkAircon", reactor.transform);
		// Each power-on sound object is named after the sound it plays.
		reactor.powerOnSounds = new[] { "reactor_power_on", "reactor_power_on_2", "reactor_power_on_3" }.Select(n => {
			Sound snd = PuzzleScene.Add<Sound>(n, reactor.transform);
			snd.soundToPlay = n;
			return snd;
		}).ToArray();

		GameObject root = new GameObject("ControlRoomRoot");
		// The control room, its ceiling light, crane, monitor and monitor camera all sit under one
		// root.
		ControlRoom control = PuzzleScene.Add<ControlRoom>("ControlRoom", root.transform);
		control.ignoreLights = new Light[0];
		roomLight = PuzzleScene.Add<Light>("CeilingLight", root.transform);
		control.crane = PuzzleScene.Add<CraneController>("Crane", root.transform);
		control.crane.magnet = PuzzleScene.Add<Magnet>("Magnet", control.crane.transform);
		// The magnet is disabled, with no magnet objects. Both joystick lists are one shared empty
		// array.
		control.crane.magnet.enabled = false;
		control.crane.magnetObjects = new GameObject[0];
		control.crane.controlJoysticks = control.crane.verticalJoysticks = new JoystickInteraction[0];
		GameObject button = GameObject.CreatePrimitive(PrimitiveType.Cube);
		button.transform.parent = control.crane.transform;
		AnimateEmission emission = button.AddComponent<AnimateEmission>();
		emission.renderer = button.GetComponent<MeshRenderer>();
		emission.renderer.materials = new[] { new Material(Shader.Find("Standard")) };
		// The magnet button's emission works on a single Standard material.
		control.crane.magnetButtonEmission = emission;
		control.monitor = PuzzleScene.Add<Monitor>("Monitor", root.transform);
		control.monitor.offlineOverlay = new GameObject("Offline");
		GameObject screen = GameObject.CreatePrimitive(PrimitiveType.Cube);
		screen.transform.parent = control.monitor.transform;
		control.monitor.transform.position = new Vector3(0, 1.6f, 2f);
		// The screen cube is the left eye, and its collider marks the monitor's bounds. The right
		// eye is a separate quad.
		control.monitor.leftEye = screen.GetComponent<MeshRenderer>();
		control.monitor.rightEye = GameObject.CreatePrimitive(PrimitiveType.Quad).GetComponent<MeshRenderer>();
		control.monitor.rightEye.transform.parent = control.monitor.transform;
		control.monitor.boundsCollider = screen.GetComponent<Collider>();
		control.monitor.monitorCamera = PuzzleScene.Add<MonitorCamera>("MonitorCamera", root.transform);
		control.monitor.monitorCamera.leftCamera = PuzzleScene.Add<Camera>("Left", control.monitor.monitorCamera.transform);
		control.monitor.monitorCamera.rightCamera = PuzzleScene.Add<Camera>("Right", control.monitor.monitorCamera.transform);
		control.computerNoise = new GameObject("ComputerNoise");
		GameObject console = new GameObject("SecurityConsole");
		console.transform.parent = control.transform;
		DoorSecurityModule module = PuzzleScene.Add<DoorSecurityModule>("SecurityModule", console.transform);
		// The corridor door stands at (3, 0, 0).
		module.door = PuzzleScene.Door("ReactorCorridorDoor", new Vector3(3, 0, 0));
		// Chained assignments make all four status LEDs one LED and all four button LEDs another.
		module.frontOpen = module.frontLocked = module.backOpen = module.backLocked = PuzzleScene.Led("DoorLed", module.transform);
		module.frontOpenButton = module.backOpenButton = module.backLockedButton = module.frontLockedButton = PuzzleScene.Led("DoorButtonLed", module.transform);
		// The open button has trigger Never and no target. The calibration test reads only its
		// disabled flag.
		securityButton = PuzzleScene.Button("OpenButton", module.transform);
		GameObject overrides = new GameObject("Overrides");
		overrides.transform.parent = console.transform;
		// The override is a child of the console's Overrides object.
		PuzzleScene.Add<DoorSecurityOverride>("SecurityOverride", overrides.transform);
		// The control room and the reactor share one hatch animator.
		control.reactorHatch = reactor.reactorHatch;

		return control;
	}

	/// <summary>
	/// Turning each meter's knob to its combination calibrates the panel. With all three meters
	/// done, the control room gets electricity: the security button, room light, crane, monitor and
	/// power LEDs come on, and this survives a reload.
	/// </summary>
	[Fact]
	public void CalibratingTheReactorPanelPowersTheBaseThroughTheControlRoom() {
		PowerCalibrationPanel panel = null;
		ControlRoom control = null;
		GeneralInteraction[] meterButtons = new GeneralInteraction[3];
		GeneralInteraction securityButton = null;
		LedLight powerLed = null, offLed = null;
		Light roomLight = null;
		PuzzleScene.Load(DimensionManager.Dimension.LIGHT, () => {
			control = BuildControlRoom(out roomLight, out securityButton);
			panel = PuzzleScene.Add<PowerCalibrationPanel>("PowerCalibrationPanel");
			panel.randomizeCombinations = false;
			// Randomizing is off, so these combinations hold. Each adds one 0.5, matching the test
			// turning one more knob to about 0.5 for each meter.
			panel.combinations = new[] { new Vector3(0.5f, 0f, 0f), new Vector3(0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0.5f) };
			panel.needles = new[] { 0, 1, 2 }.Select(i => new GameObject("Needle" + i)).ToArray();
			panel.calibrationDoneLights = new[] { 0, 1, 2 }.Select(i => PuzzleScene.Add<Light>("Done" + i, panel.transform)).ToArray();
			panel.buttonLights = new[] { 0, 1, 2 }.Select(i => PuzzleScene.Add<Light>("ButtonLight" + i, panel.transform)).ToArray();
			for (int i = 0; i < 3; i++)
				meterButtons[i] = PuzzleScene.Button("Meter" + (i + 1), panel.transform, NaturalInteraction.Trigger.Maximum, panel.gameObject, "ActivateMeter" + (i + 1));
			panel.buttons = meterButtons;
			panel.knobs = new[] { 0, 1, 2 }.Select(i => {
				LeverInteraction knob = GameObject.CreatePrimitive(PrimitiveType.Cylinder).AddComponent<LeverInteraction>();
				knob.name = "Knob" + i;
				knob.transform.parent = panel.transform;
				return knob;
			}).ToArray();
			powerLed = PuzzleScene.Led("PowerLed");
			// The power LED starts inactive and the no-power LED active; the test expects them to
			// swap once power is on.
			powerLed.gameObject.SetActive(false);
			offLed = PuzzleScene.Led("NoPowerLed");
			panel.controlledLeds = new[] { powerLed };
			panel.controlledLedsOff = new[] { offLed };
			return new[] { control.gameObject, panel.gameObject };
		}, "reactor_power_on", "reactor_power_on_2", "reactor_power_on_3");
		// Before calibration: no electricity, the security button disabled, the room light off and
		// the monitor's offline overlay shown.
		Assert.False(control.electricityOn);
		Assert.True(securityButton.disabled);
		Assert.False(roomLight.gameObject.activeSelf);
		Assert.True(control.monitor.offlineOverlay.activeSelf);

		void Turn(int knob) {
			Player.instance.StartNaturalInteraction(panel.knobs[knob]);
			Host.SetKey(KeyCode.E, true);
			Host.SetAxis("Mouse X", 1f);
			while (panel.knobs[knob].GetCompletionPercentage() < 0.45f && Time.time < 30f) Host.Step(1f / 60f);
			Host.SetAxis("Mouse X", 0f);
			Host.SetKey(KeyCode.E, false);
			Host.RunFrames(2);
		}
		// Knob 0 calibrates meter 1 without its button being pressed first.
		Turn(0);
		Assert.True(panel.calibrated[0]);
		Assert.True(panel.calibrationDoneLights[0].enabled);
		Assert.False(panel.calibrated[1]);
		Assert.False(control.electricityOn);
		// Meters 2 and 3 are each chosen with their button first, and neither counts as calibrated
		// until its knob is turned.
		foreach (int i in new[] { 1, 2 }) {
			meterButtons[i].Action();
			Host.RunSeconds(1.1f);
			Assert.False(panel.calibrated[i]);
			Turn(i);
		}
		Assert.True(panel.calibrated.All(c => c));
		Assert.True(StatsTracker.generatorFixed);
		Assert.True(control.electricityOn);
		Assert.False(securityButton.disabled);
		Assert.True(roomLight.gameObject.activeSelf);
		Assert.True(control.crane.powered);
		Assert.False(control.monitor.offlineOverlay.activeSelf);
		// Two frames after power-on the left eye shows the monitor camera's texture as its
		// emission map, and the right eye is off.
		Host.RunFrames(2);
		Assert.Same(control.monitor.monitorCamera.GetTexture(), control.monitor.leftEye.material.GetTexture("_EmissionMap"));
		Assert.False(control.monitor.rightEye.enabled);
		Assert.True(powerLed.gameObject.activeSelf && !offLed.gameObject.activeSelf);
		Assert.True(Playing("reactor_power_on"));
		Assert.True(Logged("Saves disabled - skipping Autosave save."));

		PuzzleScene.Reload(PuzzleScene.Save());
		Assert.True(panel.calibrated.All(c => c));
		Assert.True(control.electricityOn);
		Assert.True(roomLight.gameObject.activeSelf);
		Assert.True(NoExceptions("PowerCalibrationPanel", "ControlRoom", "Monitor", "MonitorCamera", "CraneController", "LeverInteraction", "ReactorAudio"));
	}

	/// <summary>
	/// The pulled emergency battery falls into the pit and sets off a short flash. Entering the
	/// storage turns the lights off only once the lab key is held, and after a reload the lights
	/// stay off while electricity stays on.
	/// </summary>
	[Fact]
	public void ReactorPitFlashesTheBatteryFallsAndTheStorageGoesDarkWithTheLabKey() {
		ControlRoom control = null;
		Light roomLight = null;
		ReactorPit pit = null;
		EmergencyBattery battery = null;
		GeneralInteraction batteryLever = null;
		StorageDarkness storage = null;
		QuestItem key = null;
		PuzzleScene.Load(DimensionManager.Dimension.LIGHT, () => {
			control = BuildControlRoom(out roomLight, out GeneralInteraction securityButton);
			// Electricity starts on, so the storage darkness can turn the room light off.
			control.electricityOn = true;
			pit = Zone<ReactorPit>("ReactorPit", new Vector3(0, 0.5f, 2), new Vector3(2, 1, 2));
			pit.flashingLight = PuzzleScene.Add<Light>("PitLight", pit.transform);
			// The pit light starts disabled at zero intensity, so the flash is seen coming from
			// the pit.
			pit.flashingLight.enabled = false;
			pit.flashingLight.intensity = 0f;
			GameObject holder = new GameObject("BatteryHolder");
			// The holder stands at (0, 2, 2), straight above the pit's centre at (0, 0.5, 2).
			holder.transform.position = new Vector3(0, 2, 2);
			batteryLever = PuzzleScene.Button("EmergencyBattery", holder.transform, NaturalInteraction.Trigger.Always, null, null, GeneralInteraction.ActionType.LeverVertical);
			// The lever sends Move, with its completion, to its own object, where the
			// EmergencyBattery is added just below.
			batteryLever.triggerMessages = new[] { new NaturalInteraction.TriggerMessage { go = batteryLever.gameObject, message = "Move", passCompletionPercentage = true } };
			battery = batteryLever.gameObject.AddComponent<EmergencyBattery>();
			storage = Zone<StorageDarkness>("StorageDarkness", Vector3.up, Vector3.one, false);
			storage.soundPos = storage.transform;
			key = GameObject.CreatePrimitive(PrimitiveType.Cube).AddComponent<QuestItem>();
			key.name = "LabKey1";
			key.collectableId = "LabKey1";
			key.questItemID = QuestItem.ID.LAB_KEY_1;
			key.transform.position = new Vector3(3, 0.5f, 0);
			// Only the control room and the storage darkness are saved.
			return new[] { control.gameObject, storage.gameObject };
		}, "gravity_gun_rotation", "big_lights_off");

		// Pulled out, the battery falls into the pit below it, which flashes.
		Player.instance.StartNaturalInteraction(batteryLever);
		Host.SetKey(KeyCode.E, true);
		Host.SetAxis("Mouse Y", 1f);
		Host.RunSeconds(0.5f);
		Host.SetKey(KeyCode.E, false);
		Host.SetAxis("Mouse Y", 0f);
		Host.RunFrames(2);
		// Once pulled, the battery is expected to have a Rigidbody of mass 9 and the lever to be
		// locked.
		Rigidbody fallen = battery.GetComponent<Rigidbody>();
		Assert.NotNull(fallen);
		Assert.Equal(9f, fallen.mass);
		Assert.False(batteryLever.selectable);
		// Waits at most 60 frames for the flash to begin, then 0.3 s more.
		for (int i = 0; i < 60 && !pit.flashingLight.enabled; i++) Host.Step(1f / 60f);
		Host.RunSeconds(0.3f);
		Assert.True(Playing("gravity_gun_rotation"));
		// Mid-flash the light is expected at intensity 8, and 1.5 s later off again, with the
		// battery and the lever disabled.
		Assert.True(pit.flashingLight.enabled && pit.flashingLight.intensity == 8f);
		Host.RunSeconds(1.5f);
		Assert.False(pit.flashingLight.enabled);
		Assert.False(battery.enabled || batteryLever.enabled);

		// Into the storage without the lab key, then with it.
		Switch(storage, true);
		// Without the key the lights stay on, and the test leaves the storage again.
		Assert.False(storage.LightsOff());
		Switch(storage, false);
		// Given the key and 0.5 s, the next entry turns the storage and the control room's light
		// dark and plays big_lights_off.
		Inventory.instance.AddItem(key);
		Host.RunSeconds(0.5f);
		Switch(storage, true);
		Assert.True(storage.LightsOff());
		Assert.False(roomLight.gameObject.activeSelf);
		Assert.True(Playing("big_lights_off"));
		PuzzleScene.Reload(PuzzleScene.Save());
		Assert.True(storage.LightsOff());
		Assert.True(control.electricityOn);
		Assert.False(roomLight.gameObject.activeSelf);
		Assert.True(NoExceptions("ReactorPit", "EmergencyBattery", "StorageDarkness", "ControlRoom", "GeneralInteraction"));
	}

	// A gravity gun: its two rotating joints, the beam's start (the beam runs along its up axis) pointed at `aim`,
	// the beam, dot, lights, sound and power LED.
	static GravityGunController GravityGun(string name, Vector3 position, Vector3 aim) {
		GravityGunController gun = PuzzleScene.Add<GravityGunController>(name);
		gun.transform.position = position;
		gun.rotA = new GameObject("RotA").transform;
		// SetParent with false keeps the local origin, so rotA, rotB and the ray start all sit at
		// the gun's position.
		gun.rotA.SetParent(gun.transform, false);
		gun.rotB = new GameObject("RotB").transform;
		gun.rotB.SetParent(gun.rotA, false);
		gun.rayStart = new GameObject("RayStart").transform;
		gun.rayStart.SetParent(gun.rotB, false);
		// Points the ray start's up axis at `aim`. A gun at (0, 1, 4) aimed at (0, 1, 8) gets the
		// direction (0, 0, 4), turning up to +z. Aimed at (0, 10, 4), the direction (0, 9, 0)
		// leaves the beam pointing straight up.
		gun.rayStart.rotation = Quaternion.FromToRotation(Vector3.up, aim - position);
		// Damping and acceleration are the same on both axes.
		gun.damp = new Vector2(0.9f, 0.9f);
		gun.acceleration = new Vector2(0.1f, 0.1f);
		gun.laserBeam = new GameObject("LaserBeam");
		// The beam object hangs under the ray start, so it follows the aim.
		gun.laserBeam.transform.SetParent(gun.rayStart, false);
		gun.laserDot = new GameObject("LaserDot");
		gun.laserLight = PuzzleScene.Add<Light>("LaserLight", gun.transform);
		gun.laserTubeLight = PuzzleScene.Add<CustomLight>("LaserTube", gun.transform);
		gun.beamSound = PuzzleScene.Add<Sound>("BeamSound", gun.transform);
		gun.beamSound.soundToPlay = "gravity_gun_beam";
		gun.powerLed = PuzzleScene.Led("PowerLed", gun.transform);
		// ~0 sets every layer in the mask.
		gun.laserLayers = ~0;
		return gun;
	}

	// The lab: the exhaust fans of both dimensions with their shakes and clangs, the pieces the dark fan breaks into,
	// the two gravity guns (the dark one aimed at `darkAim`), the propel area, sparks and the player blocker.
	static LabPuzzle BuildLab(Vector3 darkAim, DimensionManager.Dimension dimension) {
		// The lab stands at (0, 1, 8), where both exhaust fans are placed.
		LabPuzzle lab = PuzzleScene.Add<LabPuzzle>("LabPuzzle");
		lab.transform.position = new Vector3(0, 1, 8);
		GameObject dark = new GameObject("DarkLab");
		// The dark group is a DimensionItem for the dark dimension and the light group one for the
		// light dimension. The lab keeps the dark one.
		dark.AddComponent<DimensionItem>().existsIn = DimensionManager.Dimension.DARK;
		lab.darkDimension = dark.GetComponent<DimensionItem>();
		GameObject light = new GameObject("LightLab");
		light.AddComponent<DimensionItem>().existsIn = DimensionManager.Dimension.LIGHT;
		// Makes a fan cube under `parent` at the lab's position. With the group at the origin,
		// local and world positions agree.
		GameObject Fan(string name, Transform parent) {
			GameObject fan = GameObject.CreatePrimitive(PrimitiveType.Cube);
			fan.name = name;
			fan.transform.SetParent(parent, false);
			fan.transform.position = lab.transform.position;
			AnimateLocalPosition shake = fan.AddComponent<AnimateLocalPosition>();
			// The shake ping-pongs 2 cm along x every 0.1 s in a loop, from the fan's own local
			// position.
			shake.type = SimpleAnimator.AnimationType.PING_PONG;
			shake.loop = true;
			shake.duration = 0.1f;
			shake.from = fan.transform.localPosition;
			shake.to = shake.from + new Vector3(0.02f, 0, 0);
			return fan;
		}
		lab.darkWorldExhaustFan = Fan("DarkExhaustFan", dark.transform);
		lab.lightWorldExhaustFan = Fan("LightExhaustFan", light.transform);
		lab.smallClang = PuzzleScene.Add<AnimateLocalPosition>("SmallClang", lab.transform);
		lab.bigClang = PuzzleScene.Add<AnimateLocalPosition>("BigClang", lab.transform);
		lab.piecesToBreakOff = new GameObject[2];
		lab.breakOffPiecePositions = new Transform[2];
		for (int i = 0; i < 2; i++) {
			// The two pieces start as inactive children of the dark fan. Their rest positions are
			// (0, 0.2, 6) and (1, 0.2, 6).
			lab.piecesToBreakOff[i] = GameObject.CreatePrimitive(PrimitiveType.Cube);
			lab.piecesToBreakOff[i].name = "FanPiece" + i;
			lab.piecesToBreakOff[i].transform.SetParent(lab.darkWorldExhaustFan.transform, false);
			lab.piecesToBreakOff[i].SetActive(false);
			lab.breakOffPiecePositions[i] = new GameObject("PieceRest" + i).transform;
			lab.breakOffPiecePositions[i].position = new Vector3(i, 0.2f, 6);
		}
		lab.sparks = new GameObject("Sparks");
		// The sparks start inactive and the player blocker active; the fan tests expect the
		// reverse once the fan is gone.
		lab.sparks.SetActive(false);
		lab.playerBlocker = new GameObject("PlayerBlocker");
		lab.propelArea = PuzzleScene.Add<AreaTracker>("PropelArea", lab.transform);
		lab.propelArea.gameObject.AddComponent<BoxCollider>().isTrigger = true;
		// The dark gun stands at (0, 1, 4) aimed at `darkAim`, and the light gun at (2, 1, 4)
		// aimed at the lab.
		lab.darkDimensionGravityGun = GravityGun("DarkGravityGun", new Vector3(0, 1, 4), darkAim);
		lab.lightDimensionGravityGun = GravityGun("LightGravityGun", new Vector3(2, 1, 4), lab.transform.position);
		// Only the light gun goes under its group, so it is inactive in the dark dimension, while
		// the dark gun stays at the scene root.
		lab.lightDimensionGravityGun.transform.parent = light.transform;
		// The group that does not match the dimension is switched off after everything is built.
		dark.SetActive(dimension == DimensionManager.Dimension.DARK);
		light.SetActive(dimension == DimensionManager.Dimension.LIGHT);
		return lab;
	}

	/// <summary>
	/// The lab and both guns are saved in every lab test.
	/// </summary>
	static GameObject[] LabPersistent(LabPuzzle lab) =>
		new[] { lab.gameObject, lab.darkDimensionGravityGun.gameObject, lab.lightDimensionGravityGun.gameObject };

	/// <summary>
	/// Aimed at the dark fan, the dark gun shakes it and breaks it off. The fan's pieces fall free,
	/// the sparks start and the player blocker goes; the gun pauses and comes back on, and the
	/// broken fan survives a reload.
	/// </summary>
	[Fact]
	public void DarkGravityGunBreaksTheExhaustFanOff() {
		LabPuzzle lab = null;
		PuzzleScene.Load(DimensionManager.Dimension.DARK, () => {
			// The aim is the lab's position, where the dark fan stands, so the beam runs along +z
			// into it.
			lab = BuildLab(new Vector3(0, 1, 8), DimensionManager.Dimension.DARK);
			return LabPersistent(lab);
		}, "big_fan_move_heavy");
		// In the dark dimension only the dark gun is enabled.
		Assert.False(lab.lightDimensionGravityGun.gunEnabled);
		Assert.True(lab.darkDimensionGravityGun.gunEnabled);
		Host.RunSeconds(1f);
		Assert.Equal(lab.darkWorldExhaustFan, lab.darkDimensionGravityGun.lastHitCollider.gameObject);
		Assert.True(lab.darkWorldExhaustFan.GetComponent<AnimateLocalPosition>().IsAnimating());
		Host.RunSeconds(1f);
		Assert.False(lab.darkWorldExhaustFan.activeSelf);
		// Each piece is expected to be active with a Rigidbody of mass 8.1 and to be moved under
		// the dark group.
		Assert.All(lab.piecesToBreakOff, p => Assert.True(p.activeSelf && p.GetComponent<Rigidbody>().mass == 8.1f && p.transform.parent == lab.darkDimension.transform));
		Assert.True(lab.sparks.activeSelf);
		Assert.False(lab.playerBlocker.activeSelf);
		Assert.True(StatsTracker.fanRemoved);
		Assert.True(Playing("big_fan_move_heavy"));
		Assert.True(Logged("Saves disabled - skipping Autosave save."));
		// The gun is off right after the break and back on 3 s later.
		Assert.False(lab.darkDimensionGravityGun.gunEnabled);
		Host.RunSeconds(3f);
		Assert.True(lab.darkDimensionGravityGun.gunEnabled);
		Assert.Equal(LayerMask.NameToLayer("Default"), lab.piecesToBreakOff[0].layer);

		PuzzleScene.Reload(PuzzleScene.Save());
		Assert.False(lab.darkWorldExhaustFan.activeSelf);
		Assert.True(lab.sparks.activeSelf);
		// After the reload, piece 1 lies within 5 cm of its rest position.
		Assert.True(Vector3.Distance(lab.breakOffPiecePositions[1].position, lab.piecesToBreakOff[1].transform.position) < 0.05f);
		Assert.True(NoExceptions("LabPuzzle", "GravityGunController", "AnimateLocalPosition", "SimpleAnimator"));
	}

	/// <summary>
	/// The beam stops at the fallen computer instead of the fan. That frees the table leg and holds
	/// the computer without gravity until the gun's power is toggled off.
	/// </summary>
	[Fact]
	public void GravityBeamFreesTheTableLegAndHoldsTheFallenComputerWithoutGravity() {
		LabPuzzle lab = null;
		FallenComputer computer = null;
		PuzzleScene.Load(DimensionManager.Dimension.DARK, () => {
			lab = BuildLab(new Vector3(0, 1, 8), DimensionManager.Dimension.DARK);
			GameObject body = GameObject.CreatePrimitive(PrimitiveType.Cube);
			body.name = "FallenComputer";
			// The computer at (0, 1, 6) lies on the beam from (0, 1, 4) toward the fan at (0, 1,
			// 8), two units short of the fan.
			body.transform.position = new Vector3(0, 1, 6);
			Rigidbody rb = body.AddComponent<Rigidbody>();
			rb.mass = 20f;
			// A 20 kg kinematic body, which the beam is expected to hold with gravity off.
			rb.isKinematic = true;
			computer = body.AddComponent<FallenComputer>();
			computer.leg = PuzzleScene.Collectable("TableLeg", new Vector3(1, 0.2f, 6));
			return LabPersistent(lab).Concat(new[] { body }).ToArray();
		});
		// The leg is locked until the beam reaches the computer, and free within 0.5 s.
		Assert.False(computer.leg.selectable);
		Assert.True(computer.leg.GetComponent<Rigidbody>().isKinematic);
		Host.RunSeconds(0.5f);
		Assert.True(computer.leg.selectable);
		Assert.False(computer.leg.GetComponent<Rigidbody>().isKinematic);
		Assert.True(StatsTracker.freePegLeg);
		Rigidbody held = computer.GetComponent<Rigidbody>();
		Assert.Equal(computer.gameObject, lab.darkDimensionGravityGun.targetObject);
		Assert.NotNull(computer.GetComponent<GravityGunItem>());
		Assert.False(held.useGravity);
		// The beam stopped at the computer, so the fan is not shaking.
		Assert.False(lab.darkWorldExhaustFan.GetComponent<AnimateLocalPosition>().IsAnimating());

		// TogglePower is sent with a float 0, boxed as the message argument.
		lab.darkDimensionGravityGun.SendMessage("TogglePower", (object)0f);
		Host.RunSeconds(0.2f);
		Assert.False(lab.darkDimensionGravityGun.gunEnabled);
		Assert.Null(lab.darkDimensionGravityGun.targetObject);
		Assert.Null(computer.GetComponent<GravityGunItem>());
		Assert.True(held.useGravity);

		PuzzleScene.Reload(PuzzleScene.Save());
		Assert.True(computer.leg.selectable);
		Assert.False(lab.darkDimensionGravityGun.gunEnabled);
		Assert.True(NoExceptions("GravityGunController", "GravityGunItem", "FallenComputer", "LabPuzzle"));
	}

	/// <summary>
	/// Three oscillator waves brought into phase make the lab entity's hum grow until the entity
	/// explodes and breaks the fan. Here the fan-removed stat is not set, and after a reload the
	/// entity and the fan stay gone.
	/// </summary>
	[Fact]
	public void OscillatorWavesInPhaseExplodeTheEntityWhichBreaksTheFan() {
		LabPuzzle lab = null;
		OscillatorSystem oscillator = null;
		LabEntityPuzzle entity = null;
		LabEntity spinner = null;
		PuzzleScene.Load(DimensionManager.Dimension.DARK, () => {
			// Aimed at (0, 10, 4), the dark gun's beam points straight up, away from the fan and
			// the entity.
			lab = BuildLab(new Vector3(0, 10, 4), DimensionManager.Dimension.DARK);
			oscillator = PuzzleScene.Add<OscillatorSystem>("Oscillator");
			GameObject screen = GameObject.CreatePrimitive(PrimitiveType.Quad);
			screen.transform.parent = oscillator.transform;
			oscillator.oscillator = screen.GetComponent<MeshRenderer>();
			oscillator.oscillator.material = new Material(Shader.Find("Custom/Oscillator"));
			oscillator.settings = new List<OscillatorSystem.OscillatorSettings>();
			for (int i = 0; i < 3; i++) {
				// Each wave's phase reaches at most π/2 and its frequency at most 4.
				var wave = new OscillatorSystem.OscillatorSettings { maxPhase = Mathf.PI / 2f, maxFrequency = 4f, color = Color.red };
				wave.phaseController = PuzzleScene.Button("Phase" + i, oscillator.transform, type: GeneralInteraction.ActionType.LeverHorizontal);
				wave.frequencyController = PuzzleScene.Button("Frequency" + i, oscillator.transform, type: GeneralInteraction.ActionType.LeverHorizontal);
				oscillator.settings.Add(wave);
			}
			entity = PuzzleScene.Add<LabEntityPuzzle>("LabEntity");
			// The entity stands at (0, 1.5, 6). Its own collider is a 0.5 box, and its cube root
			// is a full unit cube.
			entity.transform.position = new Vector3(0, 1.5f, 6);
			entity.labPuzzle = lab;
			entity.entityCollider = Scenes.Add<BoxCollider>(entity.gameObject, b => b.size = Vector3.one * 0.5f);
			entity.cubeRoot = GameObject.CreatePrimitive(PrimitiveType.Cube);
			entity.cubeRoot.transform.SetParent(entity.transform, false);
			spinner = entity.cubeRoot.AddComponent<LabEntity>();
			entity.fanLight = PuzzleScene.Add<Light>("FanLight", entity.transform);
			// The lab, both guns and the oscillator are saved; the entity is not.
			return LabPersistent(lab).Concat(new[] { oscillator.gameObject }).ToArray();
		}, "big_fan_move_heavy");
		Assert.False(entity.fanLight.enabled);
		Quaternion still = spinner.transform.rotation;
		// A stone thrown at the entity's cube (its face at z 5.5) from 5 cm before it.
		GameObject stone = GameObject.CreatePrimitive(PrimitiveType.Cube);
		stone.transform.localScale = Vector3.one * 0.2f;
		// The 0.2 stone spans z 5.25 to 5.45 and flies at 5 units per second with no gravity,
		// reaching the cube well within the 0.5 s wait.
		stone.transform.position = new Vector3(0, 1.5f, 5.35f);
		Scenes.Add<Rigidbody>(stone, r => { r.useGravity = false; r.velocity = Vector3.forward * 5; });
		Host.RunSeconds(0.5f);
		Assert.NotEqual(still, spinner.transform.rotation);

		// Holds E with Mouse X at 2 for 0.5 s, then lets go.
		void Pull(NaturalInteraction lever) {
			Player.instance.StartNaturalInteraction(lever);
			Host.SetKey(KeyCode.E, true);
			Host.SetAxis("Mouse X", 2f);
			Host.RunSeconds(0.5f);
			Host.SetAxis("Mouse X", 0f);
			Host.SetKey(KeyCode.E, false);
			Host.RunFrames(2);
		}
		// The hum is expected to be an AudioSource on the oscillator's screen.
		AudioSource hum = oscillator.oscillator.GetComponent<AudioSource>();
		// The first two waves get both controls pulled, the third only its frequency.
		foreach (var wave in oscillator.settings.Take(2)) {
			Pull(wave.frequencyController);
			Pull(wave.phaseController);
		}
		Pull(oscillator.settings[2].frequencyController);
		Host.RunSeconds(4f);
		Assert.True(hum.isPlaying);
		// With one phase still off, the hum plays at volume 0.2, to three decimals, and the entity
		// stays whole.
		Assert.Equal(0.2f, hum.volume, 3);
		Assert.True(entity.entityCollider.enabled);
		Pull(oscillator.settings[2].phaseController);
		Assert.Equal(1f, oscillator.settings[2].phaseController.GetCompletionPercentage());
		// After the last phase lever reaches full travel, the hum rises past 0.5 within 2 s.
		Host.RunSeconds(2f);
		Assert.True(hum.volume > 0.5f);
		Host.RunSeconds(1.5f);
		// 1.5 s later the entity's collider is off and the fan light on. 5 s after that the entity
		// is inactive, and 2 s later the fan is gone with the sparks on.
		Assert.False(entity.entityCollider.enabled);
		Assert.True(entity.fanLight.enabled);
		Host.RunSeconds(5f);
		Assert.False(entity.gameObject.activeSelf);
		Host.RunSeconds(2f);
		Assert.False(lab.darkWorldExhaustFan.activeSelf);
		Assert.True(lab.sparks.activeSelf);
		// Breaking the fan through the entity leaves the fan-removed stat unset.
		Assert.False(StatsTracker.fanRemoved);

		PuzzleScene.Reload(PuzzleScene.Save());
		Assert.False(entity.cubeRoot.activeSelf);
		Assert.False(lab.darkWorldExhaustFan.activeSelf);
		Assert.True(NoExceptions("OscillatorSystem", "LabEntityPuzzle", "LabEntity", "LabPuzzle", "GeneralInteraction"));
	}

	/// <summary>
	/// Each placed lab key that is turned lights its LED and drives a hatch. The door lever, pulled
	/// with too few keys, springs back; with all three keys it opens the door and the portal into
	/// the cave. The open door, the lit LEDs and the locked keys survive a reload.
	/// </summary>
	[Fact]
	public void ThreeLabKeysUnlockTheEntityDoorWhichTheLeverOpens() {
		LabKeySystem keys = null;
		EntityDoor door = null;
		Room cave = null;
		PuzzleScene.Load(DimensionManager.Dimension.DARK, () => {
			// A simulation is registered for the hatch pressure volumes, which use simulation
			// index 0 below.
			Fluidity.Controller.Simulations.Add(new Fluidity.Physics.Simulation { name = "HatchPressure" });
			GameObject labGo = new GameObject("Lab");
			// Both rooms stay inactive while the door and the portal are wired, and are activated
			// together at the end.
			labGo.SetActive(false);
			Room lab = labGo.AddComponent<Room>();
			lab.connectedPortals = new List<RoomPortal>();
			GameObject caveGo = new GameObject("Cave");
			caveGo.SetActive(false);
			caveGo.transform.position = new Vector3(0, 0, 30);
			cave = caveGo.AddComponent<Room>();
			cave.connectedPortals = new List<RoomPortal>();
			door = PuzzleScene.Add<EntityDoor>("EntityDoor", labGo.transform);
			// The door stands at z 15 between the lab and the cave at z 30. Its leaf rises three
			// units when it opens.
			door.transform.position = new Vector3(0, 0, 15);
			door.doorAnim = PuzzleScene.Add<AnimateLocalPosition>("DoorLeaf", door.transform);
			door.doorAnim.to = new Vector3(0, 3, 0);
			door.pegs = PuzzleScene.Add<AnimateLocalPosition>("Pegs", door.transform);
			door.doorOffset = PuzzleScene.Add<AnimateLocalPosition>("DoorOffset", door.transform);
			// Makes two hatches, each a rotation animator with its own pressure volume.
			EntityDoor.DoorHatch[] Hatches(string name) => new[] { 0, 1 }.Select(i => {
				var hatch = new EntityDoor.DoorHatch { hatch = PuzzleScene.Add<AnimateLocalRotation>(name + i, door.transform) };
				hatch.hatchPressure = PuzzleScene.Add<Fluidity.Volume.FluidVolume>(name + "Pressure" + i, door.transform);
				hatch.hatchPressure.SimulationIndex = 0;
				return hatch;
			}).ToArray();
			door.upperHatches = Hatches("UpperHatch");
			door.lowerHatches = Hatches("LowerHatch");
			GameObject portalGo = new GameObject("EntityDoorPortal");
			// The portal object is inactive while its rooms and links are set, and is switched on
			// before the rooms.
			portalGo.SetActive(false);
			portalGo.transform.parent = door.transform;
			door.doorPortal = portalGo.AddComponent<RoomPortal>();
			// The cave is the portal's front and the lab its back.
			door.doorPortal.front = cave;
			door.doorPortal.back = lab;
			door.doorPortal.linkedRoomPortals = new List<RoomPortal>();
			door.linkedPortals = new RoomPortal[0];
			door.roomPortal = door.doorPortal;
			portalGo.SetActive(true);
			labGo.SetActive(true);
			caveGo.SetActive(true);

			keys = PuzzleScene.Add<LabKeySystem>("LabKeySystem");
			keys.transform.position = new Vector3(1, 1, 14);
			keys.door = door;
			keys.pointLights = new[] { 1, 2, 3 }.Select(i => PuzzleScene.Add<Light>("KeyLed" + i, keys.transform)).ToArray();
			keys.keyPoints = new[] { 1, 2, 3 }.Select(i => PuzzleScene.Add<Transform>("KeyPoint" + i, keys.transform)).ToArray();
			// Each key is a prefab registered as Lab/Key1 to Lab/Key3. It holds a cube child and a
			// horizontal lever that turns to 90° about z, with trigger Maximum and one empty
			// message.
			keys.keyInteractions = new[] { 1, 2, 3 }.Select(i => Scenes.Prefab("Lab/Key" + i, go => {
				GameObject.CreatePrimitive(PrimitiveType.Cube).transform.SetParent(go.transform, false);
				GeneralInteraction key = go.AddComponent<GeneralInteraction>();
				key.actionType = GeneralInteraction.ActionType.LeverHorizontal;
				key.targetTransform = new GeneralInteraction.InteractionTransform { rotation = Quaternion.Euler(0, 0, 90), worldRotation = Quaternion.identity };
				key.trigger = NaturalInteraction.Trigger.Maximum;
				key.triggerMessages = new[] { new NaturalInteraction.TriggerMessage() };
			})).ToArray();
			// The door lever sends TryToOpen to the key system.
			keys.doorLever = PuzzleScene.Button("DoorLever", keys.transform, NaturalInteraction.Trigger.Maximum, keys.gameObject, "TryToOpen", GeneralInteraction.ActionType.LeverVertical);
			return new[] { keys.gameObject, door.gameObject };
		}, "lab_door_sidebolt", "pod_landing_exhaust");
		// Holds E with the given axis at 2 for 0.5 s. The key levers are horizontal and turned
		// with Mouse X, the door lever is vertical and turned with Mouse Y.
		void Turn(GeneralInteraction lever, string axis) {
			Player.instance.StartNaturalInteraction(lever);
			Host.SetKey(KeyCode.E, true);
			Host.SetAxis(axis, 2f);
			Host.RunSeconds(0.5f);
			Host.SetAxis(axis, 0f);
			Host.SetKey(KeyCode.E, false);
			Host.RunFrames(2);
		}
		// At the start no key LED is lit and the lower hatch's pressure volume is inactive.
		Assert.True(keys.pointLights.All(l => !l.gameObject.activeSelf));
		Assert.False(door.lowerHatches[0].hatchPressure.gameObject.activeSelf);
		// SetKey1 is expected to place key 1 under its key point, where the test then finds its
		// lever.
		keys.SendMessage("SetKey1");
		GeneralInteraction key1 = keys.keyPoints[0].GetComponentInChildren<GeneralInteraction>();
		Turn(key1, "Mouse X");
		Assert.True(keys.pointLights[0].gameObject.activeSelf);
		// Turning key 1 lights LED 1 and starts the first lower hatch's pressure emitting. Within
		// 3.5 s the second lower hatch is animating and the side bolt sound plays.
		Assert.True(door.lowerHatches[0].hatchPressure.gameObject.activeSelf);
		Assert.True(door.lowerHatches[0].hatchPressure.Simulation.emitFluid);
		Host.RunSeconds(3.5f, 0.05f);
		Assert.True(door.lowerHatches[1].hatch.IsAnimating());
		Assert.True(Playing("lab_door_sidebolt"));

		// With one key, the lever is locked while pulled and springs back to 0 within 2 s,
		// selectable again.
		Turn(keys.doorLever, "Mouse Y");
		Assert.False(keys.doorLever.selectable);
		Host.RunSeconds(2f, 0.05f);
		Assert.Equal(0f, keys.doorLever.GetCompletionPercentage());
		Assert.True(keys.doorLever.selectable);

		// Keys 2 and 3 are placed and turned the same way, which lights every LED and sets the
		// pegs moving.
		foreach (int k in new[] { 2, 3 }) {
			keys.SendMessage("SetKey" + k);
			Turn(keys.keyPoints[k - 1].GetComponentInChildren<GeneralInteraction>(), "Mouse X");
		}
		Assert.True(keys.pointLights.All(l => l.gameObject.activeSelf));
		Assert.True(door.pegs.IsAnimating());
		// With all three keys, pulling the lever starts the door opening within a second, opens
		// the portal and activates the cave.
		Turn(keys.doorLever, "Mouse Y");
		Assert.False(keys.doorLever.selectable);
		Host.RunSeconds(1f, 0.05f);
		Assert.True(door.doorAnim.IsAnimating() || door.doorAnim.GetAnimationPhase() == 1f);
		Assert.True(door.doorPortal.IsOpen());
		Assert.True(cave.IsActive());
		Assert.True(Logged("Saves disabled - skipping Autosave save."));

		// After the reload the LEDs are lit, every key is locked, the door is fully open and the
		// portal stays open.
		PuzzleScene.Reload(PuzzleScene.Save());
		Assert.True(keys.pointLights.All(l => l.gameObject.activeSelf));
		Assert.All(keys.keyPoints, p => Assert.False(p.GetComponentInChildren<GeneralInteraction>().selectable));
		Assert.Equal(1f, door.doorAnim.GetAnimationPhase());
		Assert.True(door.doorPortal.IsOpen());
		Assert.True(NoExceptions("LabKeySystem", "EntityDoor", "RoomPortal", "Room", "GeneralInteraction"));
	}
}
