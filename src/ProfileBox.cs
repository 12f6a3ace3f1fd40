/*
 * The portrait box beside the dialog. Dialog and set scripts drive it through profileBox tags:
 * show or hide it with a speaker's name, set the portrait sprite or point it at a character in
 * the set (the target), play animations (one, or a comma list in order), give it idle
 * animations that play at random while the speaker waits, and fade the box's and the
 * portrait's colours. The typewriter plays the talk animation through it while text types.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProfileBox : MonoBehaviour
{
    /// <summary>What Show and Hide switch on and off: frame, pattern, portrait and name.</summary>
    public GameObject box;
    public RagePixelSprite portrait;
    /// <summary>The box's frame, tinted by SetColor and SetColors.</summary>
    public RagePixelSprite frame;
    /// <summary>The pattern behind the portrait (SetPattern), tinted with the highlight colour.</summary>
    public RagePixelSprite pattern;
    public RagePixelText nameLabel;

    /// <summary>True while idle animations play; talking may then cut in on them.</summary>
    public bool playIdles;

    string target = string.Empty;
    string current = string.Empty;
    string step = string.Empty;
    string resumeStep;
    readonly Queue<string> queue = new Queue<string>();
    bool stopped;

    string[] idleAnims;
    string idlePause;
    float idleMin;
    float idleMax;
    float idleTimer;

    class ColorFade
    {
        public RagePixelSprite sprite;
        public Color from;
        public Color to;
        public float time;
        public float elapsed;
    }
    readonly List<ColorFade> fades = new List<ColorFade>();

    void Update()
    {
        if (!stopped)
        {
            if (queue.Count > 0 && !SpritesPlaying())
            {
                PlayStep(queue.Dequeue());
            }
            else if (playIdles)
            {
                UpdateIdle();
            }
        }

        for (int i = fades.Count - 1; i >= 0; i--)
        {
            ColorFade fade = fades[i];
            fade.elapsed += Time.deltaTime;
            if (fade.sprite != null)
            {
                fade.sprite.SetTintColor(Color.Lerp(fade.from, fade.to, fade.elapsed / fade.time));
            }
            if (fade.elapsed >= fade.time)
            {
                fades.RemoveAt(i);
            }
        }
    }

    // Rests on idlePause, then after a random wait plays one of the idles and rests again.
    void UpdateIdle()
    {
        if (SpritesPlaying() && current != idlePause)
        {
            return;
        }
        if (current != idlePause && !string.IsNullOrEmpty(idlePause))
        {
            Play(idlePause);
        }
        idleTimer -= Time.deltaTime;
        if (idleTimer <= 0)
        {
            Play(idleAnims[Random.Range(0, idleAnims.Length)]);
            idleTimer = Random.Range(idleMin, idleMax);
        }
    }

    /// <summary>The set sprites named target, or the box's own portrait when there is no target.</summary>
    RagePixelSprite[] Sprites()
    {
        if (string.IsNullOrEmpty(target))
        {
            return new RagePixelSprite[] { portrait };
        }
        return AnimationManager.Instance.FindSpritesWithName(target);
    }

    bool SpritesPlaying()
    {
        foreach (RagePixelSprite sprite in Sprites())
        {
            if (sprite.isPlaying())
            {
                return true;
            }
        }
        return false;
    }

    void PlayStep(string anim)
    {
        step = anim;
        foreach (RagePixelSprite sprite in Sprites())
        {
            sprite.PlayNamedAnimation(anim);
        }
    }

    void Play(string anim)
    {
        queue.Clear();
        resumeStep = null;
        current = anim;
        PlayStep(anim);
    }

    public void Show()
    {
        box.SetActive(true);
    }

    public void Show(string name)
    {
        nameLabel.SetText(name);
        Show();
    }

    public void Hide()
    {
        box.SetActive(false);
    }

    /// <summary>
    /// Names the character in the set whose sprite the box animates; empty goes back to the
    /// box's own portrait.
    /// </summary>
    public void SetTarget(string name)
    {
        target = name;
    }

    public void SetSprite(string sprite)
    {
        queue.Clear();
        current = string.Empty;
        portrait.SetSprite(sprite);
    }

    public void SetPattern(string name)
    {
        pattern.PlayNamedAnimation(name);
    }

    /// <summary>Plays one animation; it ends idling until Idle is called again.</summary>
    public void PlayAnimation(string anim)
    {
        playIdles = false;
        stopped = false;
        Play(anim);
    }

    /// <summary>
    /// Plays the animations one after another. Until the last has finished, CurrentAnimation
    /// is the names run together ("a,b" gives "ab"), which is how the typewriter's waitAnim
    /// names a list.
    /// </summary>
    public void PlayAnimations(string[] anims)
    {
        PlayAnimation(anims[0]);
        for (int i = 1; i < anims.Length; i++)
        {
            queue.Enqueue(anims[i]);
        }
        current = string.Concat(anims);
    }

    public string CurrentAnimation()
    {
        return current;
    }

    public bool IsPlaying()
    {
        return !stopped && (queue.Count > 0 || SpritesPlaying());
    }

    /// <summary>Halts the animation, the queue and the idles until Resume (or a new animation).</summary>
    public void Stop()
    {
        resumeStep = SpritesPlaying() ? step : null;
        stopped = true;
        foreach (RagePixelSprite sprite in Sprites())
        {
            sprite.StopAnimation();
        }
    }

    /// <summary>Restarts the animation Stop cut short, and lets the queue and idles go on.</summary>
    public void Resume()
    {
        stopped = false;
        if (!string.IsNullOrEmpty(resumeStep))
        {
            PlayStep(resumeStep);
            resumeStep = null;
        }
    }

    public void SetIdles(string[] anims, string idlePause, float min, float max)
    {
        idleAnims = anims;
        this.idlePause = idlePause;
        idleMin = min;
        idleMax = max;
        idleTimer = Random.Range(min, max);
    }

    public void ClearIdle()
    {
        idleAnims = null;
        idlePause = null;
        playIdles = false;
    }

    /// <summary>
    /// Starts idling once the current animation has finished, if idles are set.
    /// </summary>
    public void Idle()
    {
        playIdles = idleAnims != null && idleAnims.Length > 0;
        stopped = false;
        idleTimer = Random.Range(idleMin, idleMax);
    }

    /// <summary>Fades the frame and the pattern to one colour over time seconds (0: at once).</summary>
    public void SetColor(Color color, float time)
    {
        SetColors(color, color, time);
    }

    public void SetColors(Color color, Color highlight, float time)
    {
        FadeTo(frame, color, time);
        FadeTo(pattern, highlight, time);
    }

    /// <summary>Fades the portrait, or the target's sprites, to the colour.</summary>
    public void SetSpriteColor(Color color, float time)
    {
        foreach (RagePixelSprite sprite in Sprites())
        {
            FadeTo(sprite, color, time);
        }
    }

    void FadeTo(RagePixelSprite sprite, Color color, float time)
    {
        fades.RemoveAll(f => f.sprite == sprite);
        if (time <= 0)
        {
            sprite.SetTintColor(color);
            return;
        }
        ColorFade fade = new ColorFade();
        fade.sprite = sprite;
        fade.from = sprite.tintColor;
        fade.to = color;
        fade.time = time;
        fades.Add(fade);
    }
}
