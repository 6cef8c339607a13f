// Tests of the player: movement, ladders and stairs, health and death, camera and VR modes, flashlight, eye tracking, helmet and hazards.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// The Main scene as its file holds the player: the start's game scene (managers, helmet, player with its breathing, menus),
// a room without air (the visor stays on) with its floor under the player, the room manager; the start's MasterAudio;
// the project's physics setting that queries pass through triggers (the character's ground casts rely on it).
// The player's transform is its capsule's centre (FirstPersonCharacter casts from it), the eyes 0.7 m above.
static class PlayerScene {
	/// <summary>
	/// Set by Load's scene builder before `build` runs, so a builder (such as the methane test's)
	/// can reach the room; each Load replaces it.
	/// </summary>
	public static Room room;

	// Loads the scene (the floor's top at y 0, the player standing on it), `build` adds to it; runs past the 10 frames the character waits.
	public static Player Load(Action build = null) {
		Scenes.RegisterPrefabs();
		// The lambda runs only when "Main" loads below, so `build` runs while the scene is being
		// built, before the frames that follow.
		Host.RegisterScene("Main", () => {
			// Physics.queriesHitTriggers is a global setting rather than part of the scene, so it
			// also holds for every query made later in the test, including through the many
			// trigger zones the tests place around the player.
			Physics.queriesHitTriggers = false;
			// With the 1.8 m standing height that the crouch test measures against, a capsule
			// centred at 0.95 has its bottom at 0.05, just above the floor's top at 0.
			Player player = Scenes.BuildGameScene(new Vector3(0, 0.95f, 0));
			player.GetComponent<CapsuleCollider>().center = Vector3.zero;
			// Places the eyes 0.95 + 0.7 = 1.65 m above the floor, the height the gaze test puts
			// its button at.
			player.cameraRoot.localPosition = new Vector3(0, 0.7f, 0);
			Scenes.Add<RoomManager>(Scenes.Go("RoomManager"));
			// The room starts with no portals, and its air is switched off here.
			room = Scenes.Add<Room>(Scenes.Go("Lab"), r => { r.connectedPortals = new List<RoomPortal>(); r.earthAtmosphere = false; });
			// Spawn point at the player's start, so a respawn by teleport brings the player back
			// to x 0.
			Scenes.Go("Spawn", room.transform).transform.position = new Vector3(0, 0.95f, 0);
			var floor = Scenes.Go("Floor", room.transform);
			// A 0.1 m thick box centred at y -0.05 has its top at 0; at 40 × 40 it reaches 20 m
			// from the origin each way.
			floor.transform.position = new Vector3(0, -0.05f, 0);
			Scenes.Add<BoxCollider>(floor, b => b.size = new Vector3(40, 0.1f, 40));
			build?.Invoke();
		});
		SceneManager.LoadScene("Main");
		// Two frames past the character's wait, so the returned player is already settled on the
		// floor.
		Host.RunFrames(12);
		return Player.instance;
	}

	/// <summary>
	/// Holds the key for `frames` frames, then releases it.
	/// </summary>
	public static void Press(KeyCode key, int frames = 1) {
		Host.SetKey(key, true);
		Host.RunFrames(frames);
		Host.SetKey(key, false);
		// One more step after the release lets the key-up be seen, so a second Press (toggling
		// crouch or the flashlight back) starts from a released key.
		Host.Step(1f / 60f);
	}

	// Runs frames until the sound plays (true) or the time is up (false).
	public static bool PlaysWithin(float seconds, string sound) {
		// The check comes before each 1/60 s step, so a sound already playing returns true without
		// stepping; 4 s allows about 240 steps.
		for (float t = 0; t < seconds; t += 1f / 60f) {
			if (GameTest.Playing(sound)) return true;
			Host.Step(1f / 60f);
		}
		return false;
	}
}

/// <summary>
/// Playing, Logged, Zone, Switch, LoadMain and GameFolder are used here unqualified and come from
/// GameTest.
/// </summary>
public class PlayerTests : GameTest {
	/// <summary>
	/// Unlike Press, no step follows the release, so the key-up is only seen by whatever the caller
	/// runs next.
	/// </summary>
	static void Hold(KeyCode key, float seconds) {
		Host.SetKey(key, true);
		Host.RunSeconds(seconds);
		Host.SetKey(key, false);
	}

	/// <summary>
	/// Expected values: walk 1.5 m/s, run 1.5 × 1.6 = 2.4 m/s, crouched height 1.8 × 0.62 = 1.116
	/// m, crouched walk 1.5 × 0.532 = 0.798 m/s, and a jump of about 1 m.
	/// </summary>
	[Fact]
	public void WalkRunCrouchAndJumpMoveTheCapsuleWithHeadBobAndFootsteps() {
		Player player = PlayerScene.Load();
		FirstPersonCharacter fpc = player.GetFirstPersonCharacter();
		Transform head = player.GetHeadBob().transform;
		Vector3 start = player.transform.position;
		Host.SetKey(KeyCode.W, true);
		bool stepped = false, bobbed = false;
		// Over 90 frames (1.5 s) a footstep or a bob may show only in some frames, so each flag
		// stays set once seen.
		for (int i = 0; i < 90; i++) {
			Host.Step(1f / 60f);
			stepped |= Playing("walk_base_comp");
			bobbed |= head.localPosition.y > 0.01f;
		}
		Assert.Equal(1.5f, fpc.GetWalkingVelocity().z, 2);
		// At full speed 1.5 s covers 2.25 m; the 1.5 m threshold leaves room for the acceleration
		// at the start.
		Assert.True(player.transform.position.z - start.z > 1.5f);
		Assert.True(stepped && bobbed);

		Host.SetKey(KeyCode.LeftShift, true);
		Host.RunSeconds(0.5f);
		Assert.True(player.IsRunning());
		Assert.Equal(1.5f * 1.6f, fpc.GetWalkingVelocity().z, 2);
		Host.SetKey(KeyCode.LeftShift, false);
		Host.SetKey(KeyCode.W, false);
		// One second with no keys lets the player stop before the crouch is checked.
		Host.RunSeconds(1f);

		PlayerScene.Press(KeyCode.LeftControl);
		Assert.True(player.IsCrouching());
		Assert.Equal(1.8f * 0.62f, player.GetPlayerCapsule().GetHeight(), 3);
		Hold(KeyCode.W, 1f);
		Assert.Equal(1.5f * 0.532f, fpc.GetWalkingVelocity().z, 2);
		PlayerScene.Press(KeyCode.LeftControl);
		Assert.False(player.IsCrouching());
		Host.RunSeconds(1f);

		// Both start at the resting height; `top` keeps the highest y seen during the jump.
		float ground = player.transform.position.y, top = ground;
		PlayerScene.Press(KeyCode.Space);
		Assert.True(fpc.IsJumping());
		Assert.True(Playing("jump_base_comp"));
		for (int i = 0; i < 60; i++) {
			Host.Step(1f / 60f);
			top = Mathf.Max(top, player.transform.position.y);
		}
		Host.RunSeconds(1f);
		// Precision 1 rounds to one decimal, so the jump's peak must be about 0.95 to 1.05 m above
		// the ground.
		Assert.Equal(1f, top - ground, 1);
		Assert.True(player.IsGrounded());
	}


	[Fact]
	public void PlatformsCarryThePlayerAndTitanGravityChangesTheJump() {
		GameObject lift = null;
		Player player = PlayerScene.Load(() => {
			lift = Scenes.Go("Lift");
			// A 0.1 m box centred at -0.02 has its top at 0.03, above the floor's top, so the
			// character stands on the lift rather than on the floor.
			lift.transform.position = new Vector3(0, -0.02f, 0);
			// The "Metal" material is what the titan jump sound asserted below carries in its
			// name.
			Scenes.Add<BoxCollider>(lift, b => { b.size = new Vector3(3, 0.1f, 3); b.sharedMaterial = new PhysicMaterial("Metal"); });
		});
		Assert.Same(lift, player.GetFirstPersonCharacter().GetPlatform());
		// 60 frames of 0.02 m move the lift 1.2 m along x, the distance the player must be
		// carried.
		for (int i = 0; i < 60; i++) {
			lift.transform.position += new Vector3(0.02f, 0, 0);
			Host.Step(1f / 60f);
		}
		Assert.Equal(1.2f, player.transform.position.x, 1);

		Gravity.SetMode(Gravity.Mode.TITAN);
		Assert.Equal(Gravity.TITAN_GRAVITY, Physics.gravity.y);
		Assert.Same(player.GetFirstPersonCharacter().titanGravitySettings, player.GetFirstPersonCharacter().GetCurrentGravitySettings());
		PlayerScene.Press(KeyCode.Space);
		Assert.True(Playing("jump_titan_metal_lp"));
		Assert.InRange(player.GetFirstPersonCharacter().vel.y, 1.5f, 1.7f);
		Host.RunSeconds(3f);
		Assert.True(player.IsGrounded());
	}

	/// <summary>
	/// The stairs span z -2.5 to -0.5 behind the player and the ladder stands 0.8 m ahead, with its
	/// landing 4 m up at the same spot.
	/// </summary>
	[Fact]
	public void LaddersAndStairsLiftThePlayer() {
		Ladder ladder = null;
		LadderLandZone landing = null;
		StairTrigger stairs = null;
		Player player = PlayerScene.Load(() => {
			ladder = Zone<Ladder>("Ladder", new Vector3(0, 0, 0.8f), new Vector3(1, 6, 0.2f));
			// A turn of 180° about y points the ladder's forward axis back toward the player at
			// the origin.
			ladder.transform.rotation = Quaternion.Euler(0, 180, 0);
			landing = Zone<LadderLandZone>("LadderTop", new Vector3(0, 4, 0.8f), new Vector3(1, 1, 1));
			stairs = Zone<StairTrigger>("Stairs", new Vector3(0, 0, -1.5f), new Vector3(2, 1, 2));
		});
		// Walking backwards onto the stairs, then up them.
		Host.SetKey(KeyCode.S, true);
		// Waits up to 60 frames for the stairs and stops as soon as the climb begins.
		for (int i = 0; i < 60 && !player.IsClimbingStairs(); i++) Host.Step(1f / 60f);
		Assert.True(player.IsClimbingStairs());
		Assert.True(Playing("walk_titan_metal_lp"));
		float y = player.transform.position.y;
		Host.RunFrames(60);
		Assert.True(player.transform.position.y > y + 0.1f, "stairs lifted " + (player.transform.position.y - y));
		// The check right after, with no step between, expects that turning the stairs off ends
		// the climb at once.
		Switch(stairs, false);
		Host.SetKey(KeyCode.S, false);
		Assert.False(player.IsClimbingStairs());
		Host.RunSeconds(1f);
		// Walking forward into the ladder, then up it to its landing.
		Host.SetKey(KeyCode.W, true);
		// Up to 3 s to walk from the stairs back past the start and into the ladder.
		for (int i = 0; i < 180 && !player.IsLaddering(); i++) Host.Step(1f / 60f);
		Assert.True(player.IsLaddering());
		Assert.Same(ladder, player.GetLadder());
		y = player.transform.position.y;
		Host.RunSeconds(1f);
		Assert.True(player.transform.position.y - y > 0.5f, "climbed " + (player.transform.position.y - y));
		// Climbing continues for up to 2 more seconds, until the landing zone 4 m up takes over
		// from the ladder.
		for (int i = 0; i < 120 && !player.IsLadderLanding(); i++) Host.Step(1f / 60f);
		Assert.False(player.IsLaddering());
		Assert.True(player.IsLadderLanding());
		Switch(ladder, false);
		Switch(landing, false);
		Host.SetKey(KeyCode.W, false);
		Assert.False(player.IsLadderLanding());
	}

	[Fact]
	public void DamageKillsThePlayerWithItsVoiceAndRespawnTeleportsToTheRoom() {
		TakeDamageTrigger hazard = null;
		HealTrigger heal = null;
		Player player = PlayerScene.Load(() => {
			// The hazard and the heal zones are both 2 m cubes centred 1 m up, around the standing
			// player.
			hazard = Zone<TakeDamageTrigger>("Steam", new Vector3(0, 1, 0), new Vector3(2, 2, 2), false);
			hazard.playDamageSound = true;
			heal = Zone<HealTrigger>("MedBay", new Vector3(0, 1, 0), new Vector3(2, 2, 2), false);
			heal.healTo = 0.9f;
		});
		// Makes death end in a teleport to the room (logged below) rather than the scene reload
		// that the Main test waits for.
		player.respawnByTeleport = true;
		// The capsule's centre at 5 m falls about 4 m before resting at 0.95.
		player.transform.position = new Vector3(0, 5, 0);
		// The player was grounded before the move; this step keeps the loop from reading that
		// stale state and stopping at once.
		Host.Step(1f / 60f);
		for (int i = 0; i < 120 && !player.IsGrounded(); i++) Host.Step(1f / 60f);
		Assert.True(player.GetHealth() < 0.9f, "fall damage " + player.GetHealth());
		Assert.True(Playing("male_take_damage"));

		Switch(heal, true);
		// The heal sets health to exactly healTo, whatever lower value the fall left.
		Assert.Equal(0.9f, player.GetHealth(), 2);
		Switch(hazard, true);
		Host.RunFrames(30);
		Assert.True(player.GetHealth() < 0.8f, "hazard " + player.GetHealth());
		Switch(hazard, false);

		// Damage of 1 is at least as much as any health left, so it kills.
		player.TakeDamage(1f);
		Assert.False(player.IsAlive());
		Assert.True(Logged("The player died."));
		Assert.True(Playing("male_death_fall"));
		// Keys held while dead must not move the player.
		Hold(KeyCode.W, 1f);
		Assert.Equal(Vector3.zero, player.GetFirstPersonCharacter().GetWalkingVelocity());
		// Moving away to x 5 means a later x of 0 can only come from the teleport to the room's
		// spawn.
		player.transform.position = new Vector3(5, 0.95f, 5);
		Host.RunSeconds(7f);
		Assert.True(player.IsAlive());
		Assert.Equal(1f, player.GetHealth());
		Assert.True(Logged("TeleportToRoom(Lab (Room))"));
		Assert.Equal(0f, player.transform.position.x, 2);
	}

	/// <summary>
	/// LoadMain brings up the game's Main scene rather than PlayerScene's.
	/// </summary>
	[Fact]
	public void InMainDamageKillsThePlayerWhoRespawns() {
		Player player = LoadMain();
		player.TakeDamage(1f);
		Assert.False(player.IsAlive());
		Host.RunSeconds(7.5f, 0.1f);
		Assert.True(player.IsAlive());
		Assert.Equal(1f, player.GetHealth());
		// From the last save: Main again.
		for (int i = 0; i < 300 && (Player.instance == player || SceneManager.GetActiveScene().name != "Main"); i++) Host.Step(0.1f);
		Assert.Equal("Main", SceneManager.GetActiveScene().name);
		Assert.True(Player.instance.IsAlive());
		Assert.False(Logged("Exception"));
	}

	[Fact]
	public void OutsideAnyRoomThePlayerTakesAnOlderSaveDiesAndRespawns() {
		// Detaching the floor from the room leaves the player standing outside any room.
		Player player = PlayerScene.Load(() => GameObject.Find("Floor").transform.SetParent(null));
		Assert.Null(player.GetCurrentRoom());
		// The save string is applied directly; the check after it expects it to turn the
		// flashlight on.
		player.ApplySaveData("0|1|0|1|1|1|1");
		Assert.True(player.flashlight.GetEnabled());
		player.TakeDamage(1f);
		Assert.False(player.IsAlive());
		Host.RunSeconds(7.5f, 0.1f);
		Assert.True(player.IsAlive());
	}

	[Fact]
	public void PushZonesPushSlowAndCarryThePlayer() {
		PushPlayer push = null;
		PushBackPlayer pushBack = null;
		VoidPush voidPush = null;
		PlayerMovementSpeedTrigger slow = null;
		PlayerParentTrigger parent = null;
		Player player = PlayerScene.Load(() => {
			// Apart from the fan, each zone is a 40 m cube that covers the whole floor around the
			// player.
			push = Zone<PushPlayer>("Wind", Vector3.zero, Vector3.one * 40, false);
			push.force = new Vector3(60, 0, 0);
			pushBack = Zone<PushBackPlayer>("Fan", Vector3.zero, Vector3.one * 3, false);
			pushBack.power = 60;
			voidPush = Zone<VoidPush>("Void", Vector3.zero, Vector3.one * 40, false);
			slow = Zone<PlayerMovementSpeedTrigger>("Mud", Vector3.zero, Vector3.one * 40, false);
			parent = Zone<PlayerParentTrigger>("Train", Vector3.zero, Vector3.one * 40, false);
		});
		Switch(push, true);
		// The static head-bob flag is off only while the push zone acts, and is checked again
		// after the switch off.
		Assert.False(FirstPersonHeadBob.useActualVel);
		Host.RunFrames(30);
		Assert.True(player.transform.position.x > 0.3f, "pushed " + player.transform.position);
		Switch(push, false);
		Assert.True(FirstPersonHeadBob.useActualVel);
		Host.RunSeconds(1f);

		// The fan a metre ahead blows the player back until out of its reach.
		float z = player.transform.position.z;
		// The fan's 3 m cube reaches 1.5 m from its centre 1 m ahead, so the player starts inside
		// it and is blown toward -z.
		pushBack.transform.position = player.transform.position + Vector3.forward;
		Switch(pushBack, true);
		Host.RunFrames(28);
		Assert.True(player.transform.position.z < z - 0.3f, "pushed back " + (player.transform.position.z - z));
		Switch(pushBack, false);
		Host.RunSeconds(1f);

		Host.SetKey(KeyCode.W, true);
		// The slow zone is expected to halve the walk: 1.5 × 0.5 = 0.75 m/s.
		Switch(slow, true);
		Host.RunFrames(60);
		Assert.Equal(0.75f, player.GetVelocity().z, 1);
		Switch(slow, false);
		Host.RunSeconds(0.5f);
		Host.SetKey(KeyCode.W, false);
		// Read right after releasing W, before any step, so it still shows the full 1.5 m/s walk.
		Assert.Equal(1.5f, player.GetVelocity().z, 1);

		Switch(parent, true);
		// Parenting to the train and unparenting on switching off both take effect with no step
		// between.
		Assert.Same(parent.transform, player.transform.parent);
		Switch(parent, false);
		Assert.Null(player.transform.parent);

		// A turn of 90° about y points the zone's forward axis along +x, the direction of the push
		// checked below.
		voidPush.transform.rotation = Quaternion.Euler(0, 90, 0);
		Switch(voidPush, true);
		Assert.True(Playing("reactor_rod_far"));
		float x = player.transform.position.x;
		// For the first 28 frames the position must not change to one decimal; only the 30 frames
		// after must carry the player more than 0.3 m.
		Host.RunFrames(28);
		Assert.Equal(x, player.transform.position.x, 1);
		Host.RunFrames(30);
		Assert.True(player.transform.position.x > x + 0.3f, "void push " + (player.transform.position.x - x));
	}

	[Fact]
	public void CameraModeFallsBackToTheScreenWithoutAHeadset() {
		// Written before Load so the game reads camera mode 1 and a field of view of 75 from the
		// config.
		File.WriteAllText(Path.Combine(GameFolder, "Pollen.cfg"), "pollen_cameramode=1\npollen_fov=75\n");
		GameObject normal = null;
		Player player = PlayerScene.Load(() => {
			var rigs = Scenes.Go("CameraRigs");
			Scenes.Add<LoadCameraMode>(rigs, l => {
				normal = l.normalCamera = Scenes.Go("Camera", rigs.transform);
				l.oculusRig = Scenes.Go("OVRCameraRig", rigs.transform);
				l.steamVRRig = Scenes.Go("[CameraRig]", rigs.transform);
			});
		});
		// With no headset the requested mode is reported as -1 and the VR mode as 0.
		Assert.True(Logged("VR Headset:  Loading mode: -1"));
		Assert.True(Logged("VR Mode: 0"));
		Assert.True(normal.activeSelf && !normal.transform.parent.Find("OVRCameraRig").gameObject.activeSelf);
		Assert.Equal(Player.CameraMode.SCREEN_CAMERA, player.GetCameraMode());
		Assert.True(player.screenRig.activeSelf && !player.vrRig.activeSelf && !player.steamVRRig.activeSelf);
		Assert.Same(player.screenCamera.GetComponent<Camera>(), player.GetActiveCamera());
		Assert.Equal(75f, player.GetActiveCamera().fieldOfView, 1);
		// Falling back to the screen also writes mode 0 back to the config.
		Assert.Contains("pollen_cameramode=0", File.ReadAllText(Path.Combine(GameFolder, "Pollen.cfg")));

		player.ToggleOculus();
		Assert.True(Logged("Can't enable VR: No VR device detected."));
		Assert.Equal(Player.CameraMode.SCREEN_CAMERA, player.GetCameraMode());
		Assert.False(UnityEngine.VR.VRSettings.enabled);
		Assert.True(player.screenRig.activeSelf && !player.vrRig.activeSelf);

		// The stored 40 is not applied as is: the camera ends at 60 degrees.
		Settings.SetFloat("pollen_fov", 40);
		player.SetFov();
		Assert.Equal(60f, player.GetActiveCamera().fieldOfView);
	}

	[Fact]
	public void VRControlsStayOffWithoutControllersAndTheDeviceFreePartsRun() {
		// Supplies the single term that the tutorial's message shows below.
		Host.RegisterResource("I2Languages", new TextAsset("{\"languages\":[\"English\"],\"terms\":{\"tutorial_hand\":[\"Point at the button\"]}}"));
		HandControlTut tutorial = null;
		ExternalCamera external = null;
		Player player = PlayerScene.Load(() => {
			var tut = Scenes.Go("HandControlTut");
			// Deactivated before the component is added, so Unity runs none of its Awake or
			// OnEnable until it is reactivated further down.
			tut.SetActive(false);
			tutorial = Scenes.Add<HandControlTut>(tut, t => {
				Player p = GameObject.Find("Player").GetComponent<Player>();
				t.leftHand = p.leftHand;
				t.rightHand = p.rightHand;
				t.okButton = Scenes.Go("Ok", tut.transform);
				t.message = Scenes.Add<UnityEngine.UI.Text>(Scenes.Go("Message", tut.transform));
			});
			// The external rig has a far and a near camera, and ExternalCamera sits on the near
			// one.
			var rig = Scenes.Go("ExternalCameraRig");
			Scenes.Add<Camera>(Scenes.Go("ExternalCameraFar", rig.transform));
			var near = Scenes.Go("ExternalCamera", rig.transform);
			Scenes.Add<Camera>(near);
			external = Scenes.Add<ExternalCamera>(near);
		});
		// A second passes so the controller checks have run before the hand controls are read.
		Host.RunSeconds(1f);
		Assert.False(HandControls.instance.enabled);
		Assert.False(player.leftHand.gameObject.activeSelf || player.rightHand.gameObject.activeSelf);
		Assert.Equal(FirstPersonCharacter.HandControlMode.none, player.GetHandControlMode());
		Assert.False(Settings.GetBool("pollen_handcontrols") || Settings.GetBool("pollen_teleportation"));

		TeleportMove teleport = TeleportMove.instance;
		Assert.False(player.IsTeleport());
		Vector3 position = player.transform.position;
		// The teleporter is enabled directly, yet it must switch itself off and leave the player
		// where it was, not 3 m along x.
		teleport.enabled = true;
		teleport.TeleportTo(position + new Vector3(3, 0, 0));
		Host.RunSeconds(1f);
		Assert.False(teleport.enabled);
		Assert.Equal(position.x, player.transform.position.x, 2);

		tutorial.gameObject.SetActive(true);
		Assert.Equal("Point at the button", tutorial.message.text);
		Assert.False(tutorial.okButton.activeSelf);
		// Turning on the left hand's pointer ray is what makes the tutorial show its OK button and
		// disable itself.
		player.leftHand.rayRenderer.enabled = true;
		Host.RunSeconds(1f);
		Assert.True(tutorial.okButton.activeSelf);
		Assert.False(tutorial.enabled);
		// A hand shown while its controller rig has its models but no hand renderer yet: it shows the models, without an icon.
		GameObject steamVRModel = Scenes.Go("SteamVR Model"), ovrModel = Scenes.Go("OVR Model");
		steamVRModel.SetActive(false);
		ovrModel.SetActive(false);
		HandControls.instance.leftSteamVRButtons.steamVRControllerModel = steamVRModel;
		HandControls.instance.leftOVRButtons.ovrControllerModel = ovrModel;
		player.leftHand.gameObject.SetActive(true);
		Host.Step(0.1f);
		Assert.True(steamVRModel.activeSelf && ovrModel.activeSelf);

		// The head in a wall: the camera's trigger sphere is told of it, and of leaving it.
		var wall = Scenes.Add<BoxCollider>(Scenes.Go("Wall"));
		wall.transform.position = player.cameraCollider.transform.position;
		Host.Step(Time.fixedDeltaTime);
		Assert.True(player.isHeadInsideWall);
		wall.transform.position += Vector3.up * 10f;
		Host.Step(Time.fixedDeltaTime);
		Assert.False(player.isHeadInsideWall);

		// Holding Keypad0 with Keypad2 writes the near camera's 35 degrees to the config; Keypad2
		// alone then restores it after the field of view is changed to 80.
		Camera near = external.GetComponent<Camera>();
		near.fieldOfView = 35;
		Host.SetKey(KeyCode.Keypad0, true);
		PlayerScene.Press(KeyCode.Keypad2);
		Host.SetKey(KeyCode.Keypad0, false);
		Assert.Contains("Fov=35", File.ReadAllText(Path.Combine(GameFolder, "Pollen.cfg")));
		near.fieldOfView = 80;
		PlayerScene.Press(KeyCode.Keypad2);
		Assert.Equal(35f, near.fieldOfView);
	}

	[Fact]
	public void FlashlightKeyTogglesTheLightsWithTheirSound() {
		FlashLightTransform beam = null;
		Player player = PlayerScene.Load(() => beam = Scenes.Add<FlashLightTransform>(Scenes.Go("Beam")));
		PlayerScene.Press(KeyCode.F);
		Assert.True(player.flashlight.GetEnabled() && player.bodylight.enabled);
		Assert.True(Playing("flashlight_on"));
		PlayerScene.Press(KeyCode.F);
		Assert.False(player.flashlight.GetEnabled() || player.bodylight.enabled);
		Assert.True(Playing("flashlight_off"));

		// A 90° yaw on the body and a 30° pitch on the camera; after one step the beam must face
		// the camera's direction to within 0.1°.
		player.transform.rotation = Quaternion.Euler(0, 90, 0);
		player.screenCamera.localRotation = Quaternion.Euler(30, 0, 0);
		Host.Step(1f / 60f);
		Assert.True(Vector3.Angle(player.screenCamera.forward, beam.transform.forward) < 0.1f);
	}

	[Fact]
	public void GazeSelectionRunsWithoutAnEyeTracker() {
		// Turns on gaze selection and its debug object before the scene loads.
		File.WriteAllText(Path.Combine(GameFolder, "Pollen.cfg"), "pollen_tobiiselect=1\npollen_tobii_debug_object=1\n");
		PlayerInteraction button = null;
		Player player = PlayerScene.Load(() => {
			var go = Scenes.Go("Button");
			// At eye height 1.65 and 1 m straight ahead, the 0.2 m button lies on the camera's
			// forward line, so it becomes the targeted interaction.
			go.transform.position = new Vector3(0, 1.65f, 1);
			Scenes.Add<BoxCollider>(go, b => b.size = Vector3.one * 0.2f);
			button = Scenes.Add<PlayerInteraction>(go, p => { p.native = new PlayerInteraction.Native(); p.useNativeInterface = true; });
		});
		Assert.True(player.m_tobiiDebugObject.activeSelf);
		Assert.Equal("TobiiDebugObject(Clone)", player.m_tobiiDebugObject.name);
		Assert.Same(button, player.targetedInteraction);
		Assert.False(Logged("No tobii assigned."));
	}

	[Fact]
	public void TobiiEyeSelectingOnInMainThrowsNothing() {
		File.WriteAllText(Path.Combine(GameFolder, "Pollen.cfg"), "pollen_tobiiselect=1\n");
		LoadMain();
		Assert.True(GameplayMenu.useEyeSelect);
		Assert.False(Logged("Exception"));
	}

	[Fact]
	public void TriggersDestroyedOrTurnedOffAroundThePlayerSendNoExit() {
		GameObject gas = null;
		MessageTrigger exit = null;
		AnimateLocalPosition door = null;
		LoadMain(() => {
			gas = Scenes.Go("Gas");
			gas.transform.position = new Vector3(0, 1.6f, 0);
			// A trigger at head height that is destroyed while the player is inside it.
			Scenes.Add<BoxCollider>(gas, b => b.isTrigger = true);
			door = Scenes.Add<AnimateLocalPosition>(Scenes.Go("Door"), a => a.to = Vector3.up);
			// A 4 m exit zone that would send StartAnimating to the door if the player left it;
			// turning its collider off must not count as leaving.
			exit = Zone<MessageTrigger>("Exit", Vector3.zero, Vector3.one * 4);
			exit.target = door.gameObject;
			exit.message = "StartAnimating";
			exit.triggerOnExit = true;
		});
		// Object.Destroy takes effect at the end of the frame; the 4 frames below cover both
		// removals.
		Object.Destroy(gas);
		exit.GetComponent<Collider>().enabled = false;
		Host.RunFrames(4);
		Assert.False(Logged("Exception"));
		Assert.False(door.IsAnimating());
	}

	[Fact]
	public void VisorTriggersShatterAndSuffocationHurtUntilDeath() {
		VisorTrigger off = null, on = null;
		SuffocationFluidLogic suffocation = null;
		Player player = PlayerScene.Load(() => {
			off = Zone<VisorTrigger>("Airlock Inside", Vector3.zero, Vector3.one, false);
			off.setVisorOn = false;
			// Only the inside trigger sets setVisorOn; the outside one keeps its value and turns
			// the visor on.
			on = Zone<VisorTrigger>("Airlock Outside", Vector3.zero, Vector3.one, false);
			suffocation = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Effects/Suffocation Fluid")).GetComponent<SuffocationFluidLogic>();
			// With every duration 1 s, the checks below expect full health at 1.5 s, a loss with
			// life still left at 2.3 s, and death by 3.3 s.
			suffocation.phase1Duration = suffocation.phase2Duration = suffocation.totalHealthLossDuration = 1;
		});
		Switch(off, true);
		Assert.False(Helmet.instance.visorOn);
		Assert.True(Playing("helmet_visor_off"));
		Assert.False(Sound.IsGlobalLowPassOn());
		Switch(on, true);
		Assert.True(Helmet.instance.visorOn);
		Assert.True(Playing("helmet_visor_on"));
		Assert.True(Sound.IsGlobalLowPassOn());

		VisorShatter visor = VisorShatter.instance;
		// One shatter is expected to set the glass to alpha 0.75 and a bump scale of 5, play the
		// impact, and play the crack within half a second.
		visor.AddShatter(1, true);
		Material glassMaterial = visor.GetComponent<MeshRenderer>().material;
		Assert.Equal(0.75f, glassMaterial.GetColor("_Color").a);
		Assert.Equal(5f, glassMaterial.GetFloat("_BumpScale"));
		Assert.True(Playing("rock_storm_visor_impact"));
		Host.RunSeconds(0.5f);
		Assert.True(Playing("helmet_visor_crack"));

		suffocation.StartSuffocation();
		Assert.True(Logged("StartSuffocation"));
		Assert.True(Helmet.instance.lightPressure.isOn);
		Assert.True(Playing("helmet_leak") && Playing("visor_air_leak_02"));
		Host.RunSeconds(1.5f);
		Assert.InRange(suffocation.GetComponent<Fluidity.Volume.FluidVolume>().Simulation.emitterForce, 0.2f, 15f);
		Assert.Equal(1f, player.GetHealth());
		Host.RunSeconds(0.8f);
		Assert.True(player.GetHealth() < 1f && player.IsAlive());
		Host.RunSeconds(1f);
		Assert.False(player.IsAlive());
	}

	[Fact]
	public void MethaneOceanFreezesTheSinkingPlayerToDeath() {
		GameObject water = null;
		Player player = PlayerScene.Load(() => {
			PlayerScene.room.earthAtmosphere = false;
			water = Scenes.Go("Methane Sea");
			// Sea level 1.6 m sits above the standing player's centre and just below its eyes at
			// 1.65.
			water.transform.position = new Vector3(0, 1.6f, 0);
			Scenes.Add<OceanManager>(Scenes.Go("OceanManager"), o => o.water = water);
		});
		// Within a second, sinking must freeze the capsule while the player is still alive; death
		// must then follow within 3 more seconds.
		Host.RunSeconds(1f);
		Assert.True(player.GetPlayerCapsule().freeze, "drowning holds the capsule");
		Assert.True(player.IsAlive());
		for (int i = 0; i < 180 && player.IsAlive(); i++) Host.Step(1f / 60f);
		Assert.False(player.IsAlive());
		Assert.True(Playing("male_death_methane_freeze"));
		Assert.True(StatsTracker.dieSea);
	}

	[Fact]
	public void BreathingFollowsTheVisorAndPausesForTheVoiceAndVapor() {
		BreathVapor vapor = null;
		Player player = PlayerScene.Load(() => {
			vapor = Zone<BreathVapor>("Cold Room", Vector3.zero, Vector3.one, false);
		});
		// Each wait allows up to 4 s, so both halves of a breath must occur.
		Assert.True(PlayerScene.PlaysWithin(4f, "breath_suit_slow_inhale_m") && PlayerScene.PlaysWithin(4f, "breath_suit_slow_exhale_m"));

		Switch(vapor, true);
		// The vapor zone turns its own collider off as soon as it is entered; up to 5 s more are
		// allowed for a renderer to show.
		Assert.False(vapor.GetComponent<Collider>().enabled);
		for (int i = 0; i < 300 && !vapor.GetComponentsInChildren<MeshRenderer>().Any(r => r.enabled); i++) Host.Step(1f / 60f);
		Assert.Contains(vapor.GetComponentsInChildren<MeshRenderer>(), r => r.enabled);
		Assert.Contains(Fluidity.Controller.Simulations, f => f.emitFluid);

		// The expected 0.75 pitch and 0.3 volume are the values this presence of 0.5 must produce.
		BreathingSound.instance.SetEntityPresence(0.5f);
		Assert.True(PlayerScene.PlaysWithin(4f, "breath_suit_slow_inhale_m"));
		AudioSource breath = MasterAudio.Instance.transform.Find("breath_suit_slow_inhale_m").GetComponentsInChildren<AudioSource>().First(a => a.isPlaying);
		Assert.Equal(0.75f, breath.pitch, 2);
		Assert.Equal(0.3f, breath.volume, 2); // the Breathing bus, as the entity's presence sets it

		// 0.3 s after the voice starts, no breath clip may still be playing.
		PlayerVoice.Play("male_take_damage");
		Host.RunSeconds(0.3f);
		Assert.DoesNotContain(MasterAudio.Instance.GetComponentsInChildren<AudioSource>(), a => a.isPlaying && a.clip.name.StartsWith("breath_"));
	}

	[Fact]
	public void AHardHitOnTheTanksValveMakesItLeakOnce() {
		LeakImpact tank = null;
		Rigidbody rock = null;
		Player player = PlayerScene.Load(() => {
			var go = Scenes.Go("Gas Tank");
			// A 0.3 × 0.6 × 0.3 tank without gravity at (2, 3, 2), whose top is 0.3 m above its
			// centre, where the valve sits.
			go.transform.position = new Vector3(2, 3, 2);
			Scenes.Add<BoxCollider>(go, b => b.size = new Vector3(0.3f, 0.6f, 0.3f));
			Scenes.Add<Rigidbody>(go, r => r.useGravity = false);
			Scenes.Add<Collectable>(go, c => c.collectableId = "gas_tank");
			var valve = Scenes.Go("Valve", go.transform);
			valve.transform.localPosition = new Vector3(0, 0.3f, 0);
			tank = Scenes.Add<LeakImpact>(go, l => {
				// The valve's trigger is 0.1 m wide, so its top is 0.35 m above the tank's centre.
				l.leakArea = Scenes.Add<BoxCollider>(valve, b => { b.size = Vector3.one * 0.1f; b.isTrigger = true; });
				l.leakParticles = Scenes.Add<ParticlePlayground.PlaygroundParticlesC>(Scenes.Go("Gas", valve.transform));
				l.leakForce = 10;
				l.leakTime = 1;
			});
			var stone = Scenes.Go("Rock");
			stone.transform.position = new Vector3(5, 3, 5);
			Scenes.Add<BoxCollider>(stone, b => b.size = Vector3.one * 0.2f);
			rock = Scenes.Add<Rigidbody>(stone, r => r.useGravity = false);
			Scenes.Add<DimensionManager>(GameObject.Find("RoomManager"));
			Scenes.Add<PersistentObjects>(GameObject.Find("RoomManager"), p => p.peristentObjects = new List<GameObject> { go });
		});
		// The rock thrown at the tank from 5 cm away.
		void Throw(Vector3 from, Vector3 velocity) {
			// From (0, 0.45, 0) the 0.2 m rock's bottom is at 0.35, 5 cm above the tank's top;
			// from (0.1, 0, 0.3) its near face is at 0.2, 5 cm from the side at 0.15.
			rock.transform.position = tank.transform.position + from;
			rock.velocity = velocity;
			Host.RunFrames(2);
		}
		Rigidbody body = tank.GetComponent<Rigidbody>();
		Assert.False(tank.leakParticles.emit);
		// A hit on the side at 8 m/s and a hit on the valve at 3 m/s must both leave the tank
		// sealed and still.
		Throw(new Vector3(0.1f, 0, 0.3f), new Vector3(0, 0, -8));
		Throw(new Vector3(0, 0.45f, 0), new Vector3(0, -3, 0));
		Host.RunSeconds(0.2f);
		Assert.False(tank.leakParticles.emit);
		Assert.Equal(Vector3.zero, body.velocity);

		// The same valve hit at 8 m/s starts the leak, which pushes the tank faster than 1 m/s
		// within half a second and stops once leakTime's 1 s has passed.
		Throw(new Vector3(0, 0.45f, 0), new Vector3(0, -8, 0));
		Assert.True(tank.leakParticles.emit);
		Host.RunSeconds(0.5f);
		Assert.True(body.velocity.magnitude > 1f, "thrust " + body.velocity);
		Host.RunSeconds(0.6f);
		Assert.False(tank.leakParticles.emit);
		// With the tank stopped and upright, a second hard hit must neither leak nor move it, and
		// the save data records that the tank leaked.
		body.velocity = body.angularVelocity = Vector3.zero;
		tank.transform.rotation = Quaternion.identity;
		Throw(new Vector3(0, 0.45f, 0), new Vector3(0, -8, 0));
		Host.RunSeconds(0.2f);
		Assert.False(tank.leakParticles.emit);
		Assert.Equal(Vector3.zero, body.velocity);
		Assert.Equal("True", tank.GetSaveData()["Leaked"]);
	}

	[Fact]
	public void VRTabOpensWithoutAHeadsetAndKeepsHandControlsOff() {
		Player player = PlayerScene.Load();
		PlayerInteraction vrTab = TabsMenu.instance.tabInteractions[6];
		VRMenu vr = TabsMenu.instance.tabOptions[6].GetComponent<VRMenu>();
		// Opens the options through the main menu before the VR tab, index 6, is chosen; tab 0
		// must then be hidden.
		MainMenu.instance.SendMessage("ButtonOptions");
		Host.Step(0.1f);
		vrTab.Action();
		Host.Step(0.1f);
		Assert.True(vr.gameObject.activeSelf && !TabsMenu.instance.tabOptions[0].activeSelf);
		// The toggle and the option are found by their label text.
		OptionsToggle hands = vr.GetComponentsInChildren<OptionsToggle>().First(t => t.label.text == "Hand Controls");
		OptionsMultiOption mode = vr.GetComponentsInChildren<OptionsMultiOption>().First(m => m.text.text == "Hand Control Mode");
		Assert.False(hands.isOn);
		Assert.Equal("None", mode.optionText.text);

		// Pressing the toggle with no headset leaves it off, the mode at None, and writes 0 to the
		// config.
		hands.GetComponentInChildren<PlayerInteraction>().Action();
		Host.Step(0.1f);
		Assert.False(hands.isOn);
		Assert.Equal("None", mode.optionText.text);
		Assert.Contains("pollen_handcontrols=0", File.ReadAllText(Path.Combine(GameFolder, "Pollen.cfg")));
		Assert.Equal(FirstPersonCharacter.HandControlMode.none, player.GetHandControlMode());
	}
}
