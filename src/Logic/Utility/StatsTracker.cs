using UnityEngine;


/// <summary>
/// Just a class for saving little things I track throught the game.
/// Easier to cal from everywere that way.
/// 
/// now used for the end score
/// </summary>
public static class StatsTracker  {

	public static bool riftUsed = false;											//rift room used
	public static bool doorRewired = false;											//library door rewire - we surpress the doors reaction so that it continues to be straight spline path lock
	public static bool riftInLibraryUsed = false;									// same as above
	public static bool floorDryed = false;											//if player solved the fluid puzzle in the elv
	public static bool riftInLabUsed = false;									// same as above
	public static bool freePegLeg = false;											// changes wether spline movement is parkour or static below the trash can 
	public static bool fanRemoved = false;											// changes the way the gravity gun puzzle plays out
	public static bool riftInShaftUsed = false;										// same as above
	public static bool generatorFixed = false;										// scene change to water scene
	public static bool cargoAreaEntered = false;									// same as to this
	public static float treadmillMeters = 0.0f;										// tracks how far the player traveled during the runner section
	public static float timeSpentInEntity = 0.0f;									//my end score
	public static int hoops = 0;													//my end score
	public static int totalPlayTime = 0;											//my end score
	public static int blueButtonPressedCounter = 0;									// the security door scene has a timout
	public static bool sexMale = false;									// my end score - male security door scene
	public static bool sexFemale = false;										// my end score - female security door scene
	public static bool doorSelfTest = false;										//if player tried a self-test
	public static bool floorIsLava = false;											//if player died on the lava floor
	public static bool makingImpact = false;										// my end score - if the player crashed the door
	public static bool dieGravityGun = false;										//died by charge impact
	public static bool dieElevator = false;											//died elevator physics
	public static bool dieFloor = false;											//died by floor sink
	public static bool dieSea = false;												//died in the sea
	public static bool dieOutside = false;											//died from space vacuum
	public static bool dieReactor = false;											//died in reactor
	public static bool dieCave = false;												//died in reactor cave
	public static bool theEnd = false;												//player reached the ending
	public static bool imAfraidDave = false;										//all 3 allow for my personal end score
	public static bool wereInHurry = false;											//same as last
	public static int riesaPoints;													//the ending also tracks wether the player voted for the hurrying or consideration options
	//audio file tracking



	public static bool keycard_doc = false;
	public static bool keycard_leader = false;
	public static bool keycard_physican = false;
	public static bool keycard_researcher = false;
	public static bool keycard_technican = false;

	public static bool magazine_Magazine_TimeAndSpace = false;
	public static bool magazine_PROP_magazine_freetime_partyspace = false;
	public static bool magazine_PROP_magazine_games = false;
	public static bool magazine_PROP_magazine_journal_of_melittology = false;
	public static bool magazine_TimeAndSpace_Wallstreet = false;
	public static bool magazine_PROP_bertil_comic = false;
	public static bool magazine_TimeAndSpace_UNSA = false;
	public static bool magazine_TimeAndSpace_HomeComputers = false;

	public static bool med_amanda;
	public static bool med_cat;
	public static bool med_ion;
	public static bool med_karen;
	public static bool med_philip;
	public static bool med_vasili;


	public static bool key_red;
	public static bool key_green;
	public static bool key_blue;

	public static bool bonzai_burnt;

	public static bool audio_tape_dark_1;
	public static bool audio_tape_dark_2;
	public static bool audio_tape_dark_3;
	public static bool audio_tape_dark_4;
	public static bool audio_tape_dark_5;
	public static bool audio_tape_dark_6;
	public static bool audio_tape_dark_7;
	public static bool audio_tape_dark_8;
	public static bool audio_tape_dark_9;
	public static bool audio_tape_dark_10;
	public static bool audio_tape_dark_11;
	public static bool audio_tape_dark_12;
	public static bool audio_tape_dark_13;

	public static bool audio_tape_light_1;
	public static bool audio_tape_light_2;
	public static bool audio_tape_light_3;
	public static bool audio_tape_light_4;
	public static bool audio_tape_light_5;
	public static bool audio_tape_light_6;
	public static bool audio_tape_light_7;
	public static bool audio_tape_light_8;
	public static bool audio_tape_light_9;
	public static bool audio_tape_light_10;
	public static bool audio_tape_light_11;
	public static bool audio_tape_light_12;
	public static bool audio_tape_light_13;
	public static bool bertil;

	public static bool bertil_astronaut;
	public static bool bertil_burglar;
	public static bool bertil_dracula;
	public static bool bertil_office;
	public static bool bertil_pirate;
	public static bool bertil_soilder;
	public static bool bertil_superhero;
	public static bool bertil_wizard;
	public static bool bertil_worker;
	public static uint bertil_progress;



	public static void ResetAll() {
		riftUsed = false;											//rift room used
		doorRewired = false;											//library door rewire - we surpress the doors reaction so that it continues to be straight spline path lock
		riftInLibraryUsed = false;									// same as above
		floorDryed = false;											//if player solved the fluid puzzle in the elv
		riftInLabUsed = false;                                    // same as above
		freePegLeg = false;                                        // changes wether spline movement is parkour or static below the trash can 
		fanRemoved = false;                                        // changes the way the gravity gun puzzle plays out
		riftInShaftUsed = false;                                   // same as above
		generatorFixed = false;                                    // scene change to water scene
		cargoAreaEntered = false;                                  // same as to this
		treadmillMeters = 0.0f;                                        // tracks how far the player traveled during the runner section
		timeSpentInEntity = 0.0f;                                  //my end score
		hoops = 0;                                                 //my end score
		totalPlayTime = 0;                                         //my end score
		blueButtonPressedCounter = 0;                              // the security door scene has a timout
		sexMale = false;                                   // my end score - male security door scene
		sexFemale = false;                                         // my end score - female security door scene
		doorSelfTest = false;                                      //if player tried a self-test
		floorIsLava = false;                                       //if player died on the lava floor
		makingImpact = false;                                      // my end score - if the player crashed the door
		dieGravityGun = false;                                     //died by charge impact
		dieElevator = false;                                       //died elevator physics
		dieFloor = false;                                          //died by floor sink
		dieSea = false;                                            //died in the sea
		dieOutside = false;                                        //died from space vacuum
		dieReactor = false;                                        //died in reactor
		dieCave = false;                                           //died in reactor cave
		theEnd = false;                                            //player reached the ending
		imAfraidDave = false;                                      //all 3 allow for my personal end score
		wereInHurry = false;                                       //same as last
		riesaPoints = 0;                                           //the ending also tracks wether the player voted for the hurrying or consideration options
		keycard_doc = false;
		keycard_leader = false;
		keycard_physican = false;
		keycard_researcher = false;
		keycard_technican = false;
		magazine_Magazine_TimeAndSpace = false;
		magazine_PROP_magazine_freetime_partyspace = false;
		magazine_PROP_magazine_games = false;
		magazine_PROP_magazine_journal_of_melittology = false;
		magazine_TimeAndSpace_Wallstreet = false;
		magazine_PROP_bertil_comic = false;
		magazine_TimeAndSpace_UNSA = false;
		magazine_TimeAndSpace_HomeComputers = false;
		med_amanda = false;
		med_cat = false;
		med_ion = false;
		med_karen = false;
		med_philip = false;
		med_vasili = false;
		bonzai_burnt = false;
		audio_tape_dark_1 = false;
		audio_tape_dark_2 = false;
		audio_tape_dark_3 = false;
		audio_tape_dark_4 = false;
		audio_tape_dark_5 = false;
		audio_tape_dark_6 = false;
		audio_tape_dark_7 = false;
		audio_tape_dark_8 = false;
		audio_tape_dark_9 = false;
		audio_tape_dark_10 = false;
		audio_tape_dark_11 = false;
		audio_tape_dark_12 = false;
		audio_tape_dark_13 = false;
		audio_tape_light_1 = false;
		audio_tape_light_2 = false;
		audio_tape_light_3 = false;
		audio_tape_light_4 = false;
		audio_tape_light_5 = false;
		audio_tape_light_6 = false;
		audio_tape_light_7 = false;
		audio_tape_light_8 = false;
		audio_tape_light_9 = false;
		audio_tape_light_10 = false;
		audio_tape_light_11 = false;
		audio_tape_light_12 = false;
		audio_tape_light_13 = false;
		bertil = false;
		bertil_astronaut = false;
		bertil_burglar = false;
		bertil_dracula = false;
		bertil_office = false;
		bertil_pirate = false;
		bertil_soilder = false;
		bertil_superhero = false;
		bertil_wizard = false;
		bertil_worker = false;
		bertil_progress = 0;
		key_blue = false;
		key_green = false;
		key_red = false;
	}


}
