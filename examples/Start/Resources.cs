// The start's resources the game loads by path and the sound groups it plays by name, built as the game's asset files hold them (art blank).
using System.Collections.Generic;
using System.Linq;
using Fluidity.Volume;
using ParticlePlayground;
using UnityEngine;

public static partial class Scenes {
	// The sound groups by bus: every sound the game's code names (missing art: each variation holds a blank clip);
	// "name*n" holds the variations name_01 to name_0n that the code picks by name.
	static readonly Dictionary<string, IEnumerable<string>> soundGroups = new Dictionary<string, IEnumerable<string>> {
		["Music"] = new[] { "ingame_music_menu", "ingame_music_menu_detail", "Space and Time" },
		["Voice"] = new[] {
			"vo_landingpod", "vo_comm_station_1", "vo_tutorial1", "vo_tutorial2", "vo_tutorial3", "vo_tutorial3b", "vo_cassette_1", "vo_cassette_1b",
			"vo_vasili_tape_1", "vo_vasili_tape_2", "vo_karen_light_tape_1", "vo_karen_light_tape_2", "vo_amy_tape_1", "vo_amy_tape_2", "vo_amy_tape_3",
			"vo_philip_tape_1", "antabus_buffer_1", "antabus_buffer_2", "accident_district_1", "accident_district_2", "accident_district_3", "death"
		}.Concat(Enumerable.Range(3, 11).Select(i => "vo_cassette_" + i))
			.Concat(from sex in new[] { "male_", "female_" }
				from line in new[] { "take_damage", "quest_item_discovered", "death_electrocuted", "death_fall", "death_gravity_beam", "death_methane_freeze", "death_reactor", "death_suffocation" }
				select sex + line),
		["Breathing"] = from suit in new[] { "", "suit_" }
			from breath in new[] { "slow_inhale", "slow_exhale", "medium_inhale", "medium_exhale", "fast_inhale", "fast_exhale", "panic" }
			from sex in new[] { "_m", "_f" }
			select "breath_" + suit + breath + sex,
		["Ambience"] = new[] { "amb_generic_electronics_05", "amb_hydrophonics_bg", "amb_hydrophonics_machinery", "amb_light_base_detail", "hydrophonics_humidifier_high", "hydrophonics_humidifier_low", "hydrophonics_humidifier_on-off" },
		["SFX"] = new[] {
			"ui_question", "ui_toggle_01", "ui_new_game_add-on_01", "ui_new_game_add-on_02", "ui_select_01", "ui_select_02", "ui_select_03", "ui_select_04",
			"ui_select_05", "ui_select_06", "ui_select_07", "ui_select_08", "pod_rumble", "pod_stress_light*7", "pod_stress_heavy*7", "pod_turbulence*4",
			"pod_attitude_exhaust*3", "pod_landing_exhaust*6", "computer_screen_text", "arcade_score", "arcade_background", "arcade_game_over",
			"arcade_game_start", "arcade_high_score", "arcade_start_jingle", "the_room_psych_test_jingle", "weather_station_machinery", "basketball_beep", "basketball_collision_backboard", "basketball_crowd_cheer", "basketball_score",
			"basketball_through_hoop", "big_fan_move_heavy", "big_lights_off", "big_weight_put_down", "camera_pickup", "can_full_collision", "cargo_crate_lifter_down",
			"cargo_crate_lifter_up", "cassette_recorder_button", "cassette_recorder_play", "cassette_recorder_rewind", "cloth_action", "cloth_move", "coin_flip",
			"comm_station_beep", "comm_station_light_spark", "console_access_granted", "console_access_granted_bp", "console_broken", "crane_magnet_off",
			"crane_magnet_on", "crane_move_left-right", "crane_move_up_down", "diaroom_machine_close", "diaroom_machine_open", "door_dormroom_open",
			"door_pressure_close", "door_pressure_denied", "door_pressure_open", "electric_sparks", "electric_sparks_bp", "elevator_call", "elevator_move",
			"elevator_move_end", "elevator_move_start", "emergency_lights_on", "exercise_bike", "flashlight_off", "flashlight_on", "gravity_gun_rotation",
			"hatch_move", "helmet_leak", "helmet_visor_crack", "helmet_visor_off", "helmet_visor_on", "hydrophonics_air", "intercom_noise", "lab_door_sidebolt",
			"laser_power_off", "laser_power_on", "light_spark", "metal_collision", "microwave_ready", "microwave_sparkle", "microwave_start", "newsreader_off",
			"newsreader_on", "newsreader_roll_pages", "nutrient_pump_start", "nutrient_pump_stop", "plastic_pickup", "plastic_collision", "throw_medium",
			"punch_bag_chain", "reactor_rod_close", "reactor_rod_far", "reactor_rod_midway", "rift_effect_end", "rift_effect_start", "Rift 2 hum",
			"rift_explosion_2D_01", "rift_explosion_2D_02", "rift_explosion_3D_01", "rift_explosion_3D_02", "rift_explosion_3D_03", "rift_explosion_3D_04",
			"rift_explosion_3D_05", "rift_whispers_01", "rock_storm_body_impact", "rock_storm_pebbles", "rock_storm_rock_slide", "rock_storm_visor_impact",
			"screwdriver_motor", "shovel_collision", "small_gas_leak", "storm_shields_down", "storm_shields_stress", "storm_shields_switch", "switch_rotary_click_01",
			"test_tube_machine_on", "test_tube_machine_start", "test_tube_machine_stop", "toilet_tap_running", "trash_compactor_close", "trash_compactor_on",
			"typewriter_press", "vending_machine_pusher", "vending_machine_refill_close", "vending_machine_refill_open", "visor_air_leak_02", "wall_clock_broken",
			"wall_clock_tick", "weather_station_power_down", "wire_puzzle_hatch_midway_jam", "wire_puzzle_hatch_move", "wire_puzzle_hatch_open",
			"wire_puzzle_plug_cord", "wire_puzzle_strap", "wire_puzzle_unplug_cord", "wob", "xray_machine_start", "xray_machine_stop", "walk_base_comp",
			"walk_cave", "walk_plastic_tube", "walk_titan_ground", "walk_titan_metal", "walk_titan_metal_lp", "jump_base_comp", "jump_cave", "jump_titan_ground",
			"jump_titan_metal", "jump_titan_metal_lp", "land_base_comp", "land_cave", "land_titan_ground", "land_titan_metal", "land_titan_metal_lp"
		}
	};

	// The fluid simulations of the game scenes' Fluidity controller: the breath vapour's three and the suffocation fluid's.
	static readonly string[] fluidSimulations = { "Breath Vapor 1", "Breath Vapor 2", "Breath Vapor 3", "Suffocation Fluid" };

	// The group of `entry` on `bus`, with the variations it names.
	static void BuildSoundGroup(Transform parent, string entry, string bus) {
		// Splitting on '*' turns "pod_stress_light*7" into the name "pod_stress_light" and the
		// count "7", while a plain entry such as "wob" gives a single part and no count.
		string[] parts = entry.Split('*');
		// The last argument is 60 for every Music entry and for every name beginning with "vo_"
		// (for example "vo_cassette_3"), and 0.5 for everything else, including Voice names
		// without that prefix such as "antabus_buffer_1" or "male_death_fall", and all Breathing,
		// Ambience and SFX names.
		var group = SoundGroup(parent, parts[0], bus == "Music" || parts[0].StartsWith("vo_") ? 60f : 0.5f);
		group.busName = bus;
		// An entry without a count keeps the group exactly as SoundGroup returned it, and only its
		// bus is set.
		if (parts.Length == 1) return;
		// Child 0 is the variation the group already holds, and it becomes the template for every
		// numbered copy, so the group must have at least one child before this line runs.
		var first = group.transform.GetChild(0).gameObject;
		// The first child is renamed before cloning, so it follows the same "_0n" pattern as the
		// copies.
		first.name = parts[0] + "_01";
		// The loop runs from 2 to the count inclusive, because _01 already exists. For example,
		// "pod_attitude_exhaust*3" ends with children _01, _02 and _03. Each copy is cloned from
		// the renamed first child, placed under the group, and its "(Clone)" name is replaced at
		// once.
		for (int i = 2; i <= int.Parse(parts[1]); i++) Object.Instantiate(first, Vector3.zero, Quaternion.identity, group.transform).name = parts[0] + "_0" + i;
	}

	// The prefabs and assets the game's code loads with Resources.Load, with the parts their loaders use.
	static void RegisterLoadedResources() {
		// The Polaroid photo is the one prefab here built as a physical, collectable object: it
		// has a body, a box collider, a Collectable entry and the photo logic with its two
		// renderers.
		Prefab("Prefabs/Objects/Polaroid Photo", go => {
			Add<Rigidbody>(go);
			Add<BoxCollider>(go);
			// The dynamicName string has to stay equal to the path passed to Prefab above, or the
			// stored name would no longer match the registered prefab.
			Add<Collectable>(go, c => c.dynamicName = "Prefabs/Objects/Polaroid Photo"); // saved and loaded again by this path
			Add<PolaroidPhoto>(go, p => {
				// PolaroidPhoto's renderer fields are filled inside its own setup callback, from
				// two new objects named "Left" and "Right" made under the prefab's transform.
				p.rendererLeft = Add<MeshRenderer>(Go("Left", go.transform));
				p.rendererRight = Add<MeshRenderer>(Go("Right", go.transform));
			});
		});
		// The steam effect carries only a ParticleSystem, with no further settings.
		Prefab("Prefabs/Effects/Microwave Steam", go => Add<ParticleSystem>(go));
		Prefab("Prefabs/Effects/Suffocation Fluid", go => {
			Add<MeshRenderer>(go);
			// Array.IndexOf resolves to 3 here, after the three breath vapour entries. Reordering
			// fluidSimulations changes this index, and a name missing from the array would give
			// -1.
			Add<FluidVolume>(go, f => f.SimulationIndex = System.Array.IndexOf(fluidSimulations, "Suffocation Fluid")); // in the game scenes' Fluidity controller
			Add<SuffocationFluidLogic>(go);
		});
		// Breath Vapor adds a FluidVolume but sets no SimulationIndex, unlike Suffocation Fluid,
		// so it keeps whatever value FluidVolume starts with.
		Prefab("Prefabs/Effects/Breath Vapor", go => {
			Add<MeshRenderer>(go);
			Add<FluidVolume>(go);
		});
		Prefab("Prefabs/Effects/GardenHoseWater", go => Add<GardenHoseWater>(go));
		// Decontamination and cave rock particles both use a bare PlaygroundParticlesC with no
		// settings.
		Prefab("Prefabs/Effects/Decontamination Particles", go => Add<PlaygroundParticlesC>(go));
		Prefab("Prefabs/Effects/Cave Rock Particles", go => Add<PlaygroundParticlesC>(go));
		Prefab("Prefabs/TeleportArc", go => Add<LineRenderer>(go));
		// The save icon's sprite comes from BlankSprite, so the renderer has something to show.
		Prefab("Prefabs/Sprites/SaveIcon", go => Add<SpriteRenderer>(go, r => r.sprite = BlankSprite()));
		Prefab("Prefabs/HighlightEffect", go => {
			Add<MeshFilter>(go);
			Add<MeshRenderer>(go);
			// QuestItemHightlight gets a fresh material on the Standard shader, separate from the
			// MeshRenderer added just above.
			Add<QuestItemHightlight>(go, h => h.m_mat = new Material(Shader.Find("Standard")));
		});
		// Objects their loaders only place, show or hide.
		foreach (string path in new[] { "Prefabs/Effects/Cave World End Cube", "Prefabs/Effects/Electric Water Particles", "Prefabs/Audio/WorldEaterAudio",
			"Prefabs/Audio/Entity Music", "FX/Lander Landing", "Prefabs/TeleportMovePointer", "Prefabs/TobiiDebugObject", "Prefabs/UIMark" })
			Prefab(path, go => { });
		// The rift material is registered directly as a resource rather than built as a prefab,
		// and its name is set to match the last part of its load path.
		Host.RegisterResource("Materials/Rift Mesh", new Material(Shader.Find("Standard")) { name = "Rift Mesh" });
	}
}
