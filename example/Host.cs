// The host's command loop: typed commands become key presses, clicks, waits and scene loads on the stand-in engine.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// Each typed line becomes engine input, UI events or scene changes, and most commands then
	/// step the engine so their effects show. Bad arguments raise HostError, which is printed
	/// instead of ending the command loop.
	/// </summary>
	public class Host
	{
		/// <summary>
		/// Program's read loop checks this flag before reading each line, so it stops once the
		/// engine records a quit request.
		/// </summary>
		public bool Finished => Engine.QuitRequested;

		/// <summary>Loads the first scene, Company, with the persistent objects in it (so they start after its Awake has
		/// applied the saved language), then registers the other scenes.</summary>
		public void Start()
		{
			Engine.Reset();
			// Only this first registration of Company runs Persistent.Build. RegisterAll registers
			// Company again with Scenes.Company alone, so a later "load Company" does not build
			// the persistent objects a second time.
			Engine.RegisterScene("Company", () => { Persistent.Build(); Scenes.Company(); });
			SceneManager.LoadScene("Company");
			// One step after the load, before the remaining scenes are registered.
			Engine.Step();
			Scenes.RegisterAll();
		}

		public void Execute(string line)
		{
			// Runs of spaces collapse, so "  press   a  b " gives ["press", "a", "b"].
			string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) return;
			// The trimmed line starts with the first word, so cutting its length keeps everything
			// after it with inner spaces intact. For example, "click Canvas/button Ok" gives
			// "Canvas/button Ok".
			string rest = line.Trim().Substring(words[0].Length).Trim();
			try
			{
				switch (words[0])
				{
					case "press":
						// Every listed key is pressed in the same frame, followed by one step. A
						// bare "press" only steps.
						foreach (string k in words.Skip(1)) Input.Press(Key(k));
						Engine.Step();
						break;
					case "hold":
						KeyCode key = Key(Arg(words, 1));
						float seconds = Seconds(Arg(words, 2));
						// The key stays down for the whole run and is released afterwards. The
						// final step lets the release be seen.
						Input.Press(key, true);
						Engine.Run(seconds);
						Input.Release(key);
						Engine.Step();
						break;
					case "click":
						GameObject clicked = Find(rest);
						// Hover and click run in two separate steps, so the object is hovered for
						// a frame before it is clicked.
						Engine.Step(() => EventSystem.current.Hover(clicked));
						Engine.Step(() => EventSystem.current.Click(clicked));
						break;
					case "select":
						GameObject chosen = Find(rest);
						Engine.Step(() => EventSystem.current.SetSelectedGameObject(chosen));
						break;
					case "type":
						// "type" needs an InputField that is already selected, normally by an
						// earlier "select".
						InputField field = SelectedField();
						Engine.Step(() => field.HostType(rest));
						break;
					case "wait":
						Engine.Run(Seconds(Arg(words, 1)));
						break;
					case "load":
						SceneManager.LoadScene(rest);
						Engine.Step();
						break;
					case "show":
						Show();
						Engine.Step();
						break;
					case "inspect":
						Inspect(FindAny(rest));
						Engine.Step();
						break;
					case "remote":
						// Arg(words, 1) throws when there is no subcommand, so the later branches
						// can read words[1] directly. For join and leave, all the remaining words
						// form the name.
						if (Arg(words, 1) == "join") PhotonHost.RemoteJoin(string.Join(" ", words.Skip(2)));
						else if (words[1] == "rpc") PhotonHost.RemoteRpc(Arg(words, 2), words.Skip(3).ToArray());
						else if (words[1] == "leave") PhotonHost.RemoteLeave(string.Join(" ", words.Skip(2)));
						else if (words[1] == "disconnect") PhotonHost.Disconnect();
						else throw new HostError("remote join NAME | remote rpc METHOD [ARGS…] | remote leave NAME | remote disconnect");
						Engine.Step();
						break;
					case "steam":
						// Any argument other than "offline" sets ClientPresent to true. With no
						// argument, Arg throws instead.
						Steamworks.SteamAPI.ClientPresent = Arg(words, 1) != "offline";
						Engine.Step();
						break;
					case "quit":
						// No step follows, so the loop ends at the next Finished check.
						Application.Quit();
						break;
					default:
						Engine.Print("unknown command: " + words[0]);
						break;
				}
			}
			catch (HostError e)
			{
				// Only HostError is caught here. Any other exception leaves Execute and ends Main.
				Engine.Print(e.Message);
			}
		}

		class HostError : Exception { public HostError(string m) : base(m) { } }

		/// <summary>
		/// Key names match case-insensitively, so "space" and "Space" both give KeyCode.Space.
		/// </summary>
		static KeyCode Key(string name) =>
			Enum.TryParse(name, true, out KeyCode k) ? k : throw new HostError("unknown key: " + name);

		/// <summary>
		/// The invariant culture makes "1.5" mean one and a half seconds whatever the machine's
		/// locale.
		/// </summary>
		static float Seconds(string s) =>
			float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : throw new HostError("not a number of seconds: " + s);

		static string Arg(string[] words, int i) => i < words.Length ? words[i] : throw new HostError(words[0] + ": missing argument");

		/// <summary>
		/// GameObject.Find sees active objects only. That is why click and select can only reach
		/// what is active.
		/// </summary>
		static GameObject Find(string name) => GameObject.Find(name) ?? throw new HostError("no active object: " + name);

		/// <summary>An object by name or path end, inactive ones too (in the loaded scenes and the DontDestroyOnLoad one).</summary>
		static GameObject FindAny(string name)
		{
			GameObject found = GameObject.Find(name);
			// An active match wins before any scan of inactive objects.
			if (found) return found;
			var scenes = Enumerable.Range(0, SceneManager.sceneCount).Select(SceneManager.GetSceneAt).ToList();
			// The EventSystem was passed to DontDestroyOnLoad, so its scene gives access to the
			// persistent objects, which the sceneCount list does not include.
			if (EventSystem.current) scenes.Add(EventSystem.current.gameObject.scene);
			foreach (Transform t in scenes.SelectMany(s => s.GetRootGameObjects()).SelectMany(g => g.GetComponentsInChildren<Transform>(true)))
			{
				string path = PathOf(t);
				// A name with "/" matches a whole path or a path's end, so "panel/Text" finds
				// "Canvas/panel/Text". A name without "/" must equal an object's own name. The
				// first match in scan order wins.
				if (name.Contains('/') ? path == name || path.EndsWith("/" + name) : t.name == name) return t.gameObject;
			}
			throw new HostError("no object: " + name);
		}

		static InputField SelectedField()
		{
			GameObject selected = EventSystem.current.currentSelectedGameObject;
			InputField field = selected ? selected.GetComponent<InputField>() : null;
			// Throws both when nothing is selected and when the selection has no InputField.
			return field ?? throw new HostError("the selection is no input field");
		}

		/// <summary>
		/// Builds the path from the root down, for example "Canvas/panelMessage/Background".
		/// </summary>
		public static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

		static void Show()
		{
			for (int i = 0; i < SceneManager.sceneCount; i++) Engine.Print("scene: " + SceneManager.GetSceneAt(i).name);
			GameObject selected = EventSystem.current ? EventSystem.current.currentSelectedGameObject : null;
			Engine.Print("selected: " + (selected ? selected.name : "none"));
			foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
			{
				string text = TextOf(go);
				// Newlines become spaces, so each object prints on one line.
				if (!string.IsNullOrEmpty(text)) Engine.Print(PathOf(go.transform) + ": " + text.Replace("\n", " "));
			}
		}

		/// <summary>The text (or a slider's value) a player sees there: none when it or a canvas group above it is faded out.</summary>
		static string TextOf(GameObject go)
		{
			// A graphic with zero alpha, or any ancestor CanvasGroup faded to zero, counts as
			// showing nothing.
			if (go.GetComponent<Graphic>() is Graphic g && g.color.a <= 0) return null;
			for (Transform t = go.transform; t != null; t = t.parent)
				if (t.GetComponent<CanvasGroup>() is CanvasGroup group && group.alpha <= 0) return null;
			foreach (IDisplayedText t in go.GetComponents<IDisplayedText>())
				if (!(t is Behaviour b) || b.enabled) return t.displayedText;
			// "0.##" drops trailing zeros: 0.5 gives "0.5", 1 gives "1", 0.333 gives "0.33".
			return go.GetComponent<Slider>() is Slider s && s.enabled ? s.value.ToString("0.##", CultureInfo.InvariantCulture) : null;
		}

		static void Inspect(GameObject go)
		{
			Transform t = go.transform;
			var sb = new StringBuilder();
			// Position and rotation are world values, while scale is local.
			sb.Append(PathOf(t)).Append(" active ").Append(go.activeInHierarchy)
				.Append(" position ").Append(t.position).Append(" rotation ").Append(t.eulerAngles).Append(" scale ").Append(t.localScale);
			Engine.Print(sb.ToString());
			// Components that are not Behaviours have no enabled flag, so nothing is appended for
			// them.
			foreach (Component c in go.GetComponents<Component>())
				Engine.Print("  " + c.GetType().Name + (c is Behaviour b ? (b.enabled ? " enabled" : " disabled") : "") + Looks(c));
		}

		/// <summary>What a picture shows: an image's or sprite renderer's sprite and colour, a renderer's material colour.</summary>
		static string Looks(Component c) => c switch
		{
			Image i => " sprite " + (i.sprite ? i.sprite.name : "none") + " color " + i.color,
			SpriteRenderer s => " sprite " + (s.sprite ? s.sprite.name : "none") + " color " + s.color,
			Renderer r => " material color " + r.sharedMaterial.color,
			_ => ""
		};
	}
}
