/*
 * Plays one-shot sound effects loaded from Resources under "SE/", each on its own temporary
 * GameObject tagged "SE" that is destroyed when the clip ends. Turning Mute on destroys every such
 * object, which stops any effects still playing.
 */
using System;
using UnityEngine;
using UniRx.Diagnostics;
using Logger = UniRx.Diagnostics.Logger;

public static class SE
{
	static readonly Logger logger = new Logger("SE");

	static bool mute = false;
	public static bool Mute { 
		get {
			return mute; 
		}
		set {
			mute = value;

			if (mute) {
				foreach(var se in GameObject.FindGameObjectsWithTag("SE")) {
					UnityEngine.Object.Destroy(se);
				}
			}
		}
	}

	public static void Play(string name)
	{
		Play (name, 1.0f);
	}

	public static void Play(string name, float volume)
	{
		if (Mute) return;

		var path = "SE/" + name;
		var clip = (AudioClip)Resources.Load(path);
		if (!clip) {
			logger.WarningFormatLazy (string.Format ("SE `{0}' not found.", path));
			return;
		}

		var go = new GameObject ("SE", typeof(AudioSource));
		go.tag = "SE";
		var source = go.GetComponent<AudioSource>();
		source.volume = volume;
		source.clip = clip;
		source.mute = Mute;
		source.Play ();
		
		// Scheduled for the clip length so the object lives exactly as long as the sound.
		UnityEngine.Object.Destroy (go, clip.length);
	}
}
