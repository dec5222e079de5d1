/*
 * Holds the fixed layout rectangles and text positions, both in the 224x256 logical playfield and
 * in window pixels, and switches the window-level rectangles between portrait and landscape.
 * Initialize hooks the window's orientation and client-size events to one handler. That handler
 * picks the orientation from the client size and copies the matching background, screen and window
 * rectangles into the public static fields that other code reads. In landscape it also trims the
 * screen rectangle by the TV mode taken from GameOptions. Field initializers refer to earlier
 * fields, so their order in the text must be kept.
 */
using System;
using Microsoft.Xna.Framework;

namespace SpaceInvader7
{
    public static class GameRegions
    {
        /// <summary>
        /// Private sources that the orientation handler copies into BackgroundBounds.
        /// </summary>
        private static Rectangle BackgroundLandscape = new Rectangle(176, 0, 448, 490);
        private static Rectangle BackgroundPortrait = new Rectangle(0, 154, 480, 526);


        /// <summary>
        /// 448x512 is twice GameBounds, the same size as DoubleGameBounds; the TV mode trim adjusts
        /// this starting rectangle in landscape.
        /// </summary>
        public static Rectangle ScreenLandscape = new Rectangle(176, -16, 448, 512);
        /// <summary>
        /// Uses BackgroundPortrait.Top (154), which works only because that field is initialized
        /// above this one; a static class runs its initializers in text order.
        /// </summary>
        public static Rectangle ScreenPortrait = new Rectangle(16, BackgroundPortrait.Top, 448, 512);

        public static DisplayOrientation CurrentOrientation { get; private set; }

        public static readonly Rectangle WindowBoundsLandscape = new Rectangle(0, 0, 800, 480);
        public static readonly Rectangle WindowBoundsPortrait = new Rectangle(0, 0, 480, 800);

        /// <summary>
        /// Set only by the orientation handler; these four hold empty defaults until Initialize or
        /// Refresh has run.
        /// </summary>
        public static Rectangle WindowBounds;
        public static Rectangle BackgroundBounds;
        public static Rectangle BackgroundBoundsWide;
        public static Rectangle ScreenBounds;

        /// <summary>
        /// Logical playfield; the rectangles and positions derived below use these coordinates,
        /// e.g. TextLives works out to (8, 240).
        /// </summary>
        public static Rectangle GameBounds = new Rectangle(0, 0, 224, 256);
        public static Rectangle DoubleGameBounds = new Rectangle(0, 0, GameBounds.Width * 2, GameBounds.Height * 2);

        public static Vector2 TextLives = new Vector2(GameBounds.Left + 8, GameBounds.Bottom - 16);

        public static Vector2 TextScoreHeading = new Vector2(8, 8);
        public static Vector2 TextScore = new Vector2(16, 24);
        public static Vector2 TextHighScore = new Vector2(88, 24);
        public static Vector2 TextScore2 = new Vector2(160, 24);
        public static Vector2 TextCredits = new Vector2(136, 240);
        public static Vector2 TextCreditsInfo = new Vector2(192, 240);
        public static Vector2 TextGameOver = new Vector2(72, 56);
        public static Vector2 TextSwapPlayer = new Vector2(64, 104);
        public static Vector2 TextPlayerGameOver = new Vector2(40, 224);


        public static Rectangle ScoreAdvanceBounds = new Rectangle(32, 120, 168, 72);

        /// <summary>
        /// Three horizontal colour bands over the playfield, covering rows 0-63, 64-191 and
        /// 192-255.
        /// </summary>
        public static Rectangle ColorAccentBounds = new Rectangle(0, 0, GameBounds.Width, 64);
        public static Rectangle ColorSecondBounds = new Rectangle(0, GameBounds.Height - 64, GameBounds.Width, 64);
        public static Rectangle ColorMainBounds = new Rectangle(0, 64, GameBounds.Width, 128);

        public static Rectangle EnemyBounds = new Rectangle(8, 32, GameBounds.Width - 16, 192);
        public static Rectangle UfoBounds = new Rectangle(0, 40, GameBounds.Width, 8);
        /// <summary>
        /// Works out to (16, 216, 184, 8); the player sprite starts at its top-left corner.
        /// </summary>
        public static Rectangle PlayerBounds = new Rectangle(16, GameBounds.Bottom - 40, GameBounds.Width - 32 - 8, 8);
        /// <summary>
        /// A one-pixel line at y = 239.
        /// </summary>
        public static Rectangle GroundBounds = new Rectangle(0, GameBounds.Bottom - 17, GameBounds.Width, 1);

        public static Vector2 ShipPark = new Vector2(24, GameBounds.Bottom - 16);
        /// <summary>
        /// Sits 24 above PlayerBounds, at (32, 192).
        /// </summary>
        public static Vector2 ShieldPosition1 = new Vector2(32, PlayerBounds.Top - 24);

        /// <summary>
        /// Points both window events at the same handler and applies the current window once, so
        /// the bounds are valid as soon as this returns.
        /// </summary>
        public static void Initialize(Game game)
        {
            game.Window.OrientationChanged += Window_OrientationChanged;
            game.Window.ClientSizeChanged += Window_OrientationChanged;
            Refresh(game.Window);
        }

        /// <summary>
        /// Reapplies the layout without waiting for a window event; the TV mode trim is read only
        /// in the handler, so a TVMode change shows up only after this or a window event.
        /// </summary>
        public static void Refresh(GameWindow gameWindow)
        {
            Window_OrientationChanged(gameWindow, EventArgs.Empty);
        }

        private static void Window_OrientationChanged(object sender, EventArgs e)
        {
            // The sender must be a GameWindow, which both the event hooks and Refresh supply.
            GameWindow window = (GameWindow) sender;
            // A square or wider client area counts as landscape; only a width strictly less than
            // the height gives portrait.
            DisplayOrientation orientation = window.ClientBounds.Width < window.ClientBounds.Height
                ? DisplayOrientation.Portrait
                : DisplayOrientation.LandscapeLeft;

            CurrentOrientation = orientation;

            if (orientation == DisplayOrientation.Portrait)
            {
                BackgroundBounds = BackgroundPortrait;
                BackgroundBoundsWide = BackgroundPortrait;

                ScreenBounds = ScreenPortrait;

                WindowBounds = WindowBoundsPortrait;
            }
            else
            {
                BackgroundBounds = BackgroundLandscape;
                BackgroundBoundsWide = WindowBoundsLandscape;
                ScreenBounds = ScreenLandscape;

                // The enum value is used as a pixel count: the screen moves down by it and loses
                // it at both the top and the bottom. Example: a value of 4 turns (176, -16, 448,
                // 512) into (176, -12, 448, 504). Portrait ignores it.
                int scanlines = (int) GameOptions.Instance.TVMode;
                ScreenBounds.Offset(0, scanlines);
                ScreenBounds.Height -= scanlines * 2;

                WindowBounds = WindowBoundsLandscape;
            }
        }
    }
}
