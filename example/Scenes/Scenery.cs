// The race scene's scenery and sound: the race music and the ambience areas' looping sounds, the turning windmill,
// fan and cogwheels, a rock jumping between two points with a camera following it, a billboard facing the main
// camera, a crate that falls when hit, a cone that sounds when hit, the crowd's cheer and the finish logger.
using UnityEngine;

namespace Example
{
	public static partial class Scenes
	{
		public static void RaceScenery(Transform root)
		{
			if (!Object.FindObjectOfType<MainRaceMusic>()) new GameObject("MainRaceMusic", typeof(AudioSource), typeof(MainRaceMusic));
			if (!Object.FindObjectOfType<AmbienceArea>()) new GameObject("AmbienceArea Start", typeof(AmbienceArea));
			foreach (AmbienceArea area in Object.FindObjectsOfType<AmbienceArea>())
			{
				AudioSource source = area.GetComponent<AudioSource>();
				if (source.clip != null) continue;
				source.clip = new AudioClip("ambience " + area.name.Replace("AmbienceArea", "").Trim().ToLowerInvariant(), 30f);
				source.loop = source.playOnAwake = true;
			}

			Scenery<windMillRotate>("Windmill", root, new Vector3(-60, 12, 40));
			Scenery<fanRotate>("Fan", root, new Vector3(30, 3, -50));
			Scenery<simpleRotate>("Cogwheel", root, new Vector3(50, 2, 20));
			Scenery<simpleRotateOpposite>("CogwheelOpposite", root, new Vector3(50, 2, 23));

			// The rock glides up to pointB and back; the camera keeps behind and above it.
			Jump rock = Scenery<Jump>("JumpingRock", root, new Vector3(-20, 0, -30));
			rock.pointB = Scenery<Transform>("pointB", root, new Vector3(-20, 6, -30));
			SmoothFollow follow = Scenery<SmoothFollow>("RockCamera", root, new Vector3(-20, 10, -45));
			follow.gameObject.AddComponent<Camera>();
			follow.target = rock.transform;

			Scenery<LookAtCamera>("Billboard", root, new Vector3(0, 8, 0)).gameObject.AddComponent<SpriteRenderer>().sprite = Kit.Blank("Billboard");

			ObjectFall crate = Scenery<ObjectFall>("Crate", root, new Vector3(15, 1, 35));
			crate.gameObject.AddComponent<BoxCollider>();
			crate.GetComponent<Rigidbody>().isKinematic = true;

			Collidable cone = Scenery<Collidable>("Cone", root, new Vector3(12, 0, 38));
			cone.gameObject.AddComponent<BoxCollider>();
			cone.gameObject.AddComponent<AudioSource>();
			cone.collisionFx = Scenery<Transform>("collisionFx", cone.transform, Vector3.zero).gameObject;
			cone.sfx = Clip("cone_hit");

			Scenery<PlaySound>("Crowd", root, new Vector3(0, 2, 60)).sfx = Clip("crowd_cheer");

			// It looks for the player's car when it starts: online that car only comes later, from the network.
			if (UnitySingleton<PlayerDataManager>.instance.playerData.raceType != PlayerData.RaceType.ONLINE)
				Scenery<FinishRaceEventGlobal>("FinishRaceEvent", root, Vector3.zero);
		}

		static T Scenery<T>(string name, Transform parent, Vector3 position) where T : Component
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent, false);
			go.transform.localPosition = position;
			return go.GetComponent<T>() ?? go.AddComponent<T>();
		}

		/// <summary>A sound the scene's objects play by name.</summary>
		static string Clip(string name)
		{
			SoundManager.AddClip(new AudioClip(name));
			return name;
		}
	}
}
