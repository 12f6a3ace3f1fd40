using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimationManager : Manager {

    private static AnimationManager instance;
    private List<RagePixelSprite> sprites;
    private List<string> repeatingSprites = new List<string>();
    
    // Initialize AnimationManager singleton instance
    public static AnimationManager Instance {
        get { return GetInstance(ref instance); } 
        private set {}
	}

	/// <summary>
	/// Initializes this instance.
	/// </summary>
	protected override void Init() {
		sprites = new List<RagePixelSprite>();
	}

	/// <summary>
	/// Clear all Get rid of all cached game object locations
	/// </summary>
	public void Clear(){
		StopAllCoroutines();
        repeatingSprites.Clear();
		sprites = new List<RagePixelSprite>();
	}

    /// <summary>
    /// Stops an object repeating an animation, 
    /// </summary>
    /// <param name="target">Target.</param>
    public void StopRepeat(string target)
    {
        while (repeatingSprites.Contains(target))
        {
            repeatingSprites.Remove(target);
        }
    }

	/// <summary>
	/// Stops the animation.
	/// </summary>
	/// <param name="target">Target Object</param>
	public void StopAnimation(string target){
        StopRepeat(target);
		RagePixelSprite[] targets = FindSpritesWithName (target);

		foreach(RagePixelSprite sprite in targets)
        {
			sprite.StopAnimation();

            if (repeatingSprites.Contains(sprite.name))
            {
                repeatingSprites.Remove(sprite.name);
            }
		}
	}

	/// <summary>
	/// Sets the sprites in the dictionary - used to debug manually trigger an animation
	/// </summary>
	/// <param name="incomingSprites">Incoming sprites.</param>
	public void SetSprites(List<RagePixelSprite> incomingSprites){
		sprites = new List<RagePixelSprite>();
		foreach (RagePixelSprite sprite in incomingSprites) {
			sprites.Add (sprite);
		}
	}

	/// <summary>
	/// Finds all the sprites
	/// </summary>
	/// <returns>sprite seach result</returns>
	/// <param name="name">target</param>
	public RagePixelSprite[] FindSpritesWithName(string name){
		//Loop over the sprites and compile an array of which ones contain the name
		List<RagePixelSprite> results = new List<RagePixelSprite> ();
		foreach(RagePixelSprite sprite in sprites){
			if (sprite != null) {
				if (sprite.gameObject.name.Equals (name)) {
					results.Add (sprite);
				}
			}
		}

		return results.ToArray ();
	}


    public void NewAnimation(string target, string name, float duration, bool random, float randomMin, float randomMax, string audioClip, int mode = -1, bool sync = false, bool add = false)
    {
        if (add)
        {
            StartCoroutine(DelayNewAnimation(target, name, duration, random, randomMin, randomMax, audioClip, mode, sync));
            return;
        }

        if (random)
        {
            StartCoroutine(RepeatAnimation(target, name, randomMin, randomMax, audioClip, sync));

        }
        else if (duration != 0)
        {
            StartCoroutine(CapAnimationLength(target, name, duration, audioClip));
        }
        else
        {
            AudioManager.Instance.PlaySound(audioClip);
            PlayAnimation(target, name, mode);
        }
    }

    private System.Collections.IEnumerator DelayNewAnimation(string target, string name, float duration, bool random, float randomMin, float randomMax, string audioClip, int mode = -1, bool sync = false)
    {
        bool wait = false;
        do
        {
            wait = false;
            foreach (RagePixelSprite sprite in FindSpritesWithName(target))
            {
                if (sprite.isPlaying())
                {
                    wait = true;
                    yield return new WaitForEndOfFrame();
                    break;
                }
            }
        }
        while (wait);

        NewAnimation(target, name, duration, random, randomMin, randomMax, audioClip, mode, sync);
    }

	/// <summary>
	/// Plays a named animation on an object
	/// </summary>
	/// <param name="target">Target.</param>
	public void PlayAnimation(string target, string anim, int mode = -1){

		RagePixelSprite[] targets = FindSpritesWithName (target);

		foreach (RagePixelSprite sprite in targets) {
			sprite.PlayNamedAnimation (anim);

            if (mode != -1)
            {
                sprite.animationMode = (RagePixelSprite.AnimationMode)mode;
            }
		}
	}

    /// <summary>
    /// Gets the sprite
    /// </summary>
    /// <returns>The sprite.</returns>
    /// <param name="target">Target string</param>
    public RagePixelSprite GetSprite(string target)
    {
        return FindSpritesWithName(target)[0];
    }

	/// <summary>
	/// Limits animation time to specified duration.
	/// </summary>
	/// <returns>The animation length.</returns>
	/// <param name="target">Target.</param>
	/// <param name="anim">Animation Name.</param>
	/// <param name="duration">Time in seconds to play animation.</param>
	public System.Collections.IEnumerator CapAnimationLength(string target, string anim, float duration, string clip){

		RagePixelSprite[] targets = FindSpritesWithName (target);

        foreach (RagePixelSprite sprite in targets)
        {
            sprite.PlayNamedAnimation (anim);
		}

        int currChannel = AudioManager.Instance.PlaySound(clip);
        
		//Wait as many seconds as necessary before stopping the animation
		float timeBucket = duration;
		while (timeBucket > 0) {
			timeBucket -= Time.deltaTime;
			yield return new WaitForEndOfFrame ();
		}

        foreach (RagePixelSprite sprite in FindSpritesWithName(target))
        {
            sprite.StopAnimation();
        }

        AudioManager.Instance.stopClipOnChannel(currChannel);
	}


    public void PlayAnimationOnAllObjects(string anim)
    {
        foreach (RagePixelSprite sprite in sprites)
        {
            if (sprite != null && sprite.GetCurrentRow().GetAnimationByName(anim) != null)
            {
                sprite.PlayNamedAnimation(anim);
            }
        }
    }


	/// <summary>
	/// Repeats the animation every x seconds where x is a random value between rand min and rand max
	/// </summary>
	/// <param name="anim">Anim.</param>
	/// <param name="randomMin">Random minimum.</param>
	/// <param name="randomMax">Random max.</param>
	public System.Collections.IEnumerator RepeatAnimation(string target, string anim, float randomMin, float randomMax, string audioClip, bool sync = false){
		RagePixelSprite[] targets = FindSpritesWithName (target);
        repeatingSprites.Add(target);

        if (targets.Length > 0)
        {
            if (sync)
            {
                while (true)
                {
                    float timeBucket = randomMin + UnityEngine.Random.value * (randomMax - randomMin);
                    while (timeBucket > 0)
                    {
                        timeBucket -= Time.deltaTime;
                        if (!repeatingSprites.Contains(target))
                        {
                            yield break;
                        }
                        yield return new WaitForEndOfFrame();
                    }

                    foreach (RagePixelSprite sprite in targets)
                    {
                        sprite.PlayNamedAnimation(anim);
                    }
                    AudioManager.Instance.PlaySound(audioClip);
                }
            }

            foreach (RagePixelSprite sprite in targets)
            {
                StartCoroutine(RepeatAnimationForSprite(sprite, anim, randomMin, randomMax, audioClip));
            }
            yield return null;
        }
	}


    public System.Collections.IEnumerator RepeatAnimationForSprite(RagePixelSprite sprite, string anim, float randomMin, float randomMax, string audioClip)
    {
        while (true)
        {
            float timeBucket = randomMin + UnityEngine.Random.value * (randomMax - randomMin);
            while (timeBucket > 0)
            {
                timeBucket -= Time.deltaTime;
                if (sprite != null)
                {
                    if (!repeatingSprites.Contains(sprite.gameObject.name))
                    {
                        yield break;
                    }
                    yield return new WaitForEndOfFrame();
                }
                else
                {
                    yield break;
                }
            }

            if (sprite != null)
            {
                sprite.PlayNamedAnimation(anim);
                AudioManager.Instance.PlaySound(audioClip);
            }
        }
    }


    /// <summary>
    /// Sets the color of an object - usually used to animate by changing an object's color over time
    /// </summary>
    /// <param name="target">Target object name</param>
    /// <param name="color">Color.</param>
    /// <param name="duration">Duration for the transition - if 0, set immediately.</param>
    public void SetColor(string target, Color color, float duration = 0){

		if (duration != 0) {
			StartCoroutine (SetToColor (target, color, duration));
		}else{

			RagePixelSprite[] rpSprites = FindSpritesWithName (target);

			foreach (RagePixelSprite sprite in rpSprites) {
				sprite.SetTintColor (color);
			}
		}
	}

	/// <summary>
	/// Sets to a spedicified color over time
	/// </summary>
	public System.Collections.IEnumerator SetToColor(string target, Color color, float duration){
		RagePixelSprite[] colorSprites = FindSpritesWithName (target);
		Color[] colors = new Color[colorSprites.Length];

		for (int i = 0; i < colorSprites.Length; i++) {
			colors [i] = colorSprites [i].tintColor;
		}

		//Blend towards the target color over the duration
		float timeBucket = 0;
		int steps = 0;
		while (timeBucket < duration) {

			float timeVal = steps > 0 ? (float)((int) ((timeBucket / duration) * steps)) / steps : (timeBucket/duration);

			for (int i = 0; i < colorSprites.Length; i++) {
				if(colorSprites[i] != null){
					colorSprites[i].SetTintColor (Color.Lerp (colors [i], color, timeVal));
				}
			}
			timeBucket += Time.deltaTime; 
			yield return new WaitForEndOfFrame ();
		}

		for (int i = 0; i < colorSprites.Length; i++) {
			if(colorSprites[i] != null){
				colorSprites [i].SetTintColor (color);
			}
		}
	}
}
