// Stand-in for the Unity engine's built-in components and settings that the scripts touch: Camera, audio,
// Rigidbody and colliders, renderers and materials, sprites, Screen, QualitySettings and Cursor.
using System;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public float orthographicSize { get; set; } = 5f;
		public bool orthographic { get; set; }
		public float depth { get; set; }
		public Color backgroundColor { get; set; }
		public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
		public Vector3 WorldToScreenPoint(Vector3 p) => p;
		public Vector3 ScreenToWorldPoint(Vector3 p) => p;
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
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; }
		public float spatialBlend { get; set; }
		public float time { get; set; }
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
			if (!mute && isActiveAndEnabled) Engine.Print("sound: " + clip.name);
		}
		public void PlayDelayed(float delay) => Play();
		public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f)
		{
			if (oneShot != null && !mute && isActiveAndEnabled) Engine.Print("sound: " + oneShot.name);
		}
		public void Stop() => playingUntil = -1;
		public void Pause() => playingUntil = -1;
		public void UnPause() => Play();
	}

	public enum AudioRolloffMode { Logarithmic, Linear, Custom }

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}

	public enum RigidbodyConstraints { None = 0, FreezeAll = 126 }
	public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

	/// <summary>Falls under gravity when not kinematic; moved in FixedUpdate.</summary>
	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public RigidbodyConstraints constraints { get; set; }
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) =>
			velocity += mode == ForceMode.Impulse || mode == ForceMode.VelocityChange ? force / (mode == ForceMode.Impulse ? mass : 1) : force * Time.fixedDeltaTime / mass;
		public void AddTorque(Vector3 torque) { }
		public void MovePosition(Vector3 p) => transform.position = p;
		public void MoveRotation(Quaternion r) => transform.rotation = r;
		public void Sleep() => velocity = Vector3.zero;
		public void WakeUp() { }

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

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
	}
	public class BoxCollider : Collider { }
	public class SphereCollider : Collider { }
	public class MeshCollider : Collider { }

	/// <summary>What OnCollisionEnter receives; the host or a test makes one when something hits an object.</summary>
	public class Collision
	{
		public Collider collider { get; set; }
		public Vector3 relativeVelocity { get; set; }
		public GameObject gameObject => collider != null ? collider.gameObject : null;
		public Transform transform => gameObject != null ? gameObject.transform : null;
		public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
		public Collision() { }
		public Collision(Collider collider) { this.collider = collider; }
	}

	public class Material : Object
	{
		public Color color { get; set; } = Color.white;
		public Material() { }
		public Material(Material source) { name = source.name; color = source.color; floats = new System.Collections.Generic.Dictionary<string, float>(source.floats); }
		public void SetColor(string property, Color value) => color = value;
		public Color GetColor(string property) => color;
		readonly System.Collections.Generic.Dictionary<string, float> floats = new System.Collections.Generic.Dictionary<string, float>();
		public void SetFloat(string property, float value) => floats[property] = value;
		public float GetFloat(string property) => floats.TryGetValue(property, out float v) ? v : 0f;
	}

	public class Renderer : Component
	{
		Material _material;
		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get; set; } = new Material { name = "Default" };
		/// <summary>As in Unity, reading material gives this renderer its own copy of the shared one.</summary>
		public Material material
		{
			get { if (_material == null) { _material = new Material(sharedMaterial); sharedMaterial = _material; } return _material; }
			set { _material = value; sharedMaterial = value; }
		}
		public Material[] materials { get => new[] { material }; set => material = value.FirstOrDefault(); }
		internal protected override void OnCloned() => _material = null;
	}
	public class MeshRenderer : Renderer { }
	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}
	public class SkinnedMeshRenderer : Renderer { }
	public class MeshFilter : Component { }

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
		public Rect rect => texture == null ? new Rect(0, 0, 1, 1) : new Rect(0, 0, texture.width, texture.height);
		public Sprite() { }
		public Sprite(string name) { this.name = name; texture = new Texture2D(1, 1); }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
	}

	public class Animator : Behaviour
	{
		public float speed { get; set; } = 1f;
		public void SetTrigger(string name) { }
		public void SetBool(string name, bool value) { }
		public void SetFloat(string name, float value) { }
		public void SetInteger(string name, int value) { }
		public void Play(string stateName) { }
	}

	public class Light : Behaviour
	{
		public float intensity { get; set; } = 1f;
		public Color color { get; set; } = Color.white;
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

	public enum CursorLockMode { None, Locked, Confined }
	public static class Cursor
	{
		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; }
	}
}
