/*
 * Top-level options menu that opens submenus for graphics, joystick, gameplay and volume. In free
 * mode, Graphic Options is locked until GameOptions records the unlock. A locked entry is tinted
 * in the accent color, and selecting it shows an unlock dialog whose accept requests a rewarded ad
 * instead of opening the screen. The rate entry is added only outside trial mode and the
 * other-games entry only in free mode. Both checks run once, at construction.
 */
using RenbeTec.GameState;

namespace SpaceInvader7.Screens
{
	public class GameOptionsScreen : GameMenuScreen
	{
		public GameOptionsScreen()
			: base("GAME OPTIONS")
		{
			{
				var backMenuEntry = CreateMenuEntry("BACK");
				backMenuEntry.Selected += OnCancel;
				var graphicMenuEntry = CreateMenuEntry("Graphic Options >");
				graphicMenuEntry.Selected += (s, e) =>
				{
					if (Purchasing.IsFreeMode && !GameOptions.Instance.Unlocks.GraphicSettings)
					{
						var d = Purchasing.CreateUnlockDialog("Graphic Settings");
						d.Accepted += (s1, e1) =>
						{
							GlobalEvents.OnRequestRewardedAdGraphicSettings();
						};
						ScreenManager.AddScreen(d, ControllingPlayer);
						// Returning here keeps the graphics screen closed while it is locked.
						return;
					}
					(s as MenuEntry).Color = Microsoft.Xna.Framework.Color.White;
					ScreenManager.AddScreen(new GraphicOptionsScreen(), ControllingPlayer);
				};

				// Checked only at construction, so a later unlock changes the tint only when the
				// entry is next selected.
				if (Purchasing.IsFreeMode && !GameOptions.Instance.Unlocks.GraphicSettings)
				{
					graphicMenuEntry.Color = SpriteSheet.ColorAccent;
				}

				var joystickMenuEntry = CreateMenuEntry("Joystick Options >");
				joystickMenuEntry.Selected += (s, e) =>
				{
					ScreenManager.AddScreen(new JoystickOptionsScreen(), ControllingPlayer);
				};

				var gameplayMenuEntry = CreateMenuEntry("Gameplay Options >");
				gameplayMenuEntry.Selected += (s, e) =>
				{
					ScreenManager.AddScreen(new GameplayOptionsScreen(), ControllingPlayer);
				};

				var volumeMenuEntry = CreateMenuEntry("Volume Control >");
				volumeMenuEntry.Selected += (s, e) =>
				{
					ScreenManager.AddScreen(new SoundOptionsScreen(), ControllingPlayer);
				};

				if (!Purchasing.IsTrialMode)
				{
					var rateMenuEntry = CreateMenuEntry("Rate this game >>");
					rateMenuEntry.Selected += (s, e) =>
					{
						Purchasing.ShowReviewPage();
					};
				}

				if (Purchasing.IsFreeMode)
				{
					var otherMenuEntry = CreateMenuEntry("OTHER GAMES >>");
					otherMenuEntry.Selected += (s, e) =>
					{
						Purchasing.ShowOtherGames();
					};
				}
			}
		}
	}
}
