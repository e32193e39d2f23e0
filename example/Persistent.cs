// The objects that live through every scene, built once at start as the game's first scene would: the configuration
// (from Configuration.json, with blank sprites and placeholder car models), the profile, the EventSystem, the loading
// screens, the network and Steam objects and the sound manager's clips.
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Example
{
	/// <summary>
	/// Each call to Build adds every clip again and creates new objects. Host runs it only inside
	/// the first Company registration.
	/// </summary>
	public static class Persistent
	{
		/// <summary>Every sound name the scripts play, and the groups they load music and passes from.</summary>
		static readonly string[] Sounds =
		{
			"AvatarChange", "FinalLap", "Finish", "FinishCheer", "NewLap", "RaceBadResult", "RaceOne", "RaceStart", "RaceThree",
			"RaceTwo", "buyCar", "cash_sfx", "chime", "cup_cling", "ehem", "garage_tune", "garage_use", "glitzer_popup",
			"intro_play_native", "logo_engine", "menu_cancel_back", "menu_highlight", "menu_negative_inactive_locked",
			"menu_select", "menu_selection", "race_button", "whistle", "whoosh"
		};
		/// <summary>
		/// Group clips are created with 60f, where single sounds use 1f.
		/// </summary>
		static readonly (string group, string[] clips)[] Groups =
		{
			("MainMenu", new[] { "menu_theme_1", "menu_theme_2", "menu_theme_3" }),
			("Race", new[] { "race_theme_1", "race_theme_2", "race_theme_3" }),
			("DistantPass", new[] { "distant_pass_1", "distant_pass_2" }),
			("Announcer", new[] { "announcer_1", "announcer_2", "announcer_3" }),
		};

		/// <summary>
		/// Resolves against the application's base directory, not the working directory, so the
		/// resource folder travels with the executable.
		/// </summary>
		public static string Resource(string name) => Path.Combine(AppContext.BaseDirectory, "Resources", name);

		public static void Build()
		{
			// The clips are registered before any scene object exists that could play them.
			foreach (string s in Sounds) SoundManager.AddClip(new AudioClip(s, 1f));
			foreach (var g in Groups)
				foreach (string c in g.clips) SoundManager.AddToGroup(g.group, new AudioClip(c, 60f));

			var configuration = new GameObject("ConfigurationController").AddComponent<ConfigurationController>();
			// FromJsonOverwrite replaces only the fields present in the JSON, and the others keep
			// their values. A missing file makes ReadAllText throw out of Host.Start, since it is
			// not a HostError.
			JsonUtility.FromJsonOverwrite(File.ReadAllText(Resource("Configuration.json")), configuration);
			// Placeholders runs after the JSON load because it walks the lists the JSON filled,
			// one blank asset per entry.
			Placeholders(configuration);

			new GameObject("PlayerDataManager").AddComponent<PlayerDataManager>();
			// FindAny reaches the kept objects through this EventSystem's scene.
			Keep(new GameObject("EventSystem", typeof(EventSystem)));

			var circle = new GameObject("TransitionCircle").AddComponent<TransitionCircle>();
			// The circle's two renderers sit on child objects of its own.
			circle.innerCircleRend = Kit.UI("innerCircle", circle.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>();
			circle.outerCircleRend = Kit.UI("outerCircle", circle.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>();

			// With a null parent, Preload and PreloadFade are root objects. Their parts are
			// children of their background CanvasGroups.
			Preload preload = Kit.UI<Preload>("Preload", null);
			preload.background = Kit.UI<CanvasGroup>("background", preload.transform);
			preload.textLoading = Kit.Label("textLoading", preload.background.transform, "Loading");
			preload.cogInternal = Kit.UI("cogInternal", preload.background.transform).transform;
			PreloadFade fade = Kit.UI<PreloadFade>("PreloadFade", null);
			fade.background = Kit.UI<CanvasGroup>("background", fade.transform);

			Keep(new GameObject("MultiplayerConnector", typeof(MultiplayerConnector)));
			Keep(new GameObject("SteamManager", typeof(SteamManager)));
		}

		static void Keep(GameObject go) => UnityEngine.Object.DontDestroyOnLoad(go);

		/// <summary>Blank sprites for every picture the configuration names, and a plain model per car.</summary>
		static void Placeholders(ConfigurationController c)
		{
			Transform holder = new GameObject("Car Models").transform;
			// The holder is inactive, so every model under it is inactive in the hierarchy. Being
			// kept means the models survive scene loads.
			holder.gameObject.SetActive(false);
			Keep(holder.gameObject);
			foreach (var car in c.carsConfiguration)
			{
				car.prefab = Model("Car " + car.id, holder);
				// Each car gets two models: a menu model from Model and a race model from
				// RaceCar.Model.
				car.ingamePrefab = RaceCar.Model(car, holder);
			}
			// Each avatar part gets two sprites.
			foreach (var a in c.avatarHelmetsConfiguration) Sprites(a, "Helmet");
			foreach (var a in c.avatarGogglesConfiguration) Sprites(a, "Goggle");
			foreach (var a in c.avatarMoustachesConfiguration) Sprites(a, "Moustache");
			foreach (var a in c.avatarFacesConfiguration) Sprites(a, "Face");
			// Sprite names follow the entry's key: the flag for flags, the id elsewhere.
			foreach (var f in c.flagsConfiguration) f.sprite = Kit.Blank("Flag " + f.flag);
			foreach (var r in c.racesConfiguration) r.trackImage = Kit.Blank("Track " + r.id);
			foreach (var e in c.eventsConfiguration) e.posterImage = Kit.Blank("Poster " + e.id);
			foreach (var t in c.timeTrialsConfiguration) t.posterImage = Kit.Blank("TimeTrial Poster " + t.id);
			foreach (var o in c.onlineEventsConfiguration) o.posterImage = Kit.Blank("Online Poster " + o.id);
		}

		static void Sprites(ConfigurationController.AvatarConfiguration a, string kind)
		{
			// For kind "Helmet" and id 3, this makes "Helmet 3" and "Helmet Shadow 3".
			a.sprite = Kit.Blank(kind + " " + a.id);
			a.shadowSprite = Kit.Blank(kind + " Shadow " + a.id);
		}

		/// <summary>A placeholder car model: a body that takes the car's colour.</summary>
		public static GameObject Model(string name, Transform parent)
		{
			var go = new GameObject(name, typeof(MeshRenderer));
			// Passing false to SetParent keeps the model's local transform unchanged under the
			// holder.
			go.transform.SetParent(parent, false);
			return go;
		}
	}
}
