// Stand-in for the Unity engine's built-in components and settings that the scripts touch: Camera, audio,
// Rigidbody and colliders, renderers and materials, sprites, Screen, QualitySettings and Cursor.
using System;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 5f;
		public bool orthographic { get; set; }
		public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
	}

	/// <summary>An audio clip: a name and a length in seconds (the host makes placeholders).</summary>
	public class AudioClip : Object
	{
		public float length { get; set; } = 1f;
		public AudioClip() { }
		public AudioClip(string name, float length = 1f) { this.name = name; this.length = length; }
	}

	/// <summary>Plays a clip by printing `sound: NAME`; it counts as playing for the clip's length (or while looping).</summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public float dopplerLevel { get; set; } = 1f;
		public float spread { get; set; }
		public float panStereo { get; set; }
		public float reverbZoneMix { get; set; } = 1f;
		public AudioRolloffMode rolloffMode { get; set; }
		float playingUntil = -1;
		public bool isPlaying => playingUntil >= 0 && (loop || Time.unscaledTime < playingUntil);

		void OnEnable() { if (playOnAwake && clip != null) Play(); }
		void OnDisable() => playingUntil = -1;

		public void Play()
		{
			if (clip == null) return;
			playingUntil = Time.unscaledTime + clip.length;
			if (!starting.Contains(this)) starting.Add(this);
		}

		/// <summary>Clips started this frame are heard at its end, as the mixer would: unless muted or stopped meanwhile.</summary>
		static readonly System.Collections.Generic.List<AudioSource> starting = new System.Collections.Generic.List<AudioSource>();
		static AudioSource() { Engine.EndOfFrame += Heard; Engine.OnReset += starting.Clear; }
		static void Heard()
		{
			AudioSource[] started = starting.ToArray();
			starting.Clear();
			foreach (AudioSource s in started)
				if (s != null && s.clip != null && !s.mute && s.isActiveAndEnabled && s.isPlaying) Engine.Print("sound: " + s.clip.name);
		}
		public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f)
		{
			if (oneShot != null && !mute && isActiveAndEnabled) Engine.Print("sound: " + oneShot.name);
		}
		public void Stop() => playingUntil = -1;
	}

	public enum AudioRolloffMode { Logarithmic, Linear, Custom }

	public class AudioListener : Behaviour { }

	public enum RigidbodyConstraints { None = 0, FreezeAll = 126 }

	/// <summary>Falls under gravity when not kinematic; moved in FixedUpdate.</summary>
	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public RigidbodyConstraints constraints { get; set; }

		void FixedUpdate()
		{
			if (isKinematic || constraints == RigidbodyConstraints.FreezeAll) return;
			if (useGravity) velocity += Physics.gravity * Time.fixedDeltaTime;
			transform.position += velocity * Time.fixedDeltaTime;
		}
	}

	public static class Physics
	{
		public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
	}

	public class Collider : Component { }
	public class BoxCollider : Collider { }

	/// <summary>What OnCollisionEnter receives; the host or a test makes one when something hits an object.</summary>
	public class Collision
	{
		public Collider collider { get; set; }
		public Collision() { }
		public Collision(Collider collider) { this.collider = collider; }
	}

	public class Material : Object
	{
		public Color color { get; set; } = Color.white;
		public Material() { }
		public Material(Material source) { name = source.name; color = source.color; floats = new System.Collections.Generic.Dictionary<string, float>(source.floats); }
		readonly System.Collections.Generic.Dictionary<string, float> floats = new System.Collections.Generic.Dictionary<string, float>();
		public void SetFloat(string property, float value) => floats[property] = value;
		public float GetFloat(string property) => floats.TryGetValue(property, out float v) ? v : 0f;
	}

	public class Renderer : Component
	{
		Material _material;
		public Material sharedMaterial { get; set; } = new Material { name = "Default" };
		/// <summary>As in Unity, reading material gives this renderer its own copy of the shared one.</summary>
		public Material material
		{
			get { if (_material == null) { _material = new Material(sharedMaterial); sharedMaterial = _material; } return _material; }
			set { _material = value; sharedMaterial = value; }
		}
		internal protected override void OnCloned() => _material = null;
	}
	public class MeshRenderer : Renderer { }
	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
	}
	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	/// <summary>A blank placeholder image with a name.</summary>
	public class Sprite : Object
	{
		public Texture2D texture { get; set; }
		public Sprite() { }
		public Sprite(string name) { this.name = name; texture = new Texture2D(1, 1); }
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
		public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static bool fullScreen { get; set; } = true;
		public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
		static Screen() { Engine.OnReset += () => SetResolution(1920, 1080, true); }
		public static void SetResolution(int w, int h, bool full)
		{
			width = w; height = h; fullScreen = full;
		}
	}

	public static class QualitySettings
	{
		static int level = 3;
		static QualitySettings() { Engine.OnReset += () => level = 3; }
		public static string[] names { get; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
		public static int GetQualityLevel() => level;
		public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = Mathf.Clamp(index, 0, names.Length - 1);
	}

	public struct LayerMask
	{
		static readonly System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
		/// <summary>A layer's number by name; a name not yet seen gets the next free layer, as if the project defined it.</summary>
		public static int NameToLayer(string layerName)
		{
			if (!names.Contains(layerName)) names.Add(layerName);
			return names.IndexOf(layerName);
		}
	}

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
	}
}
