/*
 * Drives AnimationManager against a hand-built set and the animators that run on their own
 * objects, advancing the clock with Engine.Run and Engine.Step and reading sprite state in
 * between; one test sets a German locale around a playAnim tag.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Xunit;

// J22: AnimationManager over a set's sprites; the animators that run on their own objects.
public class AnimationTests
{
	/// <summary>
	/// Setting parent keeps the new object's world position and moves it from the scene roots into
	/// the set.
	/// </summary>
	static RagePixelSprite Sprite(string name, Transform parent)
	{
		RagePixelSprite sprite = new GameObject(name).AddComponent<RagePixelSprite>();
		sprite.transform.parent = parent;
		return sprite;
	}

	[Fact]
	public void ASetsSpritesPlayRepeatAndStopUntilTheNextSet()
	{
		Launch.ToMainMenu(Launch.NewDataFolder());
		GameObject set = new GameObject("Room");
		set.transform.parent = GameObject.Find("SceneRoot").transform;
		RagePixelSprite lamp = Sprite("Lamp", set.transform);
		RagePixelSprite fan = Sprite("Fan", set.transform);
		RagePixelSprite sign = Sprite("Sign", set.transform);
		SceneManager.Instance.BuildSetLists(set);

		// As the playAnim tag calls it: Lamp blinks every second, Fan spins once, Sign loops.
		AnimationManager animations = AnimationManager.Instance;
		animations.NewAnimation("Lamp", "blink", 0f, true, 1f, 1f, null);
		animations.NewAnimation("Fan", "spin", 0f, false, 0f, 0f, null, (int)RagePixelSprite.AnimationMode.PlayOnce);
		animations.NewAnimation("Sign", "glow", 0f, false, 0f, 0f, null, (int)RagePixelSprite.AnimationMode.Loop);
		Engine.Run(1.1f);
		// Lamp plays at about 1.1 s, is off at 1.6 s and plays again at 2.2 s, its second
		// one-second repeat; Fan is no longer playing by 1.1 s.
		Assert.Equal("blink", lamp.currentAnimation);
		Assert.True(lamp.isPlaying());
		Assert.False(fan.isPlaying());
		Engine.Run(0.5f);
		Assert.False(lamp.isPlaying());
		Engine.Run(0.6f);
		Assert.True(lamp.isPlaying());
		Assert.True(sign.isPlaying());

		animations.StopAnimation("Sign");
		Assert.False(sign.isPlaying());

		// A new set clears the sprites and the repeats.
		animations.Clear();
		// 2.5 s spans more than two of Lamp's one-second repeats, so a repeat that outlived Clear
		// would show here.
		Engine.Run(2.5f);
		Assert.False(lamp.isPlaying());
		Assert.Empty(animations.FindSpritesWithName("Lamp"));
	}

	[Fact]
	public void APlayAnimTagsFractionalDurationHoldsUnderADecimalCommaLocale()
	{
		Launch.ToFirstSet(Launch.NewDataFolder());
		RagePixelSprite radio = GameObject.Find("Radio").GetComponent<RagePixelSprite>();
		// Gives the radio's sheet a looping hum animation for the tag to play.
		radio.spriteSheet.rows.Add(new RagePixelRow { animations = { new RagePixelAnimation { name = "hum", mode = RagePixelSprite.AnimationMode.Loop } } });
		SetTag radioSwitch = new GameObject("Switch").AddComponent<SetTag>();
		radioSwitch.ActionList.Add("use", new[] { "<playAnim target=Radio name=hum duration=1.5>" });

		CultureInfo culture = CultureInfo.CurrentCulture;
		try
		{
			// German writes a comma as the decimal separator; the assertions hold only if
			// duration=1.5 still gives one and a half seconds: playing at 1 s, stopped at 2 s.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			radioSwitch.Trigger("use");
			Engine.Run(1f);
			Assert.True(radio.isPlaying());
			Engine.Run(1f);
			Assert.False(radio.isPlaying());
		}
		finally
		{
			// CurrentCulture belongs to the thread, so it is put back for later tests even when an
			// assertion fails.
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void FlickerTestAnimationLoadingTyperAndHighlightRunOnTheirObjects()
	{
		Launch.ToMainMenu(Launch.NewDataFolder());
		GameObject go = new GameObject("Neon");
		RagePixelSprite neon = go.AddComponent<RagePixelSprite>();
		go.AddComponent<Flicker>().Snapshots = new[]
		{
			new Flicker.FlickerSnapshot { color = Color.red, time = 0.5f },
			new Flicker.FlickerSnapshot { color = Color.green, time = 0.25f },
		};
		go.AddComponent<TestAnimation>().AnimationName = "buzz";
		SpriteHighlight highlight = new GameObject("Highlight").AddComponent<SpriteHighlight>();
		highlight.parent = neon;
		highlight.color = Color.magenta;
		highlight.standalone = true;
		GameObject loading = new GameObject("Loading");
		LoadingTyper typer = loading.AddComponent<LoadingTyper>();
		typer.pixelText = loading.AddComponent<RagePixelText>();

		Engine.Step();
		Assert.Equal("buzz", neon.currentAnimation);
		Assert.Equal(Color.red, neon.tintColor);
		// The standalone highlight adds four outline children to the sprite it is given, each
		// tinted magenta.
		Assert.Equal(4, neon.transform.childCount);
		foreach (Transform outline in neon.transform)
			Assert.Equal(Color.magenta, outline.GetComponent<Renderer>().material.color);
		// Red holds for its 0.5 s and green until 0.75 s, so by 0.85 s the list has wrapped back
		// to red.
		Engine.Run(0.55f);
		Assert.Equal(Color.green, neon.tintColor);
		Engine.Run(0.3f);
		Assert.Equal(Color.red, neon.tintColor);

		neon.SetHorizontalFlip(true);
		Engine.Step();
		foreach (Transform outline in neon.transform)
			Assert.True(outline.GetComponent<RagePixelSprite>().flipHorizontal);

		// The typer spells LOADING... a letter at a time, then starts over.
		List<string> shown = new List<string> { typer.pixelText.Text };
		for (int frame = 0; frame < 180; frame++)
		{
			Engine.Step();
			// Only changes are recorded, so a text held for several frames appears once.
			if (shown[shown.Count - 1] != typer.pixelText.Text)
				shown.Add(typer.pixelText.Text);
		}
		int full = shown.IndexOf("LOADING...");
		// Around the first full word: two shorter dot counts before it, then a blank and a lone L
		// as the typer starts over.
		Assert.Equal(new[] { "LOADING.", "LOADING..", "LOADING...", "", "L" }, shown.GetRange(full - 2, 5));
	}
}
