// Tests of carried items: using a carried item, the inventory and quest items, reading a carried item and highlighting.
using System;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// The item tests' scenes: InteractionScene's room and player, with an item one metre ahead that the player picks up.
static class ItemScene {
	// An item one metre ahead, named after `U`, with `U` beside its Collectable (setup builds the use's parts); picked up (E), then used (R).
	public static U CarryAndUse<U>(Action<GameObject, U> setup = null, params string[] sounds) where U : SecondaryUse {
		// Set inside the build callback, so it is only read after Load has run that callback.
		U use = null;
		InteractionScene.Load(() => {
			var item = InteractionScene.Item<Collectable>(typeof(U).Name, 1f);
			// The use sits on the Collectable's own object; setup gets that object so it can hang
			// the use's parts beneath it.
			use = Scenes.Add<U>(item.gameObject, u => setup?.Invoke(item.gameObject, u));
		}, sounds);
		InteractionScene.Press();
		// Checks the pickup first, so that a failing R press below points at the use and not at a
		// missed pickup.
		Assert.Same(use.gameObject, Player.instance.GetCarriedObject());
		Press(KeyCode.R);
		return use;
	}

	// A press read by the player's carry update, which runs in FixedUpdate: frames a fixed step long, so one falls in the press's frame.
	public static void Press(KeyCode key) {
		Host.SetKey(key, true);
		Host.Step(Time.fixedDeltaTime);
		Host.SetKey(key, false);
		// The key-up step lets a following press start from a released key instead of one still
		// held.
		Host.Step(Time.fixedDeltaTime);
	}

	// The game's Main scene (the inventory shows only there): InteractionScene's, with the menus, and `build`'s objects.
	public static Player LoadMain(Action build, params string[] sounds) => InteractionScene.Load("Main", () => {
		// The player is looked up because Load builds it before this callback runs and the
		// callback gets no reference to it.
		Scenes.BuildMenus(Object.FindObjectOfType<Player>().gameObject);
		build();
	}, sounds);

	// A quest item at eye height `distance` ahead.
	public static QuestItem Quest(string name, float distance, QuestItem.ID id, QuestItem.InventoryGroupId group) {
		QuestItem item = InteractionScene.Item<QuestItem>(name, distance);
		item.questItemID = id;
		item.inventoryGroup = group;
		return item;
	}

	/// <summary>
	/// A child named `name` under the item, holding a new T; setup runs on it as it is added.
	/// </summary>
	public static T Part<T>(GameObject item, string name, Action<T> setup = null) where T : Component => Scenes.Add<T>(Scenes.Go(name, item.transform), setup);
}

public class ItemTests : GameTest {
	[Fact]
	public void UseACarriedItem() {
		Collectable rock = null;
		Player player = InteractionScene.Load(() => rock = InteractionScene.Item<Collectable>("Rock", 1f));
		InteractionScene.Press();
		Assert.Same(rock.gameObject, player.GetCarriedObject());
		// Three seconds for the item to settle in the hands, so `held` is its resting spot and any
		// shift after R comes from the use.
		Host.RunSeconds(3f);
		Vector3 held = rock.transform.localPosition;

		// Use (R): the plain use shakes the item in the hands with its sound and a rumble; Interact waits meanwhile.
		ItemScene.Press(KeyCode.R);
		Assert.True(rock.IsDefaultSecondaryUse());
		Assert.True(rock.IsInSecondaryUse());
		Assert.True(Playing("cloth_move"));
		Assert.True(Vibration.instance.IsVibrating());
		Assert.NotEqual(held, rock.transform.localPosition);
		// Interact during the use keeps the rock in hand rather than dropping it.
		InteractionScene.Press();
		Assert.Same(rock.gameObject, player.GetCarriedObject());

		Host.RunSeconds(0.5f);
		Assert.False(rock.IsInSecondaryUse());
		// Back within 5 mm of its resting spot once the half-second shake has ended.
		Assert.True(Vector3.Distance(held, rock.transform.localPosition) < 0.005f);
	}

	[Fact]
	public void TabShowsTheInventoryInMain() {
		LoadMain();
		InteractionScene.Press(KeyCode.Tab);
		Assert.True(Inventory.instance.IsShowing());
		// Opening the inventory in the full Main scene logs no exception.
		Assert.False(Logged("Exception"));
	}

	[Fact]
	public void FirstPickupInMainShowsTheRotateTutorialWithItsIcon() {
		Collectable mug = null;
		Player player = LoadMain(() => mug = InteractionScene.Item<Collectable>("Mug", 1f));
		InteractionScene.LookAt(mug.transform.position);
		InteractionScene.Press();
		Assert.Same(mug.gameObject, player.GetCarriedObject());
		Assert.False(Logged("Null sprites"));
		Transform popUp = player.GetComponentInChildren<TutorialPopUp>().transform;
		// The KBM image of the pop-up shows the player's rotate sprite, the same one the
		// missing-sprite log above would point at.
		Assert.Same(player.tutorialRotateAction, popUp.Find("Container/KBM/TutorialImage").GetComponent<SpriteRenderer>().sprite);
	}

	[Fact]
	public void InventoryAndQuestItems() {
		QuestItem key = null;
		AnimateLocalPosition door = null;
		Player player = ItemScene.LoadMain(() => {
			// One metre ahead, so the first Interact picks up the key.
			key = ItemScene.Quest("Key", 1f, QuestItem.ID.LAB_KEY_1, QuestItem.InventoryGroupId.LAB_KEYS);
			door = Scenes.Add<AnimateLocalPosition>(Scenes.Go("LabDoor"), a => a.to = Vector3.up);
			Scenes.Add<QuestItemTarget>(InteractionScene.Box("KeyLock", 1.6f), t => {
				t.validQuestItems = new[] { QuestItem.ID.LAB_KEY_1 };
				t.callbacks = new[] { door.gameObject };
				// When the key is used, the lock sends this message to the door, which starts its
				// animation.
				t.message = "StartAnimating";
			});
		});
		Inventory inventory = Inventory.instance;

		// Picked up, the key is in the inventory; let go, it is stashed away (turned, then put in the pocket).
		InteractionScene.Press();
		Assert.Same(key.gameObject, player.GetCarriedObject());
		Assert.True(inventory.HasItem(QuestItem.ID.LAB_KEY_1));
		// The release comes 0.6 s after the pickup, the same wait the token test uses.
		Host.RunSeconds(0.6f);
		InteractionScene.Press();
		Assert.False(player.IsCarryingObject());
		Assert.True(inventory.IsStashing());
		// 1.5 s covers the turn and the pocketing; after it the key is hidden under the
		// inventory's root.
		Host.RunSeconds(1.5f);
		Assert.False(inventory.IsStashing());
		Assert.False(key.gameObject.activeSelf);
		Assert.Same(inventory.rootObject.transform, key.transform.parent);
		// The saved item list after stashing only this key.
		Assert.Equal("30", inventory.GetSaveData()["items"]);

		// Tab shows the inventory: the key in its slot; Tab again hides it.
		InteractionScene.Press(KeyCode.Tab);
		Assert.True(inventory.IsShowing());
		Assert.True(inventory.grid.activeSelf);
		Assert.True(key.gameObject.activeSelf);
		// While shown, the key sits under the slot that holds its ID.
		Assert.Equal(QuestItem.ID.LAB_KEY_1, key.transform.parent.GetComponent<InventorySlot>().questItem);
		InteractionScene.Press(KeyCode.Tab);
		Assert.False(inventory.IsShowing());
		Assert.False(key.gameObject.activeSelf);

		// The lock takes the key from the inventory and opens the door.
		Host.RunFrames(2);
		InteractionScene.Press();
		// The lock removes the key from the inventory although the player's hands are empty.
		Assert.False(inventory.HasItem(QuestItem.ID.LAB_KEY_1));
		Assert.True(Logged("Used LAB_KEY_1"));
		Assert.True(door.IsAnimating());
	}

	[Fact]
	public void ReadACarriedItem() {
		Collectable monitor = null;
		InteractionScene.Load(() => {
			monitor = InteractionScene.Item<Collectable>("Monitor", 1f);
			Scenes.Add<LocalizeObject>(monitor.gameObject, l => l.key = "landing_pod_monitor");
			// A material made only for this test, so the highlight's writes land on it alone.
			monitor.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
			// A straight 0 to 1 curve over one second: after 0.5 s the fade should be near 0.5,
			// hence the 0.4 to 0.6 range below.
			Scenes.Add<CollectableItemHighlight>(monitor.gameObject, h => h.m_questItemHighlightFade = AnimationCurve.Linear(0, 0, 1, 1));
			Object.FindObjectOfType<Player>().screenCamera.gameObject.layer = LayerMask.NameToLayer("Player");
		});
		// Aimed at, it is highlighted; seen by the player's camera, its highlight fades in along the curve.
		Assert.Contains(monitor.GetComponent<HighlightObject>(), Highlight.highlightObjects);
		Host.RunSeconds(0.5f);
		Assert.InRange(monitor.GetComponent<MeshRenderer>().sharedMaterial.GetFloat("_Fade"), 0.4f, 0.6f);
		InteractionScene.Press();
		Assert.Same(monitor.gameObject, Player.instance.GetCarriedObject());

		// Read (Q): the term's translation fades in; Q again fades it out.
		ObjectLocalizationAnim label = Object.FindObjectOfType<ObjectLocalizationAnim>();
		ItemScene.Press(KeyCode.Q);
		Assert.True(label.isShowing);
		// The English text of the term "landing_pod_monitor".
		Assert.Equal("Landing pod monitor", label.text.text);
		Assert.True(label.text.enabled);
		Host.RunSeconds(1f);
		// Fully opaque, to three decimals, one second after showing.
		Assert.Equal(1f, label.text.color.a, 3);
		ItemScene.Press(KeyCode.Q);
		Assert.False(label.isShowing);
		Host.RunSeconds(1f);
		Assert.Equal(0f, label.text.color.a, 3);
		// The text is switched off once it has faded to zero.
		Assert.False(label.text.enabled);
	}

	[Fact]
	public void ReadTheMagazineShowsItsName() {
		// Loads Main directly, with no build callback; the magazine is added two frames later,
		// once the scene is up.
		Scenes.RegisterAll();
		SceneManager.LoadScene("Main");
		Host.RunFrames(2);
		Collectable magazine = InteractionScene.Item<Collectable>("Magazine", 1f);
		// The magazine type, which the read checks on the line below.
		magazine.collectableType = COLLECTABLETYPE.MAGAZINE;
		Scenes.Add<LocalizeObject>(magazine.gameObject, l => l.key = "PROP_magazine_games");
		InteractionScene.Press();
		Assert.Same(magazine.gameObject, Player.instance.GetCarriedObject());
		ItemScene.Press(KeyCode.Q);
		Assert.Equal("Games magazine", Object.FindObjectOfType<ObjectLocalizationAnim>().text.text);
	}

	[Fact]
	public void EachKindOfUse() {
		// A toggle turns its switch on, the next use off; an animated use starts its animation; a lantern toggles its light.
		var toggle = ItemScene.CarryAndUse<ToggleUse>((item, u) => u.animateLocalRot = ItemScene.Part<AnimateLocalRotation>(item, "Switch", a => { a.duration = 0.1f; a.to = Quaternion.Euler(0, 0, 90); }));
		Assert.True(toggle.GetIsOn());
		// 0.2 s lets the 0.1 s switch rotation finish before the second use.
		Host.RunSeconds(0.2f);
		ItemScene.Press(KeyCode.R);
		Assert.False(toggle.GetIsOn());
		// The second use turns the toggle off by running the same rotation back.
		Assert.True(toggle.animateLocalRot.IsReverse());
		var animate = ItemScene.CarryAndUse<AnimateUse>((item, u) => u.animateLocalPos = ItemScene.Part<AnimateLocalPosition>(item, "Lid", a => a.to = Vector3.up * 0.1f));
		Assert.True(animate.animateLocalPos.IsAnimating());
		// The light starts off, so finding it on proves the use switched it; the sound's name is
		// passed on so it can play.
		var lantern = ItemScene.CarryAndUse<LanternUse>((item, u) => { u.lanternLight = ItemScene.Part<Light>(item, "Flame", l => l.enabled = false); u.sound = "lantern_on"; }, "lantern_on");
		Assert.True(lantern.lanternLight.enabled);
		Assert.True(Playing("lantern_on"));

		// A flashlight presses its button, and the beam comes on halfway through; a dart's laser dot shows.
		var flashlight = ItemScene.CarryAndUse<FlashlightPropUse>((item, u) => {
			u.lightObject = Scenes.Go("Beam", item.transform);
			u.lightObject.SetActive(false);
			// A 0.2 s press: "halfway" is 0.1 s, so the beam is still off just after the use and
			// on at 0.15 s.
			u.button = ItemScene.Part<AnimateLocalPosition>(item, "Button", a => { a.duration = 0.2f; a.to = Vector3.down * 0.01f; });
		});
		Assert.True(flashlight.button.IsAnimating());
		Assert.False(flashlight.lightObject.activeSelf);
		Host.RunSeconds(0.15f);
		Assert.True(flashlight.lightObject.activeSelf);
		var dart = ItemScene.CarryAndUse<DartUse>((item, u) => u.laserDot = Scenes.Go("LaserDot", item.transform).transform);
		Assert.True(dart.laserDot.gameObject.activeSelf);

		// A squeeze bends its mesh's blend shape.
		var squeeze = ItemScene.CarryAndUse<SqueezeUse>((item, u) => { u.skinnedMesh = ItemScene.Part<SkinnedMeshRenderer>(item, "Tube"); u.squeezeCurve = AnimationCurve.Linear(0, 0, 1, 1); });
		Host.RunSeconds(0.2f);
		Assert.True(squeeze.skinnedMesh.GetBlendShapeWeight(0) > 50f);

		// A soldering iron heats (button in, tip glowing, a light rumble) for three seconds, then cools.
		var iron = ItemScene.CarryAndUse<SolderingIronUse>((item, u) => {
			u.button = ItemScene.Part<AnimateLocalPosition>(item, "Button", a => a.to = Vector3.down * 0.01f);
			u.iron = ItemScene.Part<AnimateEmission>(item, "Tip", a => { a.renderer = Scenes.Add<MeshRenderer>(a.gameObject); a.to = Color.red; });
		});
		Assert.True(iron.iron.IsAnimating());
		Assert.True(Vibration.instance.IsVibrating());
		// 3.1 s in 0.05 s steps, just past the three seconds of heating, when the tip's glow is
		// running back.
		Host.RunSeconds(3.1f, 0.05f);
		Assert.True(iron.iron.IsReverse());

		// A screwdriver spins its head with its motor sound for three seconds.
		var screwdriver = ItemScene.CarryAndUse<ScrewDriverUse>((item, u) => {
			u.head = Scenes.Go("Head", item.transform).transform;
			u.button = ItemScene.Part<AnimateLocalRotation>(item, "Button", a => a.duration = 0.2f);
		});
		Quaternion head = screwdriver.head.localRotation;
		Host.RunFrames(2);
		// More than 1 degree of spin within two frames shows the head is turning.
		Assert.True(Quaternion.Angle(head, screwdriver.head.localRotation) > 1f);
		Assert.True(Playing("screwdriver_motor"));
		Assert.True(Vibration.instance.IsVibrating());
		// Stopped after three seconds, same as the iron.
		Host.RunSeconds(3.1f, 0.05f);
		Assert.False(Playing("screwdriver_motor"));
	}

	[Fact]
	public void LighterLightsTheTree() {
		// SimulationIndex 0 below picks the first simulation in this list.
		Fluidity.Controller.Simulations.Add(new Fluidity.Physics.Simulation { name = "Fire" });
		var lighter = ItemScene.CarryAndUse<LighterUse>((item, u) => {
			u.fireFluid = ItemScene.Part<Fluidity.Volume.FluidVolume>(item, "Fire", f => f.SimulationIndex = 0);
			// A trigger on the flame, so it can reach the tree's trigger.
			Scenes.Add<BoxCollider>(u.fireFluid.gameObject, b => b.isTrigger = true);
			u.animator = ItemScene.Part<AnimateLocalRotation>(item, "Lid", a => a.duration = 0.1f);
			u.fireLight = ItemScene.Part<Light>(item, "Light");
			u.burnSound = "lighter_burn";
		}, "lighter_burn");
		// Its Start put the flame out; the first use opens the lid and lights it, with its burning sound.
		Assert.True(lighter.IsBurning);
		Assert.True(lighter.fireFluid.Simulation.emitFluid);
		Assert.True(Playing("lighter_burn"));
		Host.RunSeconds(0.5f);
		// The light's intensity is above zero half a second after lighting.
		Assert.True(lighter.fireLight.intensity > 0f);

		// The flame held to a tree's trigger burns it; the second use puts it out.
		var tree = Scenes.Add<BurnTree>(Scenes.Go("Tree"));
		// The tree set at the flame's spot so that their triggers overlap.
		tree.transform.position = lighter.fireFluid.transform.position;
		Scenes.Add<BoxCollider>(tree.gameObject, b => { b.isTrigger = true; b.size = Vector3.one * 0.2f; });
		// Two frames for the trigger contact to register.
		Host.RunFrames(2);
		Assert.True(Logged("Burn baby burn"));
		ItemScene.Press(KeyCode.R);
		Host.RunSeconds(0.5f);
		Assert.False(lighter.IsBurning);
		Assert.False(Playing("lighter_burn"));
	}

	[Fact]
	public void CoinTossAndQuestItemSlot() {
		QuestItem coin = null;
		AnimateLocalPosition door = null;
		GameObject slot = null;
		Player player = ItemScene.LoadMain(() => {
			coin = ItemScene.Quest("Token", 1f, QuestItem.ID.RAMA_TOKEN_1, QuestItem.InventoryGroupId.RAMA_TOKENS);
			Scenes.Add<CoinTossAnimation>(coin.gameObject);
			// Listing the token as a coin is what gives its stash the coin toss.
			Inventory.instance.coinIDs = new[] { QuestItem.ID.RAMA_TOKEN_1 };
			door = Scenes.Add<AnimateLocalPosition>(Scenes.Go("Gate"), a => a.to = Vector3.up);
			slot = InteractionScene.Box("TokenSlot", 1.6f);
			// Hidden while the token is picked up and stashed, so those presses act on the token;
			// shown again once it is stashed.
			slot.SetActive(false);
			var spline = Scenes.Add<CurvySpline>(Scenes.Go("Spline", slot.transform));
			// Two control points 0.1 m apart along z: a spline 10 cm long for the token to run
			// down.
			foreach (float z in new[] { 0f, 0.1f }) Scenes.Add<CurvySplineSegment>(Scenes.Go("CP" + z, spline.transform), c => c.transform.localPosition = new Vector3(0, 0, z));
			Scenes.Add<QuestItemSlot>(slot, q => {
				q.validQuestItems = new[] { QuestItem.ID.RAMA_TOKEN_1 };
				q.targetTransform = Scenes.Go("Target", slot.transform).transform;
				q.spline = spline;
				q.callbacks = new[] { door.gameObject };
				q.message = "StartAnimating";
			});
		});

		// A token is stashed with a coin toss.
		InteractionScene.Press();
		Host.RunSeconds(0.6f);
		InteractionScene.Press();
		Assert.True(Inventory.instance.IsStashing());
		Assert.True(Playing("coin_flip"));
		Host.RunSeconds(1.5f);
		Assert.False(Inventory.instance.IsStashing());
		Assert.False(coin.gameObject.activeSelf);
		slot.SetActive(true);
		Host.RunFrames(2);

		// Interact on the slot (shown now) with empty hands takes the token out; again, it goes into the slot, down its spline, and the gate opens.
		InteractionScene.Press();
		Assert.Same(coin.gameObject, player.GetCarriedObject());
		Host.RunSeconds(0.6f);
		InteractionScene.Press();
		Assert.False(Inventory.instance.HasItem(QuestItem.ID.RAMA_TOKEN_1));
		// 2 s in 0.05 s steps for the token's run and the gate's full rise to Vector3.up.
		Host.RunSeconds(2f, 0.05f);
		Assert.Equal(Vector3.up, door.transform.localPosition);
		// The token ends inactive under the slot.
		Assert.Same(slot.transform, coin.transform.parent);
		Assert.False(coin.gameObject.activeSelf);
	}
}
