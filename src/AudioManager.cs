/*
 * Plays named clips loaded from Resources under Sounds/, either as one-shots on a shared child
 * source or on new prefab objects under a caller's parent. Music sources are tracked so that
 * ToggleMusic can mute or unmute them, while the sound flag only blocks later sound calls. Both
 * flags are read from SettingsManager in Awake and written back on each toggle. A list of names,
 * emptied in LateUpdate, stops Play from firing the same clip twice in one frame. A separate map
 * from name to object holds music objects that RemoveMusic destroys.
 */
using System;
using System.Collections.Generic;
using PFExtensions;
using UnityEngine;
using UnityEngine.UI;

public class AudioManager : MonoBehaviour
{
	/// <summary>
	/// Sound one-shots play at half volume and music at full volume, both scaled by volumeScale in
	/// Play.
	/// </summary>
	private const float MUSIC_VOLUME = 1f;
	private const float SOUND_VOLUME = 0.5f;
	private static AudioManager _instance;
	/// <summary>
	/// Sources created for music; ToggleMusic drops destroyed entries and mutes the rest.
	/// </summary>
	private List<AudioSource> music;
	private Dictionary<string, GameObject> globalMusic;
	private bool musicEnabled = true;

	/// <summary>
	/// Names of clips played this frame; Play adds to it and LateUpdate clears it.
	/// </summary>
	private List<string> soundsNames = new List<string>();

	private bool soundEnabled = true;
	public AudioSource miscSoundSource;

	public static AudioManager instance { get; private set; }

	private void Awake()
	{
		if (instance == null) instance = this;
		instance.music = new List<AudioSource>();
		instance.globalMusic = new Dictionary<string, GameObject>();

		// If SettingsManager throws, the flag keeps its default of true; the sound flag below
		// works the same way.
		try
		{
			instance.musicEnabled = SettingsManager.IsMusicEnable();
		}
		catch (Exception)
		{
		}

		try
		{
			instance.soundEnabled = SettingsManager.IsSoundEnable();
		}
		catch (Exception)
		{
		}

		// Shared source for Play calls without a parent; PlayOneShot lets several clips overlap on
		// it.
		miscSoundSource = PrefabHelper.InstantiatePrefab("Sprites/Audio", gameObject, true).GetComponent<AudioSource>();
	}

	/// <summary>
	/// LateUpdate runs after every Update, so Play suppresses duplicate names for one frame only.
	/// </summary>
	void LateUpdate()
	{
		soundsNames.Clear();
	}

	public bool HasMusic(string musicName)
	{
		return globalMusic.ContainsKey(musicName);
	}

	/// <summary>
	/// A name that is already present is ignored, so the first object registered under it stays.
	/// </summary>
	public void AddMusic(string musicName, GameObject musicObject)
	{
		if (HasMusic(musicName))
		{
			return;
		}

		globalMusic.Add(musicName, musicObject);
	}

	/// <summary>
	/// Destroys the stored object as well as forgetting it; unknown names do nothing.
	/// </summary>
	public void RemoveMusic(string musicName)
	{
		if (!HasMusic(musicName))
		{
			return;
		}

		GameObject musicObject = globalMusic[musicName];
		globalMusic.Remove(musicName);
		Destroy(musicObject);
	}

	public bool GetMusicEnabled()
	{
		return musicEnabled;
	}

	public bool GetSoundEnabled()
	{
		return soundEnabled;
	}

	/// <summary>
	/// Unity's null check is true for destroyed sources, so they are dropped, and each remaining
	/// source gets mute set to the new state.
	/// </summary>
	public void ToggleMusic()
	{
		musicEnabled = !musicEnabled;
		List<AudioSource> newList = new List<AudioSource>();
		foreach (var audio in music)
		{
			if (audio == null) continue;
				
			audio.mute = !musicEnabled;
			newList.Add(audio);
		}

		music = newList;

		SettingsManager.SetMusic(musicEnabled);
	}

	/// <summary>
	/// Sounds that are already playing are not touched; only later calls see the flag.
	/// </summary>
	public void ToggleSound()
	{
		soundEnabled = !soundEnabled;
		SettingsManager.SetSound(soundEnabled);
	}

	/// <summary>Play audio in scene.</summary>
	/// <param name="audioName">Name of audio clip.</param>
	/// <param name="isMusic">If true - audio is treated as music.</param>
	public GameObject Play(string audioName, bool isMusic = false, GameObject parent = null, float volumeScale = 1)
	{
		// Music passes this check even when it is disabled, so it still plays, muted or at zero
		// volume.
		if (!isMusic && !soundEnabled)
		{
			return null;
		}
		
		// A name already played this frame returns null, whether it is a sound or music.
		foreach (var name in soundsNames)
		{
			if (name == audioName)
				return null;
		}

		AudioClip audioClip = GetAudioClip(audioName);
		if (parent == null)
		{
			
			// For example, a sound with volumeScale 0.8 plays at 0.5 * 0.8 = 0.4, and music plays
			// at 0.8, or at 0 when music is off.
			float volume = isMusic ? MUSIC_VOLUME * volumeScale : SOUND_VOLUME * volumeScale;
			if (isMusic && !musicEnabled)
			{
				volume = 0;
			}

			miscSoundSource.PlayOneShot(audioClip, volume);
			// In this branch the name is recorded for both kinds, unlike the parented branch,
			// which records only sounds.
			soundsNames.Add(audioName);
			
			return null;
		}
		else
		{
			// Parented audio gets its own object, which is returned so the caller can keep or
			// destroy it.
			GameObject obj = PrefabHelper.InstantiatePrefab("Sprites/Audio", parent, true);
			AudioSource audio = obj.GetComponent<AudioSource>();
			audio.PlayOneShot(audioClip);

			if (isMusic)
			{
				music.Add(audio);
				if (!musicEnabled)
				{
					audio.mute = true;
				}
			}
			else
			{
				soundsNames.Add(audioName);
			}

			audio.Play();
			return obj;
		}
	}

	/// <summary>Play audio in scene by looping it endlessly.</summary>
	/// <param name="audioName">Name of audio clip.</param>
	/// <param name="parent">Parent gameobject of audio source.</param>
	/// <param name="isMusic">If true - audio is treated as music.</param>
	public GameObject PlayLooped(string audioName, bool isMusic, GameObject parent)
	{
		// Looped audio is not checked against the list of names played this frame.
		if (!isMusic && !soundEnabled)
		{
			return null;
		}

		AudioClip audioClip = GetAudioClip(audioName);
		GameObject obj = PrefabHelper.InstantiatePrefab("Sprites/Audio", parent, true);
		AudioSource audio = obj.GetComponent<AudioSource>();
		// Setting clip and loop before Play makes the clip repeat until the returned object is
		// destroyed or the source is stopped.
		audio.loop = true;
		audio.clip = audioClip;

		if (isMusic)
		{
			music.Add(audio);
			if (!musicEnabled)
			{
				audio.mute = true;
			}
		}
		else
		{
			// Sounds get the fixed half volume, while music keeps whatever volume the prefab's
			// source has.
			audio.volume = SOUND_VOLUME;
		}

		audio.Play();
		return obj;
	}

	public GameObject PlayDelayed(string audioName, bool isMusic, float delay, GameObject parent)
	{
		if (!isMusic && !soundEnabled)
		{
			return null;
		}

		AudioClip audioClip = GetAudioClip(audioName);
		GameObject obj = PrefabHelper.InstantiatePrefab("Sprites/Audio", parent, true);
		AudioSource audio = obj.GetComponent<AudioSource>();
		audio.clip = audioClip;

		if (isMusic)
		{
			music.Add(audio);
			if (!musicEnabled)
			{
				audio.mute = true;
			}
		}
		else
		{
			audio.volume = SOUND_VOLUME;
		}

		// delay is in seconds; the object exists at once and starts sounding after the delay.
		audio.PlayDelayed(delay);
		return obj;
	}

	// returns null if the clip is not found
	static AudioClip GetAudioClip(string audioName)
	{
		var filePath = GetSoundFilePath(audioName);
		var audioClip = Resources.Load(filePath) as AudioClip;
		return audioClip;
	}

	static string GetSoundFilePath(string audioName)
	{
		return "Sounds/" + audioName;
	}
}
