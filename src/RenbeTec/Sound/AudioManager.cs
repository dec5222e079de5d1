/*
 * Abstract sound bank. A subclass supplies asset names and a content folder, and Initialize loads
 * each SoundEffect and keeps one instance per name. The play, stop, pause and music methods look
 * sounds up by that name and ignore unknown ones. Initialize must run before any of them, because
 * the dictionary is created there.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace RenbeTec.Sound
{
	public abstract class AudioManager : GameComponent
	{
		//abstracted location of SoundEffectInstances
		Dictionary<string, SoundEffectInstance> soundBank;

		protected abstract string[,] SoundNames { get; }
		protected abstract string SoundLocation { get; }

		public AudioManager(Game game)
			: base(game)
		{
		}

		public override void Initialize()
		{
			soundBank = new Dictionary<string, SoundEffectInstance>();

			// Each row of SoundNames holds an asset name and then a key. With SoundLocation
			// "Sounds/" and the row {"laser", "shot"}, asset Sounds/laser is stored under shot. A
			// repeated key makes Dictionary.Add throw.
			for (int i = 0; i < SoundNames.GetLength(0); i++)
			{
				//load SoundEffect objects and extract SoundEffectInstance objects into the dictionary
				SoundEffect soundEffect = Game.Content.Load<SoundEffect>(SoundLocation + SoundNames[i, 0]);
				soundBank.Add(SoundNames[i, 1], soundEffect.CreateInstance());
			}

			base.Initialize();
		}

		/// <summary>
		/// Returns null for an unknown name instead of throwing.
		/// </summary>
		public SoundEffectInstance this[string soundName]
		{
			get
			{
				if (soundBank.ContainsKey(soundName))
				{
					return soundBank[soundName];
				}
				return null;
			}
		}

		public void PlaySound(string soundName)
		{
			if (soundBank.ContainsKey(soundName))
			{
				soundBank[soundName].Play();
			}
		}

		public void PlaySound(string soundName, bool isLooped)
		{
			if (soundBank.ContainsKey(soundName))
			{
				if (soundBank[soundName].IsLooped != isLooped)
				{
					soundBank[soundName].IsLooped = isLooped;
				}
				soundBank[soundName].Play();
			}
		}

		public void StopSound(string soundName)
		{
			if (soundBank.ContainsKey(soundName))
			{
				soundBank[soundName].Stop();
			}
		}

		public void StopSounds()
		{
			//stops all non-stopped sounds
			foreach (SoundEffectInstance sound in soundBank.Values.Where(sound => sound.State != SoundState.Stopped))
			{
				sound.Stop();
			}
		}

		public void PauseSounds()
		{
			PauseResumeSounds(true);
		}

		public void ResumeSounds()
		{
			PauseResumeSounds(false);
		}

		private void PauseResumeSounds(bool isPause)
		{
			// Pausing acts on playing sounds, while resuming acts on paused ones, whose Play
			// continues from where they stopped.
			SoundState state = isPause ? SoundState.Playing : SoundState.Paused;

			foreach (SoundEffectInstance sound in soundBank.Values.Where(sound => sound.State == state))
			{
				if (isPause)
				{
					sound.Pause();
				}
				else
				{
					sound.Play();
				}
			}
		}


		//terminate a previsouly played sound and play the specified one as a looped sound
		public void PlayMusic(string musicSoundName)
		{
			// The previous music stops immediately even when the new name is unknown; in that case
			// nothing plays afterwards.
			if (musicSound != null)
			{
				musicSound.Stop(true);
			}

			if (soundBank.ContainsKey(musicSoundName))
			{
				musicSound = soundBank[musicSoundName];
				if (!musicSound.IsLooped)
				{
					musicSound.IsLooped = true;
				}

				musicSound.Play();
			}
		}

		//release cached sounds
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					//dispose of dictionary entries
					foreach (KeyValuePair<string, SoundEffectInstance> entry in soundBank)
					{
						entry.Value.Dispose();
					}

					soundBank.Clear();
					soundBank = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		//some sounds that currently play on their own singularly like a musical track
		private SoundEffectInstance musicSound;
		
	}
}
