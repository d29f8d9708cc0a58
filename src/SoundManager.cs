/*
 * Plays sound effects through a pool of AudioSource channels on one persistent object, with a
 * separate music source taken from the AudioSource already on it. PlayClip takes the first idle
 * channel, optionally limited by a bitmask, and returns its index or -1. Callers can later stop or
 * adjust that channel by index. Per-channel arrays hold start and target volumes plus transition
 * start and duration; the timed SetVolume overloads only record these. Effects are skipped when
 * GameManager's sound volume is zero, music when its music volume is.
 */
using System.Collections;
using UnityEngine;

public class SoundManager : MonoBehaviour {
	private AudioSource[] sources;
	public int sourcesNumber = 16;
	
	private float[] oldVolume;
	private float[] newVolume;
	private float[] transitionStart;
	private float[] transitionTime;

	/// <summary>
	/// Fetched before the pool components are added, so it refers to the AudioSource already on the
	/// object.
	/// </summary>
	private AudioSource gameMusic;

	public static SoundManager instance;

	private void Awake() {
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad(gameObject);
			
			gameMusic = GetComponent<AudioSource>();
			
			sources = new AudioSource[sourcesNumber];
			for (int i = 0; i < sources.Length; i++) {
				sources[i] = (AudioSource)gameObject.AddComponent(typeof(AudioSource));
			}

			oldVolume = new float[sources.Length];
			newVolume = new float[sources.Length];
			transitionStart = new float[sources.Length];
			transitionTime = new float[sources.Length];
			for (int i = 0; i < sources.Length; i++) {
				oldVolume[i] = 1;
				newVolume[i] = 1;
				transitionStart[i] = 0;
				transitionTime[i] = 0.00001f;
			}
			
		}
		else {
			Destroy(gameObject);
		}
	}
	
	/// <summary>
	/// Both endpoints match the new value, so no transition is left pending for the channel.
	/// </summary>
	public void SetVolume(int i, float newVol) {
		oldVolume[i] = newVol;
		newVolume[i] = newVol;
		sources[i].volume = newVol;
	}

	/// <summary>
	/// Records a fade from the current volume to newVol over time seconds from now; the source
	/// volume itself is unchanged here.
	/// </summary>
	public void SetVolume(int i, float newVol, float time) {
		oldVolume[i] = sources[i].volume;
		newVolume[i] = newVol;
		transitionStart[i] = Time.time;
		transitionTime[i] = time;
	}

	public void SetVolumeAll(float newVol) {
		for (int k=0; k<sources.Length; k++) {
			AudioSource source = sources[k];
			oldVolume[k] = newVol;
			newVolume[k] = newVol;
			source.volume = newVol;
		}
	}
	
	public void SetVolumeMusic(float newVol) {
		gameMusic.volume = newVol;
	}

	/// <summary>
	/// Affects every channel holding the clip, whether or not it is playing.
	/// </summary>
	public void SetVolume(AudioClip clip, float newVol) {
		for (int k=0; k<sources.Length; k++) {
			AudioSource source = sources[k];
			if (source.clip == clip) {
				oldVolume[k] = newVol;
				newVolume[k] = newVol;
				source.volume = newVol;
			}
		}
	}

	public void SetVolume(AudioClip clip, float newVol, float time) {
		for (int k=0; k<sources.Length; k++) {
			AudioSource source = sources[k];
			if (source.clip == clip) {
				oldVolume[k] = source.volume;
				newVolume[k] = newVol;
				transitionStart[k] = Time.time;
				transitionTime[k] = time;
			}
		}
	}

	/// <summary>
	/// With channels 0 and 1 busy the clip goes to channel 2 and 2 is returned; with all channels
	/// busy or sound volume 0 the result is -1.
	/// </summary>
	public int PlayClip(AudioClip clip, bool loop, float volume) {
		if (GameManager.instance.soundVolume > 0) {
			for (int i=0 ; i<sources.Length ; i++) {
				AudioSource source = sources[i];
				if (!source.isPlaying) {
					source.clip = clip;
					source.loop = loop;
					source.Play();
					
					SetVolume(i, volume);
	
					return i;
				}
			}
		}

		return -1;
	}

	public int PlayClip(AudioClip clip, bool loop = false) {
		return PlayClip(clip, loop, 1);
	}
	
	/// <summary>
	/// Bit i of mask allows channel i; mask 6 (binary 110) allows channels 1 and 2. Volume is
	/// always set to 1.
	/// </summary>
	public int PlayClip(AudioClip clip, int mask, bool loop) {
		if (GameManager.instance.soundVolume > 0) {
			for (int i=0 ; i<sources.Length ; i++) {
				if ((mask & (1 << i)) > 0) {
					if (!sources[i].isPlaying) {
						sources[i].clip = clip;
						sources[i].loop = loop;
						sources[i].Play();
						
						SetVolume(i, 1);
		
						return i;
					}
				}
			}
		}

		return -1;
	}
	
	/// <summary>
	/// A coroutine: it runs only when passed to StartCoroutine, and the channel index is discarded.
	/// </summary>
	public IEnumerator PlayClipDelayed(AudioClip clip, float delay, bool loop = false, float volume = 1) {
		yield return new WaitForSeconds(delay);
	    
		PlayClip(clip, loop, volume);
	}

	public IEnumerator PlayMusicDelayed(AudioClip clip, float delay, bool loop = false, float volume = 1) {
		yield return new WaitForSeconds(delay);
	    
		PlayMusic(clip, loop, volume);
	}

	/// <summary>
	/// Stops the current music before swapping the clip; nothing happens when music volume is 0 or
	/// there is no music source.
	/// </summary>
	public void PlayMusic(AudioClip clip, bool loop, float volume = 1f) {
		if (GameManager.instance.musicVolume > 0.0f && gameMusic != null) {
			gameMusic.Stop();
			gameMusic.clip = clip;
			gameMusic.loop = loop;
			gameMusic.volume = volume;
			gameMusic.Play();
		}
	}

	public void PauseClip(AudioClip clip) {
		foreach (AudioSource source in sources) {
			if (source.clip == clip && source.isPlaying) {
				source.Pause();
			}
		}
	}

	public void PauseMusic() {
		gameMusic.Pause();
	}
	
	public void UnpauseMusic() {
		gameMusic.UnPause();
	}

	public void StopClip(AudioClip clip) {
		foreach (AudioSource source in sources) {
			if (source.clip == clip) {
				source.Stop();
				// Clearing the clip keeps clip-based lookups and IsClipSounding from matching this
				// channel later.
				source.clip = null;
			}
		}
	}

	public void StopMusic() {
		if (gameMusic != null)
			gameMusic.Stop();
	}
	
	public void StopChannel(int i) {
		// The check skips -1 from a failed PlayClip; an index beyond the pool would throw.
		if (i >= 0 && sources[i] != null) {
			sources[i].Stop();
		}
	}

	public IEnumerator StopChannelDelayed(int i, float delay) {
		yield return new WaitForSeconds(delay);
	    
		StopChannel(i);
	}

	public void StopAll() {
		foreach (AudioSource source in sources) {
			if (source != null)
				source.Stop();
		}
	}
	
	/// <summary>
	/// True if any channel holding the clip is playing; paused channels do not count.
	/// </summary>
	public bool IsClipSounding(AudioClip clip) {
		bool isSounding = false;
	    
		foreach (AudioSource source in sources) {
			if (source.clip != null && source.clip.Equals(clip) && source.isPlaying) {
				isSounding = true;
			}
		}

		return isSounding;
	}

}
