/*
 * Plays the radio broadcast and the opening cutscene through SceneManager and the player's Return
 * key, and checks which scene objects exist before, during and after. Tuning the radio and
 * advancing starts the broadcast. While it plays, the reference and CutsceneGUI objects replace
 * the SunsetApartment set. When it ends or is skipped, its callback brings the set back. A skip
 * takes two presses, with the quit prompt shown between them.
 */
using UnityEngine;
using Xunit;
using static Play;

// J16: runCutscene loads the reference and the cutscene GUI, plays and calls back; a second key press skips.
public class CutsceneTests
{
	static SceneManager Scene { get { return SceneManager.Instance; } }

	[Fact]
	public void TheRadioBroadcastPlaysThenItsCallbackReturnsToTheSet()
	{
		Launch.ToFirstSet(Launch.NewDataFolder());
		Radio.Tune(1);
		Advance();
		Assert.True(Launch.RunUntil(() => Scene.PlayingCutscene, 10f));
		Assert.NotNull(GameObject.Find("reference"));
		Assert.NotNull(GameObject.Find("CutsceneGUI"));
		Assert.Null(GameObject.Find("SunsetApartment"));
		Assert.True(Launch.RunUntil(() => GameObject.Find("Tower") != null, 2f));
		// The broadcast sets $heard_broadcast while it is still playing, before the set returns.
		Assert.True((bool)Memory.Get("$heard_broadcast"));

		Assert.True(Launch.RunUntil(() => !Scene.PlayingCutscene, 10f));
		Assert.True(Launch.RunUntil(() => GameObject.Find("SunsetApartment") != null, 10f));
		Assert.Null(GameObject.Find("reference"));
	}

	[Fact]
	public void OnePressShowsTheQuitPromptAndASecondSkipsYetStillCallsBack()
	{
		Launch.ToFirstSet(Launch.NewDataFolder());
		Radio.Tune(1);
		Advance();
		Assert.True(Launch.RunUntil(() => Scene.PlayingCutscene, 10f));
		Player.Command("Return");
		Assert.NotNull(GameObject.Find("quitCutscene"));
		Engine.Run(0.5f);
		// Half a second after the first press the cutscene is still playing, and only the prompt
		// is up.
		Assert.True(Scene.PlayingCutscene);

		Player.Command("Return");
		// The second press ends the cutscene at once, yet the callback still reloads the set.
		Assert.False(Scene.PlayingCutscene);
		Assert.True(Launch.RunUntil(() => GameObject.Find("SunsetApartment") != null, 10f));
	}

	[Fact]
	public void ACutsceneThatFollowsASkippedOneAlsoTakesTwoPresses()
	{
		Launch.ToFirstSet(Launch.NewDataFolder());
		Memory.Set("$next", "<runCutscene name=broadcast>");
		// The macro argument names $next, which holds a second runCutscene tag, so another
		// broadcast follows the skipped one.
		SceneManager.Instance.ParseString("<runCutscene name=broadcast macro=$next>");
		Assert.True(Launch.RunUntil(() => Scene.PlayingCutscene, 10f));
		Player.Command("Return");
		Engine.Run(0.5f);
		Player.Command("Return");
		Assert.False(Scene.PlayingCutscene);

		Assert.True(Launch.RunUntil(() => Scene.PlayingCutscene, 10f));
		Player.Command("Return");
		// The follow-up cutscene keeps its own press count, so one press only shows the prompt
		// again.
		Assert.True(Scene.PlayingCutscene);
		Assert.NotNull(GameObject.Find("quitCutscene"));
	}

	[Fact]
	public void TheStartMenuLeftIdlePlaysTheOpeningAndComesBack()
	{
		Launch.Start(Launch.NewDataFolder());
		Assert.True(Launch.RunUntil(() => GameObject.Find("StartMenu") != null, 20f));
		Assert.True(Launch.RunUntil(() => Scene.PlayingCutscene, 30f));
		// Left idle, the start menu gives way to the opening cutscene, and it comes back when the
		// cutscene ends.
		Assert.Null(GameObject.Find("StartMenu"));
		Assert.True(Launch.RunUntil(() => GameObject.Find("StartMenu") != null, 20f));
	}
}
