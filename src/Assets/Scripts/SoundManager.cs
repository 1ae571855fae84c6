/*
 * Init lazily creates the host with two AudioSources: a looping one for music and one for effects.
 * PlaySound, PlayMusic and PlayMusicNow call Init themselves. The GlobalSoundMute setter and
 * Update do nothing until Init has run. Update must run every frame to move MusicFade: while a
 * track change is pending, the volume falls to 0, StartMusic swaps the clip, and the volume climbs
 * back to 1. Muting forces the music volume to 0 but keeps MusicFade, so unmuting restores the
 * current fade level. Clips are cached by name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QualeVel
{
	// Music and sound effects on one lasting "SoundManager" object. There are no sound files: a clip is a placeholder
	// named after the sound or track.
	public static class SoundManager
	{
		public const float MusicFadeTime = 1.0f;

		static GameObject Host;
		static AudioSource Music;
		static AudioSource Sounds;
		static readonly Dictionary<string, AudioClip> Clips = new Dictionary<string, AudioClip>();

		static string NextMusic;
		/// <summary>
		/// Music volume factor from 0 to 1, applied whenever sound is not muted.
		/// </summary>
		static float MusicFade = 1.0f;
		static bool _GlobalSoundMute;

		public static bool GlobalSoundMute
		{
			get { return _GlobalSoundMute; }
			set
			{
				_GlobalSoundMute = value;
				if (Host == null)
				{
					return;
				}
				if (_GlobalSoundMute)
				{
					Sounds.Stop();
				}
				Music.volume = _GlobalSoundMute ? 0.0f : MusicFade;
			}
		}

		public static void Init()
		{
			if (Host != null)
			{
				return;
			}
			Host = new GameObject("SoundManager");
			Object.DontDestroyOnLoad(Host);
			Music = Host.AddComponent<AudioSource>();
			Music.loop = true;
			Sounds = Host.AddComponent<AudioSource>();
			NextMusic = null;
			MusicFade = 1.0f;
		}

		// Fades the music out before a track change and back in after it.
		public static void Update()
		{
			if (Host == null)
			{
				return;
			}
			if (NextMusic != null)
			{
				// With MusicFadeTime at 1, a full fade-out takes about one second. At 60 fps, each
				// frame takes roughly 0.017 off.
				MusicFade -= Time.deltaTime / MusicFadeTime;
				if (MusicFade <= 0.0f)
				{
					MusicFade = 0.0f;
					// The new track starts at volume 0, and the else branch then fades it back in.
					StartMusic(NextMusic, true);
					NextMusic = null;
				}
			}
			else if (MusicFade < 1.0f)
			{
				MusicFade = Mathf.Min(1.0f, MusicFade + Time.deltaTime / MusicFadeTime);
			}
			Music.volume = _GlobalSoundMute ? 0.0f : MusicFade;
		}

		public static AudioClip GetClip(string Name)
		{
			AudioClip Clip;
			// One clip object per name, reused on every later request.
			if (!Clips.TryGetValue(Name, out Clip))
			{
				Clip = new AudioClip();
				Clip.name = Name;
				Clips[Name] = Clip;
			}
			return Clip;
		}

		// As Actor.PlaySound: a randomness of 0 means the fixed pitch/volume 1 + mod.
		public static void PlaySound(string Name, bool bLoop = false, float PitchRandomness = 0, float VolumeRandomness = 0, float PitchMod = 0, float VolumeMod = 0)
		{
			if (_GlobalSoundMute || string.IsNullOrEmpty(Name))
			{
				return;
			}
			Init();
			// A PitchRandomness of 0.1 picks a pitch between 0.9 and 1.1 and ignores PitchMod.
			// With 0 randomness and a PitchMod of 0.2, the pitch is 1.2.
			Sounds.pitch = PitchRandomness == 0 ? 1 + PitchMod : Random.Range(1 - PitchRandomness, 1 + PitchRandomness);
			Sounds.volume = VolumeRandomness == 0 ? 1 + VolumeMod : Random.Range(1 - VolumeRandomness, 1 + VolumeRandomness);
			// There is one effects source, so a new sound cuts off the one playing.
			Sounds.loop = bLoop;
			Sounds.clip = GetClip(Name);
			Sounds.Play();
		}

		// Cross-fades to a looping track; the same track keeps playing.
		public static void PlayMusic(string Track)
		{
			Init();
			if (Music.isPlaying && Music.clip != null && Music.clip.name == Track)
			{
				// Asking for the track already playing also cancels any pending change.
				NextMusic = null;
				return;
			}
			if (!Music.isPlaying)
			{
				// With nothing playing there is nothing to fade out, so the track starts silent
				// and fades in.
				MusicFade = 0.0f;
				StartMusic(Track, true);
				return;
			}
			// A second call before the fade-out ends replaces the queued track.
			NextMusic = Track;
		}

		public static void PlayMusicNow(string Track, bool bLoop)
		{
			Init();
			// Cancels any queued change and plays at full volume with no fade.
			NextMusic = null;
			MusicFade = 1.0f;
			StartMusic(Track, bLoop);
		}

		static void StartMusic(string Track, bool bLoop)
		{
			Music.Stop();
			Music.clip = GetClip(Track);
			Music.loop = bLoop;
			Music.volume = _GlobalSoundMute ? 0.0f : MusicFade;
			Music.Play();
		}
	}
}
