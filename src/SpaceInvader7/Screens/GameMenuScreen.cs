/*
 * Base for full-screen game menus: tap gestures only and wider entry padding. Title and item
 * positions are recomputed on every update so they follow the current orientation. The back buffer
 * is faded under the menu as it transitions.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using RenbeTec.GameState;

namespace SpaceInvader7.Screens
{
	public abstract class GameMenuScreen : MenuScreen
	{
		public float FadeSpeed = 7;
		public float FadeOpacity = 9;
		public GameMenuScreen(string menuTitle)
			: base(menuTitle)
		{
			IsPopup = false;
			EnabledGestures = GestureType.Tap;
			MenuEntryPadding = 15;

		}

		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			TitleTop = 50;
			ItemsTop = 100;
			// Portrait moves the title from 50 to 200 and the items from 100 to 270.
			if (GameRegions.CurrentOrientation == DisplayOrientation.Portrait)
			{
				TitleTop += 150;
				ItemsTop += 170;
			}

			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
		}

		public override void Draw(GameTime gameTime)
		{
			// With the default fields the fade amount is TransitionAlpha * 7 / 9.
			ScreenManager.FadeBackBufferToBlack(TransitionAlpha * FadeSpeed / FadeOpacity);

			base.Draw(gameTime);
		}
	}
}
