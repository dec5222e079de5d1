/*
 * Keeps the game's chosen song playing through the shared MediaPlayer, but only while the platform
 * grants the game control of playback. Play records the desired song and either starts it or
 * raises PromptGameHasControl. Update polls control and player state once per PollDelay seconds,
 * then plays, resumes or stops to match the desired song. The Activated handler rechecks when the
 * game regains focus. A failed start or resume clears the desired song and raises PlaybackFailed,
 * so polling does not retry it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;

namespace RenbeTec.Sound
{
	//plays background music, sometimes prompting user for permission to change current playback
	//to the game (XnaMusicManager)
	public class BackgroundMusicManager : GameComponent
	{
		#region Properties

		public bool IsGameMusicPlaying
		{
			get;
			private set;
		}

		#endregion

		#region Fields

		const float PollDelay = 1f;

		float gameHasControlTimer = 0;
		bool gameHasControl = false;

		Song currentSong;

		#endregion

		#region Events

		public event System.EventHandler<System.EventArgs> PromptGameHasControl;
		public event System.EventHandler<System.EventArgs> PlaybackFailed;

		#endregion

		#region constructor

		public BackgroundMusicManager(Game game)
			: base(game)
		{
			// Control is sampled once here, and Play relies on this cached value until the next
			// poll or activation.
			gameHasControl = MediaPlayer.GameHasControl;

			game.Activated += new System.EventHandler<System.EventArgs>(game_Activated);
		}

		void game_Activated(object sender, System.EventArgs e)
		{
			gameHasControl = MediaPlayer.GameHasControl;

			if (gameHasControl && currentSong != null &&
				MediaPlayer.State != MediaState.Playing)
			{
				PlaySongSafe();
			}
		}

		#endregion

		#region Methods

		//call this to specify the desired song to play in the background
		public void Play(Song song)
		{
			currentSong = song;
			//assume playback is started with positive control otherwise trigger
			//http://xboxforums.create.msdn.com/forums/p/62782/395745.aspx
			if (gameHasControl)
			{
				PlaySongSafe();
			}
			else
			{
				//prompt the user for control
				if (PromptGameHasControl != null)
				{
					//http://social.msdn.microsoft.com/Forums/en-US/xnaframework/thread/e77493af-3663-4d59-a407-d8bf7626e898
					PromptGameHasControl(this, System.EventArgs.Empty);
				}
			}
		}

		//call this to stop playback of a song until more control can be had
		public void Stop()
		{
			// Clearing the desired song also keeps later polls from restarting it. Without
			// control, MediaPlayer is not touched.
			currentSong = null;

			if (gameHasControl)
			{
				MediaPlayer.Stop();
			}
		}

		//monitor playback
		public override void Update(GameTime gameTime)
		{
			gameHasControlTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;

			// At 1/60 second frames this polls once every 60 updates; the timer restarts at zero,
			// dropping any excess.
			if (gameHasControlTimer >= PollDelay)
			{
				gameHasControlTimer = 0;
				//http://xboxforums.create.msdn.com/forums/t/17530.aspx
				//Game does not conntrol the queue, it controls playback if any
				gameHasControl = MediaPlayer.GameHasControl;
				MediaState state = MediaPlayer.State;
				Song song = MediaPlayer.Queue.ActiveSong;

				if (gameHasControl)
				{
					if (currentSong != null)
					{
						//play desired song
						if (state == MediaState.Playing)
						{
							//do nothing
						}
						else if (state == MediaState.Paused)
						{
							//resume
							ResumeSongSafe();
						}
						else
						{
							//start playing desired song
							PlaySongSafe();
						}
					}
					else
					{
						//game doesn't want to play anything.. stop if necessary
						if (state != MediaState.Stopped)
						{
							MediaPlayer.Stop();
						}
					}
				}

				// Uses the state read before this poll acted, so a song started in this poll
				// counts as playing only from the next one.
				IsGameMusicPlaying = (state == MediaState.Playing && gameHasControl);
			}
		}

		private void PlaySongSafe()
		{
			if (currentSong != null)
			{
				try
				{
					MediaPlayer.Play(currentSong);
				}
				catch (InvalidOperationException)
				{
					currentSong = null;

					if (PlaybackFailed != null)
					{
						PlaybackFailed(this, System.EventArgs.Empty);
					}
				}
			}
		}

		private void ResumeSongSafe()
		{
			try
			{
				MediaPlayer.Resume();
			}
			catch (InvalidOperationException)
			{
				currentSong = null;

				if (PlaybackFailed != null)
				{
					PlaybackFailed(this, System.EventArgs.Empty);
				}
			}
		}

		#endregion
	}
}
