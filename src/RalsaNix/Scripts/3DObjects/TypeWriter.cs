/*
 * Watches typewriter key presses for hidden words. Each Word counts how many of its letters were
 * typed in a row, and the enter key plays the sound of every fully typed word. Start wires every
 * button to send ButtonPress here, passing the pressed component, whose name suffix is the key.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TypeWriter : MonoBehaviour {

	public GeneralInteraction[] buttons;

	List<Word> words = new List<Word>();

	void Start()
	{
		words.Add(new Word("pluto", "the_room_psych_test_jingle"));
		words.Add(new Word("sloth", "basketball_crowd_cheer"));
		words.Add(new Word("slothisbest", "basketball_crowd_cheer"));
		words.Add(new Word("zed", "weather_station_machinery", 1.5f));
		words.Add(new Word("qux", "basketball_beep"));
		words.Add(new Word("jester", "arcade_start_jingle", 2.0f));

		words.Add(new Word("vilhelm", "death", 2.0f));
		words.Add(new Word("death", "death", 2.0f));
		words.Add(new Word("die", "death", 2.0f));

		// Every button is reconfigured to message this object once its interaction reaches its
		// maximum, and any trigger messages set in the inspector are replaced.
		for (int i = 0; i < buttons.Length; i++)
		{
			NaturalInteraction.TriggerMessage m = new NaturalInteraction.TriggerMessage();
			m.go = gameObject;
			m.message = "ButtonPress";
			m.passComponent = true;
			buttons[i].triggerMessages = new NaturalInteraction.TriggerMessage[] { m };
			buttons[i].trigger = NaturalInteraction.Trigger.Maximum;
		}
	}

	void ButtonPress(Component source)
	{
		if (source.name.StartsWith("type_writer_bar_button_"))
		{
			// The key is the text after the prefix: "type_writer_bar_button_enter" gives "enter"
			// and "type_writer_bar_button_p" gives "p".
			string c = source.name.Substring("type_writer_bar_button_".Length, source.name.Length - "type_writer_bar_button_".Length);
			foreach (Word w in words)
			{
				if (c == "enter")
				{
					if (w.Mathces())
					{
						StartCoroutine(PlaySound(w.sound, 0.1f * w.volume));
						w.Reset();
					}
				}
				else w.Char(c);
			}
		}
		Sound.PlaySound("typewriter_press", transform.position);
	}

	IEnumerator PlaySound(string sound, float v)
	{
		// Waits half a second before the sound, then stops it after its clip length.
		yield return new WaitForSeconds(0.5f);
		Sound.SoundRef s = Sound.PlaySound(sound, transform.position, v);
		yield return new WaitForSeconds(s.GetClipLength());
		s.Stop();
	}

	class Word
	{
		string s;
		int index;
		public string sound;
		public float volume;

		public Word (string s, string sound, float volume = 1.0f)
		{
			this.s = s.ToLower();
			this.sound = sound;
			this.volume = volume;
		}

		public void Char(string c)
		{
			// A matching single character advances by one. Anything else, including
			// multi-character keys or a key past the word's end, resets progress to zero.
			if (index < s.Length && c.Length == 1 && s[index].CompareTo(c.ToLower()[0]) == 0)
				index++;
			else
				index = 0;
		}

		public bool Mathces()
		{
			return index == s.Length;
		}

		public void Reset()
		{
			index = 0;
		}
	}
}
