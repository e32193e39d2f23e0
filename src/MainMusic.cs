/*
 * Plays a random clip from a named sound group on this object's AudioSource and picks another when
 * playback stops. Clips are drawn without repeats until the group is used up, then the group is
 * reloaded. The component destroys itself once the active scene no longer matches its menu or race
 * role, and its mute state follows the saved preferences.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class MainMusic : MonoBehaviour
{
    AudioSource audioSource;
    List<AudioClip> musics = new List<AudioClip>();
    protected string musicGroup = "MainMenu";
    protected bool isMainMenu = true;
    
	protected virtual void Start ()
    {
        audioSource = GetComponent<AudioSource>();
        PlayNextMusic();
    }

    private void LoadMusics()
    {
        musics = new List<AudioClip>(SoundManager.LoadAllFromGroup(musicGroup));
    }

    private void PlayNextMusic()
    {
        if(musics.Count == 0)
        {
            LoadMusics();
        }

        int randomMusicId = UnityEngine.Random.Range(0, musics.Count);
        AudioClip clip = musics[randomMusicId];
        musics.RemoveAt(randomMusicId);
        SoundManager.PlaySFX(audioSource, clip.name);
        Reset();
    }

    protected virtual void Update()
    {
        bool isMenuScene = SceneManager.GetActiveScene().name.Contains("Menu");

        // Menu music is removed in scenes without "Menu" in their name, and race music is removed
        // in scenes that have it.
        if((!isMenuScene && isMainMenu) || (isMenuScene && !isMainMenu))
        {
            Destroy(gameObject);
        }

        if(!audioSource.isPlaying)
        {
            PlayNextMusic();
        }
    }

    public void Reset()
    {
        audioSource.mute = isMainMenu ? PlayerData.IsMenuMute() : PlayerData.IsRaceMute();
    }

    public void Mute()
    {
        audioSource.mute = true;
    }
}
