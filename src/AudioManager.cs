/*
 * Plays all music through one AudioSource, treating clip 0 as the menu track and every later clip
 * as an in-game track. Awake copies musicClips into Music and starts the menu track. The public
 * calls switch between menu and in-game music, and song input steps through the in-game tracks
 * with wrap-around. Update loops only the menu track, so an in-game track that finishes stops
 * playing and NextSong starts the following one.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.InputSystem;

public class AudioManager : MonoBehaviour
{
    public AudioSource Source;

    public AudioClip[] musicClips;
    /// <summary>
    /// Holds -1 until an in-game track is chosen; after that it stays between 1 and Music.Count -
    /// 1.
    /// </summary>
    private int CurrentIngameMusicIdx;

    public List<AudioClip> Music { get; private set; }

    private static AudioManager instance;
    public static AudioManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<AudioManager>();
            }
            return instance;
        }
    }

    void Awake()
    {
        CurrentIngameMusicIdx = -1;
        Music = new List<AudioClip>();
        foreach (AudioClip clip in musicClips)
        {
            Music.Add(clip);
        }

        Source.clip = Music[0];
        Source.Play();
    }

    public void ChangeToPlayMusic()
    {
        // Random.Range with ints excludes its upper bound, so with four clips this picks 1, 2 or 3
        // and never the menu track; later calls resume the track already chosen.
        if (CurrentIngameMusicIdx == -1) CurrentIngameMusicIdx = Random.Range(1, Music.Count);
        ChangeMusic(Music[CurrentIngameMusicIdx]);
    }

    public void ChangeToMenuMusic()
    {
        ChangeMusic(Music[0]);
    }

    public void ManageSongs(InputAction.CallbackContext ctx)
    {
        float input = ctx.action.ReadValue<float>();

        if (input >= 0.5f)
        {
            NextSong();
        }
        else if (input <= -0.5f)
        {
            PreviousSong();
        }
    }

    private void NextSong()
    {
        CurrentIngameMusicIdx++;
        if (CurrentIngameMusicIdx >= Music.Count || CurrentIngameMusicIdx <= 0)
        {
            // Wraps to 1, skipping the menu track, also when no in-game track was picked yet.
            CurrentIngameMusicIdx = 1;
        }

        ChangeMusic(Music[CurrentIngameMusicIdx]);
    }

    private void PreviousSong()
    {
        CurrentIngameMusicIdx--;
        // Wraps from track 1 to the last clip and skips the menu track, so with five clips index 1
        // becomes 4.
        if (CurrentIngameMusicIdx <= 0)
        {
            CurrentIngameMusicIdx = Music.Count - 1;
        }

        ChangeMusic(Music[CurrentIngameMusicIdx]);
    }

    private void ChangeMusic(AudioClip clip)
    {
        Source.Stop();
        Source.clip = clip;
        Source.Play();
    }

    public void ChangeVolume(float value)
    {
        // Each call moves the volume one 0.1 step toward value rather than setting it directly.
        if (Source.volume < value)
        {
            IncreaseVolume();
        }
        else if (Source.volume > value)
        {
            DecreaseVolume();
        }
    }

    private void IncreaseVolume()
    {
        if (Source.volume == 1) return;
        Source.volume += 0.1f;
    }

    private void DecreaseVolume()
    {
        if (Source.volume == 0) return;
        Source.volume -= 0.1f;
    }

    private void Update()
    {
        // always loop the first song (this also ensures that pause menu loops song)
        if (Source.clip.name == Music[0].name && !Source.loop)
        {
            Source.loop = true;
        }
        else if (Source.clip.name != Music[0].name && Source.loop)
        {
            Source.loop = false;
        }
        // skip to next song if this one is completed (was not set to loop which ensures we get here)
        if (!Source.isPlaying)
            NextSong();
    }
}
