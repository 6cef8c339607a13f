// Tests of the base's objects: the crane and its magnet, the cave lift, the GFC interlocker, scene helpers, lights and rigidbody helpers.
using System.Collections.Generic;
using ParticlePlayground;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds its objects, either in the callback given to BaseScene.Load or LoadMain or
/// directly, then advances time with Host and checks the components' fields.
/// </summary>
public class BaseObjectTests : GameTest {
	// The control room's crane: its joystick drives the carriage, its button turns the magnet that pulls a magnetic crate; the cave lift
	// closes the lab (here the crane's hall), which turns the magnet off and freezes the crate; unpowered, the crane ignores the button.
	[Fact]
	public void CraneMagnetPullsACrateAndTheCaveLiftClosesTheLab() {
		CraneController crane = null;
		Rigidbody crate = null;
		Room hall = null;
		CaveLift lift = null;
		// The callback fills the scene before Load returns, so the locals are assigned inside it
		// for the assertions below to use.
		BaseScene.Load(new Vector3(0, 0.95f, 0), () => {
			hall = BaseScene.Room("CraneHall", Vector3.zero);
			GameObject.Find("Floor").transform.parent = hall.transform;
			crate = BaseScene.Add<Rigidbody>("MagneticCrate", hall.transform, new Vector3(0, 1, 3));
			// Without gravity the crate moves only when pulled, so its rise above 1.05 from its
			// start at y 1 can come only from the magnet.
			crate.useGravity = false;
			crate.gameObject.AddComponent<BoxCollider>();
			crate.gameObject.AddComponent<Magnetic>();
			crate.gameObject.AddComponent<FreezeRigidbodyOnSleep>();
			GameObject root = Scenes.Go("Crane", hall.transform);
			// The root stays inactive while its fields are filled in, and it is activated only at
			// the end, so the controller starts up after the wiring is done.
			root.SetActive(false);
			crane = root.AddComponent<CraneController>();
			crane.objectX = BaseScene.Add<Rigidbody>("CarriageX", root.transform, new Vector3(0, 5, 0));
			crane.objectZ = BaseScene.Add<Rigidbody>("CarriageZ", crane.objectX.transform, new Vector3(0, 5, 0));
			crane.objectX.useGravity = crane.objectZ.useGravity = false;
			// The magnet sits at the same x and z as the crate, above it, so it pulls the crate
			// straight upward.
			crane.magnet = BaseScene.Add<Magnet>("Magnet", crane.objectZ.transform, new Vector3(0, 3, 3));
			crane.magnet.force = 5f;
			crane.magnet.radius = 3f;
			// The magnet starts off, with its light inactive, so the one TriggerMagnet call below
			// must switch both on.
			crane.magnet.enabled = false;
			crane.magnetObjects = new[] { Scenes.Go("MagnetLight", crane.magnet.transform) };
			crane.magnetObjects[0].SetActive(false);
			crane.magnetButtonEmission = BaseScene.Add<AnimateEmission>("MagnetButton", root.transform);
			crane.magnetButtonEmission.renderer = crane.magnetButtonEmission.gameObject.AddComponent<MeshRenderer>();
			crane.magnetButtonEmission.renderer.sharedMaterial = new Material(Shader.Find("Standard"));
			InteractionScene.Menus();
			GameObject stick = InteractionScene.Box("CraneJoystick", 1.1f);
			stick.transform.position += Vector3.left; // out of the way of the crate the magnet pulls
			stick.transform.SetParent(root.transform, true);
			crane.controlJoysticks = new[] { Scenes.Add<JoystickInteraction>(stick, j => { j.xRange = 30; j.zRange = 30; }) };
			root.SetActive(true);

			GameObject pod = Scenes.Go("LiftPod", hall.transform);
			lift = Scenes.Add<CaveLift>(pod, l => { l.liftButton = PropScene.Lever("LiftButton", pod.transform); l.fallKill = Scenes.Go("FallKill"); l.lab = hall; l.liftPush = Scenes.Go("LiftPush", pod.transform); });
			// The push object starts inactive, so the check after StartLift shows that the lift
			// switched it on.
			lift.liftPush.SetActive(false);
			// The pod slides 10 down over 6 seconds once animated; the checks below run at 4.5 s
			// and 5.5 s, both before the slide ends.
			Scenes.Add<AnimateLocalPosition>(pod, a => { a.to = new Vector3(0, -10, 0); a.duration = 6f; });
		});

		crane.TriggerMagnet();
		Assert.True(crane.magnet.enabled && crane.magnetObjects[0].activeSelf);
		Assert.True(Playing("crane_magnet_on"));
		Host.RunSeconds(0.5f);
		Assert.True(crate.position.y > 1.05f);
		// The magnet's save data records that it has lifted something at least once, as the string
		// "1".
		Assert.Equal("1", crane.magnet.GetSaveData()["pickedUpOnce"]);
		// The carriage position is recorded before the joystick is moved, so the drop in z can be
		// measured.
		Vector3 carriage = crane.objectZ.position;
		InteractionScene.LookAt(crane.controlJoysticks[0].transform.position);
		// E is held for one frame before the mouse axis is set, so the joystick is grabbed before
		// any axis input reaches it.
		Host.SetKey(KeyCode.E, true);
		Host.Step(1f / 60f);
		Host.SetAxis("Mouse X", 1f);
		Host.RunSeconds(0.5f);
		Assert.True(Playing("crane_move_left-right"));
		// With this setup, a positive Mouse X moves CarriageZ toward negative z, by more than 0.1
		// in half a second.
		Assert.True(crane.objectZ.position.z < carriage.z - 0.1f);
		// The inputs are released so that the carriage stops moving while the lift part runs.
		Host.SetAxis("Mouse X", 0f);
		Host.SetKey(KeyCode.E, false);

		// StartLift is called by name, without going through the lever.
		lift.SendMessage("StartLift");
		Assert.True(lift.liftPush.activeSelf && lift.liftButton.disabled && !lift.fallKill.activeSelf);
		// The particle system is not built in the callback, so it comes from the scene that
		// BaseScene.Load sets up.
		PlaygroundParticlesC rocks = Object.FindObjectOfType<PlaygroundParticlesC>();
		Assert.False(rocks.emit);
		lift.GetComponent<AnimateLocalPosition>().StartAnimating();
		Host.RunSeconds(4.5f);
		Assert.True(rocks.emit);
		// At 5.5 s in total, still inside the 6 s slide, the lab has already closed.
		Host.RunSeconds(1f);
		Assert.True(Logged("Close lab"));
		Assert.False(hall.IsActive() || crane.magnet.enabled);
		Assert.Equal(RigidbodyConstraints.FreezeAll, crate.constraints);
		// The magnet is already off at this point, so a TriggerMagnet that left it off shows that
		// the unpowered crane ignores the button rather than toggling it.
		crane.SetPower(false);
		crane.TriggerMagnet();
		Assert.False(crane.magnet.enabled);
	}

	// A room's animated props and lamps: the wall clock follows the dimension's time, the flickerer waits for its room, the cave entrance
	// lights up pair by pair, a status light blinks then goes off, the closet lamp switches at its threshold, copied lights follow
	// their source, and a light fades out away from the player.
	[Fact]
	public void SceneHelpersAndLightsFollowTheirSourcesTheClockAndTheirRoom() {
		Room hall = null, store = null;
		WallClock clock = null;
		GameObject bulb = null;
		CaveEntrance cave = null;
		CommonLightState status = null;
		Light closet = null, source = null, copy = null, far = null;
		CustomLight area = null;
		// The returned player is moved later to test the distance fade.
		Player player = BaseScene.Load(new Vector3(0, 0.95f, 0), () => {
			hall = BaseScene.Room("Hall", Vector3.zero);
			GameObject.Find("Floor").transform.parent = hall.transform;
			clock = Scenes.Add<WallClock>(Scenes.Go("Clock", hall.transform), c => { c.hourPointer = Scenes.Go("H").transform; c.minutePointer = Scenes.Go("M").transform; c.secondPointer = Scenes.Go("S").transform; });
			store = BaseScene.Room("Store", new Vector3(0, 0, 20));
			bulb = Scenes.Go("Bulb", store.transform);
			Scenes.Add<ObjectFlickerer>(Scenes.Go("Flicker", store.transform), f => {
				// The flickerer is created inactive in a room that is also not active; it is
				// switched on at the first check, and its room is activated afterwards.
				f.gameObject.SetActive(false);
				f.initial = new ObjectFlickerer.Delay { min = 0.5f };
				f.iterationCount = new ObjectFlickerer.Delay { min = 3 };
				f.iterationPhase = new ObjectFlickerer.Delay { min = 0.2f };
				f.objectList = new List<GameObject> { bulb };
			});
			cave = Scenes.Add<CaveEntrance>(Scenes.Go("CaveEntrance"), c => c.lights = new[] { new CaveEntrance.LightList { lights = new[] { BaseScene.Add<Light>("L1") } }, new CaveEntrance.LightList { lights = new[] { BaseScene.Add<Light>("L2") } } });
			status = Scenes.Add<CommonLightState>(Scenes.Go("Status"), c => c.targetLight = Scenes.Add<Light>(c.gameObject));
			closet = Scenes.Add<Light>(Scenes.Go("ClosetLamp"));
			Scenes.Add<ClosetLight>(closet.gameObject, c => c.lights = new[] { closet });
			source = Scenes.Add<Light>(Scenes.Go("Source"), l => { l.color = Color.green; l.intensity = 4f; });
			copy = BaseScene.Add<Light>("Copy");
			copy.gameObject.AddComponent<CopyLightSettings>().source = source;
			area = Scenes.Add<CustomLight>(copy.gameObject);
			Scenes.Add<CopyLightToCustomLight>(copy.gameObject, c => c.rangeMultiplier = 2f);
			far = BaseScene.Add<Light>("ButtonLight", null, new Vector3(0, 0.95f, 4.5f));
			far.gameObject.AddComponent<LightDistanceFade>();
		});
		// The clock's fields, turned into seconds, equal the truncated dimension time: for
		// example, 16:02:05 gives 16*3600 + 2*60 + 5 = 57725.
		Assert.Equal((int)DimensionManager.instance.GetTime(), clock.hour * 3600 + clock.minute * 60 + clock.second);
		DimensionManager.instance.SetActiveDimension(DimensionManager.Dimension.DARK);
		// In the dark dimension the clock shows 16:02 whatever the time is.
		Assert.Equal(new[] { 16, 2 }, new[] { clock.hour, clock.minute });
		Host.RunSeconds(1.1f);
		Assert.True(Playing("wall_clock_broken"));
		// Only the flickerer is activated here: its room is still off, so after a second the bulb
		// is still on.
		store.transform.Find("Flicker").gameObject.SetActive(true);
		Host.RunSeconds(1f);
		Assert.True(bulb.activeSelf);
		store.Activate(true);
		var seen = new HashSet<bool>();
		// Thirty steps of 0.05 s cover 1.5 s, and the set of states seen must hold both on and
		// off, so the bulb flickered.
		for (int i = 0; i < 30; i++) { Host.Step(0.05f); seen.Add(bulb.activeSelf); }
		Assert.Equal(2, seen.Count);

		cave.Animate();
		Assert.False(cave.lights[0].lights[0].enabled);
		// The first pair lights up after about 8 seconds, and the second pair follows within
		// another 0.8 s.
		Host.RunSeconds(8.1f);
		Assert.True(cave.lights[0].lights[0].enabled && !cave.lights[1].lights[0].enabled);
		Host.RunSeconds(0.8f);
		Assert.True(cave.lights[1].lights[0].enabled);

		status.SetState(CommonLightState.LightState.Warning);
		Host.RunSeconds(0.2f);
		Assert.Equal(Color.red, status.targetLight.color);
		// After 0.2 s the warning light is red, and its intensity lies between its bounds, so it
		// is partway through a blink.
		Assert.InRange(status.targetLight.intensity, 0.6f, 0.95f);
		// The state field is set directly, not through SetState; two frames later the light is
		// disabled with zero intensity.
		status.lightState = CommonLightState.LightState.Off;
		Host.RunFrames(2);
		Assert.False(status.targetLight.enabled || status.targetLight.intensity > 0f);

		Assert.False(closet.enabled);
		// A value of 0.7 is at or above the lamp's threshold, so it switches the lamp on.
		closet.SendMessage("UpdateState", 0.7f);
		Assert.True(closet.enabled);
		Assert.Equal(Color.green, copy.color);
		// The copy takes the source's intensity of 4; the area light's range is the Light's range
		// of 10 times rangeMultiplier 2, which gives 20.
		Assert.Equal(new[] { 4f, 4f, 20f }, new[] { copy.intensity, area.m_Intensity, area.m_Range });
		// Disabling the source turns off both the copy and its custom light, and sets the copy's
		// intensity to 0.
		source.enabled = false;
		Host.RunFrames(2);
		Assert.False(copy.enabled || area.enabled || copy.intensity > 0f);
		Assert.True(far.enabled);
		// The player moves from 4.5 to 14.5 away from the light, which is far enough for the fade
		// to disable it.
		player.transform.position = new Vector3(0, 0.95f, -10);
		Host.RunFrames(1);
		Assert.False(far.enabled);
	}

	// From the start's Main: a crate let go 1.75 m above the floor falls, lands on it and stays there, asleep.
	[Fact]
	public void CrateLetGoAboveTheFloorLandsOnItAndStays() {
		Rigidbody crate = null;
		LoadMain(() => {
			// The crate's centre starts at y 2 and its box is 0.5 high, so its bottom is 1.75
			// above the floor's top at y 0; at rest the centre is at 0.25.
			crate = BaseScene.Add<Rigidbody>("Crate", null, new Vector3(2, 2, 2));
			crate.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.5f;
		});
		Host.RunSeconds(1f);
		// A fall of 1.75 takes about sqrt(2 * 1.75 / 9.81) ≈ 0.6 s, so after one second the crate
		// has landed; the check uses three decimals.
		Assert.Equal(0.25f, crate.position.y, 3);
		Host.RunSeconds(2f);
		Assert.Equal(0.25f, crate.position.y, 3);
		Assert.True(crate.IsSleeping());
	}

	// A crate's rigidbody helpers: taken away and given back with its settings, its speed tracked, frozen when it falls asleep, welded,
	// stopped by a trigger; the GFC interlocker's clamps let go of their joints, and a saved release is released again on load.
	[Fact]
	public void RigidbodyHelpersKeepFreezeWeldAndStopACrateAndTheInterlockerLetsGo() {
		// These objects are created without a scene load, directly in the test.
		GameObject crate = new GameObject("Crate");
		Rigidbody rb = crate.AddComponent<Rigidbody>();
		crate.AddComponent<BoxCollider>();
		rb.mass = 3f;
		// These three settings are chosen to differ from their defaults, so the checks show that
		// DisableRigidbody and UnFreeze restore them.
		rb.constraints = RigidbodyConstraints.FreezePositionY;
		rb.useGravity = false;
		DisableRigidbody holder = crate.AddComponent<DisableRigidbody>();
		crate.AddComponent<FreezeRigidbodyOnSleep>();
		Weldable weldable = crate.AddComponent<Weldable>();
		GFCInterlocker locker = PropScene.Lever("Interlocker", null).gameObject.AddComponent<GFCInterlocker>();
		locker.interaction = locker.GetComponent<GeneralInteraction>();
		PropScene.Add<Rigidbody>("Clamp", locker.transform).gameObject.AddComponent<FixedJoint>();
		// Disable removes the Rigidbody component, and Enable adds a new one, so rb is fetched
		// again before it is read.
		holder.Disable();
		Assert.Null(crate.GetComponent<Rigidbody>());
		holder.Enable();
		rb = crate.GetComponent<Rigidbody>();
		Assert.Equal(3f, rb.mass);
		Assert.False(rb.useGravity);
		TrackMaxSpeed track = crate.AddComponent<TrackMaxSpeed>();
		// Two frames pass so that TrackMaxSpeed starts before the velocity is set.
		Host.RunFrames(2);

		rb.velocity = new Vector3(4, 0, 0);
		Host.RunSeconds(1.5f);
		// With no gravity, the velocity of 4 set above stays, so the peak speed is exactly 4.
		Assert.Equal(4f, track.maxSpeed);
		Assert.InRange(track.avgSpeed, 2f, 4f);
		rb.velocity = Vector3.zero;
		// Once the crate is still, it falls asleep within the second, and FreezeRigidbodyOnSleep
		// sets FreezeAll.
		Host.RunSeconds(1f);
		Assert.Equal(RigidbodyConstraints.FreezeAll, rb.constraints);
		crate.GetComponent<FreezeRigidbodyOnSleep>().UnFreeze();
		// UnFreeze brings back the FreezePositionY set at the start, not no constraints.
		Assert.Equal(RigidbodyConstraints.FreezePositionY, rb.constraints);
		weldable.Weld();
		Assert.True(weldable.welded && rb.freezeRotation);
		// A unit-sized StopRigidbodyFall trigger placed on the crate makes it kinematic within two
		// frames.
		Zone<StopRigidbodyFall>("FallStop", crate.transform.position, Vector3.one);
		Host.RunFrames(2);
		Assert.True(rb.isKinematic);

		locker.SendMessage("Release");
		// The interlocker becomes unselectable as soon as Release is called; its clamp's joint is
		// gone half a second later.
		Assert.False(locker.interaction.selectable);
		Host.RunSeconds(0.5f);
		Assert.Null(locker.GetComponentInChildren<FixedJoint>());
		GFCInterlocker loaded = PropScene.Lever("Interlocker2", null).gameObject.AddComponent<GFCInterlocker>();
		loaded.interaction = loaded.GetComponent<GeneralInteraction>();
		// A second interlocker loading the first one's save data becomes unselectable too, so the
		// release is saved and applied again on load.
		loaded.Load(locker.GetSaveData());
		Assert.False(loaded.interaction.selectable);
	}
}
