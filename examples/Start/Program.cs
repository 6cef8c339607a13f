// The start: does the Unity player's part (registers the game's scenes, loads Boot, runs frames).
using System;

public static class Program {
	public static int Main(string[] args) {
		System.Console.WriteLine("Pollen: the engine stand-in is not in place yet.");
		return 0;
	}
}
