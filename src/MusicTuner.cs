/*
 * The music player (musicPlayer tag, prefab Menus/MusicTuner) and the sound player (SFXTuner,
 * prefab Menus/SFXTuner). It lists the music tracks heard so far (the music_ variables the
 * configuration keeps in musicUnlocks), every track with playAll (the tag's "test"), or every
 * sound effect with sfx. Left/up and right/down tune through the list, select plays the shown
 * one, back closes the player and lets the paused game go on.
 */
using System.Collections.Generic;
using UnityEngine;

public class MusicTuner : Menu
{
    public bool playAll;
    public bool sfx;
    /// <summary>Shows the name of the track tuned to.</summary>
    public RagePixelText trackLabel;

    List<string> tracks;

    public override void OnPush()
    {
        if (tracks == null)
        {
            tracks = ListTracks();
            maxIndex = tracks.Count;
            highlightedIndex = 0;
        }
        UpdateMenu();
    }

    List<string> ListTracks()
    {
        List<string> list = new List<string>();
        if (sfx || playAll)
        {
            foreach (AudioClip clip in Resources.LoadAll<AudioClip>(sfx ? "Audio/SFX" : "Audio/Music"))
            {
                list.Add(clip.name);
            }
        }
        else
        {
            foreach (string key in Configuration.Get(Configuration.MUSIC_UNLOCKS).Split(','))
            {
                if (key.StartsWith("music_"))
                {
                    list.Add(key.Substring("music_".Length));
                }
            }
        }
        return list;
    }

    public override void UpdateMenu()
    {
        if (tracks == null)
        {
            return;
        }
        trackLabel.SetText(maxIndex == 0 ? string.Empty : tracks[highlightedIndex]);
    }

    protected override int InputFlags()
    {
        return base.InputFlags() | (int)InputFlag.BACK | (int)InputFlag.BACK_NO_KB;
    }

    public override void HandleInput(InputEvent inputEvent)
    {
        if (inputEvent.HasFlag(InputFlag.BACK) || inputEvent.HasFlag(InputFlag.BACK_NO_KB))
        {
            MenuManager.PopMenuIf(this);
            SceneManager.Instance.Paused = false;
            Destroy(gameObject);
            return;
        }

        if (maxIndex == 0)
        {
            return;
        }

        int step = 0;
        if (inputEvent.HasFlag(InputFlag.LEFT) || inputEvent.HasFlag(InputFlag.UP))
        {
            step = -1;
        }
        else if (inputEvent.HasFlag(InputFlag.RIGHT) || inputEvent.HasFlag(InputFlag.DOWN))
        {
            step = 1;
        }
        if (step != 0)
        {
            highlightedIndex = (highlightedIndex + step + maxIndex) % maxIndex;
            AudioManager.Instance.PlaySound("toggle");
            UpdateMenu();
        }

        if (inputEvent.HasFlag(InputFlag.SELECT))
        {
            string track = tracks[highlightedIndex];
            if (sfx)
            {
                AudioManager.Instance.PlaySound(track);
            }
            else
            {
                // A menu call: the set's remembered track (currMusic) stays as it was.
                AudioManager.Instance.playMusic(track, fromMenu: true, force: true);
            }
        }
    }
}
