// Stand-in for the SmartLocalization library's language manager: flat key→text JSON files per language code,
// read from the output's Resources/Localization folder; starts in English.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace SmartLocalization
{
	public class LanguageManager
	{
		public const string DefaultLanguage = "en";

		static LanguageManager instance;

		static LanguageManager()
		{
			Engine.OnReset += () => instance = null;
		}

		public static LanguageManager Instance => instance ?? (instance = new LanguageManager());

		/// <summary>Each language file is read once; the files do not change while the game runs.</summary>
		static readonly Dictionary<string, Dictionary<string, string>> loaded = new Dictionary<string, Dictionary<string, string>>();

		Dictionary<string, string> texts = new Dictionary<string, string>();

		LanguageManager()
		{
			ChangeLanguage(DefaultLanguage);
		}

		static string LanguageFilePath(string languageCode) =>
			Path.Combine(AppContext.BaseDirectory, "Resources", "Localization", languageCode + ".json");

		/// <summary>A language with no file keeps the current one and logs an error.</summary>
		public void ChangeLanguage(string languageCode)
		{
			if (!loaded.TryGetValue(languageCode ?? string.Empty, out Dictionary<string, string> found))
			{
				string path = languageCode == null ? null : LanguageFilePath(languageCode);
				if (path == null || !File.Exists(path))
				{
					Debug.LogError("Localization: no language file for '" + languageCode + "'");
					return;
				}
				found = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
				loaded[languageCode] = found;
			}
			texts = found;
		}

		/// <summary>A key with no text gives the key itself, so missing text shows on screen.</summary>
		public string GetTextValue(string key)
		{
			if (key != null && texts.TryGetValue(key, out string text)) return text;
			return key;
		}
	}
}
