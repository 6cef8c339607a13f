// Tests of the base: doors, rooms, dimensions, triggers, lifts, animated objects, lights and rigidbody helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using DarkTonic.MasterAudio;
using Xunit;

// The base's scene parts, built as the Main scene holds them.
static class BaseScene {
	/// <summary>
	/// Creates a named GameObject, parents it if a parent is given, places it at `position` in
	/// world space (the origin by default), then adds T. The object is active when T is added, so T
	/// starts at once with its default field values. The builders below instead keep their object
	/// inactive until its fields are set.
	/// </summary>
	public static T Add<T>(string name, Transform parent = null, Vector3 position = default) where T : Component {
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.parent = parent;
		go.transform.position = position;
		return go.AddComponent<T>();
	}

	// Player.instance with its character controller; its own Awake needs the whole rig (prefabs, VR cameras,
	// HUD), so the object stays inactive and holds only what the base reads: position, tag, collider, fpc.
	public static Player Player(Vector3 position) {
		GameObject go = new GameObject("Player") { tag = "Player" };
		go.SetActive(false);
		go.transform.position = position;
		go.AddComponent<CapsuleCollider>();
		Player p = go.AddComponent<Player>();
		// These private fields are set by reflection because the inactive player's Awake never
		// fills them. `headbobs` gets an empty array, so code that loops over it finds nothing to
		// drive.
		typeof(Player).GetField("fpc", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(p, go.AddComponent<FirstPersonCharacter>());
		typeof(Player).GetField("headbobs", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(p, new FirstPersonHeadBob[0]);
		// The instance is assigned by hand, since the inactive object's own startup never sets it.
		// `global::` picks the Player type, because BaseScene has a method with the same name.
		global::Player.instance = p;
		GameObject helmet = new GameObject("Helmet");
		// The helmet stays inactive while its visor renderer and rotator are attached, so both are
		// already in place when it is activated.
		helmet.SetActive(false);
		Helmet h = helmet.AddComponent<Helmet>();
		h.visorRenderer = helmet.AddComponent<MeshRenderer>();
		h.visorRotator = helmet.AddComponent<AnimateLocalRotation>();
		helmet.SetActive(true);
		return p;
	}

	// RoomManager, and the prefab the rooms' Lua engine instantiates.
	public static RoomManager Manager() {
		// The prefab is registered before the manager is added, because Add activates the
		// RoomManager immediately.
		Host.RegisterResource("Prefabs/GUI/ScriptConsole", new GameObject("ScriptConsole"));
		return Add<RoomManager>("RoomManager");
	}

	// A room with its spawn point, a lamp and a dynamic object.
	public static Room Room(string name, Vector3 position) {
		GameObject go = new GameObject(name);
		// The room stays inactive until `connectedPortals` and its children exist. The Spawn child
		// sits one unit above the room: a room at (0,0,-5) spawns at (0,1,-5), which is where the
		// teleport test expects the player.
		go.SetActive(false);
		go.transform.position = position;
		Room room = go.AddComponent<Room>();
		room.connectedPortals = new List<RoomPortal>();
		Add<Transform>("Spawn", go.transform, position + Vector3.up);
		Add<Light>("Lamp", go.transform, position);
		Add<DynamicObject>("Crate", go.transform, position);
		go.SetActive(true);
		return room;
	}

	// A portal at the origin facing +z: front is the room at +z.
	public static RoomPortal Portal(Room front, Room back) {
		GameObject go = new GameObject("Portal");
		// The portal stays inactive until `front`, `back` and the linked-portal list are set, so
		// it starts with both rooms known.
		go.SetActive(false);
		RoomPortal portal = go.AddComponent<RoomPortal>();
		portal.front = front;
		portal.back = back;
		portal.linkedRoomPortals = new List<RoomPortal>();
		go.SetActive(true);
		return portal;
	}

	/// <summary>
	/// The manager starts with no dimension items. Callers add items under its transform and then
	/// call InitDimensions themselves.
	/// </summary>
	public static DimensionManager Dimensions() => Add<DimensionManager>("DimensionManager");

	// A scene as the game's files hold it: the start's managers and player (at `at`), the room and dimension managers,
	// the helmet, a floor, `build`'s objects, and PersistentObjects listing the persistent ones, so the SaveManager inits them.
	public static Player Load(Vector3 at, Action build, params string[] sounds) {
		// Prefabs are registered first so the scene builder can use them. The builder runs when
		// "Base" loads, and the two frames afterwards let everything it created start.
		Scenes.RegisterPrefabs();
		Host.RegisterScene("Base", () => {
			Scenes.BuildManagerLoader();
			Scenes.BuildSceneInitializer();
			GameObject managers = Scenes.Go("RoomManager");
			Scenes.Add<RoomManager>(managers);
			Scenes.Add<DimensionManager>(managers);
			Scenes.BuildHelmet();
			GameObject floor = Scenes.Go("Floor");
			// The floor box is 0.1 high and centred at y -0.05, so its top is at y 0. Players
			// placed at y 0.95 stand on it.
			floor.transform.position = new Vector3(0, -0.05f, 0);
			Scenes.Add<BoxCollider>(floor, b => b.size = new Vector3(100, 0.1f, 100));
			Scenes.BuildPlayer(at);
			Scenes.Add<BreathingSound>(Scenes.Go("BreathingSound"));
			// `build` runs after the managers, the floor and the player exist, and before the
			// persistent scan. Objects it creates can therefore find them and are themselves
			// included in the scan.
			build?.Invoke();
			// The scan runs last, so it covers everything built above. FindObjectsOfType returns
			// only active objects, so anything inactive at this moment is not listed in
			// `peristentObjects`.
			Scenes.Add<PersistentObjects>(managers, p => p.peristentObjects = UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.GetComponents<MonoBehaviour>().Any(m => m is IPersistent)).ToList());
		});
		SceneManager.LoadScene("Base");
		// Each requested sound gets a group under MasterAudio at volume 1. The groups are added
		// before any frame runs, so they already exist when scene objects first play sounds.
		foreach (string s in sounds) Scenes.SoundGroup(MasterAudio.Instance.transform, s, 1f);
		Host.RunFrames(2);
		// The player returned is the one BuildPlayer created, not one from BaseScene.Player.
		return global::Player.instance;
	}
}

/// <summary>
/// The tests use GameTest's helpers (Audio, Zone, Switch, Playing, Logged, LoadMain) together with
/// the Host's frame and time stepping.
/// </summary>
public class BaseTests : GameTest {
	/// <summary>
	/// A room counts as on when its lamp is enabled and its crate's object is active. The `true`
	/// argument lets GetComponentInChildren find the crate while it is deactivated, so an off room
	/// gives false rather than a missing component.
	/// </summary>
	static bool On(Room room) => room.GetComponentInChildren<Light>().enabled && room.GetComponentInChildren<DynamicObject>(true).gameObject.activeSelf;

	[Fact]
	public void RoomPortalActivatesBothRoomsAndClosingDeactivatesTheRoomBehind() {
		Audio(1f, "helmet_visor_on", "helmet_visor_off");
		// At z 2 the player is on the +z side of the portal at the origin, in the Lab (z 5). Only
		// the Lab is expected on after three frames; Storage (z -5) lies behind the closed portal.
		BaseScene.Player(new Vector3(0, 0, 2));
		RoomManager manager = BaseScene.Manager();
		Room lab = BaseScene.Room("Lab", new Vector3(0, 0, 5));
		Room storage = BaseScene.Room("Storage", new Vector3(0, 0, -5));
		RoomPortal portal = BaseScene.Portal(lab, storage);
		Host.RunFrames(3);
		Assert.True(lab.IsActive() && On(lab));
		Assert.False(storage.IsActive() || On(storage));
		Assert.True(portal.gameObject.activeSelf);

		// Opening the portal wakes the room behind it. Closing the portal sends that room back to
		// sleep while the player's own room stays active.
		portal.SetOpen(true);
		Assert.True(storage.IsActive() && On(storage));
		portal.SetOpen(false);
		Assert.False(storage.IsActive() || On(storage));
		Assert.True(lab.IsActive());

		// Teleporting swaps which room is active and puts the player on Storage's Spawn: (0,0,-5)
		// plus one up gives (0,1,-5).
		manager.TeleportToRoom("Storage");
		Assert.True(Logged("TeleportToRoom(Storage"));
		Assert.True(storage.IsActive());
		Assert.False(lab.IsActive());
		Assert.Equal(storage, Player.instance.GetCurrentRoom());
		Assert.Equal(new Vector3(0, 1, -5), Player.instance.transform.position);
	}

	[Fact]
	public void GenericDoorOpensOnItsTriggerAndOpensItsPortal() {
		// These locals are filled inside the build callback, so they hold values only once Load
		// has returned.
		Room storage = null;
		CrewCabinDoor door = null;
		GenericDoorTrigger trigger = null;
		BaseScene.Load(new Vector3(0, 0.95f, 2), () => {
			Room lab = BaseScene.Room("Lab", new Vector3(0, 0, 5));
			storage = BaseScene.Room("Storage", new Vector3(0, 0, -5));
			door = BaseScene.Add<CrewCabinDoor>("Door");
			// The test expects the door to slide to 3 m up when opened and back to zero local
			// position when closed.
			door.GetComponent<AnimateLocalPosition>().to = new Vector3(0, 3, 0);
			door.roomPortal = BaseScene.Portal(lab, storage);
			door.soundPos = door.transform;
			// The trigger volume is centred where the player stands. Its fields are set after Zone
			// returns, and the test drives entry and exit through Switch.
			trigger = Zone<GenericDoorTrigger>("DoorTrigger", new Vector3(0, 1, 2), Vector3.one * 2, false);
			trigger.openOnEnter = true;
			trigger.genericDoor = door;
		}, "door_dormroom_open");
		Host.RunFrames(3);
		// Storage starts inactive because the door's portal is still closed.
		Assert.False(storage.IsActive());

		Switch(trigger, true);
		Assert.True(Playing("door_dormroom_open"));
		// Two seconds cover the slide to (0,3,0); by then the door has also opened its portal, so
		// Storage is active.
		Host.RunSeconds(2f);
		Assert.Equal(new Vector3(0, 3, 0), door.transform.localPosition);
		Assert.True(storage.IsActive());

		Switch(trigger, false);
		Host.RunSeconds(2f);
		Assert.Equal(Vector3.zero, door.transform.localPosition);
	}

	[Fact]
	public void CrewCabinDoorClosingBehindThePlayerDeactivatesTheCabinAndClosesItsPortal() {
		// All game scenes are registered, then "Main" is registered again with the cabin pieces
		// built before Scenes.BuildMain. `portal.back` is assigned only after BuildMain, because
		// the Lab room exists only once BuildMain has run.
		Scenes.RegisterAll();
		CrewCabinDoor door = null;
		RoomPortal portal = null;
		Room cabin = null;
		Host.RegisterScene("Main", () => {
			// The cabin ahead (+z) of its door's portal; the player stands in the Lab behind it.
			cabin = BaseScene.Room("Cabin", new Vector3(0, 0, 6));
			portal = BaseScene.Portal(cabin, null);
			// The portal stands at z 3, between the Lab and the cabin at z 6.
			portal.transform.position = new Vector3(0, 0, 3);
			door = BaseScene.Add<CrewCabinDoor>("Door");
			door.roomPortal = portal;
			door.soundPos = door.transform;
			Scenes.BuildMain();
			portal.back = GameObject.Find("Lab").GetComponent<Room>();
		});
		SceneManager.LoadScene("Main");
		Host.RunFrames(2);
		door.Open();
		Host.RunSeconds(1.5f);
		Assert.True(portal.IsOpen() && cabin.IsActive());

		// Closing starts the door's animation, but the portal stays open until it ends. The cabin
		// goes to sleep only about 1.5 s later, while the Lab behind stays active.
		door.Close();
		Assert.True(portal.IsOpen());
		Host.RunSeconds(1.5f);
		Assert.False(portal.IsOpen() || cabin.IsActive() || On(cabin));
		Assert.True(portal.back.IsActive());
	}

	[Fact]
	public void DoorInteractionPlaysItsAnimationRunsItsSequenceAndAutoCloses() {
		Audio(1f, "door_close");
		// The player stands 1 m from the hatch at the origin. Moving the player to z 10 later is
		// what triggers the auto-close.
		Player player = BaseScene.Player(new Vector3(0, 0, 1));
		DoorInteraction door = Hatch("Hatch", null, true);
		GameObject hatch = door.gameObject;
		door.autoCloseSound = "door_close";
		// On opening, this sequence callback sets its target's active state to `setEnabled`, so
		// the Warning Lamp is expected to turn off.
		Sequence.ObjectTriggerer lamp = hatch.AddComponent<Sequence.ObjectTriggerer>();
		lamp.go = new GameObject("Warning Lamp");
		lamp.setEnabled = false;
		door.sequenceCallbacks = new Sequence.Sequence[] { lamp };
		Host.RunFrames(2);

		// SendMessage calls PlayerInteraction on every component of the hatch, as a player use
		// would.
		hatch.SendMessage("PlayerInteraction");
		Host.RunFrames(2);
		Assert.False(door.closed);
		Assert.False(lamp.go.activeSelf);
		Assert.True(door.actionAnimation.isPlaying);
		// The "Open" clip lasts 1 s, so after 1.5 s the door is expected to have stopped
		// animating.
		Host.RunSeconds(1.5f);
		Assert.False(door.animating);

		// With the player 10 m away, the open hatch closes by itself within two frames and plays
		// its `autoCloseSound`.
		player.transform.position = new Vector3(0, 0, 10);
		Host.RunFrames(2);
		Assert.True(door.closed);
		Assert.True(Playing("door_close"));
	}

	/// <summary>
	/// The LED is built inactive so its colours, on state and light are set before it starts.
	/// Intensity 2 is the "on" value the tests compare against, and 0 means off.
	/// </summary>
	static LedLight Led(string name, bool on) {
		GameObject go = new GameObject(name);
		go.SetActive(false);
		go.AddComponent<MeshRenderer>();
		LedLight led = go.AddComponent<LedLight>();
		led.randomColors = new Color[0];
		led.isOn = on;
		led.connectedLight = BaseScene.Add<Light>(name + " Light", go.transform);
		led.connectedLight.intensity = 2f;
		go.SetActive(true);
		return led;
	}

	[Fact]
	public void DarkDimensionSwapsItemsMaterialsLightsAndClock() {
		// The manager is added active and empty. The two items are parented under it before
		// InitDimensions is called, so the explicit init picks them up.
		DimensionManager dm = BaseScene.Dimensions();
		DimensionItem light = BaseScene.Add<DimensionItem>("Dimension: Light", dm.transform);
		DimensionItem dark = BaseScene.Add<DimensionItem>("Dimension: Dark", dm.transform);
		light.existsIn = DimensionManager.Dimension.LIGHT;
		dark.existsIn = DimensionManager.Dimension.DARK;
		dm.InitDimensions();
		// Two separate materials let Assert.Same tell which one the wall's renderer holds after
		// each switch.
		Material inLight = new Material(Shader.Find("Standard")), inBlack = new Material(Shader.Find("Standard"));
		GameObject wall = new GameObject("Wall");
		wall.SetActive(false);
		wall.AddComponent<MeshRenderer>().sharedMaterials = new[] { inLight };
		ChangeMaterialOnDimension change = wall.AddComponent<ChangeMaterialOnDimension>();
		change.matInLight = inLight;
		change.matInBlack = inBlack;
		wall.SetActive(true);
		LedLight led = Led("Led", true);
		// `turnOffInDark` is set after the LED has started. The one-second run shows it still lit
		// at 2 in the light dimension.
		led.turnOffInDark = true;
		Host.RunSeconds(1f);
		Assert.Equal(2f, led.connectedLight.intensity);

		// Switching to DARK hides LIGHT items, shows DARK items, swaps the wall to `matInBlack`
		// and drops the LED to 0, all within the call.
		dm.SetActiveDimension(DimensionManager.Dimension.DARK);
		Assert.False(light.gameObject.activeSelf);
		Assert.True(dark.gameObject.activeSelf);
		Assert.Same(inBlack, wall.GetComponent<MeshRenderer>().sharedMaterials[0]);
		Assert.Equal(0f, led.connectedLight.intensity);
		Assert.Equal(new System.DateTime(1995, 1, 18), dm.GetDate());
		// The save data maps names to strings. "lighttime" is parsed back to a float and checked
		// within ±0.1 of its expected value.
		float lightTime = float.Parse(dm.GetSaveData()["lighttime"]);
		Assert.InRange(lightTime, 37080.9f, 37081.1f);

		// Switching back restores every change made by the dark switch: items, material and
		// intensity 2.
		dm.SetActiveDimension(DimensionManager.Dimension.LIGHT);
		Assert.True(light.gameObject.activeSelf && !dark.gameObject.activeSelf);
		Assert.Same(inLight, wall.GetComponent<MeshRenderer>().sharedMaterials[0]);
		Assert.Equal(2f, led.connectedLight.intensity);
	}

	// From the start's Main: walking (W) into a trigger volume fires it for the player once, after its delay (not for the crate lying in it);
	// walking out sends its exit; the gravity trigger further on sets Titan's gravity.
	[Fact]
	public void TriggerVolumesFireForThePlayerWalkingThroughOnceAfterTheirDelay() {
		LedLight led = null;
		MessageTrigger trigger = null;
		LoadMain(() => {
			led = Led("Led", false);
			// The volume spans x -1..1, y 0..2 and z 1.5..2.5. The player walks +z from the start
			// into it.
			trigger = Zone<MessageTrigger>("LightSwitchTrigger", new Vector3(0, 1, 2), new Vector3(2, 2, 1));
			trigger.target = led.gameObject;
			trigger.message = "Toggle";
			trigger.delay = 0.5f;
			// With AutoDestroyMode.Component, the trigger disables its own component after firing,
			// and its save data then reports "isActive" as "0".
			trigger.autoDestroy = TriggerBase.AutoDestroyMode.Component;
			// A second MessageTrigger on the same volume sends SetOff when the player leaves,
			// independent of the first trigger being disabled.
			Scenes.Add<MessageTrigger>(trigger.gameObject, m => { m.target = led.gameObject; m.message = "SetOff"; m.triggerOnExit = true; });
			// The gravity volume covers z 3.5..4.5, beyond the light switch.
			Zone<GravityTrigger>("Outdoor", new Vector3(0, 1, 4), new Vector3(2, 2, 1)).modeToSet = Gravity.Mode.TITAN;
			// The crate spans x 0.45..0.95, y 0..0.5 and z 1.75..2.25, resting on the floor wholly
			// inside the light-switch volume. Its rigidbody lets it touch triggers.
			GameObject crate = BaseScene.Add<BoxCollider>("Crate", null, new Vector3(0.7f, 0.25f, 2)).gameObject;
			crate.GetComponent<BoxCollider>().size = Vector3.one * 0.5f;
			crate.AddComponent<Rigidbody>();
		});
		Transform player = Player.instance.transform;
		// Walks on until the capsule's centre is at `z` (its front 0.3 m ahead), then two more frames.
		void WalkTo(float z) {
			// The loop is capped at 300 steps of 1/60 s, 5 s in all, so a blocked walk still ends
			// and the asserts then report the failure.
			for (int i = 0; i < 300 && player.position.z < z; i++) Host.Step(1f / 60f);
			Host.RunFrames(2);
		}

		Host.SetKey(KeyCode.W, true);
		// A centre at z 1.2 puts the capsule front at 1.5, the volume's near face. The LED stays
		// off until the 0.5 s delay has passed.
		WalkTo(1.2f);
		Assert.False(led.isOn);
		Host.RunSeconds(0.5f);
		Assert.True(led.isOn);
		Assert.False(trigger.enabled);
		Assert.Equal("0", trigger.GetSaveData()["isActive"]);
		// Another 0.2 s with the player still inside leaves the LED on, showing the trigger fired
		// only once.
		Host.RunSeconds(0.2f);
		Assert.True(led.isOn);
		// A centre at z 2.8 puts the capsule back at 2.5, the far face, so the exit trigger turns
		// the LED off.
		WalkTo(2.8f);
		Assert.False(led.isOn);
		// A centre at z 3.2 brings the capsule front to 3.5, entering the gravity volume.
		WalkTo(3.2f);
		Assert.Equal(Gravity.TITAN_GRAVITY, Physics.gravity.y);
		Assert.True(Logged("Setting gravity mode: TITAN"));
	}

	[Fact]
	public void ElevatorClosesDoorsTravelsToTheFloorAndOpens() {
		GameObject shaft = new GameObject("Elevator");
		shaft.SetActive(false);
		// The door animation has one clip, "open_doors", moving local x from 0 to 1 over 1 s. The
		// Elevator is added after it on the same object.
		Animation doors = shaft.AddComponent<Animation>();
		AnimationClip clip = new AnimationClip { name = "open_doors" };
		clip.SetCurve("", typeof(Transform), "localPosition.x", AnimationCurve.Linear(0, 0, 1, 1));
		doors.AddClip(clip, "open_doors");
		Elevator elevator = shaft.AddComponent<Elevator>();
		elevator.cabin = BaseScene.Add<Transform>("Cabin").gameObject;
		elevator.floor2CabinPos = BaseScene.Add<Transform>("Floor2", null, new Vector3(0, 3, 0));
		shaft.SetActive(true);
		// Running 1.5 s first lets the elevator finish starting before it is called.
		Host.RunSeconds(1.5f);

		shaft.SendMessage("GoToFloor2");
		Host.RunSeconds(2f);
		// Two seconds after the call, the cabin is expected to be partway to floor 2's y of 3.
		Assert.InRange(elevator.cabin.transform.position.y, 0.5f, 2.5f);
		Host.RunSeconds(3f);
		Assert.Equal(new Vector3(0, 3, 0), elevator.cabin.transform.position);
		// A positive clip speed means the doors were played forwards, that is, opened at floor 2.
		Assert.True(doors["open_doors"].speed > 0);
	}

	[Fact]
	public void SimpleAnimatorMovesThenCallsItsEndCallback() {
		LedLight led = Led("Led", false);
		GameObject panel = new GameObject("Panel");
		panel.SetActive(false);
		AnimateLocalPosition slide = panel.AddComponent<AnimateLocalPosition>();
		// `playOnStart` and the other fields are set while the panel is inactive, so the slide
		// starts with them once the panel is activated.
		slide.playOnStart = true;
		slide.duration = 1f;
		slide.to = new Vector3(2, 0, 0);
		slide.endCallbackTarget = led.transform;
		slide.endCallback = "SetOn";
		panel.SetActive(true);
		Host.RunSeconds(0.5f, 0.05f);
		// Half of the 1 s duration has passed, so x is expected near half of 2, that is 1, within
		// ±0.1.
		Assert.InRange(panel.transform.localPosition.x, 0.9f, 1.1f);
		Assert.False(led.isOn);
		Host.RunSeconds(0.6f, 0.05f);
		// After 1.1 s the slide has reached its end, and the end callback has sent SetOn to the
		// LED's transform.
		Assert.Equal(new Vector3(2, 0, 0), panel.transform.localPosition);
		Assert.True(led.isOn && !slide.IsAnimating());
	}

	[Fact]
	public void LedLightFlickersAndFollowsItsPower() {
		LedLight led = Led("Led", true);
		led.isFlicker = true;
		// With min and max equal, every off and on phase of the flicker lasts exactly 0.1 s.
		// Twenty steps of 0.025 s (0.5 s) cover several switches.
		led.flickerTurningOffMinDelay = led.flickerTurningOffMaxDelay = 0.1f;
		led.flickerTurningOnMinDelay = led.flickerTurningOnMaxDelay = 0.1f;
		led.SetOn();
		var seen = new HashSet<float>();
		for (int i = 0; i < 20; i++) {
			Host.Step(0.025f);
			seen.Add(led.connectedLight.intensity);
		}
		// Only the two values 0 and 2 are ever sampled, so the flicker switches the light fully
		// rather than fading it.
		Assert.Equal(new HashSet<float> { 0f, 2f }, seen);

		// Cutting power turns the LED off and keeps it off while flicker is set. Restoring power
		// sets `isOn` again within the call.
		led.SetPower(false);
		Host.RunSeconds(0.5f);
		Assert.Equal(0f, led.connectedLight.intensity);
		Assert.False(led.isOn);
		led.SetPower(true);
		Assert.True(led.isOn);
	}

	[Fact]
	public void LimitRigidbodyVelocityBrakesAFastBody() {
		GameObject crate = new GameObject("Crate");
		Rigidbody rb = crate.AddComponent<Rigidbody>();
		// Gravity is off so that only the limiter changes the velocity: from 10 m/s down to at
		// most 2 m/s (plus 0.01 tolerance) within 0.1 s.
		rb.useGravity = false;
		crate.AddComponent<LimitRigidbodyVelocity>().maxSpeed = 2f;
		rb.velocity = new Vector3(10, 0, 0);
		Host.RunSeconds(0.1f);
		Assert.InRange(rb.velocity.magnitude, 0f, 2.01f);
	}

	// The docking bay's door: a RoomPortal with its Door, a lock panel each side, the control room's security module and override.
	[Fact]
	public void DockingBayDoorFollowsItsLockStatesOpensItsPortalAndClosesBehindThePlayer() {
		Door door = null;
		DoorSecurityModule module = null;
		GameObject overrides = null;
		Room bay = null, corridor = null;
		Player player = BaseScene.Load(new Vector3(0, 0.95f, 1), () => {
			bay = BaseScene.Room("DockingBay", new Vector3(0, 0, 5));
			corridor = BaseScene.Room("Corridor", new Vector3(0, 0, -5));
			RoomPortal portal = BaseScene.Portal(bay, corridor);
			door = portal.gameObject.AddComponent<Door>();
			// Both sides start LOCKED. The front panel's emission then uses
			// `middleLightEmissionColor` (red), and once unlocked it uses `topLightEmissionColor`
			// (green).
			door.frontState = Door.State.LOCKED;
			door.backState = Door.State.LOCKED;
			door.middleLightEmissionColor = Color.red;
			door.topLightEmissionColor = Color.green;
			door.bottomLightEmissionColor = Color.yellow;
			door.frontPanelRenderer = BaseScene.Add<MeshRenderer>("FrontPanel", door.transform, new Vector3(0, 1, 0.5f));
			door.backPanelRenderer = BaseScene.Add<MeshRenderer>("BackPanel", door.transform, new Vector3(0, 1, -0.5f));
			AnimateLocalPosition slide = BaseScene.Add<AnimateLocalPosition>("Slab", door.transform);
			slide.to = new Vector3(0, 3, 0);
			door.animators = new[] { slide };
			GameObject console = Scenes.Go("SecurityConsole", Scenes.Go("ControlRoom").transform);
			module = BaseScene.Add<DoorSecurityModule>("SecurityModule", console.transform);
			module.door = door;
			// One LED serves all four state lights and another serves three buttons.
			// `backLockedButton` gets its own LED so the test can check it alone; it is on because
			// the back starts locked.
			module.frontOpen = module.frontLocked = module.backOpen = module.backLocked = Led("DoorLed", false);
			module.frontOpenButton = module.backOpenButton = module.frontLockedButton = Led("OpenButtonLed", false);
			module.backLockedButton = Led("LockedButtonLed", false);
			// The override button sits under ControlRoom/SecurityConsole/Overrides. The test later
			// reaches it through GetComponentInChildren on `overrides`.
			overrides = Scenes.Go("SecurityOverride", Scenes.Go("Overrides", console.transform).transform);
			Scenes.Add<DoorSecurityOverride>(Scenes.Go("Button", overrides.transform));
		});
		Assert.Equal(Color.red, door.frontPanelRenderer.material.GetColor("_EmissionColor"));
		Assert.True(module.backLockedButton.isOn);

		// A locked side refuses to open: the denied sound plays and neither the door nor its
		// portal opens.
		door.OpenFront();
		Assert.True(Playing("door_pressure_denied"));
		Assert.False(door.GetIsOpen() || corridor.IsActive());

		module.UnlockFront();
		// After unlocking, one frame passes before the panel is expected to show green.
		Host.RunFrames(1);
		Assert.Equal(Color.green, door.frontPanelRenderer.material.GetColor("_EmissionColor"));
		door.OpenFront();
		// The door counts as open during this call. The open sound follows within 0.2 s, and the
		// portal has woken the corridor by the end of the 1.5 s slide.
		Assert.True(door.GetIsOpen());
		Host.RunSeconds(0.2f);
		Assert.True(Playing("door_pressure_open"));
		Host.RunSeconds(1.5f, 0.1f);
		Assert.True(corridor.IsActive());
		// Opening one side is expected to set the other side's state to OPEN as well.
		Assert.Equal(Door.State.OPEN, door.backState);
		Assert.Equal(new Vector3(0, 3, 0), door.animators[0].transform.localPosition);

		// The player moves to z 6, past the door into the bay. Within one frame the door starts
		// closing behind them, and 1.5 s later the corridor is asleep.
		player.transform.position = new Vector3(0, 0.95f, 6);
		Host.RunFrames(1);
		Assert.False(door.GetIsOpen());
		Assert.True(Playing("door_pressure_close"));
		Host.RunSeconds(1.5f, 0.1f);
		Assert.False(corridor.IsActive());
		Assert.True(bay.IsActive());

		// LockAll sets the door to LOCKED and turns off the open-button LED within the call.
		overrides.GetComponentInChildren<DoorSecurityOverride>().SendMessage("LockAll");
		Assert.Equal(Door.State.LOCKED, door.frontState);
		Assert.False(module.frontOpenButton.isOn);
		// Breaking the back side leads the door to report its front as BROKEN one frame later,
		// with a black panel. Opening a broken door only sparks.
		door.backState = Door.State.BROKEN;
		Host.RunFrames(1);
		Assert.Equal(Door.State.BROKEN, door.frontState);
		Assert.Equal(Color.black, door.frontPanelRenderer.material.GetColor("_EmissionColor"));
		door.OpenBack();
		Assert.True(Playing("electric_sparks"));
		Assert.False(door.GetIsOpen());
	}

	/// <summary>
	/// Creates the animator active, sets its duration and writes the public field "to", looked up
	/// by name on the concrete type T.
	/// </summary>
	static T Animator<T>(string name, Transform parent, Vector3 to, float duration) where T : SimpleAnimator {
		T a = BaseScene.Add<T>(name, parent);
		a.duration = duration;
		typeof(T).GetField("to").SetValue(a, to);
		return a;
	}

	// The hydro lift (stopped by what its bottom hits, then going back), the GFC lifter and the passenger train's stopper.
	[Fact]
	public void LiftsGoWhereCalledRefuseWhenBusyAndTheTrainStopsAtItsStopper() {
		HydroLiftController hydro = null;
		HydroLiftBottom bottom = null;
		GFCLifter lifter = null;
		PassengerTrain train = null;
		TrainStopper stopper = null;
		GameObject rock = null;
		BaseScene.Load(new Vector3(0, 0.95f, 0), () => {
			GameObject shaft = Scenes.Go("HydroLift");
			shaft.SetActive(false);
			hydro = shaft.AddComponent<HydroLiftController>();
			// The platform descends 10 m over 2 s, and each gate rises 2 m over 0.5 s.
			hydro.lift = Animator<AnimateLocalPosition>("Platform", shaft.transform, new Vector3(0, -10, 0), 2f);
			hydro.topGate = Animator<AnimateLocalPosition>("TopGate", shaft.transform, new Vector3(0, 2, 0), 0.5f);
			hydro.bottomGate = Animator<AnimateLocalPosition>("BottomGate", shaft.transform, new Vector3(0, 2, 0), 0.5f);
			hydro.buttonLights = new[] { BaseScene.Add<Light>("ButtonLight", BaseScene.Add<MeshRenderer>("Button", shaft.transform).transform) };
			bottom = BaseScene.Add<HydroLiftBottom>("Bottom", hydro.lift.transform);
			// The bottom trigger is 0.2 high and centred 0.6 below the platform origin, so it
			// spans local y -0.7..-0.5 and moves down with the platform.
			Scenes.Add<BoxCollider>(bottom.gameObject, b => { b.isTrigger = true; b.center = new Vector3(0, -0.6f, 0); b.size = new Vector3(1, 0.2f, 1); });
			shaft.SetActive(true);
			rock = BaseScene.Add<BoxCollider>("Rock").gameObject;
			// The rock is kinematic so it stays where it is put, and it is kept inactive until the
			// lift is moving.
			rock.AddComponent<Rigidbody>().isKinematic = true;
			rock.SetActive(false);

			GameObject gfc = Scenes.Go("GFCLifter");
			gfc.SetActive(false);
			lifter = gfc.AddComponent<GFCLifter>();
			lifter.grabbers = Animator<AnimateLocalPosition>("Grabbers", gfc.transform, new Vector3(0, 4, 0), 1f);
			// The crate is kinematic and starts at y 1. Grabbers that rise by 4 are expected to
			// carry it to y 5.
			lifter.grabbedObject = BaseScene.Add<Rigidbody>("Crate", null, new Vector3(0, 1, 0)).transform;
			lifter.grabbedObject.GetComponent<Rigidbody>().isKinematic = true;
			lifter.grabbedObject.gameObject.AddComponent<BoxCollider>();
			gfc.SetActive(true);

			GameObject car = Scenes.Go("PassengerTrain");
			car.SetActive(false);
			train = car.AddComponent<PassengerTrain>();
			car.AddComponent<SplineWalker>();
			// Each train door moves through three steps and ends at (1,0,0.1) after 1 s.
			AnimateLocalPositionMultiStep Door(string name) {
				AnimateLocalPositionMultiStep d = BaseScene.Add<AnimateLocalPositionMultiStep>(name, car.transform);
				d.steps = new List<Vector3> { Vector3.zero, new Vector3(0, 0, 0.1f), new Vector3(1, 0, 0.1f) };
				d.duration = 1f;
				return d;
			}
			train.door1 = Door("Door1"); train.door2 = Door("Door2"); train.door3 = Door("Door3"); train.door4 = Door("Door4");
			train.doorTriggers = new[] { Scenes.Go("DoorTrigger", car.transform) };
			train.driveLights = Scenes.Go("DriveLights", car.transform);
			train.insideLights = Scenes.Go("InsideLights", car.transform);
			train.driveLightsOnStart = true;
			car.transform.position = new Vector3(5, 0, 0);
			car.SetActive(true);
			// The stopper is a unit volume at the car's position, (5,0,0). Its `trainCollider` is
			// the car's own box.
			stopper = Zone<TrainStopper>("Stopper", car.transform.position, Vector3.one, false);
			stopper.train = train;
			stopper.trainCollider = car.AddComponent<BoxCollider>();
			car.AddComponent<Rigidbody>().isKinematic = true;
		});

		hydro.SendMessage("TriggerLiftDown");
		Host.RunSeconds(1.5f, 0.1f);
		Assert.True(hydro.lift.IsAnimating());
		// A second call while the lift is already moving is refused, and the lift carries on.
		hydro.SendMessage("TriggerLiftDown");
		Assert.True(hydro.lift.IsAnimating());
		// A body in the shaft under the descending lift stops it.
		rock.transform.position = bottom.transform.position + Vector3.down;
		rock.SetActive(true);
		Host.RunFrames(2);
		Assert.False(hydro.lift.IsAnimating());
		float stoppedAt = hydro.lift.transform.localPosition.y;
		Assert.InRange(stoppedAt, -9f, -1f);
		Assert.True(Playing("elevator_move_end"));
		// The lift waits at its stopping height for at least 5 s, then returns to the top within
		// the next 4 s with its top gate raised to y 2.
		Host.RunSeconds(5f, 0.25f);
		Assert.Equal(stoppedAt, hydro.lift.transform.localPosition.y);
		Host.RunSeconds(4f, 0.2f);
		Assert.Equal(Vector3.zero, hydro.lift.transform.localPosition);
		Assert.Equal(new Vector3(0, 2, 0), hydro.topGate.transform.localPosition);

		// Calling Descend while the grabbers are still down only plays the call sound. Ascend then
		// lifts the crate from y 1 to y 5.
		lifter.Descend();
		Assert.True(Playing("elevator_call"));
		lifter.Ascend();
		Assert.True(Playing("cargo_crate_lifter_up"));
		Host.RunSeconds(1.2f, 0.2f);
		Assert.Equal(new Vector3(0, 5, 0), lifter.grabbedObject.position);
		lifter.Descend();
		Host.RunSeconds(1.2f, 0.2f);
		Assert.Equal(new Vector3(0, 1, 0), lifter.grabbedObject.position);

		// Entering the stopper stops the train and switches off its door triggers and drive
		// lights. After 1.2 s door3 has fully opened while door1 stays shut.
		Switch(stopper, true);
		Assert.True(train.stopped);
		Assert.False(train.doorTriggers[0].activeSelf || train.driveLights.activeSelf);
		Host.RunSeconds(1.2f, 0.2f);
		Assert.Equal(new Vector3(1, 0, 0.1f), train.door3.transform.localPosition);
		Assert.Equal(Vector3.zero, train.door1.transform.localPosition);
		// OpenDoors on the stopped train still leaves door1 at zero.
		train.OpenDoors();
		Host.RunSeconds(1.2f, 0.2f);
		Assert.Equal(Vector3.zero, train.door1.transform.localPosition);
	}

	// The rift: picking up the rift item (the player prefab's triggerRiftTransitionOnPickup) starts the transition; halfway the world turns dark.
	[Fact]
	public void PickingUpTheRiftItemSwitchesTheDimensionHalfwayThroughTheTransition() {
		RiftItem rift = null;
		DimensionItem lightWorld = null, darkWorld = null;
		Player player = BaseScene.Load(new Vector3(0, 0.95f, 0), () => {
			DimensionManager dm = UnityEngine.Object.FindObjectOfType<DimensionManager>();
			lightWorld = BaseScene.Add<DimensionItem>("Dimension: Light", dm.transform);
			darkWorld = BaseScene.Add<DimensionItem>("Dimension: Dark", dm.transform);
			lightWorld.existsIn = DimensionManager.Dimension.LIGHT;
			darkWorld.existsIn = DimensionManager.Dimension.DARK;
			// The dark world starts inactive, and the study, with the floor moved into it, belongs
			// to the light world.
			darkWorld.gameObject.SetActive(false);
			Room study = BaseScene.Room("Study", Vector3.zero);
			study.transform.parent = lightWorld.transform;
			GameObject.Find("Floor").transform.parent = study.transform;
			GameObject flower = Scenes.Go("RiftFlower", study.transform);
			// The flower is placed 1 m ahead at head height, with a small collider and a 0.15
			// bounding radius for the Collectable.
			flower.transform.position = new Vector3(0, 1f, 1f);
			Scenes.Add<BoxCollider>(flower, b => b.size = Vector3.one * 0.2f);
			Collectable item = Scenes.Add<Collectable>(flower, c => { c.collectableId = "riftflower"; c.boundingRadius = 0.15f; });
			rift = Scenes.Add<RiftItem>(Scenes.Go("Rift", flower.transform), r => {
				r.riftObject = item;
				// Empty arrays give the RiftItem no symbols, lights or extra sounds to drive.
				r.symbolRenderers = new Renderer[0];
				r.symbolLights = new Light[0];
				r.extraSounds = new Sound[0];
			});
		});
		Assert.True(lightWorld.gameObject.activeSelf && !darkWorld.gameObject.activeSelf);

		player.Pickup(rift.riftObject);
		Assert.True(player.IsRiftTransitioning());
		// The dimension is still LIGHT after 5.5 s and has turned DARK by 6.5 s. The flower is
		// then no longer held under the player.
		Host.RunSeconds(5.5f, 0.1f);
		Assert.Equal(DimensionManager.Dimension.LIGHT, DimensionManager.instance.currentDimension);
		Host.RunSeconds(1f, 0.1f);
		Assert.Equal(DimensionManager.Dimension.DARK, DimensionManager.instance.currentDimension);
		Assert.True(darkWorld.gameObject.activeSelf && !lightWorld.gameObject.activeSelf);
		Assert.False(Utils.IsParentInHierarchy(rift.riftObject.transform, player.transform));
		// After 12.5 s in total, the transition has finished.
		Host.RunSeconds(6f, 0.1f);
		Assert.False(player.IsRiftTransitioning());
	}

	// A hatch as the airlocks hold it: a DoorInteraction playing its "Open" clip.
	static DoorInteraction Hatch(string name, Transform parent, bool closed) {
		GameObject hatch = Scenes.Go(name, parent);
		// The hatch is built inactive so its clip, animation name, closed state and empty
		// `deactivateOnOpen` are set before DoorInteraction starts.
		hatch.SetActive(false);
		hatch.AddComponent<BoxCollider>();
		Animation anim = hatch.AddComponent<Animation>();
		AnimationClip clip = new AnimationClip { name = "Open" };
		// The "Open" clip raises local y from 0 to 1 over 1 s.
		clip.SetCurve("", typeof(Transform), "localPosition.y", AnimationCurve.Linear(0, 0, 1, 1));
		anim.AddClip(clip, "Open");
		DoorInteraction door = hatch.AddComponent<DoorInteraction>();
		door.actionAnimation = anim;
		door.animationName = "Open";
		door.closed = closed;
		door.deactivateOnOpen = new GameObject[0];
		hatch.SetActive(true);
		return door;
	}

	// The airlock: its handle opens the inner hatch, whose decontamination sequence closes the outer hatch (silencing Titan behind it),
	// dims the lights, runs the gas through its phases, then lets the hatch open; the handle waits until the hatch is shut again.
	[Fact]
	public void AirlockHatchRunsTheDecontaminationThenOpensAndTheHandleWaitsForItToClose() {
		DoorInteraction inner = null, outer = null;
		Sequence.AirlockDecontamination deco = null;
		AirlockHandle handle = null;
		AmbientSoundAreaTitan titan = null;
		Player player = BaseScene.Load(new Vector3(0, 0.95f, 0), () => {
			Room airlock = BaseScene.Room("Airlock", Vector3.zero);
			Room outdoor = BaseScene.Room("Outdoor", new Vector3(0, 0, 20));
			inner = Hatch("InnerDoor", airlock.transform, true);
			outer = Hatch("OuterDoor", airlock.transform, false);
			outer.transform.position = new Vector3(0, 0, 5);
			// With `autoClose` off, the outer hatch closes only through the decontamination
			// sequence.
			outer.autoClose = false;
			GameObject area = Scenes.Go("TitanAmbience", outdoor.transform);
			area.SetActive(false);
			// The Titan ambience area is a 10 m box in the outdoor room at z 20, with its wind
			// sound as the background.
			area.AddComponent<BoxCollider>().size = new Vector3(10, 10, 10);
			titan = area.AddComponent<AmbientSoundAreaTitan>();
			titan.ambientBg = Scenes.Add<Sound>(Scenes.Go("Wind", area.transform), w => w.soundToPlay = "titan_wind");
			area.SetActive(true);
			Scenes.Add<AirlockOuterDoor>(outer.gameObject, d => {
				d.doorInteraction = outer;
				d.doorAnimation = outer.actionAnimation;
				d.titanAmbience = titan;
				// The outside border is placed 1 m beyond the outer hatch at z 5.
				d.outsideBorder = BaseScene.Add<Transform>("Border", airlock.transform, new Vector3(0, 0, 6));
			});
			GameObject seq = Scenes.Go("Decontamination", airlock.transform);
			// The sequence stays inactive until all of its lights, probe, fluid volume, effectors
			// and sounds are set.
			seq.SetActive(false);
			deco = seq.AddComponent<Sequence.AirlockDecontamination>();
			deco.outdoor = outdoor;
			deco.outdoorDoor = outer;
			deco.outdoorCollider = Scenes.Go("OutdoorBlocker", airlock.transform);
			deco.outdoorCollider.SetActive(false);
			deco.dimLights = new[] { BaseScene.Add<Light>("Ceiling", airlock.transform) };
			deco.dimColor = Color.red;
			deco.phaseLights = Enumerable.Range(0, 4).Select(i => (Renderer)BaseScene.Add<MeshRenderer>("Phase" + i, airlock.transform)).ToArray();
			deco.reflectionProbe = BaseScene.Add<ReflectionProbe>("Probe", airlock.transform);
			// The airlock simulation is added so that `SimulationIndex` 0 can refer to it.
			Fluidity.Controller.Simulations.Add(new Fluidity.Physics.Simulation { name = "Airlock" });
			deco.fluidVolume = BaseScene.Add<Fluidity.Volume.FluidVolume>("Fluid", airlock.transform);
			deco.fluidVolume.SimulationIndex = 0;
			deco.effectors = new[] { BaseScene.Add<Fluidity.Tools.Effector>("Nozzle", airlock.transform) };
			deco.sounds = new[] { Scenes.Add<Sound>(Scenes.Go("Gas", airlock.transform), g => g.soundToPlay = "airlock_gas") };
			seq.SetActive(true);
			inner.sequenceCallbacks = new Sequence.Sequence[] { deco };
			handle = BaseScene.Add<AirlockHandle>("Handle", airlock.transform);
			handle.door = inner;
			handle.handleInteraction = Scenes.Add<GeneralInteraction>(handle.gameObject, g => g.targetTransform = GeneralInteraction.GetButtonTransform(handle.transform));
			Scenes.Add<MeshFilter>(handle.gameObject);
		}, "airlock_gas", "titan_wind");
		// The ambience is started and the handle set to 1 so the test can see the sequence silence
		// it and reset the handle to 0.
		titan.ambientBg.Play();
		handle.handleInteraction.SetValue(1f);

		// Opening the inner hatch starts the decontamination sequence through `sequenceCallbacks`.
		// The handle is disabled at the same moment.
		inner.SendMessage("PlayerInteraction");
		handle.DisableHandle();
		Host.RunFrames(2);
		Assert.False(inner.GetComponent<Collider>().enabled || handle.handleInteraction.selectable);
		Assert.True(deco.outdoorCollider.activeSelf && Playing("console_access_granted_bp"));
		// Timeline: the outer hatch is closed and the lights are red at 1.5 s. The gas runs at 8.8
		// s. Everything is restored and the inner hatch is open at 24.5 s.
		Host.RunSeconds(1.5f, 0.1f);
		Assert.True(outer.closed);
		Assert.False(titan.ambientBg.IsPlaying());
		Assert.Equal(Color.red, deco.dimLights[0].color);
		Host.RunSeconds(7.3f, 0.1f);
		Assert.True(deco.fluidVolume.enabled && Playing("airlock_gas"));
		Assert.Equal(8f, deco.effectors[0].Power);
		Assert.Equal(Color.white, deco.phaseLights[0].material.GetColor("_EmissionColor"));
		Host.RunSeconds(15.7f, 0.1f);
		Assert.False(deco.fluidVolume.enabled || Helmet.instance.visorOn);
		Assert.Equal(Color.black, deco.phaseLights[0].material.GetColor("_EmissionColor"));
		Assert.Equal(Color.white, deco.phaseLights[3].material.GetColor("_EmissionColor"));
		Assert.Equal(Color.white, deco.dimLights[0].color);
		// Even after the hatch has opened, the handle stays unselectable, with its completion back
		// at 0.
		Assert.False(inner.closed || handle.handleInteraction.selectable);
		Assert.Equal(0f, handle.handleInteraction.GetCompletionPercentage());

		// With the player 10 m behind, the inner hatch closes within 1.5 s and the handle becomes
		// selectable again.
		player.transform.position = new Vector3(0, 0.95f, -10);
		Host.RunSeconds(1.5f, 0.1f);
		Assert.True(inner.closed && handle.handleInteraction.selectable);
	}

	// The airlock's inner hatch standing open when it is closed: the decontamination is skipped, and the hatch can still be used.
	[Fact]
	public void AirlockHatchClosedFromOpenSkipsTheDecontaminationAndStaysUsable() {
		DoorInteraction hatch = null;
		Sequence.AirlockDecontamination deco = null;
		BaseScene.Load(new Vector3(0, 0.95f, 0), () => {
			Room airlock = BaseScene.Room("Airlock", Vector3.zero);
			hatch = Hatch("InnerDoor", airlock.transform, false);
			deco = BaseScene.Add<Sequence.AirlockDecontamination>("Decontamination", airlock.transform);
			deco.outdoorCollider = Scenes.Go("OutdoorBlocker", airlock.transform);
			deco.outdoorCollider.SetActive(false);
			deco.dimLights = new Light[0];
			deco.reflectionProbe = BaseScene.Add<ReflectionProbe>("Probe", airlock.transform);
			hatch.sequenceCallbacks = new Sequence.Sequence[] { deco };
		});
		// The hatch starts open, so this interaction closes it. The outdoor blocker staying
		// inactive shows the decontamination did not run.
		hatch.SendMessage("PlayerInteraction");
		Host.RunSeconds(1.5f, 0.1f);
		Assert.True(hatch.closed && hatch.GetComponent<Collider>().enabled);
		Assert.False(deco.outdoorCollider.activeSelf);
	}

	// A room entered through its enabler from behind wakes its behaviours, items and state flags; in the dark dimension
	// the airlock follows the airlock dressing room, and back in the light it is put to sleep.
	[Fact]
	public void AirlockDoorReleasesItsHingeToTheLimitAndLocksOnceItHasSwung() {
		AirlockDoor door = null;
		PlayerInteraction button = null;
		BaseScene.Load(new Vector3(0, 0.9f, -5), () => {
			door = BaseScene.Add<AirlockDoor>("AirlockDoor");
			// The hinge turns about the vertical axis, limited to 0..90 degrees. It is kinematic
			// until the door releases it.
			door.doorObject = BaseScene.Add<HingeJoint>("Door", door.transform, new Vector3(0, 1, 1));
			door.doorObject.axis = Vector3.up;
			door.doorObject.limits = new JointLimits { min = 0, max = 90 };
			Scenes.Add<Rigidbody>(door.doorObject.gameObject, r => r.isKinematic = true);
			button = BaseScene.Add<PlayerInteraction>("Button", door.transform);
			button.SetupSingleCallback(door.gameObject, "PlayerInteraction");
		});
		Rigidbody body = door.doorObject.GetComponent<Rigidbody>();
		// Pressing releases the body and aims the hinge spring at the 90 degree limit.
		button.Action();
		Assert.True(door.animating && !body.isKinematic);
		Assert.Equal(90f, door.doorObject.spring.targetPosition);
		// It waits for the hinge's spring to swing it (the engine's part: the stand-in's joints hold their settings, so the test turns it).
		Host.RunSeconds(3f);
		// At this point the door has not swung, so a second press is refused and the door is still
		// animating and closed.
		button.Action();
		Assert.True(door.animating && door.closed);
		// At 88 degrees, 2 short of the limit, the door counts as open. It stops animating and
		// becomes kinematic again.
		body.transform.rotation = Quaternion.Euler(0, 88, 0);
		Host.RunSeconds(2.5f);
		Assert.False(door.animating || door.closed);
		Assert.True(body.isKinematic);

		// Closing aims the spring at 0. At 2 degrees the door counts as shut and is made
		// kinematic.
		button.Action();
		Assert.Equal(0f, door.doorObject.spring.targetPosition);
		body.transform.rotation = Quaternion.Euler(0, 2, 0);
		Host.RunSeconds(2.5f);
		Assert.True(door.closed && body.isKinematic && !door.animating);
	}

	[Fact]
	public void RoomEnablerWakesTheRoomsBehavioursItemsAndFlagsAndTheDarkAirlockFollowsItsDressingRoom() {
		Room lab = null, dressing = null, airlock = null;
		RoomBehaviour fan = null;
		RoomItem steam = null;
		RoomEnablerTrigger enabler = null;
		GameObject skylight = null, terrain = null;
		Player player = BaseScene.Load(new Vector3(0, 0.95f, 0), () => {
			RoomManager manager = UnityEngine.Object.FindObjectOfType<RoomManager>();
			manager.skylight = skylight = Scenes.Go("Skylight");
			manager.terrain = terrain = Scenes.Go("Terrain");
			Scenes.Add<BoxCollider>(terrain);
			lab = BaseScene.Room("Lab", new Vector3(0, 0, 10));
			// These flags are expected to make the room's activation also switch on the manager's
			// skylight and terrain objects.
			lab.flags = Room.StateFlags.Skylight | Room.StateFlags.Terrain;
			BaseScene.Add<BoxCollider>("Walls", lab.transform, new Vector3(0, 0, 10));
			fan = BaseScene.Add<RoomBehaviour>("Fan", lab.transform);
			steam = BaseScene.Add<RoomItem>("Steam", lab.transform);
			// The enabler spans z 4.5..5.5 in front of the Lab at z 10.
			enabler = Zone<RoomEnablerTrigger>("LabEnabler", new Vector3(0, 1, 5), new Vector3(4, 2, 1));
			enabler.room = lab;
			dressing = BaseScene.Room("Airlock Dressing Room", new Vector3(10, 0, 0));
			airlock = BaseScene.Room("Airlock", new Vector3(20, 0, 0));
			Scenes.Add<AirlockDressingRoom>(Scenes.Go("AirlockDressingRoom"), a => { a.airlockDressingRoom = dressing; a.airlockRoom = airlock; });
		});
		// Before the player enters, nothing belonging to the lab is awake.
		Assert.False(lab.IsActive() || fan.enabled || steam.gameObject.activeSelf || skylight.activeSelf || terrain.activeSelf);

		// In and out of the enabler (4.5-5.5 m ahead) from behind it, then into it from its front.
		player.transform.position = new Vector3(0, 0.95f, 4.5f);
		Host.RunFrames(4);
		Assert.True(lab.IsActive() && fan.enabled && steam.gameObject.activeSelf);
		Assert.True(skylight.activeSelf && terrain.activeSelf && terrain.GetComponent<Collider>().enabled);
		player.transform.position = new Vector3(0, 0.95f, 0);
		Host.RunFrames(4);
		Assert.False(lab.IsActive() || fan.enabled || steam.gameObject.activeSelf || skylight.activeSelf);
		// At z 5.6 the player is past the far face at 5.5, on the lab's side, and the lab stays
		// asleep.
		player.transform.position = new Vector3(0, 0.95f, 5.6f);
		Host.RunFrames(4);
		Assert.False(lab.IsActive());

		// In the light dimension the airlock ignores the dressing room. In the dark it follows the
		// dressing room's state each frame, and switching back to light puts it to sleep.
		dressing.Activate(true);
		airlock.Activate(false);
		Host.RunFrames(1);
		Assert.False(airlock.IsActive());
		DimensionManager.instance.SetActiveDimension(DimensionManager.Dimension.DARK);
		Host.RunFrames(1);
		Assert.True(airlock.IsActive());
		dressing.Activate(false);
		Host.RunFrames(1);
		Assert.False(airlock.IsActive());
		dressing.Activate(true);
		Host.RunFrames(1);
		DimensionManager.instance.SetActiveDimension(DimensionManager.Dimension.LIGHT);
		Assert.False(airlock.IsActive());
		Assert.True(dressing.IsActive());
	}

	// The remaining trigger kinds, fired by the player (and by a crate where they take any rigidbody); each volume's collider is
	// turned on where the player (or the crate) stands.
	[Fact]
	public void TriggerKindsSendTheirMessagesMoveFollowersParentBodiesWakeSleepersAndOpenTerrainHoles() {
		GameObject door = null, lamp = null, follower = null;
		MultiMessageTrigger multi = null;
		GameObjectActivationTrigger activation = null;
		FollowObjectTrigger follow = null;
		RigidbodyParentTrigger platform = null;
		ActionTriggerer action = null;
		TerrainHole hole = null;
		Rigidbody crate = null;
		// The platform and action volumes are centred on the crate, and the other volumes on the
		// player at the origin.
		Vector3 crateAt = new Vector3(2, 1, 0);
		Player player = BaseScene.Load(new Vector3(0, 0.95f, 0), () => {
			door = Scenes.Go("Door");
			ActivateTriggerer toggler = Scenes.Add<ActivateTriggerer>(Scenes.Go("DoorToggler"), a => a.targetObject = door);
			// Entering the multi trigger sends SetActiveFalse to the toggler, and leaving it sends
			// ToggleActive.
			multi = Zone<MultiMessageTrigger>("MultiTrigger", Vector3.up, Vector3.one, false);
			multi.enterTargets = new[] { toggler.gameObject };
			multi.enterMessages = new[] { "SetActiveFalse" };
			multi.exitTargets = new[] { toggler.gameObject };
			multi.exitMessages = new[] { "ToggleActive" };
			lamp = Scenes.Go("Lamp");
			lamp.SetActive(false);
			activation = Zone<GameObjectActivationTrigger>("LampTrigger", Vector3.up, Vector3.one, false);
			activation.targets = new[] { lamp };
			// With `resetOnExit`, the lamp is switched off again when the player leaves.
			activation.resetOnExit = true;
			follower = BaseScene.Add<Transform>("Follower", null, new Vector3(5, 5, 5)).gameObject;
			follow = Zone<FollowObjectTrigger>("FollowTrigger", Vector3.up, Vector3.one * 10, false);
			follow.follower = follower;
			// With `resetOnDisable`, the follower returns to its start at (5,5,5) when the trigger
			// is deactivated.
			follow.resetOnDisable = true;
			platform = Zone<RigidbodyParentTrigger>("PlatformTrigger", crateAt, Vector3.one, false);
			// The platform trigger keeps its world position when moved under "Platform". That
			// parent is where the crate ends up after it leaves.
			platform.transform.SetParent(Scenes.Go("Platform").transform, true);
			platform.triggerForAllObjects = true;
			GameObject box = BaseScene.Add<BoxCollider>("Crate", null, crateAt).gameObject;
			crate = Scenes.Add<Rigidbody>(box, r => r.useGravity = false);
			Scenes.Add<Collectable>(box);
			Scenes.Add<WakeUpSleepers>(Scenes.Go("Waker"), w => w.radius = 2f);
			action = Zone<ActionTriggerer>("ActionTrigger", crateAt, Vector3.one, false);
			action.script = toggler;
			action.methodName = "SetActiveTrue";
			hole = Zone<TerrainHole>("TerrainHole", Vector3.up, Vector3.one * 10, false);
			hole.ignoredColliders = new Collider[0];
		});

		Switch(multi, true);
		Assert.False(door.activeSelf);
		// The action volume switched on around the crate leaves the door off. Moved onto the
		// player, it calls SetActiveTrue within two frames.
		Switch(action, true);
		Assert.False(door.activeSelf);
		action.transform.position = Vector3.up;
		Host.RunFrames(2);
		Assert.True(door.activeSelf);
		// Leaving the multi trigger toggles the door from on back to off.
		Switch(multi, false);
		Assert.False(door.activeSelf);

		Switch(activation, true);
		Assert.True(lamp.activeSelf);
		Switch(activation, false);
		Assert.False(lamp.activeSelf);

		Switch(follow, true);
		player.transform.position = new Vector3(1, 0.95f, 2);
		Host.RunFrames(1);
		// While the player is inside, the follower copies the player's position each frame.
		Assert.Equal(player.transform.position, follower.transform.position);
		follow.gameObject.SetActive(false);
		Assert.Equal(new Vector3(5, 5, 5), follower.transform.position);

		// The weightless crate starts asleep. WakeUp logs it and disables the crate's
		// RigidbodySleep component.
		Assert.True(crate.IsSleeping());
		GameObject.Find("Waker").SendMessage("WakeUp");
		Assert.True(Logged("Crate (UnityEngine.BoxCollider) wake up!"));
		Assert.False(crate.GetComponent<RigidbodySleep>().enabled);
		Switch(platform, true);
		Host.RunFrames(2);
		// A body inside the platform volume is parented to the trigger. On leaving, it moves to
		// the trigger's own parent, Platform, rather than its earlier root.
		Assert.Same(platform.transform, crate.transform.parent);
		Switch(platform, false);
		Assert.Equal("Platform", crate.transform.parent.name);

		FirstPersonCharacter fpc = player.GetComponentInChildren<FirstPersonCharacter>();
		// The bit for the Terrain layer is 2 to the power of its index; for example, index 8 gives
		// 256.
		int terrain = 1 << LayerMask.NameToLayer("Terrain");
		Switch(hole, true);
		// Inside the hole, the player's capsule mask drops the Terrain bit. Leaving restores it.
		Assert.Equal(0, fpc.GetPlayerCapsule().mask & terrain);
		Switch(hole, false);
		Assert.Equal(terrain, fpc.GetPlayerCapsule().mask & terrain);
	}
}
