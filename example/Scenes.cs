// The scene list: one builder per scene name, as the game's build settings would have them.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	public static partial class Scenes
	{
		public static void RegisterAll()
		{
			Engine.RegisterScene("Company", Company);
			Engine.RegisterScene("Intro", Intro);
			MenuScene("MainMenu", MainMenu);
			MenuScene("MainMenu2", MainMenu2);
			Engine.RegisterScene("Credits", () => Overlay(Kit.Menu<CreditsController>("CreditsCanvas"), "Credits"));
			Engine.RegisterScene("ReleaseNotes", () => Overlay(Kit.Menu<ReleaseNotesController>("ReleaseNotesCanvas"), "Release Notes"));
			RegisterOptions();
			RegisterNewGame();
			RegisterGarage();
			RegisterEvents();
			RegisterRaces();
			RegisterTimeTrials();
			RegisterOnline();
		}

		/// <summary>A screen loaded over the main menu: its title and the Continue button that closes it.</summary>
		static void Overlay(MenuController menu, string titleKey)
		{
			Transform canvas = menu.transform.parent;
			Kit.Label("textTitle", canvas, titleKey);
			Kit.Put(menu, canvas, "buttonContinue:Continue");
		}

		public static void Company() => Kit.Wire(Kit.Menu<CompanyMenuController>());

		static void Intro() => Kit.Wire(Kit.Menu<IntroMenuController>());

		static void MainMenu()
		{
			Menu1Controller menu = Kit.Menu<Menu1Controller>();
			Kit.Put(menu, menu.transform.parent, "buttonSinglePlayer:Single Player", "buttonMultiplayer:Multiplayer");
			menu.buttonSinglePlayer.transform.position = new Vector3(-150, 0, 0);
			menu.buttonMultiplayer.transform.position = new Vector3(150, 0, 0);
			Kit.Wire(menu, menu.transform.parent);
		}

		static void MainMenu2()
		{
			Menu2Controller menu = Kit.Menu<Menu2Controller>();
			Transform canvas = menu.transform.parent;
			menu.mainCanvas = canvas.GetComponent<Canvas>();
			// In the order the menu slides them in (each slides back to its own position).
			Column(menu, canvas, 150, "buttonContinue:Continue", "buttonNewGame:New Game", "buttonQuickRace:Quick Race", "buttonOptions:Options", "buttonCredits:Credits", "buttonExitGame:Exit Game", "buttonReleaseNotes:Release Notes");
			Kit.Wire(menu, canvas);
		}

		/// <summary>The menu's buttons (Kit.Put specs) one under another from top down, 50 apart: arrow keys step through
		/// them in that order.</summary>
		static void Column(Component menu, Transform canvas, float top, params string[] specs)
		{
			Kit.Put(menu, canvas, specs);
			for (int i = 0; i < specs.Length; i++) canvas.Find(specs[i].Split(':')[0]).position = new Vector3(0, top - 50 * i, 0);
		}

		/// <summary>A menu scene: its builder, then the menu music that every menu holds.</summary>
		static void MenuScene(string name, System.Action build) => Engine.RegisterScene(name, () => { build(); MenuMusic(); });

		/// <summary>The menu music object that the menus share (it survives scene loads itself).</summary>
		public static void MenuMusic()
		{
			var music = new GameObject("MainMenuMusic", typeof(AudioSource)).AddComponent<MainMenuMusic>();
			music.audioSourceDistantPass = Kit.UI<AudioSource>("audioSourceDistantPass", music.transform);
		}
	}
}
