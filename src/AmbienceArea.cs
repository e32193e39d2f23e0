using UnityEngine;

/// <summary>
/// An area of the track with its own ambient sound; the race pause silences it.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class AmbienceArea : MonoBehaviour
{
    private AudioSource audioSource;

    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();
    }

    public void Mute(bool mute)
    {
        audioSource.mute = mute;
    }
}
