/*
 * Drives AudioManager through its public calls and checks the channel indices, volumes and clip
 * names it reports back. PlaySound and FindClipForSound return a channel index, or -1 when no
 * channel is free or the clip is not found, and Channel(index).volume reads the resulting mix.
 * Volume settings change through Memory plus an UpdateVariables message, as SetVolumes does. Time
 * passes only through Engine.Step or Engine.Run, so every fade, delay and duck is checked after a
 * set run. The third and last tests build CeruleanSpawnPool objects by hand and check how the
 * overlord hands pooled objects out and takes them back.
 */
using System;
using Cerulean.SpawnSystem;
using UnityEngine;
using Xunit;

// J21: AudioManager channels, music, crossfades, talk and volumes; the Cerulean spawn pools behind the channels.
public class AudioTests
{
	/// <summary>
	/// Reads the AudioSource behind a channel number that PlaySound or FindClipForSound returned.
	/// </summary>
	static AudioSource Channel(int index)
	{
		return AudioManager.Instance.audioChannels[index].audio;
	}

	// What an options slider does: set the volume variable and tell the AudioManager object to update.
	static void SetVolumes(float music, float sfx)
	{
		Memory.Set("musicVolume", music);
		Memory.Set("sfxVolume", sfx);
		GameObject.Find("AudioManager").SendMessage("UpdateVariables");
		// The half-second run comes before any volume is read, so the manager has frames to apply
		// the new variables.
		Engine.Run(0.5f);
	}

	[Fact]
	public void MusicAndEffectsPlayOnTheirChannelsAtTheirVolumes()
	{
		Launch.ToMainMenu(Launch.NewDataFolder());
		AudioManager audio = AudioManager.Instance;
		// The main menu music holds a reserved channel at 0.8, the baseline that the later volume
		// checks scale.
		int music = audio.FindClipForSound("2064", true);
		Assert.True(audio.audioChannels[music].reserved);
		Assert.Equal(0.8f, Channel(music).volume, 3);

		int loop = audio.PlaySound("text", 1f, true);
		int once = audio.PlaySound("text", 0.5f);
		Assert.NotEqual(music, loop);
		Assert.NotEqual(loop, once);
		Engine.Run(1f);
		// After a second the one-shot sound has ended, so its channel is the one the next sound
		// gets.
		Assert.Equal(once, audio.PlaySound("opening"));

		SetVolumes(0.5f, 0.5f);
		// With both settings at 0.5, the music falls from 0.8 to 0.4, and the looping effect
		// played at 1 falls to 0.5.
		Assert.Equal(0.4f, Channel(music).volume, 3);
		Assert.Equal(0.5f, Channel(loop).volume, 3);

		audio.playMusic("TitleTheme", 1f, 1f, true);
		Engine.Run(1f);
		int title = audio.FindClipForSound("TitleTheme", true);
		Assert.True(audio.audioChannels[title].reserved);
		// The title theme was played at 1, so with music at 0.5 it sits at 0.5, and the old track
		// is found on no channel.
		Assert.Equal(0.5f, Channel(title).volume, 3);
		Assert.Equal(-1, audio.FindClipForSound("2064", true));

		audio.Talk();
		// The check accepts either talk clip.
		Engine.Step();
		Assert.True(audio.FindClipForSound("talk1", true) != -1 || audio.FindClipForSound("talk2", true) != -1);
		audio.StopTalking();

		audio.FadeOutAllAudio(1f);
		// The extra 0.1 s past the one-second fade allows for frame steps before both channels are
		// read at exactly zero.
		Engine.Run(1.1f);
		Assert.Equal(0f, Channel(title).volume);
		Assert.Equal(0f, Channel(loop).volume);
	}

	[Fact]
	public void EveryChannelBusyPlaysNothingUntilOneIsFree()
	{
		Launch.ToMainMenu(Launch.NewDataFolder());
		AudioManager audio = AudioManager.Instance;
		int busy = 0;
		// Looping sounds never end, so each call holds a channel until PlaySound returns -1. The
		// count is one below the channel total because the music keeps its reserved channel.
		while (audio.PlaySound("text", 1f, true) != -1)
			busy++;
		Assert.Equal(audio.audioChannels.Length - 1, busy);
		for (int i = 0; i < 20; i++)
			Assert.Equal(-1, audio.PlaySound("opening"));
		// Twenty refused sounds later, the music is still found, so a full mixer never takes the
		// music's channel.
		Assert.NotEqual(-1, audio.FindClipForSound("2064", true));

		audio.stopClipOnChannel(7);
		// Freeing channel 7 alone makes it the channel the next sound gets.
		Assert.Equal(7, audio.PlaySound("opening"));
	}

	[Fact]
	public void APoolGrowsToItsLimitAndTakesFinishedParticlesBack()
	{
		Launch.ToMainMenu(Launch.NewDataFolder());
		GameObject spark = new GameObject("spark");
		spark.AddComponent<ParticleSystem>();
		spark.AddComponent<CeruleanSpawnPoolReturnParticle>();
		spark.SetActive(false);
		CeruleanSpawnPool pool = new GameObject("SparkPool").AddComponent<CeruleanSpawnPool>();
		pool.poolId = "fx";
		pool.entryArray = new[] { new CeruleanSpawnPoolEntry { myPrefab = spark, prefabId = "spark", generationLimit = 2 } };
		// Registering the pool in the master list lets getObjectFromPool find the prefab by its
		// id.
		CeruleanSpawnPoolOverlord.singleton.masterPoolList.Add(pool);

		GameObject first = CeruleanSpawnPoolOverlord.singleton.getObjectFromPool("spark");
		GameObject second = CeruleanSpawnPoolOverlord.singleton.getObjectFromPool("spark");
		Assert.NotSame(first, second);
		Assert.True(first.activeSelf);
		// With generationLimit 2 the pool makes two distinct objects, and a third request gets
		// null while both are out.
		Assert.Null(CeruleanSpawnPoolOverlord.singleton.getObjectFromPool("spark"));

		Engine.Run(1.5f);
		Assert.False(first.activeSelf);
		// After 1.5 s the particle's return component has deactivated the object and put it back
		// under the pool.
		Assert.Same(pool.transform, first.transform.parent);
		GameObject again = CeruleanSpawnPoolOverlord.singleton.getObjectFromPool("spark");
		// The next request reuses one of the two objects instead of making a third.
		Assert.True(again == first || again == second);
		Assert.True(again.activeSelf);
	}

	[Fact]
	public void ADuckedSoundAndAStopBeforeAnyMusicLeaveTheMusicWorking()
	{
		Launch.Start(Launch.NewDataFolder());
		// Launch.Start stops short of the main menu, so the test waits for the overlord and then
		// runs before any music has started.
		Assert.True(Launch.RunUntil(() => CeruleanSpawnPoolOverlord.singleton != null, 10f));
		AudioManager audio = AudioManager.Instance;
		// The last argument, 0.5, ducks the music, and the sound must still be playing one step
		// later.
		int ducked = audio.PlaySound("text", 1f, false, 0, 0, false, 0, 0, "", 0, 0.5f);
		Engine.Step();
		Assert.True(audio.clipIsPlaying(ducked));

		// StopMusic with nothing playing, followed by two playMusic calls in a row, must still
		// leave the title theme playing.
		audio.StopMusic();
		audio.playMusic("2064");
		audio.playMusic("TitleTheme");
		Engine.Run(1.5f);
		Assert.NotEqual(-1, audio.FindClipForSound("TitleTheme", true));
	}

	[Fact]
	public void MusicComesBackAtItsOwnVolumeAfterADuckAndChangesAfterAClear()
	{
		Launch.ToMainMenu(Launch.NewDataFolder());
		AudioManager audio = AudioManager.Instance;
		SetVolumes(0.5f, 1f);
		int music = audio.FindClipForSound("2064", true);
		audio.PlaySound("text", 1f, false, 0, 0, false, 0, 0, "", 0, 0.25f);
		Engine.Run(0.3f);
		// During the duck the music reads 0.125, which is the 0.5 setting times the 0.25 last
		// argument.
		Assert.Equal(0.125f, Channel(music).volume, 3);
		Engine.Run(1f);
		// Once the sound is done, the music returns to 0.8 × 0.5 = 0.4 rather than to the ducked
		// value.
		Assert.Equal(0.4f, Channel(music).volume, 3);

		audio.playMusic("TitleTheme");
		Engine.Step();
		// A Clear one step after a playMusic call must not block a second request for the same
		// track.
		audio.Clear();
		audio.playMusic("TitleTheme");
		Engine.Run(1.5f);
		Assert.NotEqual(-1, audio.FindClipForSound("TitleTheme", true));
	}

	[Fact]
	public void TalkStartsAgainAfterAnEmptyTalkFolderAndAfterAClear()
	{
		Launch.ToMainMenu(Launch.NewDataFolder());
		AudioManager audio = AudioManager.Instance;
		Func<bool> talking = () => audio.FindClipForSound("talk1", true) != -1 || audio.FindClipForSound("talk2", true) != -1;
		// A voiced line leaves no talk clips to play.
		audio.SetTalkFolder("none");
		audio.Talk();
		Engine.Step();
		audio.SetTalkFolder("default");
		// After a Talk that found no clips, switching back to the default folder and talking again
		// must still start a clip.
		audio.Talk();
		Engine.Step();
		Assert.True(talking());

		audio.Clear();
		Engine.Step();
		// Clear stops the talk clip within one step.
		Assert.False(talking());
		audio.Talk();
		Engine.Step();
		Assert.True(talking());

		// Music forced on stops every routine, talk among them.
		audio.playMusic("TitleTheme", force: true);
		// 0.6 s gives the forced music change time to stop the talk routine.
		Engine.Run(0.6f);
		Assert.False(talking());
		audio.Talk();
		Engine.Step();
		Assert.True(talking());
	}

	[Fact]
	public void SoundsStopByNameAndKeepTheirDelay()
	{
		Launch.ToMainMenu(Launch.NewDataFolder());
		AudioManager audio = AudioManager.Instance;
		audio.PlaySound("text");
		audio.stopClipWithName("text");
		// stopClipWithName takes effect at once, with no step needed.
		Assert.Equal(-1, audio.FindClipForSound("text", true));

		// Stopped in the pause between two plays, a repeating sound plays no more.
		audio.PlaySound("text", 1f, false, 0, 0, true, 1f, 1f);
		// With the repeat flag and the two 1 s values, 0.7 s in falls between two plays, so
		// nothing is found.
		Engine.Run(0.7f);
		Assert.Equal(-1, audio.FindClipForSound("text", true));
		audio.StopSound("text");
		// After StopSound the sound must not come back at any point in the next 1.5 s.
		Assert.False(Launch.RunUntil(() => audio.FindClipForSound("text", true) != -1, 1.5f));

		// The fifth argument, 1, delays the start: the sound is absent at 0.5 s and is found
		// within the following second.
		audio.PlaySound("text", 1f, false, 0, 1f);
		Engine.Run(0.5f);
		Assert.Equal(-1, audio.FindClipForSound("text", true));
		Assert.True(Launch.RunUntil(() => audio.FindClipForSound("text", true) != -1, 1f));
	}

	[Fact]
	public void APoolSetUpForRuntimeHandsOutItsGeneratedObjects()
	{
		Launch.ToMainMenu(Launch.NewDataFolder());
		GameObject spark = new GameObject("spark");
		spark.SetActive(false);
		CeruleanSpawnPool pool = new GameObject("SparkPool").AddComponent<CeruleanSpawnPool>();
		pool.poolId = "fx";
		GameObject shipped = new GameObject("spark");
		shipped.transform.parent = pool.transform;
		pool.entryArray = new[] { new CeruleanSpawnPoolEntry { myPrefab = spark, prefabId = "spark", generationCount = 1, availableObjectArray = new[] { shipped } } };
		pool.clearPrefabEntriesFromPool(spark);
		// The entry starts with one pre-made object under the pool. clearPrefabEntriesFromPool and
		// setupPoolForRuntime then rebuild the entry before the pool is registered.
		pool.setupPoolForRuntime();

		CeruleanSpawnPoolOverlord overlord = CeruleanSpawnPoolOverlord.singleton;
		// addSpawnPool is a coroutine, so it runs on the overlord and needs the 0.5 s of frames
		// before the pool answers.
		overlord.StartCoroutine(overlord.addSpawnPool(pool));
		Engine.Run(0.5f);
		GameObject first = overlord.getObjectFromPool("spark");
		Assert.True(first != null);
		Assert.Same(pool.transform, first.transform.parent);
	}
}
