/*
 * Exercises AudioManager and BackgroundMusicManager without real sound assets. SoundContent
 * returns a second of silence for any asset and records the names asked for. GameSounds maps asset
 * files under "Sounds/" to short names and installs SoundContent before Initialize loads them. The
 * music tests play a silent .ogg that sits beside this source through MediaPlayer. They then check
 * that Update brings playback back after an outside pause or stop, and that a song which cannot
 * start is reported once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using RenbeTec.Sound;
using Xunit;

namespace SpaceInvader7.Tests
{
    [Collection("Graphics")]
    public class LibrarySoundTests
    {
        // Hands out a second of silence for every sound asked for and notes the names.
        private class SoundContent : ContentManager
        {
            public readonly List<string> Loaded = new List<string>();

            public SoundContent(IServiceProvider services) : base(services) { }

            public override T Load<T>(string assetName)
            {
                Loaded.Add(assetName);
                // 44100 bytes of 16-bit mono at 22050 Hz is 22050 samples, one second of silence.
                return (T)(object)new SoundEffect(new byte[44100], 22050, AudioChannels.Mono);
            }
        }

        private class GameSounds : AudioManager
        {
            public GameSounds(LibraryGame game) : base(game)
            {
                // The content manager is replaced before Initialize, so every sound load goes
                // through SoundContent and is recorded.
                game.Content = new SoundContent(game.Services);
                Initialize();
            }

            /// <summary>
            /// Each row pairs the asset file with the short name callers use, so "shoot" loads as
            /// "shot" and "ufo_lowpitch" as "ufo". Row order is the load order checked below.
            /// </summary>
            protected override string[,] SoundNames => new[,] { { "shoot", "shot" }, { "ufo_lowpitch", "ufo" } };
            protected override string SoundLocation => "Sounds/";
        }

        /// <summary>
        /// CallerFilePath supplies this source file's compile-time path, so the .ogg is looked up
        /// beside the test source rather than in the output folder.
        /// </summary>
        private static Song Silence([CallerFilePath] string source = "")
        {
            return Song.FromUri("silence", new Uri(Path.Combine(Path.GetDirectoryName(source), "LibrarySilence.ogg")));
        }

        [Fact]
        public void AudioManager_PlaysPausesResumesAndStopsItsNamedSounds()
        {
            using var game = new LibraryGame();
            var sounds = new GameSounds(game);
            var states = new List<SoundState>();
            // State is read after each step: Playing, Paused, Playing, Stopped.
            foreach (Action step in new Action[] { () => sounds.PlaySound("shot"), sounds.PauseSounds, sounds.ResumeSounds, () => sounds.StopSound("shot") })
            {
                step();
                states.Add(sounds["shot"].State);
            }
            // The true argument makes the sound loop, which IsLooped confirms, and StopSounds
            // stops it.
            sounds.PlaySound("ufo", true);
            states.Add(sounds["ufo"].State);
            sounds.StopSounds();
            states.Add(sounds["ufo"].State);

            Assert.Equal(new[] { "Sounds/shoot", "Sounds/ufo_lowpitch" }, ((SoundContent)game.Content).Loaded);
            Assert.Equal(new[] { SoundState.Playing, SoundState.Paused, SoundState.Playing, SoundState.Stopped, SoundState.Playing, SoundState.Stopped }, states);
            Assert.True(sounds["ufo"].IsLooped);
        }

        [Fact]
        public void AudioManager_LoopsOneMusicSoundAtATimeAndIgnoresUnknownNames()
        {
            using var game = new LibraryGame();
            var sounds = new GameSounds(game);
            sounds.PlayMusic("ufo");
            // Starting a second music sound stops the first one and loops the new one.
            sounds.PlayMusic("shot");
            Assert.Equal((SoundState.Stopped, SoundState.Playing, true), (sounds["ufo"].State, sounds["shot"].State, sounds["shot"].IsLooped));

            // Unknown names do not throw and the indexer returns null for them. PlayMusic with an
            // unknown name still leaves the earlier music stopped.
            sounds.PlaySound("laser");
            sounds.StopSound("laser");
            sounds.PlayMusic("laser");
            Assert.Null(sounds["laser"]);
            Assert.Equal(SoundState.Stopped, sounds["shot"].State);
        }

        [Fact]
        public void BackgroundMusic_KeepsItsSongPlayingUntilStopped()
        {
            using var game = new LibraryGame();
            using Song song = Silence();
            var music = new BackgroundMusicManager(game);
            int failures = 0;
            music.PlaybackFailed += (s, e) => failures++;

            // Each Update runs after an outside change to MediaPlayer. After a pause and after a
            // stop, the next Update brings the song back to Playing. After music.Stop, Update
            // leaves it stopped, and no failure is raised.
            music.Play(song);
            music.Update(LibraryGame.Frame(1));
            bool playing = music.IsGameMusicPlaying;
            MediaPlayer.Pause();
            music.Update(LibraryGame.Frame(1));
            MediaState resumed = MediaPlayer.State;
            MediaPlayer.Stop();
            music.Update(LibraryGame.Frame(1));
            MediaState restarted = MediaPlayer.State;
            music.Stop();
            music.Update(LibraryGame.Frame(1));

            Assert.Equal((true, MediaState.Playing, MediaState.Playing), (playing, resumed, restarted));
            Assert.Equal((MediaState.Stopped, false, 0), (MediaPlayer.State, music.IsGameMusicPlaying, failures));
        }

        [Fact]
        public void BackgroundMusic_ReportsAFailedStartOnceAndDoesNotRetryIt()
        {
            using var game = new LibraryGame();
            Song song = Silence();
            // Disposing the song before Play makes its start fail. One Update then raises
            // PlaybackFailed once and leaves MediaPlayer stopped.
            song.Dispose();
            var music = new BackgroundMusicManager(game);
            int failures = 0;
            music.PlaybackFailed += (s, e) => failures++;

            music.Play(song);
            music.Update(LibraryGame.Frame(1));

            Assert.Equal((1, MediaState.Stopped), (failures, MediaPlayer.State));
        }
    }
}
