// Replacement of I2 Localization: the current language and the terms' translations, read from the game's terms file (Resources "I2Languages", JSON).
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace I2.Loc {
	public static class LocalizationManager {
		static string currentLanguage = "English";
		static List<string> languages;
		static Dictionary<string, string[]> terms;

		public static string CurrentLanguage {
			get { return currentLanguage; }
			set {
				Load();
				if (!languages.Contains(value)) {
					Debug.LogWarning("I2 Localization: language '" + value + "' is not in the terms file.");
					return;
				}
				currentLanguage = value;
				foreach (Localize localize in Object.FindObjectsOfType<Localize>()) localize.OnLocalize();
			}
		}

		// The term's text in the current language; an empty string when the term or its translation is missing.
		public static string GetTermTranslation(string Term) {
			Load();
			string[] texts;
			int index = languages.IndexOf(currentLanguage);
			if (Term == null || index < 0 || !terms.TryGetValue(Term, out texts) || index >= texts.Length) return string.Empty;
			return texts[index] ?? string.Empty;
		}

		static TextAsset loaded;

		// Reads the terms file, again only when another one is in its place (a new play session's).
		static void Load() {
			TextAsset asset = Resources.Load("I2Languages") as TextAsset;
			if (terms != null && ReferenceEquals(asset, loaded)) return;
			loaded = asset;
			languages = new List<string>();
			terms = new Dictionary<string, string[]>();
			if (asset == null) {
				Debug.LogWarning("I2 Localization: the terms file I2Languages was not found.");
				return;
			}
			using (JsonDocument doc = JsonDocument.Parse(asset.text)) {
				foreach (JsonElement language in doc.RootElement.GetProperty("languages").EnumerateArray()) languages.Add(language.GetString());
				foreach (JsonProperty term in doc.RootElement.GetProperty("terms").EnumerateObject()) {
					List<string> texts = new List<string>();
					foreach (JsonElement text in term.Value.EnumerateArray()) texts.Add(text.GetString());
					terms[term.Name] = texts.ToArray();
				}
			}
		}
	}
}
