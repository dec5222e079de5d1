/*
 * Options menu with a single toggle, Spooked Invaders, that flips
 * GameOptions.Instance.InvadersGetSpooked, saves, and relabels the entry. On initialization it
 * adds two accent-colored lines that explain the option with a typing animation. The second line
 * starts typing only when the first completes. The screen owns a SpriteBatch created in
 * OnInitialized and disposed in UnloadContent. Draw wraps the base draw in Begin and End on that
 * batch, so the text components draw through it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using RenbeTec.GameState;
using Microsoft.Xna.Framework.Input;
using RenbeTec.Text;
using SpaceInvader7.Extensions;

namespace SpaceInvader7.Screens
{
	public class GameplayOptionsScreen : GameMenuScreen
	{
		/// <summary>
		/// Needs ScreenManager's graphics device, so it is created in OnInitialized rather than in
		/// the constructor.
		/// </summary>
		SpriteBatch _sb;

		public GameplayOptionsScreen()
			: base("Gameplay options")
		{
			{
				var backMenuEntry = CreateMenuEntry("BACK");
				backMenuEntry.Selected += OnCancel;
				var spookedMenuEntry = CreateMenuEntry("Spooked Invaders");
				spookedMenuEntry.Selected += SpookedEntry_Selected;
				SetSpookedText(spookedMenuEntry);
			}
		}

		protected override void OnInitialized()
		{
			_sb = new SpriteBatch(ScreenManager.GraphicsDevice);
			var font = this.ScreenManager.Game.Services.GetService<BitmapFontComponent>();
			var texts = new AnimatedTextComponent[2];


			texts[0] = new AnimatedTextComponent(ScreenManager.Game, font, TimeSpan.FromSeconds(0.1f))
			{
				Text = "Causes Invaders to get spooked and pause ",
				Color = SpriteSheet.ColorSheet.ColorAccent,
				Location = new Vector2(MenuEntryPadding, ItemsTop + 200),
				Mode = AnimatedTextMode.Typing,
				SpriteBatch = _sb,
				EnableStaticDeserialization = false
			};
			texts[1] = new AnimatedTextComponent(ScreenManager.Game, font, TimeSpan.FromSeconds(0.1f))
			{
				Text = "when one of their kin is slain.",
				Color = SpriteSheet.ColorSheet.ColorAccent,
				Location = new Vector2(MenuEntryPadding, ItemsTop + 220),
				Mode = AnimatedTextMode.Typing,
				SpriteBatch = _sb,
				EnableStaticDeserialization = false
			};
			texts[0].AnimationComplete += (s, e) =>
			{
				texts[1].Run();
			};
			texts[0].Run();
			for (int i = 0; i < texts.Length; i++)
			{
				var text = texts[i];

				text.SetCenteredLine(font, GameRegions.WindowBounds, GameRegions.WindowBounds.Center.Y - 50 + (i * 20));

				Components.Add(text);
			}

			base.OnInitialized();
		}

		public override void UnloadContent()
		{
			_sb.Dispose();
			base.UnloadContent();
		}

		private void SpookedEntry_Selected(object sender, PlayerIndexEventArgs e)
		{
			var menuEntry = sender as MenuEntry;

			GameOptions.Instance.InvadersGetSpooked = !GameOptions.Instance.InvadersGetSpooked;
			GameOptions.Save();

			SetSpookedText(menuEntry);
		}

		private void SetSpookedText(MenuEntry spookedEntry)
		{
			spookedEntry.Text = "Spooked Invaders: " + (GameOptions.Instance.InvadersGetSpooked ? "ON" : "OFF");
		}
		public override void Draw(GameTime gameTime)
		{
			// Begin runs before base.Draw so the components' draws go into this batch. The last
			// argument is the transform matrix, which applies the resolution manager's scale to
			// everything drawn.
			_sb.Begin(SpriteSortMode.Deferred, null, null, null, null, null, RenbeTec.Rendering.ResolutionManager.Scale);
			base.Draw(gameTime);
			_sb.End();
		}
	}
}
