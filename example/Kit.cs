// Building blocks for the host's scenes: UI objects, blank placeholder assets, and the wiring of a script's
// serialized fields to objects named after the fields.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	public static class Kit
	{
		/// <summary>A UI object (with a RectTransform) under the parent, holding the given components.</summary>
		public static GameObject UI(string name, Transform parent, params Type[] components)
		{
			var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
			if (parent != null) go.transform.SetParent(parent, false);
			return go;
		}

		public static T UI<T>(string name, Transform parent) where T : Component => UI(name, parent, typeof(T)).GetComponent<T>();

		public static Sprite Blank(string name) => new Sprite(name);

		/// <summary>The inactive holder of a scene's prefabs: they are assets, not part of the scene.</summary>
		public static Transform Prefabs(Transform root)
		{
			Transform holder = root.Find("Prefabs");
			if (holder == null)
			{
				holder = UI("Prefabs", root).transform;
				holder.gameObject.SetActive(false);
			}
			return holder;
		}

		static bool IsPrefabField(string name) => name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;

		/// <summary>
		/// Fills every unset serialized field of the script that holds an object, a component, a sprite or a clip with
		/// a new object named after the field (under the script's object; prefabs under the scene's Prefabs holder).
		/// Scripts of the game made this way are wired too, to the given depth.
		/// </summary>
		public static void Wire(Component script, int depth = 2, params string[] skip) => Wire(script, script.transform, depth, skip);

		public static void Wire(Component script, Transform under, int depth = 2, params string[] skip)
		{
			for (Type t = script.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (skip.Contains(f.Name) || (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) || f.IsNotSerialized) continue;
					object current = f.GetValue(script);
					if (current is UnityEngine.Object o && o) continue;
					object made = Make(f.Name, f.FieldType, under, depth);
					if (made != null) f.SetValue(script, made);
				}
			}
		}

		static object Make(string name, Type type, Transform parent, int depth)
		{
			if (type == typeof(Sprite)) return Blank(name);
			if (type == typeof(AudioClip)) return new AudioClip(name);
			if (type == typeof(Material)) return new Material { name = name };
			bool isGameObject = type == typeof(GameObject);
			if (!isGameObject && (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)) return null;
			Transform under = IsPrefabField(name) ? Prefabs(parent.root) : parent;
			GameObject go = UI(name, under);
			if (isGameObject)
			{
				if (name.StartsWith("panel")) UI("Background", go.transform);
				return go;
			}
			if (typeof(Transform).IsAssignableFrom(type)) return go.transform;
			Component c = go.AddComponent(type);
			if (depth > 0 && type.Assembly != typeof(GameObject).Assembly && c is MonoBehaviour) Wire(c, depth - 1);
			return c;
		}

		/// <summary>
		/// Makes the named fields of the script under the parent, each of its field's type: a button or a text with
		/// the language key after the colon as its label, a plain object, or an object holding that component.
		/// </summary>
		public static void Put(Component script, Transform parent, params string[] specs)
		{
			foreach (string spec in specs)
			{
				string[] parts = spec.Split(':');
				string name = parts[0], key = parts.Length > 1 ? parts[1] : null;
				var field = script.GetType().GetField(name);
				Type type = field.FieldType;
				object made;
				if (type == typeof(Button)) made = Button(name, parent, key);
				else if (type == typeof(TextMeshProUGUI) && key != null) made = Label(name, parent, key);
				else if (type == typeof(GameObject))
				{
					GameObject go = UI(name, parent);
					if (key != null) Label("Text", go.transform, key);
					made = go;
				}
				else if (typeof(Transform).IsAssignableFrom(type)) made = UI(name, parent).transform;
				else made = UI(name, parent, type).GetComponent(type);
				field.SetValue(script, made);
			}
		}

		/// <summary>A hidden panel with the Background its contents sit on (the scripts scale it in and out).</summary>
		public static GameObject Panel(string name, Transform parent, out Transform background)
		{
			GameObject panel = UI(name, parent);
			background = UI("Background", panel.transform).transform;
			panel.SetActive(false);
			return panel;
		}

		/// <summary>A button with a localised label (its LocalizationText key).</summary>
		public static Button Button(string name, Transform parent, string labelKey = null)
		{
			Button b = UI<Button>(name, parent);
			UI<Image>("Image", b.transform);
			if (labelKey != null) Label("Text", b.transform, labelKey);
			return b;
		}

		/// <summary>A text that LocalizationText fills from the language files.</summary>
		public static TextMeshProUGUI Label(string name, Transform parent, string key)
		{
			GameObject go = UI(name, parent, typeof(TextMeshProUGUI));
			go.GetComponent<TextMeshProUGUI>().text = key;
			go.AddComponent<LocalizationText>().key = key;
			return go.GetComponent<TextMeshProUGUI>();
		}

		/// <summary>The message panel every menu shares: hidden, its text and buttons on its Background.</summary>
		public static void MessagePanel(MenuController menu, Transform parent)
		{
			menu.panelMessage = Panel("panelMessage", parent, out Transform bg);
			menu.textMessage = UI<TextMeshProUGUI>("textMessage", bg);
			menu.buttonMessageContinue = Button("buttonMessageContinue", bg, "Continue");
			menu.buttonMessageCancel = Button("buttonMessageCancel", bg, "Cancel");
		}

		/// <summary>A scene's canvas root with its controller object, the controller wired under the canvas.</summary>
		public static T Menu<T>(string canvasName = "Canvas") where T : MonoBehaviour
		{
			GameObject canvas = UI(canvasName, null, typeof(Canvas));
			T menu = UI<T>(typeof(T).Name, canvas.transform);
			if (menu is MenuController m) MessagePanel(m, canvas.transform);
			return menu;
		}
	}
}
