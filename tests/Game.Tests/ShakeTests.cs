using UnityEngine;
using Xunit;

// J19: the shake tag moves the set root and returns it to rest; off when screen shake is disabled.
public class ShakeTests
{
	[Fact]
	public void ShakeMovesTheSetAndReturnsItToRest()
	{
		Launch.ToFirstSet(Launch.NewDataFolder());
		Transform set = GameObject.Find("SunsetApartment").transform;
		Vector3 rest = set.localPosition;
		Radio.Tune(6);
		Assert.True(Launch.RunUntil(() => set.localPosition != rest, 1f));
		Assert.Equal(rest.y, set.localPosition.y);
		Engine.Run(1.5f);
		Assert.Equal(rest, set.localPosition);
	}

	[Fact]
	public void NoShakeWhenScreenShakeIsDisabled()
	{
		Launch.ToFirstSet(Launch.NewDataFolder());
		Memory.Set("screenShakeEnabled", false);
		Transform set = GameObject.Find("SunsetApartment").transform;
		Vector3 rest = set.localPosition;
		Radio.Tune(6);
		Assert.False(Launch.RunUntil(() => set.localPosition != rest, 2f));
	}
}
