/*
 * A yes/no message box that offers to share the player's high score. When given a gameplay screen,
 * construction renders that screen into its RenderTargetScreenshot over the doubled game bounds.
 * Accepting saves that target as a PNG and passes it to the share call with a message holding the
 * high score and the store link.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Text;
using RenbeTec.GameStateScreens;
using RenbeTec.GameState;
using RenbeTec.Phone;

namespace SpaceInvader7.Screens
{
	public class ChallengeScreen : PhoneMessageBox
	{

		private GameplayScreen _gameplayScreen;

		public ChallengeScreen(GameplayScreen gameplayScreen)
			: base("Challenge", "Send your HI-SCORE\nto challenge friends now?", MessageBoxButton.Accept | MessageBoxButton.Reject)
		{
			Padding *= 1.5f;
			_gameplayScreen = gameplayScreen;
			// With a null gameplay screen no screenshot is drawn and Accepted is not hooked, so
			// accepting leaves nothing to share.
			if (gameplayScreen != null)
			{
				var r = GameRegions.DoubleGameBounds;

				gameplayScreen.Draw(new GameTime(), gameplayScreen.RenderTargetScreenshot, new Viewport(r), r, r);

				Accepted += ChallengeScreen_Accepted;
			}
		}

		void ChallengeScreen_Accepted(object sender, PlayerIndexEventArgs e)
		{
			var sb = new StringBuilder("You should check out this remaster, it's the best Space Invaders I've ever seen and brilliant fun!\n\n");
			sb.AppendFormat("Can you beat my new HI-SCORE of {0}? (see in pic)\n\n", _gameplayScreen.HighScore);
			sb.AppendLine(Purchasing.StoreChallengeUrl);
			Sharing.ShareImage(Sharing.SaveTexture(_gameplayScreen.RenderTargetScreenshot, "screenshot.png"), "Choose friends to challenge!", "This Space Invaders game is outstanding!", sb.ToString());
		}
	}
}
