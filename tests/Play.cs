// Test helper: starts the host as `dotnet run --project example` does, with its own PlayerPrefs file, and collects
// what the game prints.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public class Play
	{
		public readonly List<string> Lines = new List<string>();
		public readonly Host Host = new Host();
		public readonly string PrefsPath;

		/// <summary>A fresh start; with prefsPath, a restart on that saved file.</summary>
		public Play(string prefsPath = null, bool start = true)
		{
			PrefsPath = prefsPath ?? Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".json");
			Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", PrefsPath);
			PlayerPrefs.Reload();
			Engine.Output = Lines.Add;
			if (start) Host.Start();
		}

		/// <summary>Runs the commands and returns what they printed, one line each.</summary>
		public string Run(params string[] commands)
		{
			int from = Lines.Count;
			foreach (string c in commands) Host.Execute(c);
			return string.Join("\n", Lines.Skip(from));
		}

		/// <summary>The `show` listing's text of the object at that path (ending), or null.</summary>
		public string Text(string path)
		{
			string line = Run("show").Split('\n').FirstOrDefault(l => l.Contains(path + ": ") && (l.StartsWith(path + ": ") || l.Contains("/" + path + ": ")));
			return line?.Substring(line.IndexOf(path + ": ") + path.Length + 2);
		}

		/// <summary>Boots to the main menu (Company, Intro, MainMenu2 and its slide-in).</summary>
		public Play ToMainMenu()
		{
			Run("wait 12");
			return this;
		}

		/// <summary>Boots, lets the test set the profile up, then loads the scene and waits.</summary>
		public static Play At(string scene, Action<PlayerData> setup = null, float wait = 1)
		{
			var play = new Play();
			setup?.Invoke(Profile);
			play.Run("load " + scene, "wait " + wait.ToString(System.Globalization.CultureInfo.InvariantCulture));
			return play;
		}

		public static PlayerData Profile => UnitySingleton<PlayerDataManager>.instance.playerData;
	}
}
