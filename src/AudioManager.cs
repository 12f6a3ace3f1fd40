/*
 * Manages a fixed array of pooled AudioSource channels and routes effects, voice, music and talk
 * clips onto them. Clips are loaded from Resources once and cached by path. playClipOnOpenChannel
 * picks an idle, unreserved channel or creates a new one, and playClipOnChannel sets position, 3D
 * blend and volume before it plays the clip or hands it to the ducking coroutine. Music,
 * crossfade, voice and talk each claim one channel on first use and mark it reserved, so general
 * sounds never land there. Music fades run as coroutines coordinated by the _inFade and _stopFades
 * flags, and volume settings live in Memory.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class AudioManager : Manager
{  
	/// <summary>
	/// Upper bound on channels; once every slot is filled, createAudioSource returns -1.
	/// </summary>
	const int MAX_CHANNELS = 50;

	// Fading speed for music
	const float MUSIC_SPEED = 2;

	#region Constructors and Instance 

	static AudioManager _instance;

	public static AudioManager Instance
	{
		get
		{
			// Resolves the singleton through the base-class helper and caches it in _instance.
			return GetInstance<AudioManager>(ref _instance);
		}

		// Assignments are discarded, so the instance can only come from the getter.
		private set {}
	}

	#endregion

	#region Class members and Properties

	/// <summary>
	/// Keyed by the full Resources path, so each path is loaded at most once; LoadClip creates the
	/// dictionary on first use.
	/// </summary>
	Dictionary<string, AudioClip> SoundDictionary;

	/// <summary>
	/// Slots 0 to _lastChannel hold channels; later slots stay null until createAudioSource fills
	/// them.
	/// </summary>
	public ClipObject[] audioChannels;

	/// <summary>
	/// Used only for 3D playback: the first object in a named list becomes the parent of the sound.
	/// </summary>
	Dictionary<string, List<GameObject>> objectList;

	/// <summary>
	/// Channel indices whose one-shot sounds Clear leaves playing.
	/// </summary>
	List<int> PersistList = new List<int>();
	/// <summary>
	/// A RepeatAudio loop runs only while its clip name is in this list; StopSound removes the name
	/// to end it.
	/// </summary>
	List<string> RepeatList = new List<string>();

	/// <summary>
	/// Highest channel index created so far; -1 means none exist.
	/// </summary>
	int _lastChannel = -1;
	/// <summary>
	/// These role channels stay -1 until first use, after which the channel is kept reserved.
	/// </summary>
	int _voChannel = -1;
	int _musicChannel = -1;
	int _crossFadeChannel = -1;
	int _talkChannel = -1;

	/// <summary>
	/// Last music request before MusicVolume is applied, replayed by UpdateVariables.
	/// </summary>
	string _lastTrack = string.Empty;
	float _lastVolume = 1.0f;

	AudioClip[] _talkClips;

	/// <summary>
	/// Keeps TalkRoutine looping and stops Talk from starting a second routine.
	/// </summary>
	bool _talk;

	/// <summary>
	/// True while a FadeAndPlayMusic run owns the music channels; later runs wait until it clears.
	/// </summary>
	bool _inFade;
	/// <summary>
	/// While set, every waiting or running fade exits at its next frame.
	/// </summary>
	bool _stopFades;

	public float MusicVolume
	{
		get
		{
			// Player setting kept in Memory, defaulting to 1 when unset, like the other volume
			// properties.
			return (float)Memory.Get("musicVolume", 1.0f);
		}

		set
		{
			Memory.Set("musicVolume", value);
		}
	}

	public float VOVolume
	{
		get
		{
			return (float)Memory.Get("voVolume", 1.0f);
		}

		set
		{
			Memory.Set("voVolume", value);
		}
	}

	public bool VOEnabled
	{
		get
		{
			return (bool)Memory.Get("$voEnabled", true);
		}

		set
		{
			Memory.Set("$voEnabled", value);
		}
	}

	public float SFXVolume
	{
		get
		{
			return (float)Memory.Get("sfxVolume", 1.0f);
		}

		set
		{
			Memory.Set("sfxVolume", value);
		}
	}

	public float MasterVolume
	{
		get
		{
			return (float)Memory.Get("masterVolume", 1.0f);
		}

		set
		{
			Memory.Set("masterVolume", value);
		}
	}

	#endregion

	#region Initialiation

	public void SetObjects(Dictionary<string, List<GameObject>> incomingObjects)
	{
		objectList = incomingObjects;
	}

	/// <summary>
	/// Takes a pooled object, parents it under the manager and stores it as the next channel. For
	/// example, with _lastChannel at 2 the new channel is 3. When the array is full, the index is
	/// rolled back and -1 is returned.
	/// </summary>
	public int createAudioSource()
	{
		_lastChannel++;
		if(_lastChannel >= audioChannels.Length)
		{
			--_lastChannel;
			return -1;
		}

		GameObject fallOffObj = Cerulean.SpawnSystem.CeruleanSpawnPoolOverlord.singleton.getObjectFromPool("falloffPrefab");
		fallOffObj.name = "Audio Channel " + _lastChannel;
		Transform fallOffTrans = fallOffObj.transform;
		fallOffTrans.parent = transform;
		fallOffTrans.localPosition = Vector3.zero;

		AudioSource newSource = fallOffObj.GetComponent<AudioSource>();
		// The source stays silent until playClipOnChannel assigns a clip and calls Play.
		newSource.playOnAwake = false;

		ClipObject newObject = new ClipObject{audio = newSource};

		audioChannels[_lastChannel] = newObject;

		return _lastChannel;
	}

	#endregion

	#region Sound 

	/// <summary>
	/// Any exception, such as an index with no channel, is swallowed, so nothing plays and the
	/// caller is not told.
	/// </summary>
	public void playClipOnChannel(AudioClip theClip, int chan, bool looping = false, float volume = 1.0f, string target3d = "", 
		float doppler = 0, float duckVolume = -1, bool voClip = false)
	{ 
		try
		{
			if(!string.IsNullOrEmpty(target3d) && objectList.ContainsKey(target3d))
			{
				// Following the target makes the sound move with it; a spatialBlend of 1 is fully
				// 3D.
				audioChannels[chan].audio.transform.parent = objectList[target3d][0].transform;
				audioChannels[chan].audio.spatialBlend = 1.0f;
				audioChannels[chan].audio.dopplerLevel = doppler;
			}
			else
			{
				audioChannels[chan].audio.spatialBlend = 0;
				audioChannels[chan].audio.transform.parent = transform;
			}

			audioChannels[chan].audio.transform.localPosition = Vector3.zero;

			Vector3 pos = audioChannels[chan].audio.transform.position;
			// Keeps the parent's x and y but places the source 50 units past the main camera along
			// z.
			pos.z = Camera.main.transform.position.z + 50;
			audioChannels[chan].audio.transform.position = pos;

			// The unscaled volume is kept so UpdateVariables can reapply it when SFXVolume
			// changes.
			audioChannels[chan].volume = volume;
			
			// For example, volume 0.5 with SFXVolume 0.8 plays at 0.4.
			audioChannels[chan].audio.volume = volume * (voClip == true ? VOVolume : SFXVolume);
			
			audioChannels[chan].audio.loop = looping;
			audioChannels[chan].audio.clip = theClip;
			// Restarts from the first sample even when the same clip was already loaded.
			audioChannels[chan].audio.timeSamples = 0;
			audioChannels[chan].audio.gameObject.name = theClip.name;
			
			// A negative duck volume means no ducking; otherwise the coroutine lowers the music
			// first and then starts this channel itself.
			if(duckVolume >= 0)
			{
				StartCoroutine(DuckVolumeRoutine(chan, duckVolume));
			}
			else
			{
				audioChannels[chan].audio.Play();
			}
		}
		catch {}
	}

	/// <summary>
	/// A missing resource is cached as null, so later calls return null without trying to load it
	/// again.
	/// </summary>
	public AudioClip LoadClip(string path)
	{
		if(SoundDictionary == null)
		{
			SoundDictionary = new Dictionary<string, AudioClip>();
		}

		try
		{
			if(SoundDictionary.ContainsKey(path) == false)
			{
				SoundDictionary.Add(path, Resources.Load(path) as AudioClip);
			}
		}

		catch {}

		return SoundDictionary[path];
	}

	public int PlaySound(string soundName, float volume = 1.0f, bool loop = false, float duration = 0, float delay = 0, bool random = false, 
		float randomMin = 0, float randomMax = 0, string target3D = "", float doppler = 0, float duckVolume = -1, bool persist = false)
	{
		AudioClip theClip = LoadClip("Audio/SFX/" + soundName);

		if(theClip == null)
		{
			return -1;
		}

		// A delayed sound is requested again without its delay once the delay has passed.
		if(delay > 0)
		{
			StartCoroutine(PlayAfterDelay(delay, () => PlaySound(soundName, volume, loop, duration, 0, random, randomMin, randomMax, target3D, doppler, duckVolume, persist)));
			return -1;
		}

		// Random takes priority over duration: random true with duration 5 repeats at random
		// intervals. Only the immediate path returns a real channel index.
		if(random == false && duration <= 0)
		{
			return playClipOnOpenChannel(theClip, loop, volume, true, target3D, doppler, duckVolume, persist);
		}
		else if(random == true)
		{
			StartCoroutine(RepeatAudio(theClip, volume, randomMin, randomMax, target3D, doppler, duckVolume));
		}
		else if(duration > 0)
		{
			StartCoroutine(CapAudio(theClip, volume, duration, loop, target3D, doppler, duckVolume));
		}

		return -1;
	}

	/// <summary>
	/// All voice lines share one channel, so a new line replaces whatever is playing there. Nothing
	/// plays if the volume is not positive, voice is disabled or the clip is missing.
	/// </summary>
	public void PlayVO(string voName, float volume = 1.0f, bool loop = false, float delay = 0, string target3D = "", float doppler = 0, float duckVolume = -1, 
		bool persist = false)
	{
		AudioClip theClip = LoadClip("Audio/VO/" + voName);

		if(volume <= 0 || VOEnabled == false || theClip == null)
		{
			return;
		}

		if(delay > 0)
		{
			StartCoroutine(PlayAfterDelay(delay, () => PlayVO(voName, volume, loop, 0, target3D, doppler, duckVolume, persist)));
			return;
		}

		if(_voChannel == -1)
		{
			// voClip makes the volume scale by VOVolume rather than SFXVolume.
			_voChannel = playClipOnOpenChannel(theClip, loop, volume, true, target3D, doppler, duckVolume, persist, true);
			audioChannels[_voChannel].reserved = true;
		}
		else
		{
			playClipOnChannel(theClip, _voChannel, loop, volume, target3D, doppler, duckVolume, true);
		}
	}

	IEnumerator PlayAfterDelay(float delay, Action play)
	{
		yield return new WaitForSeconds(delay);
		play();
	}

	/// <summary>
	/// Because the list is keyed by clip name, removing the name ends every repeat loop of that
	/// clip at its next frame.
	/// </summary>
	public IEnumerator RepeatAudio(AudioClip theClip, float volume, float randomMin, float randomMax, string target3d = "", 
		float doppler = 0, float duckVolume = -1)
	{
		RepeatList.Add(theClip.name);
		while(RepeatList.Contains(theClip.name) == true)
		{
			if(RepeatList.Contains(theClip.name) == false)
			{
				yield break;
			}

			playClipOnOpenChannel(theClip, false, volume, true, target3d, doppler, duckVolume);
			// For example, min 2 and max 6 with Random.value 0.25 waits 2 + 0.25 × 4 = 3 seconds.
			float timeBucket = randomMin + ((UnityEngine.Random.value) * (randomMax - randomMin));
			while(timeBucket > 0)
			{
				timeBucket -= Time.deltaTime;
				yield return new WaitForEndOfFrame();

				if(RepeatList.Contains(theClip.name) == false)
				{
					yield break;
				}
			}
		}
	}

	/// <summary>
	/// Stops the clip after duration seconds and ends early if it finishes on its own.
	/// </summary>
	public IEnumerator CapAudio(AudioClip theClip, float volume, float duration, bool loop, string target3d = "", 
		float doppler = 0, float duckVolume = -1, bool voClip = false)
	{
		var capIndex = playClipOnOpenChannel(theClip, loop, volume, true, target3d, doppler, duckVolume, false, voClip);
		float timeBucket = 0;
		while(timeBucket < duration)
		{
			if(clipIsPlaying(capIndex) == false)
			{
				yield break;
			}

			timeBucket += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}

		// Stops only if the channel still holds this clip, so a channel reused meanwhile by
		// another sound is left alone.
		if(audioChannels[capIndex].audio.clip.name == theClip.name && clipIsPlaying(capIndex))
		{
			stopClipOnChannel(capIndex);
		}
	}

	/// <summary>
	/// Creates the first channel and loads the default talk clips.
	/// </summary>
	protected override void Init()
	{
		audioChannels = new ClipObject[MAX_CHANNELS];
		for(int e = 0; e < audioChannels.Length; ++e)
		{
			audioChannels[e] = null;
		}
		
		createAudioSource();

		SetTalkFolder("default");
	}

	#endregion


	#region Music 

	public void playMusic(string musicName, float volume = 1, float speed = 1, bool crossFade = false, bool sync = false, 
		bool fromMenu = false, bool force = false, bool fullVolume = false)
	{
		if((bool)Memory.Get("$block_music", false) == true && force == false)
		{
			return;
		}

		// Menu calls leave the remembered track untouched.
		if(fromMenu == false)
		{
			Memory.Set("currMusic", musicName);
			Memory.Set("$currMusic", musicName);
			Memory.Set("currMusicVolume", volume);
			Memory.Set("$currMusicVolume", volume);
		}


		_lastTrack = musicName;
		_lastVolume = volume;

		// _lastVolume stays unscaled, so a replay applies the current MusicVolume.
		volume *= MusicVolume;

		AudioClip theClip = LoadClip("Audio/Music/" + musicName);

		if(force == true)
		{
			// Cancels every coroutine on this manager, including fades, ducking, repeats and talk,
			// and releases their flags.
			StopAllCoroutines();
			_talk = false;
			_inFade = false;
			_stopFades = false;
		}

		if(theClip != null)
		{
			Memory.Set("music_" + musicName, true);

			// The per-track flag makes the counter rise only once for each distinct track.
			if((bool)Memory.Get("$achPersist_music_" + musicName, false) == false)
			{
				Memory.Set("$achPersist_music_" + musicName, true);
				float listening = (float)Memory.Get("$ach_audiophile", "[Memory Value Not Defined]");
				++listening;
				Memory.Set("$ach_audiophile", listening);
			}
		}

		if(_musicChannel != -1)
		{
			// With a null clip, the fade only fades the current track out.
			StartCoroutine
			(
				FadeAndPlayMusic(theClip, volume, speed, crossFade, sync, fullVolume)
			);
		}
		else
		{
			if(theClip == null)
			{
				return;
			}

			// The first track plays at once with no fade and claims the music channel.
			_musicChannel = playClipOnOpenChannel(theClip, true, volume);
			audioChannels[_musicChannel].reserved = true;
		}
	}

	/// <summary>
	/// Replays the last track at speed 10, a 0.05 s fade, and rescales every channel except the two
	/// music channels by SFXVolume.
	/// </summary>
	public void UpdateVariables()
	{
		playMusic(_lastTrack, _lastVolume, 10, false, false, false, false, false);

		for(int i = 0; i < audioChannels.Length; ++i)
		{
			if(i != _musicChannel && i != _crossFadeChannel && audioChannels[i] != null)
			{
				audioChannels[i].audio.volume = audioChannels[i].volume * SFXVolume;
			}
		}
	}

	/// <summary>
	/// Fades the music down to volume × MusicVolume, starts the waiting clip, and restores the
	/// music at the track's own volume taken when ducking began once the clip ends.
	/// </summary>
	public IEnumerator DuckVolumeRoutine(int clipIndex, float volume)
	{
		float currMusicVolume = _lastVolume;

		AudioClip clip = _musicChannel == -1 ? null : audioChannels[_musicChannel].audio.clip;
		if(clip != null)
		{
			playMusic(clip.name, volume, 5, false, false, false, false, false);

			while(audioChannels[_musicChannel].audio.volume > (volume * MusicVolume))
			{
				yield return new WaitForEndOfFrame();
			}
		}

		audioChannels[clipIndex].audio.Play();

		while(clipIsPlaying(clipIndex) == true)
		{
			yield return new WaitForEndOfFrame();
			if(clipIsPlaying(clipIndex) == false)
			{
				yield return new WaitForEndOfFrame();
			}
		}

		// Skips the restore if a different track took over the music channel meanwhile.
		if(null != clip && clip == audioChannels[_musicChannel].audio.clip)
		{
			playMusic(clip.name, currMusicVolume, 5, false, false, false, false, false);
		}
	}

	public void StopMusic(bool force = false)
	{
		if((bool)Memory.Get("$block_music", false) == true && force == false)
		{
			return;
		}

		// Clears the remembered track so UpdateVariables does not restore it.
		_lastTrack = string.Empty;
		
		Memory.Set("currMusic", string.Empty);
		Memory.Set("$currMusic", string.Empty);

		// A running fade is aborted first; otherwise the music fades straight out.
		StartCoroutine(_inFade == false ? FadeAndPlayMusic(null) : StopMusicNextFrame());
	}

	/// <summary>
	/// Holds _stopFades for one frame so every running or waiting fade exits, then releases the
	/// lock, stops the crossfade channel and fades the music out.
	/// </summary>
	IEnumerator StopMusicNextFrame()
	{
		_stopFades = true;

		yield return new WaitForEndOfFrame();

		_stopFades = false;
		_inFade = false;

		if(_crossFadeChannel != -1)
		{
			stopClipOnChannel(_crossFadeChannel);
		}

		StartCoroutine(FadeAndPlayMusic(null));
	}

	/// <summary>
	/// Runs are serialised by _inFade. If the clip differs, the current track fades out; without
	/// crossfade the clip is swapped and faded in, and with crossfade the new clip rises on the
	/// other channel at the same time. The same clip only changes volume.
	/// </summary>
	IEnumerator FadeAndPlayMusic(AudioClip theClip, float volume = 1, float speed = 1, bool crossFade = false, bool sync = false, bool fullVolume = false)
	{
		while(_inFade == true)
		{
			if(_stopFades == true)
			{
				yield break;
			}

			yield return new WaitForEndOfFrame();
		}

		_inFade = true;

		if(audioChannels.Length < _musicChannel || _musicChannel == -1)
		{
			_inFade = false;
			yield break;
		}

		AudioSource musicSource = audioChannels[_musicChannel].audio;

		AudioSource crossFadeSource = null;

		if(crossFade == true)
		{
			if(_crossFadeChannel == -1)
			{
				_crossFadeChannel = playClipOnOpenChannel(theClip, true, 0);
				audioChannels[_crossFadeChannel].reserved = true;
			}
			else
			{
				playClipOnChannel(theClip, _crossFadeChannel, true, 0);
			}

			crossFadeSource = audioChannels[_crossFadeChannel].audio;
			// With sync, the new track starts at the old track's current sample so matching tracks
			// stay aligned.
			crossFadeSource.timeSamples = sync == true ? musicSource.timeSamples : 0;
		}

		float bucket = 0;

		if(musicSource.clip != theClip)
		{
			float currVolume = musicSource.volume;
			while(bucket < 1)
			{
				if(_stopFades == true)
				{
					yield break;
				}

				// At 60 frames per second and speed 1, each frame adds 1/30, so the fade takes 30
				// frames.
				bucket += Time.deltaTime * MUSIC_SPEED * speed;
				musicSource.volume = Mathf.Lerp(currVolume, 0, bucket / 1);

				if(crossFade == true)
				{
					crossFadeSource.volume = Mathf.Lerp(0, volume, bucket / 1);
				}

				yield return new WaitForEndOfFrame();
			}

			if(crossFade == false)
			{
				musicSource.volume = 0;

				if(theClip == null)
				{
					musicSource.clip = null;
					_inFade = false;
					yield break;
				}

				playClipOnChannel(theClip, _musicChannel, true, 0);
				musicSource.timeSamples = 0;
			}
			else
			{
				// After the swap, _musicChannel names the channel playing the new track, and the
				// old one is stopped as the crossfade channel.
				int temp = _musicChannel;
				_musicChannel = _crossFadeChannel;
				_crossFadeChannel = temp;

				stopClipOnChannel(_crossFadeChannel);
				_inFade = false;

				yield break;
			}
		}

		bucket = 0;

		float clipVolume =  musicSource.volume;

		if(fullVolume == true)
		{
			// fullVolume jumps straight to the target and skips the fade-in.
			musicSource.volume = volume;
		}
		else
		{
			while(bucket < 1)
			{
				if(_stopFades == true)
				{
					yield break;
				}

				bucket += Time.deltaTime * MUSIC_SPEED * speed;
				musicSource.volume = Mathf.Lerp(clipVolume, volume, bucket / 1);
				yield return new WaitForEndOfFrame();
			}
		}

		_inFade = false;
	}

	#endregion

	/// <summary>
	/// Picks the lowest created channel that is not reserved and not playing, or creates one if
	/// allowed, and returns -1 when none is available. Persistence applies only to non-looping
	/// sounds. Reusing a channel already in PersistList removes it rather than keeping it, even
	/// when persist is true.
	/// </summary>
	public int playClipOnOpenChannel(AudioClip theClip, bool looping = false, float volume = 1.0f, bool createIfNeeded = true, string target3d = "", 
		float doppler = 0, float duckVolume = -1, bool persist = false, bool voClip = false)
	{
		for(int i = 0; i <= _lastChannel; ++i)
		{
			if(audioChannels[i] != null && audioChannels[i].reserved == false && audioChannels[i].audio.isPlaying == false)
			{
				playClipOnChannel(theClip, i, looping, volume, target3d, doppler, duckVolume, voClip);
				if(PersistList.Contains(i) == true)
				{
					PersistList.Remove(i);
				}
				else if(persist == true && looping == false)
				{
					PersistList.Add(i);
				}
				return i;
			}
		}

		if(createIfNeeded == true)
		{
			int newIndex = createAudioSource();
			if(newIndex != -1)
			{
				playClipOnChannel(theClip, newIndex, looping, volume, target3d, doppler, duckVolume, voClip);
				if(persist == true && looping == false)
				{
					PersistList.Add(newIndex);
				}
				return newIndex;
			}
		}

		return -1;
	}

	public bool clipIsPlaying(int clipIndex)
	{
		// Out-of-range indices count as not playing, so a -1 from a failed play is accepted.
		if(audioChannels.Length <= clipIndex || clipIndex < 0)
		{
			return false;
		}

		return audioChannels[clipIndex].audio.isPlaying;
	}

	public void SetTalkFolder(string folder)
	{
		// A folder starting with $ is a Memory key whose value is the folder name.
		if(folder.StartsWith("$"))
		{
			folder = (string)Memory.Get(folder, "[Memory Value Not Defined]");
		}
		//Load the correct files
		_talkClips = Resources.LoadAll<AudioClip>("Audio/Talk/" + folder);
	}

	public void Talk()
	{
		if(_talk == false)
		{
			StartCoroutine(TalkRoutine());
		}
	}

	public void StopTalking()
	{
		_talk = false;
	}

	/// <summary>
	/// Plays random talk clips back to back on one reserved channel until StopTalking clears _talk,
	/// which also stops the current clip.
	/// </summary>
	IEnumerator TalkRoutine()
	{
		_talk = true;
		while(_talk == true)
		{
			int clipIndex;

			if(_talkClips != null && _talkClips.Length > 0)
			{
				// For example, Random.value 0.4567 with 5 clips gives 456 % 5 = 1.
				clipIndex = (int)(UnityEngine.Random.value * 1000) % _talkClips.Length;
			}
			else
			{
				// No talk clips in this folder: nothing plays, and Talk can start again.
				_talk = false;
				yield break;
			}

			AudioClip currTalkClip = _talkClips[clipIndex];
			
			if(_talkChannel == -1)
			{
				_talkChannel = playClipOnOpenChannel(currTalkClip, false, SFXVolume);
				audioChannels[_talkChannel].reserved = true;
			}
			else
			{
				playClipOnChannel(currTalkClip, _talkChannel, false, SFXVolume);
			}
			
			while(_talk == true && audioChannels[_talkChannel].audio.isPlaying == true)
			{
				yield return new WaitForEndOfFrame();
			}
			
			stopClipOnChannel(_talkChannel);

			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Stopping coroutines also ends fades, ducking, repeats and talk, and releases their flags;
	/// every channel except the music channel and persisted ones is then silenced.
	/// </summary>
	public void Clear()
	{
		StopAllCoroutines();
		_talk = false;
		_inFade = false;
		_stopFades = false;

		for(int e = 0; e < audioChannels.Length; ++e)
		{
			if(e != _musicChannel && PersistList.Contains(e) == false)
			{
				stopClipOnChannel(e);
			}
		}
	}

	/// <summary>
	/// Moves the source back under the manager so a stopped 3D sound no longer follows its target.
	/// </summary>
	public void stopClipOnChannel(int chan)
	{
		if(chan < 0 || chan >= audioChannels.Length)
		{
			return;
		}

		if(audioChannels[chan] != null && audioChannels[chan].audio != null)
		{
			audioChannels[chan].audio.Stop();
			if(audioChannels[chan].audio.transform.parent != transform)
			{
				audioChannels[chan].audio.transform.parent = transform;
			}
		}
	}

	/// <summary>
	/// Returns the lowest matching index, optionally only among playing channels, or -1 when there
	/// is none.
	/// </summary>
	public int FindClipForSound(string clipName, bool onlyIfPlaying = false)
	{
		for(int e = 0; e < audioChannels.Length; ++e)
		{
			if(audioChannels[e] != null && audioChannels[e].audio != null && audioChannels[e].audio.clip != null)
			{
				if(audioChannels[e].audio.clip.name == clipName)
				{
					if(onlyIfPlaying == true)
					{
						if(clipIsPlaying(e) == true)
						{
							return e;
						}
					}
					else
					{
						return e;
					}
				}
			}
		}

		return -1;
	}

	/// <summary>
	/// Only the first channel holding this clip name is faded.
	/// </summary>
	public void SetClipVolume(string clipName, float volume, float time, bool voClip)
	{
		volume *= voClip == true ? VOVolume : SFXVolume;

		int index = FindClipForSound(clipName);
		if(index != -1)
		{
			StartCoroutine(SetClipVolumeRoutine(index, volume, time));
		}
	}

	public void FadeOutAllAudio(float time)
	{
		for(int i = 0; i < audioChannels.Length; ++i)
		{
			if(audioChannels[i] != null && audioChannels[i].audio != null)
			{
				StartCoroutine(SetClipVolumeRoutine(i, 0, time));
			}
		}
	}

	/// <summary>
	/// Lerps from the starting volume and sets the exact target on the last step; for example, with
	/// time 2 the volume is a quarter of the way there after 0.5 s. Adjusting stops once the
	/// channel stops playing.
	/// </summary>
	IEnumerator SetClipVolumeRoutine(int index, float volume, float time)
	{
		float currVolume = audioChannels[index].audio.volume;
		float timeBucket = 0;

		while(timeBucket < time && clipIsPlaying(index) == true)
		{
			timeBucket += Time.deltaTime;

			if(timeBucket >= time)
			{
				audioChannels[index].audio.volume = volume;
			}
			else
			{
				audioChannels[index].audio.volume = Mathf.Lerp(currVolume, volume, timeBucket / time);
			}
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Repeats until no playing channel holds the name; each stop makes the next search skip that
	/// channel. It also drops persistence and ends the repeat loop.
	/// </summary>
	public void StopSound(string clipName)
	{
		RepeatList.RemoveAll(name => name == clipName);

		int index = FindClipForSound(clipName, true);
		while(index != -1)
		{
			if(index != -1)
			{
				stopClipOnChannel(index);
				if(PersistList.Contains(index) == true)
				{
					PersistList.Remove(index);
				}
			}

			index = FindClipForSound(clipName, true);
		}
	}

	/// <summary>
	/// Stops matching sources directly, without reparenting them or touching the persist and repeat
	/// lists.
	/// </summary>
	public void stopClipWithName(string name)
	{
		foreach(ClipObject cObj in audioChannels)
		{
			if(cObj != null && cObj.audio.isPlaying && cObj.audio.clip.name == name)
			{
				cObj.audio.Stop();
			}
		}
	}

	public void pauseClipOnChannel(int chan)
	{
		if(chan > -1 && audioChannels.Length > chan)
		{
			audioChannels[chan].audio.Pause();
		}
	}

	#region Pause

	/// <summary>
	/// Filled by PauseEverything; ResumeEverything empties it.
	/// </summary>
	Stack<ClipObject> PausedList = new Stack<ClipObject>();

	public void PauseEverything()
	{
		for(int e = 0; e < audioChannels.Length; ++e)
		{
			if(audioChannels[e] != null && audioChannels[e].audio.isPlaying == true)
			{
				audioChannels[e].audio.Pause();
				PausedList.Push(audioChannels[e]);
			}
		}
	}

	public void ResumeEverything()
	{
		while(PausedList.Count > 0)
		{
			PausedList.Pop().audio.Play();
		}
	}

	public void PauseVO()
	{
		if(_voChannel > -1 && audioChannels.Length > _voChannel)
		{
			audioChannels[_voChannel].audio.Pause();
		}
	}

	public void UnPauseVO()
	{
		if(_voChannel > -1 && audioChannels.Length > _voChannel)
		{
			audioChannels[_voChannel].audio.UnPause();
		}
	}

	#endregion

	public void muteChannel(int chan)
	{
		if(chan > -1 && audioChannels.Length > chan)
		{
			// Toggles the mute state rather than setting it.
			audioChannels[chan].audio.mute = !audioChannels[chan].audio.mute;
		}
	}

	public bool isMuted(int chan)
	{
		return audioChannels[chan].audio.mute;
	}

	#region Structure Definition

	/// <summary>
	/// One channel: its source, the unscaled volume that UpdateVariables reapplies, and a reserved
	/// flag that keeps playClipOnOpenChannel from choosing it.
	/// </summary>
	public class ClipObject
	{
		public AudioSource audio;
		public float volume;
		public bool reserved;
	}

	#endregion
}
