// Stand-in for the Unity engine's SceneManager, AsyncOperation, Input, Debug and Application, driven by Engine
// and by the host's typed commands.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		internal static readonly List<Scene> loaded = new List<Scene>();
		internal static Scene active;
		static readonly List<AsyncOperation> loading = new List<AsyncOperation>();

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;
		public static event Action<Scene, Scene> activeSceneChanged;

		public static int sceneCount => loaded.Count;
		public static Scene GetActiveScene() => active;
		public static Scene GetSceneAt(int index) => loaded[index];
		public static Scene GetSceneByName(string name) => loaded.FirstOrDefault(s => s.name == name);
		public static bool SetActiveScene(Scene scene)
		{
			if (!scene.isLoaded) return false;
			Scene old = active;
			active = scene;
			Engine.TargetScene = scene;
			activeSceneChanged?.Invoke(old, scene);
			return true;
		}

		public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
		public static void LoadScene(string sceneName, LoadSceneMode mode) => Engine.QueueSceneOp(() => Engine.LoadNow(sceneName, mode, out _));

		public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			var op = new AsyncOperation(() => Engine.LoadNow(sceneName, mode, out _));
			loading.Add(op);
			return op;
		}

		[Obsolete("Use SceneManager.UnloadSceneAsync.")]
		public static bool UnloadScene(string sceneName) => UnloadScene(GetSceneByName(sceneName));
		[Obsolete("Use SceneManager.UnloadSceneAsync.")]
		public static bool UnloadScene(Scene scene)
		{
			if (!scene.isLoaded) return false;
			Engine.UnloadNow(scene);
			return true;
		}

		internal static void MarkUnloaded(Scene s)
		{
			loaded.Remove(s);
			s.SetUnloaded();
			sceneUnloaded?.Invoke(s);
		}
		internal static void RaiseLoaded(Scene s, LoadSceneMode mode)
		{
			sceneLoaded?.Invoke(s, mode);
		}

		/// <summary>Async loads take 5 frames to reach 0.9, then finish when activation is allowed.</summary>
		internal static void Tick()
		{
			foreach (AsyncOperation op in loading.ToArray())
			{
				if (op.progress < 0.9f) op.progress = Mathf.Min(0.9f, op.progress + 0.18f);
				else if (op.allowSceneActivation)
				{
					loading.Remove(op);
					op.Finish();
				}
			}
		}
		internal static void Reset()
		{
			loaded.Clear(); loading.Clear(); active = default;
		}
	}
}

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		readonly Func<bool> action;
		internal AsyncOperation(Func<bool> action) { this.action = action; }
		public float progress { get; internal set; }
		public bool isDone { get; private set; }
		public bool allowSceneActivation { get; set; } = true;
		public event Action<AsyncOperation> completed;
		internal void Finish()
		{
			action();
			progress = 1f;
			isDone = true;
			completed?.Invoke(this);
		}
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> releaseAfterFrame = new HashSet<KeyCode>();

		/// <summary>Host: the key goes down for the next frame; with stayDown it stays held until Release.</summary>
		public static void Press(KeyCode key, bool stayDown = false)
		{
			if (!held.Contains(key)) down.Add(key);
			held.Add(key);
			if (!stayDown) releaseAfterFrame.Add(key);
		}
		/// <summary>Host: the key comes up.</summary>
		public static void Release(KeyCode key)
		{
			held.Remove(key);
		}
		internal static void EndFrame()
		{
			down.Clear();
			foreach (KeyCode k in releaseAfterFrame) held.Remove(k);
			releaseAfterFrame.Clear();
		}
		internal static void Reset() { held.Clear(); down.Clear(); releaseAfterFrame.Clear(); }

		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2,
		JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
		JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9
	}

	public static class Debug
	{
		/// <summary>
		/// Messages are passed to Engine.Print as text with a level prefix in this stub, unlike
		/// Unity, which sends them to the console and player log with their log type.
		/// </summary>
		public static void Log(object message) => Engine.Print("log: " + message);
		public static void LogWarning(object message) => Engine.Print("warning: " + message);
		public static void LogError(object message) => Engine.Print("error: " + message);
	}

	public static class Application
	{
		/// <summary>
		/// Only a flag is set in this stub, unlike Unity, which shuts down the running player.
		/// </summary>
		public static void Quit() => Engine.QuitRequested = true;
	}
}
