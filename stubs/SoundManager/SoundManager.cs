// Stand-in for the SoundManager audio library: clips and groups registered by the host, played by name;
// playing prints `sound: NAME` (through an AudioSource when one is given).
using System;
using System.Collections.Generic;
using UnityEngine;

public static class SoundManager
{
	static readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
	static readonly Dictionary<string, List<AudioClip>> groups = new Dictionary<string, List<AudioClip>>();

	/// <summary>Plays waiting for their delay: the source and when it starts, in unscaled time.</summary>
	static readonly List<(AudioSource source, float at)> delayed = new List<(AudioSource, float)>();

	static SoundManager()
	{
		Engine.AfterUpdate += PlayDue;
		Engine.OnReset += () => { clips.Clear(); groups.Clear(); delayed.Clear(); };
	}

	// ---- host registration ----

	/// <summary>Host: the clip can be played by its name.</summary>
	public static void AddClip(AudioClip clip)
	{
		clips[clip.name] = clip;
	}

	/// <summary>Host: the clip joins the group (and can be played by its name).</summary>
	public static void AddToGroup(string group, AudioClip clip)
	{
		AddClip(clip);
		if (!groups.TryGetValue(group, out List<AudioClip> list)) groups[group] = list = new List<AudioClip>();
		list.Add(clip);
	}

	// ---- the library's calls ----

	public static void PlaySFX(string clipName) => PlaySFX(clipName, false);

	/// <summary>A sound with no source of its own; looping only matters to a real mixer.</summary>
	public static void PlaySFX(string clipName, bool looping)
	{
		AudioClip clip = Find(clipName);
		if (clip != null) Engine.Print("sound: " + clip.name);
	}

	/// <summary>Plays on the object's AudioSource when it has one.</summary>
	public static void PlaySFX(GameObject gameObject, string clipName)
	{
		AudioClip clip = Find(clipName);
		if (clip == null) return;
		AudioSource source = gameObject != null ? gameObject.GetComponent<AudioSource>() : null;
		if (source != null) source.PlayOneShot(clip);
		else Engine.Print("sound: " + clip.name);
	}

	public static void PlaySFX(AudioSource source, string clipName, bool looping = false, float delay = 0f)
	{
		AudioClip clip = Find(clipName);
		if (clip != null) PlaySFX(source, clip, looping, delay);
	}

	/// <summary>The clip becomes the source's clip; with a delay it starts that many seconds later.</summary>
	public static void PlaySFX(AudioSource source, AudioClip clip, bool looping = false, float delay = 0f)
	{
		if (clip == null) return;
		if (source == null)
		{
			Engine.Print("sound: " + clip.name);
			return;
		}
		source.Stop();
		delayed.RemoveAll(d => d.source == source);
		source.clip = clip;
		source.loop = looping;
		if (delay > 0f) delayed.Add((source, Time.unscaledTime + delay));
		else source.Play();
	}

	/// <summary>A random clip of the group, or null when the group has none.</summary>
	public static AudioClip LoadFromGroup(string group)
	{
		if (!groups.TryGetValue(group, out List<AudioClip> list) || list.Count == 0) return null;
		return list[UnityEngine.Random.Range(0, list.Count)];
	}

	public static AudioClip[] LoadAllFromGroup(string group)
	{
		return groups.TryGetValue(group, out List<AudioClip> list) ? list.ToArray() : new AudioClip[0];
	}

	static AudioClip Find(string clipName)
	{
		if (clipName != null && clips.TryGetValue(clipName, out AudioClip clip)) return clip;
		Debug.LogWarning("SoundManager: no clip named '" + clipName + "'");
		return null;
	}

	static void PlayDue()
	{
		for (int i = 0; i < delayed.Count; i++)
		{
			if (Time.unscaledTime < delayed[i].at - 1e-5f) continue;
			AudioSource source = delayed[i].source;
			delayed.RemoveAt(i--);
			if (source != null) source.Play();
		}
	}
}
