// Tests of the minigames and props: arcade cabinet, darts, gym, kitchen and bathroom, Polaroid, projectors, book covers, lab, garden hose.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Scene parts the props stand in, built as the game's scene files hold them.
static class PropScene {
	// Loads a scene with the start's resources: `build` makes the props and returns the persistent ones; the save system the game's
	// scenes carry (RoomManager, DimensionManager, PersistentObjects listing them, SaveManager) inits them.
	// The managers wake first, as the Manager Loader's do.
	public static void Load(Func<GameObject[]> build, params string[] sounds) {
		Scenes.RegisterPrefabs();
		Host.RegisterScene("Props", () => {
			// One object holds all four managers. PersistentObjects is kept in `list` so that
			// `build`'s result can be stored in it once the props exist.
			GameObject managers = new GameObject("Managers");
			managers.AddComponent<RoomManager>();
			managers.AddComponent<DimensionManager>();
			PersistentObjects list = managers.AddComponent<PersistentObjects>();
			managers.AddComponent<SaveManager>();
			GameTest.Audio(1f, sounds);
			// Player() runs before build(), so a prop whose setup reads Player.instance already
			// finds it set.
			Player();
			// The array is copied into a new List, so `build` may return an empty array when no
			// prop needs saving. Tests that add props later append to this same list.
			list.peristentObjects = new List<GameObject>(build());
		});
		// Loading by name runs the callback registered just above.
		SceneManager.LoadScene("Props");
	}

	// Player.instance, standing at the origin; its own Awake needs the whole rig, so the object stays inactive
	// and holds only what the props read: position, tag, collider, character controller, cameras.
	public static Player Player() {
		// The object is deactivated before any component is added, so Unity does not run Player's
		// Awake, or any other component's Awake, while the rest of the rig is absent.
		GameObject go = new GameObject("Player") { tag = "Player" };
		go.SetActive(false);
		go.AddComponent<CapsuleCollider>();
		Player p = go.AddComponent<Player>();
		// fpc is reached with non-public binding flags, and mouseRotators with public or
		// non-public ones, so both are set by reflection. An empty rotator array stands for a
		// player with no mouse-look parts.
		typeof(Player).GetField("fpc", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(p, go.AddComponent<FirstPersonCharacter>());
		typeof(Player).GetField("mouseRotators", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(p, new SimpleMouseRotator[0]);
		p.cameraEffects = go.AddComponent<PlayerCameraEffects>();
		p.leftHand = Add<Hand>("LeftHand", go.transform);
		p.rightHand = Add<Hand>("RightHand", go.transform);
		// The screen camera is a child of the player, so it moves with it, and it carries a real
		// Camera component for props that read Player.screenCamera.
		p.screenCamera = new GameObject("Camera").transform;
		p.screenCamera.gameObject.AddComponent<Camera>();
		p.screenCamera.parent = go.transform;
		// Set here by hand, since Awake does not run on the inactive player.
		global::Player.instance = p;
		return p;
	}

	/// <summary>
	/// Builds one named object, parented when `parent` is given, and returns the component added.
	/// The object stays at its default position until a caller moves it.
	/// </summary>
	public static T Add<T>(string name, Transform parent = null) where T : Component {
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.parent = parent;
		return go.AddComponent<T>();
	}

	// A lever or knob (GeneralInteraction) with its collider and mesh, turning 90 degrees about z from rest to target.
	public static GeneralInteraction Lever(string name, Transform parent) {
		// Rest and target differ by 90 degrees about z, both locally and in world space.
		// SetValue(0.5) on a lever built here is therefore the halfway point, which the wall pipe
		// test reads back as 45 degrees on its meter.
		GeneralInteraction lever = Add<GeneralInteraction>(name, parent);
		lever.gameObject.AddComponent<BoxCollider>();
		lever.gameObject.AddComponent<MeshFilter>().mesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.up * 0.05f } };
		lever.actionType = GeneralInteraction.ActionType.LeverVertical;
		lever.origTransform = new GeneralInteraction.InteractionTransform { rotation = Quaternion.identity, worldRotation = Quaternion.identity };
		lever.targetTransform = new GeneralInteraction.InteractionTransform { rotation = Quaternion.Euler(0, 0, 90), worldRotation = Quaternion.Euler(0, 0, 90) };
		return lever;
	}

	// A collectable prop (a Rigidbody, a box collider and a mesh), as the game's pick-up items are built.
	public static T Item<T>(string name, Transform parent = null) where T : Component {
		// collectableId is the object's name, so two items built with the same name share an id.
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.parent = parent;
		go.AddComponent<Rigidbody>();
		go.AddComponent<BoxCollider>();
		go.AddComponent<MeshFilter>();
		go.AddComponent<MeshRenderer>();
		go.AddComponent<Collectable>().collectableId = name;
		// When T is a component the item already has (Collectable, Rigidbody, Transform), that one
		// is returned instead of a second being added; otherwise T is added, as for Dart or
		// Polaroid.
		return go.GetComponent<T>() ?? go.AddComponent<T>();
	}

	public static ArcadeGame Arcade() {
		// The font has just two glyphs, a blank space and 'a', and sits in its own object outside
		// the cabinet.
		ArcadeFont font = Add<ArcadeFont>("ArcadeFont");
		font.digits = new[] { new ArcadeFont.Digit(' ', false, false, false, false, false, false, false, false, false, false, false),
			new ArcadeFont.Digit('a', true, true, false, true, false, true, false, true, false, false, true) };
		ArcadeGame game = Add<ArcadeGame>("ArcadeCabinet");
		game.laserPoints = new GameObject("LaserPoints").transform;
		game.laserPoints.parent = game.transform;
		new GameObject("Emitter").transform.parent = game.laserPoints;
		game.playerOrigin = new GameObject("PlayerOrigin").transform;
		game.playerOrigin.parent = game.transform;
		// The player origin sits 1 m along the cabinet's local z.
		game.playerOrigin.localPosition = new Vector3(0, 0, 1);
		// A single block pattern, numbered 0, with only its first block in use.
		game.blockPatterns = new[] { new ArcadeGame.BlockPattern(0) };
		game.blockPatterns[0].usedBlocks[0] = true;
		// Five high-score rows on each side. The dark table falls 50, 40, 30, 20, 10 (50 - i * 10)
		// under the initials drk. The light table has all zero scores and empty initials, so any
		// positive light score belongs in row 0.
		for (int i = 0; i < 5; i++) {
			game.scoresDark[i] = new ArcadeGame.HighScore { score = 50 - i * 10, initials = "drk" };
			game.scoresLight[i] = new ArcadeGame.HighScore { score = 0, initials = "" };
		}
		game.particleSys = Add<ParticlePlayground.PlaygroundParticlesC>("Particles", game.transform);
		return game;
	}
}

/// <summary>
/// Each test builds a scene through PropScene or LoadMain, steps it with Host, and asserts on the
/// props' fields, their save data and the sounds Playing reports.
/// </summary>
public class PropTests : GameTest {
	/// <summary>
	/// Sound names the cabinet test passes to Load; Playing later checks some of them by name.
	/// </summary>
	static readonly string[] arcadeSounds = { "computer_screen_text", "arcade_start_jingle", "arcade_game_start", "arcade_background", "arcade_score", "arcade_game_over", "arcade_high_score" };

	[Fact]
	public void ArcadeCabinetBootsPlaysAndKeepsTheHighScore() {
		ArcadeGame game = null;
		GameInteraction button = null;
		PropScene.Load(() => {
			game = PropScene.Arcade();
			button = PropScene.Add<GameInteraction>("Button");
			button.gameObject.AddComponent<BoxCollider>();
			button.arcadeGame = game;
			return new[] { game.gameObject };
		}, arcadeSounds);
		// Two frames run so the props' startup code is done before the test acts.
		Host.RunFrames(2);

		game.PowerButton();
		Assert.Equal(ArcadeGame.ArcadeGameState.booting, game.gameState);
		// Booting must end within 6.5 s, stepped at 0.05 s, for the title to show.
		Host.RunSeconds(6.5f, 0.05f);
		Assert.Equal(ArcadeGame.ArcadeGameState.title, game.gameState);

		// A fixed seed makes UnityEngine.Random yield the same sequence on each run, so the round
		// plays out the same way every time.
		UnityEngine.Random.InitState(4);
		button.StartInteraction();
		Assert.Equal(ArcadeGame.ArcadeGameState.game, game.gameState);
		Assert.True(Playing("arcade_background"));
		// Steps at most 2000 × 0.05 s = 100 s of game time, leaving early once the state is no
		// longer game. The assert below fails if the round is still running.
		for (int i = 0; i < 2000 && game.gameState == ArcadeGame.ArcadeGameState.game; i++) Host.Step(0.05f);
		Assert.Equal(ArcadeGame.ArcadeGameState.gameOver, game.gameState);
		// The round's score is read from StatsTracker.riesaPoints. It must be positive so that it
		// can be told apart from the zero rows of the light table.
		Assert.True(StatsTracker.riesaPoints > 0);
		int score = StatsTracker.riesaPoints;

		Host.RunSeconds(4.5f, 0.05f);
		Assert.Equal(ArcadeGame.ArcadeGameState.nameInput, game.gameState);
		// Releases the press that started the game. Then three press and release pairs enter the
		// three initials, and one more step lets the cabinet return to the title.
		button.StopInteraction();
		for (int i = 0; i < 3; i++) { button.StartInteraction(); button.StopInteraction(); }
		Host.Step(0.05f);
		Assert.Equal(ArcadeGame.ArcadeGameState.title, game.gameState);
		// The new score takes row 0 of the light table, whose rows were all 0, while the dark
		// table's top 50 is untouched.
		Assert.Equal(score, game.scoresLight[0].score);
		Assert.Equal(3, game.scoresLight[0].initials.Length);
		Assert.Equal(50, game.scoresDark[0].score);

		// Save data is a flat string map; the score in row 0 of the light table is under
		// scoreslightscore0. Zeroing the field and loading the map back shows the value comes from
		// the data, and the state after Load is the title.
		Dictionary<string, string> data = game.GetSaveData();
		Assert.Equal(score.ToString(), data["scoreslightscore0"]);
		game.scoresLight[0].score = 0;
		game.Load(data);
		Assert.Equal(score, game.scoresLight[0].score);
		Assert.Equal(ArcadeGame.ArcadeGameState.title, game.gameState);
	}

	[Fact]
	public void DartThrownAtTheBoardSticksScoresAndIsTakenBack() {
		DartBoard board = null;
		Dart dart = null;
		// The props are appended to the PersistentObjects already in the scene LoadMain builds,
		// instead of being returned from a build callback.
		LoadMain(() => {
			board = PropScene.Add<DartBoard>("DartBoard");
			board.transform.position = new Vector3(0, 1, 2);
			// The board is flat, a 0.5 × 0.01 × 0.5 box at y 1, so its top face is at y 1.005.
			board.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.01f, 0.5f);
			board.scoreText = PropScene.Add<Text>("Score", board.transform);
			dart = PropScene.Item<Dart>("Dart");
			dart.dartBoard = board;
			dart.transform.position = new Vector3(1, 0.5f, 2);
			dart.transform.rotation = Quaternion.Euler(-90, 0, 0);
			UnityEngine.Object.FindObjectOfType<PersistentObjects>().peristentObjects.AddRange(new[] { board.gameObject, dart.gameObject });
		});
		Host.RunFrames(2);

		// Thrown at the board lying 1 m up: from 10 cm above it, at 5 m/s.
		dart.transform.position = new Vector3(0.15f, 1.6f, 2);
		dart.GetComponent<Rigidbody>().velocity = Vector3.down * 5;
		Host.RunFrames(2);
		// The dart's centre is at 1.005 + 0.5 = 1.505: the board's top face plus half the height
		// of the dart's default 1 m box collider.
		Assert.Equal(new Vector3(0.15f, 1.505f, 2), dart.transform.position);
		Assert.True(dart.GetComponent<Rigidbody>().IsSleeping());
		// A hit 0.15 m from the board's centre scores 11, shown on the board's text and stored as
		// its totalScore. A stuck dart is inactive.
		Assert.Equal(11, dart.myScore);
		Assert.Equal("11", board.scoreText.text);
		Assert.False(dart.active);
		Assert.Equal("11", board.GetSaveData()["totalScore"]);

		// PickedUp is sent directly as a message. The board's display goes back to 0 and the dart
		// becomes active again.
		dart.SendMessage("PickedUp");
		Assert.Equal("0", board.scoreText.text);
		Assert.True(dart.active);
	}

	[Fact]
	public void DartBoardScoresRingsAndBull() {
		// The board sits at the origin and only x varies: 0 is the bull (50), 12 mm gives 25, 11.2
		// cm gives 33, 19 cm gives 22, and 30 cm, off the board, gives 0.
		DartBoard board = PropScene.Add<DartBoard>("DartBoard");
		Assert.Equal(50, board.GetScore(new Vector3(0, 0, 0)));
		Assert.Equal(25, board.GetScore(new Vector3(0.012f, 0, 0)));
		Assert.Equal(33, board.GetScore(new Vector3(0.112f, 0, 0)));
		Assert.Equal(22, board.GetScore(new Vector3(0.19f, 0, 0)));
		Assert.Equal(0, board.GetScore(new Vector3(0.3f, 0, 0)));
	}

	[Fact]
	public void RunningMatCountsMetresWhileOn() {
		RunningMat mat = null;
		PropScene.Load(() => {
			mat = PropScene.Add<RunningMat>("RunningMat");
			mat.mat = mat.gameObject.AddComponent<MeshRenderer>();
			mat.display = PropScene.Add<Text>("Display", mat.transform);
			mat.matTriggerForObjects = PropScene.Add<PushRigidbodies>("PushObjects", mat.transform);
			mat.matTriggeForPlayer = PropScene.Add<PushPlayer>("PushPlayer", mat.transform);
			return new[] { mat.gameObject };
		});
		Host.RunFrames(2);
		// Off, the display is empty.
		Assert.Equal("", mat.display.text);

		mat.SendMessage("TogglePower");
		Host.RunSeconds(2f, 0.1f);
		// Two seconds at 0.1 s steps gives 10 m, a belt speed of 5 m/s. The same 10 m is added to
		// StatsTracker.treadmillMeters, compared to 0 decimal places.
		Assert.Equal("10m", mat.display.text);
		Assert.Equal(10f, StatsTracker.treadmillMeters, 0);
		Assert.True(mat.matTriggeForPlayer.enabled);

		// Off again, the display clears within 1 s and the push trigger for the player is
		// disabled.
		mat.SendMessage("TogglePower");
		Host.RunSeconds(1f, 0.1f);
		Assert.Equal("", mat.display.text);
		Assert.False(mat.matTriggeForPlayer.enabled);
	}

	[Fact]
	public void VendingMachineSellsAnItemForACredit() {
		VendingMachine machine = null;
		GameObject item = null;
		PropScene.Load(() => {
			machine = PropScene.Add<VendingMachine>("VendingMachine");
			machine.pushers = new[] { PropScene.Add<AnimateLocalPosition>("Pusher", machine.transform) };
			machine.pusherTubes = new[] { PropScene.Add<AnimateLocalScale>("Tube", machine.transform) };
			machine.lid = PropScene.Add<AnimateLocalRotation>("Lid", machine.transform);
			machine.lid.to = Quaternion.Euler(90, 0, 0);
			machine.spawnPoints = new[] { new GameObject("Spawn").transform };
			machine.spawnPoints[0].parent = machine.transform;
			machine.spawnPoints[0].localPosition = new Vector3(0, 1, 0);
			machine.itemLights = new[] { new GameObject("ItemLight") };
			machine.creditsLight = PropScene.Add<Light>("CreditsLight", machine.transform);
			machine.creditsText = PropScene.Add<TypogenicText>("Credits", machine.transform);
			machine.creditTextCredits = Color.green;
			machine.pools = new[] { new GameObject("Pool").transform };
			machine.pools[0].parent = machine.transform;
			// The one pool holds one Soda item. At startup it is expected at the slot's spawn
			// point, 1 m above the machine, with slot 0 reading as filled.
			item = PropScene.Item<Transform>("Soda", machine.pools[0]).gameObject;
			return new[] { machine.gameObject };
		}, "vending_machine_pusher");
		Host.RunFrames(2);
		// Credits start at 1 with no coin added.
		Assert.Equal("1", machine.creditsText.Text);
		Assert.True(machine.itemAtSlot[0]);
		Assert.Equal(new Vector3(0, 1, 0), item.transform.position);

		// BuyItem1 buys from slot 0: it spends the credit, plays the pusher sound and turns the
		// slot's light off. A second purchase with no credit leaves the count at 0.
		machine.SendMessage("BuyItem1");
		Assert.Equal("0", machine.creditsText.Text);
		Assert.True(Playing("vending_machine_pusher"));
		Assert.False(machine.itemLights[0].activeSelf);
		machine.SendMessage("BuyItem1");
		Assert.Equal("0", machine.creditsText.Text);

		// A coin adds one credit, and the credits are saved as a string.
		machine.SendMessage("AddCoin");
		Assert.Equal("1", machine.creditsText.Text);
		Assert.Equal("1", machine.GetSaveData()["credits"]);
	}

	[Fact]
	public void MicrowaveKeepsItsTimerThroughASave() {
		Microwave microwave = null;
		PropScene.Load(() => {
			microwave = PropScene.Add<Microwave>("Microwave");
			microwave.knob = PropScene.Add<WheelInteraction>("Knob", microwave.transform);
			microwave.knob.gameObject.AddComponent<BoxCollider>();
			microwave.door = PropScene.Add<PhysicsForceInteraction>("Door", microwave.transform);
			microwave.door.gameObject.AddComponent<HingeJoint>();
			microwave.internalLight = new GameObject("Light");
			microwave.plate = PropScene.Add<Rigidbody>("Plate", microwave.transform);
			microwave.contentsTracker = PropScene.Add<AreaTracker>("Contents", microwave.transform);
			microwave.sparks = PropScene.Add<ParticleSystem>("Sparks", microwave.transform);
			microwave.soundOn = PropScene.Add<Sound>("Hum", microwave.transform);
			return new[] { microwave.gameObject };
		});
		Host.RunFrames(2);
		// The timer gets a fractional value in the float's own string form. The test expects it
		// saved back unchanged and no log line containing "is not an integer".
		Dictionary<string, string> data = new Dictionary<string, string> { ["timer"] = 12.5f.ToString() };
		microwave.Load(data);
		Assert.Equal(12.5f.ToString(), microwave.GetSaveData()["timer"]);
		Assert.False(Logged("is not an integer"));
	}

	[Fact]
	public void KnobTriggeredAtItsMinimumIsLoadedBackAtItsSavedAngle() {
		WheelInteraction knob = null;
		PropScene.Load(() => {
			knob = PropScene.Add<WheelInteraction>("Knob");
			knob.gameObject.AddComponent<BoxCollider>();
			// The knob turns about local z between 30 and 120 degrees, a range of 90.
			knob.rotationEulerAngles = Vector3.forward;
			knob.minAngle = 30;
			knob.maxAngle = 120;
			knob.trigger = NaturalInteraction.Trigger.Minimum;
			return new[] { knob.gameObject };
		});
		Host.RunFrames(2);
		// SetValue(0.25) puts the knob at 30 + 0.25 × 90 = 52.5 degrees. With the Minimum trigger,
		// completion is expected at 0.75, which is 1 - 0.25.
		knob.SetValue(0.25f);
		Host.RunSeconds(0.5f, 0.1f);
		Assert.Equal(52.5f, knob.transform.localEulerAngles.z, 1);
		Assert.Equal(0.75f, knob.GetCompletionPercentage(), 3);

		// Saved at 0.25, moved to 1, then loaded: half a second later the knob is back at 52.5
		// degrees, so the saved value, not the last SetValue, decides the angle.
		Dictionary<string, string> data = knob.GetSaveData();
		knob.SetValue(1);
		knob.Load(data);
		Host.RunSeconds(0.5f, 0.1f);
		Assert.Equal(52.5f, knob.transform.localEulerAngles.z, 1);
	}

	[Fact]
	public void ToiletFlushesAndEyeWashRuns() {
		ToiletFlush toilet = null;
		EyeWashStation eyeWash = null;
		PropScene.Load(() => {
			toilet = PropScene.Add<ToiletFlush>("Toilet");
			toilet.water = PropScene.Add<MeshRenderer>("Water", toilet.transform).gameObject;
			eyeWash = PropScene.Add<EyeWashStation>("EyeWash");
			eyeWash.waterParticles = PropScene.Add<ParticlePlayground.PlaygroundParticlesC>("Water", eyeWash.transform);
			eyeWash.waterParticles.gameObject.AddComponent<ParticleSystem>();
			// Neither prop is returned as persistent, so an empty list goes to PersistentObjects.
			return new GameObject[0];
		});
		Host.RunFrames(2);
		Assert.False(toilet.water.activeSelf);
		Assert.False(eyeWash.waterParticles.emit);

		// Flush and ToggleWater each start water that is on after 1 s and off again by 6 s, with
		// no further message.
		toilet.SendMessage("Flush");
		eyeWash.SendMessage("ToggleWater");
		Host.RunSeconds(1f, 0.1f);
		Assert.True(toilet.water.activeSelf);
		Assert.True(eyeWash.waterParticles.emit);
		Host.RunSeconds(5f, 0.1f);
		Assert.False(toilet.water.activeSelf);
		Assert.False(eyeWash.waterParticles.emit);
	}

	[Fact]
	public void PolaroidPrintsADatedPhotoSavedAsPngBesideTheSave() {
		Polaroid polaroid = null;
		PolaroidDateText dateText = null;
		PropScene.Load(() => {
			polaroid = PropScene.Item<Polaroid>("Polaroid");
			polaroid.gameObject.AddComponent<CameraUse>().sound = "camera_shutter";
			foreach (string part in new[] { "LensLeft", "LensRight", "PrintStart", "PrintEnd" }) new GameObject(part).transform.parent = polaroid.transform;
			polaroid.lensLeft = polaroid.transform.Find("LensLeft");
			polaroid.lensRight = polaroid.transform.Find("LensRight");
			polaroid.printStart = polaroid.transform.Find("PrintStart");
			polaroid.printEnd = polaroid.transform.Find("PrintEnd");
			// PrintEnd is 10 cm above PrintStart. While the photo prints, it is expected between 1
			// mm and 10 cm up.
			polaroid.printEnd.localPosition = new Vector3(0, 0.1f, 0);
			// A camera tagged MainCamera means Camera.main is not null in this scene.
			PropScene.Add<Camera>("Main Camera").tag = "MainCamera";
			dateText = PropScene.Add<PolaroidDateText>("DateText");
			dateText.text = "24.12.84 10:18";
			return new[] { polaroid.gameObject };
		}, "camera_shutter");
		Host.RunFrames(2);
		// At startup, an object named PolaroidDateText is expected to exist with a TextMesh
		// carrying the DateText component's string.
		Assert.Equal("24.12.84 10:18", GameObject.Find("PolaroidDateText").GetComponent<TextMesh>().text);

		// Using the camera takes a picture: the shutter sounds and the static counter reaches 1.
		// Asking again while it prints returns PICTURE_IN_PROGRESS.
		polaroid.GetComponent<CameraUse>().Use();
		Assert.True(Playing("camera_shutter"));
		Assert.Equal(1, Polaroid.picturesTaken);
		Assert.Equal(Polaroid.TakePictureResult.PICTURE_IN_PROGRESS, polaroid.TakePicture());
		PolaroidPhoto photo = UnityEngine.Object.FindObjectOfType<PolaroidPhoto>();
		// The texture on the photo's left face is Polaroid.SIZE wide.
		Assert.Equal(Polaroid.SIZE, ((Texture2D)photo.rendererLeft.material.mainTexture).width);
		// After 1 s the photo is still kinematic partway up the print path. By 1.6 s it is a free
		// physics body with its collider on.
		Host.RunSeconds(1f, 0.05f);
		Assert.True(photo.GetComponent<Rigidbody>().isKinematic);
		Assert.InRange(photo.transform.position.y, 0.001f, 0.1f);
		Host.RunSeconds(0.6f, 0.05f);
		Assert.False(photo.GetComponent<Rigidbody>().isKinematic);
		Assert.True(photo.GetComponent<BoxCollider>().enabled);

		// CustomSaveDataCallback runs with the working directory set to GameFolder, where the PNG
		// is then looked for. The finally block restores the directory even if the assert fails,
		// so later tests keep their own.
		string cwd = Environment.CurrentDirectory;
		Environment.CurrentDirectory = GameFolder;
		try {
			Assert.Equal("001", photo.GetComponent<Collectable>().CustomSaveDataCallback()["pictureNumber"]);
		} finally {
			Environment.CurrentDirectory = cwd;
		}
		// The picture number is zero-padded to three digits and appears in the file name. Every
		// PNG file begins with byte 0x89.
		string png = Path.Combine(GameFolder, "Save", "Save0", "pollen_polaroid_l_001.png");
		Assert.True(File.Exists(png));
		Assert.Equal(0x89, File.ReadAllBytes(png)[0]);
	}

	[Fact]
	public void BookCoversRenderIntoThePoolOnePerFrame() {
		BookGenerator[] books = new BookGenerator[2];
		PropScene.Load(() => {
			for (int i = 0; i < 2; i++) {
				GameObject book = new GameObject("Book" + i);
				foreach (string part in new[] { "Title", "Author", "Side", "Bg" }) PropScene.Add<TypogenicText>(part, book.transform);
				books[i] = book.AddComponent<BookGenerator>();
				books[i].typoTitle = book.transform.Find("Title").GetComponent<TypogenicText>();
				books[i].typoAuthor = book.transform.Find("Author").GetComponent<TypogenicText>();
				books[i].typoSide = book.transform.Find("Side").GetComponent<TypogenicText>();
				books[i].typoBg = book.transform.Find("Bg").GetComponent<TypogenicText>();
				books[i].m_bookMesh = book.AddComponent<MeshRenderer>();
				// Each book gets its own blit material made from the Hidden/BookBlit shader.
				books[i].m_blitMaterial = new Material(Shader.Find("Hidden/BookBlit"));
			}
			return new GameObject[0];
		});
		Host.RunFrames(2);
		// Both books are activated in the same frame. After one step only the first is generated
		// and after the next the second, so covers are made one per frame in the order they were
		// activated.
		foreach (BookGenerator book in books) book.RoomActivation(true);
		Host.Step(0.02f);
		Assert.True(books[0].IsGenerated);
		Assert.False(books[1].IsGenerated);
		Host.Step(0.02f);
		Assert.True(books[1].IsGenerated);
		// The cover sits in _TextTex, with a different texture for each book, and the title's text
		// object is turned off once rendered.
		Texture cover = books[0].m_bookMesh.material.GetTexture("_TextTex");
		Assert.NotNull(cover);
		Assert.NotSame(cover, books[1].m_bookMesh.material.GetTexture("_TextTex"));
		Assert.False(books[0].typoTitle.gameObject.activeSelf);

		// Deactivating the room clears IsGenerated at once, without a step.
		books[0].RoomActivation(false);
		Assert.False(books[0].IsGenerated);
	}

	[Fact]
	public void ExerciseBikeCountsKilometresAndPowersTheCabinet() {
		ExerciseBike bike = null;
		ArcadeGame game = null;
		PropScene.Load(() => {
			game = PropScene.Arcade();
			bike = PropScene.Add<ExerciseBike>("ExerciseBike");
			foreach (string side in new[] { "Left", "Right" }) {
				Transform axle = new GameObject(side + "Axle").transform;
				axle.parent = bike.transform;
				WheelInteraction crank = PropScene.Add<WheelInteraction>(side + "Crank", axle);
				crank.gameObject.AddComponent<BoxCollider>();
				// Each crank turns about local x without limit and is driven by mouse Y only.
				crank.rotationEulerAngles = Vector3.right;
				crank.unlimitedRotation = true;
				crank.useOnlyMouseY = true;
				Transform pedal = new GameObject(side + "Pedal").transform;
				pedal.parent = bike.transform;
				if (side == "Left") { bike.leftCrank = crank; bike.leftPedal = pedal; } else { bike.rightCrank = crank; bike.rightPedal = pedal; }
			}
			bike.mileageCounter = PropScene.Add<Text>("Counter", bike.transform);
			bike.providePower = PropScene.Add<Light>("Lamp", bike.transform);
			// The lamp's intensity runs from 0 with no pedalling up to 1.
			bike.minPowerIntersity = 0;
			bike.maxPowerIntensity = 1;
			bike.arcadeGame = game;
			return new[] { game.gameObject, bike.gameObject };
		}, "arcade_start_jingle");
		Host.RunFrames(2);
		// Before any pedalling, the counter reads 0 km and 0 kcal on two lines.
		Assert.Equal("0 km\n0 kcal", bike.mileageCounter.text);

		// The player holds the crank and pushes the mouse: the interaction system calls Interact each frame.
		bike.leftCrank.StartInteraction();
		// Mouse Y is held at 5 while Interact runs once per 0.02 s step, for at most 200 steps (4
		// s). The loop leaves as soon as the cabinet is no longer off.
		Host.SetAxis("Mouse Y", 5);
		for (int i = 0; i < 200 && game.gameState == ArcadeGame.ArcadeGameState.off; i++) {
			bike.leftCrank.Interact();
			Host.Step(0.02f);
		}
		// Pedalling boots the cabinet, raises the mileage and lifts the lamp above half of its 0
		// to 1 range. The save key is spelt milage and holds the mileage as a string.
		Assert.Equal(ArcadeGame.ArcadeGameState.booting, game.gameState);
		Assert.True(bike.mileage > 0);
		Assert.True(bike.providePower.intensity > 0.5f);
		Assert.Equal(bike.mileage.ToString(), bike.GetSaveData()["milage"]);
	}

	[Fact]
	public void SlideProjectorShowsAnUnlockedSlideUnlessTheBayIsOpen() {
		WallProjector projector = null;
		WallProjectorBay bay = null;
		Texture2D[] slides = new Texture2D[6];
		PropScene.Load(() => {
			projector = PropScene.Add<WallProjector>("WallProjector");
			projector.gameObject.AddComponent<DiaProjector>();
			projector.screens = new WallProjector.ScreenSetting[6];
			for (int i = 0; i < 6; i++) {
				slides[i] = new Texture2D(4, 4);
				// Only slide 0 is enabled at first. Each slide's roof light is white and its floor
				// light red.
				projector.screens[i] = new WallProjector.ScreenSetting { name = "Slide" + i, mono = slides[i], isEnabled = i == 0, roofLightColor = Color.white, floorLightColor = Color.red };
			}
			projector.screenLeft = PropScene.Add<MeshRenderer>("ScreenLeft", projector.transform);
			projector.screenRight = PropScene.Add<MeshRenderer>("ScreenRight", projector.transform);
			projector.floorLightRoot = new GameObject("FloorLights").transform;
			PropScene.Add<Light>("FloorLight", projector.floorLightRoot);
			projector.roofLightRoot = new GameObject("RoofLights").transform;
			bay = PropScene.Add<WallProjectorBay>("Bay");
			bay.wallProjector = projector;
			AnimateLocalPosition door = PropScene.Add<AnimateLocalPosition>("BayDoor", bay.transform);
			door.to = new Vector3(0, 0, 0.2f);
			bay.bay = door;
			projector.bay = bay;
			return new[] { projector.gameObject, bay.gameObject };
		}, "diaroom_machine_open", "diaroom_machine_close");
		Host.RunFrames(2);
		// At startup, the left screen's emission map is slide 0.
		Assert.Same(slides[0], projector.screenLeft.material.GetTexture("_EmissionMap"));

		// SetScreenOne changes nothing while screen 1 is disabled. Once enabled, it puts slide 1
		// on the right screen, turns the floor light red and saves screen1Enabled as 1.
		projector.SetScreenOne();
		Assert.Same(slides[0], projector.screenLeft.material.GetTexture("_EmissionMap"));
		projector.EnableScreenOne();
		projector.SetScreenOne();
		Assert.Same(slides[1], projector.screenRight.material.GetTexture("_EmissionMap"));
		Assert.Equal(Color.red, projector.floorLightRoot.GetComponentInChildren<Light>().color);
		Assert.Equal("1", projector.GetSaveData()["screen1Enabled"]);

		// PressEject opens the bay and plays its open sound. After 1.5 s with the bay open,
		// SetScreenOne shows slide 0 on the left screen.
		bay.SendMessage("PressEject");
		Assert.True(bay.isOpen);
		Assert.True(Playing("diaroom_machine_open"));
		Host.RunSeconds(1.5f, 0.1f);
		projector.SetScreenOne();
		Assert.Same(slides[0], projector.screenLeft.material.GetTexture("_EmissionMap"));

		// Powered off, the floor light is black.
		projector.TogglePower();
		Assert.Equal(Color.black, projector.floorLightRoot.GetComponentInChildren<Light>().color);
	}

	[Fact]
	public void LabMixerSpinsAndScannersSwitchOnAndOff() {
		LabMixer mixer = null;
		MriScanner mri = null;
		XRay xray = null;
		PropScene.Load(() => {
			mixer = PropScene.Add<LabMixer>("Mixer");
			// The mixer turns at up to 90 degrees per second about y.
			mixer.maxRotationSpeed = 90;
			mixer.rotationAxis = Vector3.up;
			mixer.speedKnob = PropScene.Add<GeneralInteraction>("SpeedKnob", mixer.transform);
			mixer.speedKnob.gameObject.AddComponent<BoxCollider>();
			mixer.speedKnob.gameObject.AddComponent<MeshFilter>().mesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.up * 0.05f } };
			mixer.speedKnob.origTransform = new GeneralInteraction.InteractionTransform { rotation = Quaternion.identity, worldRotation = Quaternion.identity };
			mixer.speedKnob.targetTransform = new GeneralInteraction.InteractionTransform { rotation = Quaternion.Euler(0, 0, 90), worldRotation = Quaternion.Euler(0, 0, 90) };
			mri = PropScene.Add<MriScanner>("MRI");
			mri.lights = new[] { PropScene.Add<Light>("MriLight", mri.transform) };
			mri.lights[0].enabled = false;
			xray = PropScene.Add<XRay>("XRay");
			xray.emissiveSurface = xray.gameObject.AddComponent<MeshRenderer>();
			xray.emissiveSurface.materials = new[] { new Material(Shader.Find("Standard")), new Material(Shader.Find("Standard")) };
			return new GameObject[0];
		}, "test_tube_machine_start", "test_tube_machine_on", "test_tube_machine_stop", "amb_generic_electronics_05", "xray_machine_stop");
		Host.RunFrames(2);
		// With the speed knob at full, the mixer is expected at 90 degrees per second: 0.5 s × 90
		// = 45 degrees about y.
		mixer.speedKnob.SetValue(1);

		mixer.SendMessage("Toggle");
		Host.RunSeconds(0.5f, 0.02f);
		Assert.Equal(45f, mixer.transform.eulerAngles.y, 0);
		Assert.True(Playing("test_tube_machine_on"));
		// Toggled off, the running loop stops and the stop sound plays at once.
		mixer.SendMessage("Toggle");
		Assert.False(Playing("test_tube_machine_on"));
		Assert.True(Playing("test_tube_machine_stop"));

		// The MRI light starts disabled from build. Toggle turns it on with its hum, and a second
		// Toggle stops the hum.
		mri.SendMessage("Toggle");
		Assert.True(mri.lights[0].enabled);
		Assert.True(Playing("amb_generic_electronics_05"));
		mri.SendMessage("Toggle");
		Assert.False(Playing("amb_generic_electronics_05"));

		// One Toggle leaves the x-ray off, with the emission of its second material black.
		xray.SendMessage("Toggle");
		Assert.False(xray.isOn);
		Assert.Equal(Color.black, xray.emissiveSurface.materials[1].GetColor("_EmissionColor"));
	}
}

/// <summary>
/// Gym and kitchen props, in scenes that also carry plain singletons such as Vibration.
/// </summary>
public class PropGymAndKitchenTests : GameTest {
	[Fact]
	public void GymHoopCountsQuickDropsTheWeightFallsBackAndTheMotivatorStops() {
		BasketballHoop hoop = null;
		Collectable ball = null;
		GeneralInteraction bar = null;
		GymMotivator motivator = null;
		SpinningChair chair = null;
		PropScene.Load(() => {
			new GameObject("Vibration").AddComponent<Vibration>();
			new GameObject("AudioConfig").AddComponent<AudioConfig>();
			new GameObject("BreathingSound").AddComponent<BreathingSound>();
			new GameObject("MainMenu").AddComponent<MainMenu>().enabled = false;
			Transform gym = new GameObject("Gym").transform;
			hoop = PropScene.Add<BasketballHoop>("Hoop", gym);
			hoop.counter = PropScene.Add<Text>("Counter", hoop.transform);
			ball = PropScene.Item<Collectable>("Basketball");
			ball.GetComponent<BoxCollider>().size = Vector3.one * 0.24f;
			hoop.basketballs = new[] { ball.gameObject };
			// Each zone is a 0.5 × 0.1 × 0.5 trigger at `height` on the hoop. It sends `message`
			// to the hoop, and only for the ball.
			void Zone(string message, float height) {
				MessageTrigger zone = PropScene.Add<MessageTrigger>(message, hoop.transform);
				zone.transform.localPosition = new Vector3(0, height, 0);
				Scenes.Add<BoxCollider>(zone.gameObject, b => { b.isTrigger = true; b.size = new Vector3(0.5f, 0.1f, 0.5f); });
				zone.target = hoop.gameObject;
				zone.message = message;
				zone.triggerObjects.Add(ball.gameObject);
			}
			Zone("TopTrigger", 3f);
			Zone("BottomTrigger", 2.7f);
			bar = PropScene.Lever("BenchBar", gym);
			bar.gameObject.AddComponent<BenchPressWeight>();
			// On StopAndMax, the bar sends UpdateRelease to itself with the trigger passed along.
			bar.trigger = NaturalInteraction.Trigger.StopAndMax;
			bar.triggerMessages = new[] { new NaturalInteraction.TriggerMessage { go = bar.gameObject, message = "UpdateRelease", passTrigger = true } };
			motivator = PropScene.Add<GymMotivator>("Motivator", gym);
			motivator.ceilingLightRoot = new GameObject("CeilingLights").transform;
			PropScene.Add<Light>("CeilingLight", motivator.ceilingLightRoot);
			motivator.discoLights = new List<Light> { PropScene.Add<Light>("Disco", new GameObject("DiscoArm").transform) };
			motivator.music = PropScene.Add<Sound>("Music", motivator.transform);
			motivator.music.soundToPlay = "gym_music";
			chair = PropScene.Add<SpinningChair>("Chair", gym);
			chair.pushBackPlayer = PropScene.Add<PushBackPlayer>("PushBack", chair.transform);
			// Only the hoop and the ball are persistent.
			return new[] { hoop.gameObject, ball.gameObject };
		}, "basketball_score", "basketball_through_hoop", "basketball_crowd_cheer", "big_weight_put_down", "gym_music");
		Host.RunFrames(2);

		// The ball let go at `height` falling at 3 m/s, through what is below it: the top zone (2.95-3.05 m up), then the bottom one (2.65-2.75 m).
		void Drop(float height) {
			ball.transform.position = new Vector3(0, height, 0);
			ball.GetComponent<Rigidbody>().velocity = Vector3.down * 3;
			Host.RunSeconds(0.5f);
		}
		// Through the hoop: the bottom zone within 0.3 s of the top one counts; the bottom one alone does not.
		Drop(3.5f);
		// Dropped from 3.5 m, the ball passes both zones in turn and scores one hoop, both on the
		// counter and in StatsTracker.
		Assert.Equal("1", hoop.counter.text);
		Assert.Equal(1, StatsTracker.hoops);
		Assert.True(Playing("basketball_score"));
		// Dropped from 2.7 m, inside the bottom zone, the ball never crosses the top zone, so the
		// count stays at 1.
		Drop(2.7f);
		Assert.Equal("1", hoop.counter.text);
		// A broken counter, as saved, counts no more.
		hoop.Load(new Dictionary<string, string> { ["hoops"] = "5", ["broken"] = "1" });
		// A broken counter shows -1/12 instead of the count, and a drop through both zones leaves
		// the saved hoops at 5.
		Assert.Equal("-1/12", hoop.counter.text);
		Drop(3.5f);
		Assert.Equal("5", hoop.GetSaveData()["hoops"]);

		// The bench press: pushed up with the mouse, let go, it falls back and thuds.
		bar.StartInteraction(null);
		// Five Interact calls with Mouse Y at 2 raise the bar to between 20 and 40 percent.
		// Released, it is back at 0 within 0.3 s and the put-down sound plays.
		Host.SetAxis("Mouse Y", 2);
		for (int i = 0; i < 5; i++) bar.Interact();
		Host.SetAxis("Mouse Y", 0);
		Assert.InRange(bar.GetCompletionPercentage(), 0.2f, 0.4f);
		bar.StopInteraction();
		Host.RunSeconds(0.3f, 0.05f);
		Assert.Equal(0f, bar.GetCompletionPercentage());
		Assert.True(Playing("big_weight_put_down"));

		// The motivator: music and a dimmed, beating ceiling; motivated again while playing, it stops and restores the lights.
		motivator.SendMessage("Motivate");
		Host.RunSeconds(0.3f, 0.1f);
		// The ceiling light's resting intensity is 1.35. While the music plays it is below that;
		// once stopped it is 1.35 again, and the disco light is at 0.01.
		Light ceiling = motivator.ceilingLightRoot.GetComponentInChildren<Light>();
		Assert.True(motivator.music.IsPlaying());
		Assert.True(ceiling.intensity < 1.35f);
		motivator.SendMessage("Motivate");
		Assert.False(motivator.music.IsPlaying());
		Assert.Equal(1.35f, ceiling.intensity);
		Assert.Equal(0.01f, motivator.discoLights[0].intensity);

		// The spinning chair pushes the player back by its spin, at most 60.
		chair.GetComponent<Rigidbody>().angularVelocity = new Vector3(0, 3, 0);
		Host.Step(0.02f);
		// A spin of 3 rad/s about y, after one 0.02 s step, gives a push power at the cap of 60.
		Assert.Equal(60f, chair.pushBackPlayer.power);
	}

	[Fact]
	public void KitchenDisposalPurgesHotplateHeatsAndSteamsTapsRunAndTheAshtrayTipsOut() {
		GarbageDisposalUnit unit = null;
		GeneralInteraction handle = null;
		Collectable bonsai = null, pan = null;
		Hotplate plate = null;
		FaucetPower faucet = null;
		FaucetToggle toggle = null;
		CigaretteButt butt = null;
		FridgeDoorSuction fridge = null;
		PropScene.Load(() => {
			new GameObject("Vibration").AddComponent<Vibration>();
			Transform kitchen = new GameObject("Kitchen").transform;
			unit = PropScene.Add<GarbageDisposalUnit>("GarbageDisposal", kitchen);
			unit.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			// A layer mask with only the Collectable layer's bit set.
			unit.validLayers = 1 << LayerMask.NameToLayer("Collectable");
			// Both LEDs get empty randomColors arrays and are then looked up by name.
			foreach (string led in new[] { "FullLed", "PurgeLed" }) PropScene.Add<LedLight>(led, unit.transform).randomColors = new Color[0];
			unit.fullLed = unit.transform.Find("FullLed").GetComponent<LedLight>();
			unit.purgeLed = unit.transform.Find("PurgeLed").GetComponent<LedLight>();
			handle = PropScene.Lever("Handle", unit.transform);
			handle.trigger = NaturalInteraction.Trigger.Always;
			// The Always trigger sends UpdateHandle to the unit as the handle moves.
			handle.triggerMessages = new[] { new NaturalInteraction.TriggerMessage { go = unit.gameObject, message = "UpdateHandle" } };
			unit.handle = handle;
			unit.doorRoot = PropScene.Add<AnimateLocalPosition>("DoorRoot", unit.transform);
			unit.doorRoot.to = Vector3.up * 0.1f;
			unit.door = PropScene.Add<AnimateLocalPosition>("Door", unit.doorRoot.transform);
			unit.door.to = Vector3.forward * 0.1f;
			unit.purgedObjectsParent = new GameObject("Purged").transform;
			// The purged parent sits 10 m below the origin.
			unit.purgedObjectsParent.position = Vector3.down * 10;
			bonsai = PropScene.Item<Collectable>("prop_bonzai _blooming");

			plate = PropScene.Add<Hotplate>("Hotplate", kitchen);
			plate.contentsTracker = PropScene.Add<AreaTracker>("Contents", plate.transform);
			// The contents trigger and the pan both sit 5 m along x, so the pan is inside it. The
			// pan is kinematic, so it stays there.
			plate.contentsTracker.transform.position = Vector3.right * 5;
			plate.contentsTracker.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			foreach (string knob in new[] { "HeatKnob", "StirKnob" }) PropScene.Add<WheelInteraction>(knob, plate.transform).gameObject.AddComponent<BoxCollider>();
			plate.heatKnob = plate.transform.Find("HeatKnob").GetComponent<WheelInteraction>();
			plate.stirKnob = plate.transform.Find("StirKnob").GetComponent<WheelInteraction>();
			plate.heatEmission = PropScene.Add<MeshRenderer>("Plate", plate.transform);
			// The plate starts with red emission, so a red value of 0 later shows the hotplate has
			// set its own colour.
			plate.heatEmission.material.SetColor("_EmissionColor", Color.red);
			pan = PropScene.Item<Collectable>("Pan");
			pan.transform.position = Vector3.right * 5;
			pan.GetComponent<Rigidbody>().isKinematic = true;

			faucet = PropScene.Add<FaucetPower>("Faucet", kitchen);
			faucet.faucet = PropScene.Lever("Tap", faucet.transform);
			faucet.gameObject.AddComponent<Sound>().soundToPlay = "faucet_water";
			faucet.faucetWater = PropScene.Add<FallingWater>("Water", faucet.transform);
			faucet.faucetWater.gameObject.AddComponent<AnimateLocalRotation>();
			faucet.sinkWaterRenderer = PropScene.Add<MeshRenderer>("SinkWater", faucet.transform);
			toggle = PropScene.Add<FaucetToggle>("WashbasinTap", kitchen);
			toggle.waterFlow = new GameObject("Flow");
			toggle.waterFlow.transform.parent = toggle.transform;
			toggle.waterQuadRenderer = PropScene.Add<MeshRenderer>("Ripples", toggle.transform);

			GameObject ashtray = new GameObject("Ashtray");
			butt = PropScene.Add<CigaretteButt>("Butt", ashtray.transform);
			butt.gameObject.AddComponent<Rigidbody>();
			PropScene.Add<CapsuleCollider>("ButtCollider", butt.transform);
			butt.container = ashtray;

			fridge = PropScene.Add<FridgeDoorSuction>("Fridge", kitchen);
			fridge.target = PropScene.Add<Rigidbody>("FridgeDoor", fridge.transform);
			fridge.target.useGravity = false;
			fridge.hinge = fridge.target.gameObject.AddComponent<HingeJoint>();
			fridge.hinge.axis = Vector3.up;
			fridge.force = Vector3.back;
			return new[] { unit.gameObject, bonsai.gameObject };
		}, "trash_compactor_on", "faucet_water", "toilet_tap_running");
		Host.RunFrames(2);

		// The disposal: the handle pulled opens the hatch, its trigger takes in the bonsai lying there; pushed back it closes and burns what is inside.
		handle.StartInteraction(null);
		// Three Interact calls with Mouse Y at 2 pull the handle open. After 2.1 s the unit saves
		// isOpen as 1 and the door root is fully at 0.1 m up.
		Host.SetAxis("Mouse Y", 2);
		for (int i = 0; i < 3; i++) handle.Interact();
		Host.RunSeconds(2.1f, 0.1f);
		Assert.Equal("1", unit.GetSaveData()["isOpen"]);
		Assert.Equal(Vector3.up * 0.1f, unit.doorRoot.transform.localPosition);
		// Four calls at -2 push the handle back. 2.1 s later the purge LED is on with the
		// compactor sound; 0.6 s more and the bonsai is disabled and moved under the purged
		// parent; 0.5 s more and the LED is off and isOpen is 0.
		Host.SetAxis("Mouse Y", -2);
		for (int i = 0; i < 4; i++) handle.Interact();
		Host.SetAxis("Mouse Y", 0);
		Host.RunSeconds(2.1f, 0.1f);
		Assert.True(unit.purgeLed.isOn);
		Assert.True(Playing("trash_compactor_on"));
		Host.RunSeconds(0.6f, 0.1f);
		Assert.False(bonsai.gameObject.activeSelf);
		Assert.Same(unit.purgedObjectsParent, bonsai.transform.parent);
		// Burning the bonsai marks it unused and sets StatsTracker.bonzai_burnt.
		Assert.False(bonsai.isUsedInGame);
		Assert.True(StatsTracker.bonzai_burnt);
		Host.RunSeconds(0.5f, 0.1f);
		Assert.False(unit.purgeLed.isOn);
		Assert.Equal("0", unit.GetSaveData()["isOpen"]);

		// The hotplate glows only while both its heat and its stir knob are turned up; the pan on it (in its contents' trigger) steams.
		plate.heatKnob.SetValue(0.8f);
		// Heat alone leaves the red emission at 0. Adding stir at 0.5 raises it above 0.3, and a
		// Microwave Steam clone appears under the pan.
		Host.RunSeconds(0.5f, 0.1f);
		Assert.Equal(0f, plate.heatEmission.material.GetColor("_EmissionColor").r);
		plate.stirKnob.SetValue(0.5f);
		Host.RunSeconds(0.5f, 0.1f);
		Assert.True(plate.heatEmission.material.GetColor("_EmissionColor").r > 0.3f);
		Assert.NotNull(pan.transform.Find("Microwave Steam(Clone)").GetComponent<ParticleSystem>());

		// The kitchen tap runs water while turned open; the washbasin tap runs for its flow time.
		faucet.faucet.SetValue(0.6f);
		Host.Step(0.1f);
		Assert.True(faucet.faucetWater.gameObject.activeSelf);
		// The falling water's power equals the tap setting, 0.6. Shut off, the water and its sound
		// stop after one step.
		Assert.Equal(0.6f, faucet.faucetWater.power);
		Assert.True(Playing("faucet_water"));
		faucet.faucet.SetValue(0);
		Host.Step(0.1f);
		Assert.False(faucet.faucetWater.gameObject.activeSelf);
		Assert.False(Playing("faucet_water"));
		// ToggleWater starts the flow and its sound. About 4.6 s later, the flow and the ripples
		// are both off.
		toggle.SendMessage("ToggleWater");
		Host.Step(0.1f);
		Assert.True(toggle.waterFlow.activeSelf);
		Assert.True(Playing("toilet_tap_running"));
		Host.RunSeconds(4.5f, 0.1f);
		Assert.False(toggle.waterFlow.activeSelf);
		Assert.False(toggle.waterQuadRenderer.gameObject.activeSelf);

		// The butt sits in its ashtray until that is turned over, then falls out.
		Assert.Same(butt.container.transform, butt.transform.parent);
		// The Rigidbody added in build is expected to be gone once the butt sits in its container.
		Assert.Null(butt.GetComponent<Rigidbody>());
		// Turned upside down, the ashtray loses the butt within 0.2 s; the butt gets a Rigidbody
		// back and its child collider is enabled.
		butt.container.transform.rotation = Quaternion.Euler(180, 0, 0);
		Host.RunSeconds(0.2f, 0.05f);
		Assert.Null(butt.transform.parent);
		Assert.NotNull(butt.GetComponent<Rigidbody>());
		Assert.True(butt.GetComponentInChildren<Collider>().enabled);

		// The fridge door is sucked shut only when nearly closed (between 1 and 4 degrees open).
		fridge.target.transform.localRotation = Quaternion.Euler(0, 10, 0);
		// Gravity is off on the door, so only the suction force can move it. At 10 degrees open it
		// stays still; at 2 degrees it moves along -z, the direction of the force Vector3.back.
		Host.Step(0.1f);
		Assert.Equal(Vector3.zero, fridge.target.velocity);
		fridge.target.transform.localRotation = Quaternion.Euler(0, 2, 0);
		Host.RunFrames(2, 0.1f);
		Assert.True(fridge.target.velocity.z < 0);
	}
}

/// <summary>
/// Hose, dart and lab props, built either with InteractionScene or PropScene.
/// </summary>
public class PropHoseDartsAndLabTests : GameTest {
	[Fact]
	public void GardenHoseSpraysWhileItsNozzleIsCarriedAndAWallStopsTheWater() {
		Collectable nozzle = null;
		InteractionScene.Load(() => {
			nozzle = InteractionScene.Item<Collectable>("Nozzle", 1f);
			Scenes.Add<GardenHose>(Scenes.Go("GardenHose"), h => h.nozzle = nozzle.gameObject);
			InteractionScene.Box("Wall", 4f, 2f);
		});
		// No drops exist before the nozzle is carried.
		Host.RunSeconds(0.5f);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<GardenHoseWater>());

		// Carried, the nozzle sprays a drop every 0.1 s along its aim; each drop flies until the wall's face (3 m ahead) stops it.
		InteractionScene.Press();
		// Press picks the nozzle up as the player's carried object.
		Assert.Same(nozzle.gameObject, Player.instance.GetCarriedObject());
		float farthest = 0;
		int most = 0;
		// 150 steps of 1/60 s make 2.5 s. Each step records the most drops alive at once and the
		// farthest z any drop has reached.
		for (int i = 0; i < 150; i++) {
			Host.Step(1f / 60f);
			GardenHoseWater[] drops = UnityEngine.Object.FindObjectsOfType<GardenHoseWater>();
			most = Math.Max(most, drops.Length);
			foreach (GardenHoseWater drop in drops) farthest = Mathf.Max(farthest, drop.transform.position.z);
		}
		// Drops reach between 2.5 and 3 m but not past the wall's face, with between 3 and 8 alive
		// at once.
		Assert.InRange(farthest, 2.5f, 3f);
		Assert.InRange(most, 3, 8);

		// Let go, it stops spraying.
		InteractionScene.Press();
		Assert.Null(Player.instance.GetCarriedObject());
		// 3.1 s after release, every drop is gone.
		Host.RunSeconds(3.1f);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<GardenHoseWater>());
	}

	[Fact]
	public void DartSticksInAWallWithoutScoringAndTheWallLetsGoWhenItIsPickedUp() {
		DartBoard board = null;
		DartSurface wall = null;
		Dart dart = null, other = null;
		PropScene.Load(() => {
			board = PropScene.Add<DartBoard>("DartBoard");
			board.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.01f, 0.5f);
			board.scoreText = PropScene.Add<Text>("Score", board.transform);
			wall = PropScene.Add<DartSurface>("Wall");
			// The wall is a 2 × 2 × 0.1 box at (2, 1, 0), so its near face is at z -0.05.
			wall.gameObject.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 0.1f);
			wall.transform.position = new Vector3(2, 1, 0);
			dart = PropScene.Item<Dart>("Dart");
			dart.dartBoard = board;
			other = PropScene.Item<Dart>("OtherDart");
			other.GetComponent<BoxCollider>().size = Vector3.one * 0.1f;
			return new[] { board.gameObject, dart.gameObject, other.gameObject };
		});
		Host.RunFrames(2);
		// The board starts with 11 points loaded, so a hit on the wall can be shown to leave the
		// score unchanged.
		board.Load(new Dictionary<string, string> { ["totalScore"] = "11" });
		Rigidbody body = dart.GetComponent<Rigidbody>();
		// Thrown at the wall (its face at z -0.05) from 5 cm before it.
		void Throw() {
			// At z -0.6, the dart's default 1 m box reaches z -0.1.
			dart.transform.position = new Vector3(2, 1, -0.6f);
			body.velocity = Vector3.forward * 5;
			Host.RunFrames(2);
		}

		// Stuck in the wall, the dart is inactive, a child of the wall, kinematic and still, and
		// the board still shows 11.
		Throw();
		Assert.False(dart.active);
		Assert.Same(wall.transform, dart.transform.parent);
		Assert.True(body.isKinematic);
		Assert.Equal(Vector3.zero, body.velocity);
		Assert.Equal("11", board.scoreText.text);

		// Picked up: the board's score stays; the wall lets go of the dart a second later, and it can stick again.
		dart.SendMessage("PickedUp");
		Assert.True(dart.active);
		Assert.Equal("11", board.scoreText.text);
		// Right after pickup the dart still refers to the wall. After 1.1 s the wall's list is
		// empty and the link is cleared.
		Assert.Same(wall, dart.dartSurface);
		Host.RunSeconds(1.1f, 0.1f);
		Assert.Empty(wall.darts);
		Assert.Null(dart.dartSurface);
		// Kinematic is cleared by hand so the second throw flies under physics; the dart then
		// sticks again as the wall's only dart.
		body.isKinematic = false;
		Throw();
		Assert.Same(wall, dart.dartSurface);
		Assert.Single(wall.darts);

		// Two darts in the wall picked up within a second: it lets go of both.
		other.transform.position = new Vector3(1.2f, 1, -0.15f);
		// The other dart's 10 cm box at z -0.15 also reaches z -0.1, 5 cm from the wall's face.
		other.GetComponent<Rigidbody>().velocity = Vector3.forward * 5;
		Host.RunFrames(2);
		Assert.Equal(2, wall.darts.Count);
		// Both darts picked up in the same frame are released after 1.1 s.
		dart.SendMessage("PickedUp");
		other.SendMessage("PickedUp");
		Host.RunSeconds(1.1f, 0.1f);
		Assert.Empty(wall.darts);
		Assert.Null(dart.dartSurface);
		Assert.Null(other.dartSurface);
	}

	[Fact]
	public void MicrofilmReaderScrollsAndKeepsItsPageLabDeviceHumsAndWallPipeMeterFollowsItsValve() {
		LabDevice device = null;
		WallPipe pipe = null;
		MicrofilmReader reader = null;
		PropScene.Load(() => {
			new GameObject("Vibration").AddComponent<Vibration>();
			new GameObject("MainMenu").AddComponent<MainMenu>().enabled = false;
			device = PropScene.Add<LabDevice>("Centrifuge");
			device.sound = "lab_hum";
			device.leds = new[] { PropScene.Add<LedLight>("Led1", device.transform), PropScene.Add<LedLight>("Led2", device.transform) };
			foreach (LedLight led in device.leds) led.randomColors = new Color[0];
			pipe = PropScene.Add<WallPipe>("Pipe");
			// The valve is set to 0.5 before the scene starts, so the meter must read it at
			// startup: 0.5 × 90 = 45 degrees.
			pipe.meterInteraction = PropScene.Lever("Valve", pipe.transform);
			pipe.meterInteraction.SetValue(0.5f);
			pipe.meterInteraction.trigger = NaturalInteraction.Trigger.Always;
			pipe.meterInteraction.triggerMessages = new[] { new NaturalInteraction.TriggerMessage { go = pipe.gameObject, message = "UpdateMeter" } };
			pipe.meterRotation = PropScene.Add<AnimateLocalRotation>("Meter", pipe.transform);
			pipe.meterRotation.from = Quaternion.identity;
			pipe.meterRotation.to = Quaternion.Euler(0, 0, 90);
			reader = PropScene.Add<MicrofilmReader>("Microfilm");
			reader.pageRenderer = PropScene.Add<MeshRenderer>("Page", reader.transform);
			reader.reelFilm = PropScene.Add<MeshRenderer>("Film", reader.transform);
			reader.reelLarge = new GameObject("ReelLarge").transform;
			reader.reelSmall = new GameObject("ReelSmall").transform;
			reader.ledSurface = PropScene.Add<LedLight>("Surface", reader.transform);
			reader.ledSurface.randomColors = new Color[0];
			reader.pageWheel = PropScene.Add<WheelInteraction>("PageWheel", reader.transform);
			reader.pageWheel.gameObject.AddComponent<BoxCollider>();
			reader.pageWheel.useOnlyMouseY = true;
			reader.pageWheel.unlimitedRotation = true;
			reader.pageWheel.rotationEulerAngles = Vector3.right;
			reader.pageWheel.trigger = NaturalInteraction.Trigger.Always;
			reader.pageWheel.triggerMessages = new[] { new NaturalInteraction.TriggerMessage { go = reader.gameObject, message = "ScrollPage" } };
			return new[] { reader.gameObject };
		}, "lab_hum", "newsreader_on", "newsreader_roll_pages");
		Host.RunFrames(2);

		// ToggleLeds turns every LED and the hum on together, then all of them off.
		device.ToggleLeds();
		Assert.True(device.leds.All(l => l.isOn) && Playing("lab_hum"));
		device.ToggleLeds();
		Assert.True(!device.leds.Any(l => l.isOn) && !Playing("lab_hum"));

		// The meter shows the valve's setting from the start, and follows it as it is turned.
		Assert.Equal(45f, pipe.meterRotation.transform.localEulerAngles.z, 1);
		pipe.meterInteraction.StartInteraction(null);
		// Three steps with Mouse Y at -2 turn the valve below 0.5. The meter, sent UpdateMeter
		// through the Always trigger, stays at completion × 90 degrees.
		Host.SetAxis("Mouse Y", -2);
		for (int i = 0; i < 3; i++) { pipe.meterInteraction.Interact(); Host.Step(0.05f); }
		Host.SetAxis("Mouse Y", 0);
		pipe.meterInteraction.StopInteraction();
		Assert.True(pipe.meterInteraction.GetCompletionPercentage() < 0.5f);
		Assert.Equal(pipe.meterInteraction.GetCompletionPercentage() * 90, pipe.meterRotation.transform.localEulerAngles.z, 1);

		// Lit and scrolled: the page and the film move, the roll sounds while the wheel turns; a save keeps page and light.
		reader.ToggleLights();
		// ToggleLights lights the surface LED and plays the reader's on sound.
		Assert.True(reader.ledSurface.isOn && Playing("newsreader_on"));
		reader.pageWheel.StartInteraction(null);
		// Ten 0.05 s steps of scrolling give the page a negative y offset and the film a positive
		// x offset. The roll sound stops within 2 s of the last turn.
		Host.SetAxis("Mouse Y", 2);
		for (int i = 0; i < 10; i++) { reader.pageWheel.Interact(); Host.Step(0.05f); }
		Host.SetAxis("Mouse Y", 0);
		reader.pageWheel.StopInteraction();
		Vector2 page = reader.pageRenderer.material.GetTextureOffset("_MainTex");
		Assert.True(page.y < 0 && reader.reelFilm.material.GetTextureOffset("_MainTex").x > 0);
		Assert.True(Playing("newsreader_roll_pages"));
		Host.RunSeconds(2f, 0.05f);
		Assert.False(Playing("newsreader_roll_pages"));
		// Saved while lit, then switched off and reset to a zero offset. Loading restores both the
		// light and the exact page offset.
		Dictionary<string, string> data = reader.GetSaveData();
		reader.ToggleLights();
		reader.pageRenderer.material.SetTextureOffset("_MainTex", Vector2.zero);
		reader.Load(data);
		Assert.True(reader.ledSurface.isOn);
		Assert.Equal(page, reader.pageRenderer.material.GetTextureOffset("_MainTex"));
	}
}
