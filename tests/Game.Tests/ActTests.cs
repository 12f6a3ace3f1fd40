using UnityEngine;
using Xunit;
using static Play;

// J17: advanceAct to the EX act shows its own title card before the set (the next act's card: PlayTests); the extra mode's start.
public class ActTests
{
	[Fact]
	public void TheEXCardPlaysItsBannerThenTheDateBeforeTheSet()
	{
		Launch.ToFirstSet(Launch.NewDataFolder());
		Radio.Tune(3);
		Advance();
		Assert.True(Launch.RunUntil(() => GameObject.Find("Endless") != null, 10f));
		Assert.Equal(8, SceneManager.Act);
		EXTitleCard card = GameObject.Find("Endless").GetComponent<EXTitleCard>();
		Assert.False(card.exDate.activeSelf);
		Assert.True(Launch.RunUntil(() => card.banner.currentAnimation == "open", 6f));
		Assert.False(card.Finished);
		Assert.True(Launch.RunUntil(() => card.Finished, 2f));
		Assert.True(card.exDate.activeSelf);
		Assert.Equal("close", card.banner.currentAnimation);
		Assert.True(Launch.RunUntil(() => GameObject.Find("SunsetApartment") != null, 20f));
	}

	[Fact]
	public void StartingTheExtraModeFromChapterOneGoesThroughEachActToTheSixth()
	{
		Launch.ToFirstSet(Launch.NewDataFolder());
		SceneManager.Act = 1;
		SceneManager.Instance.StartEX();
		Assert.True(Launch.RunUntil(() => GameObject.Find("Endless") != null, 20f));
		Assert.Equal(6, SceneManager.Act);
	}
}
