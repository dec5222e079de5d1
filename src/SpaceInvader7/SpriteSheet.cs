/*
 * Holds the shared sprite sheet texture, the source rectangle of each sprite within it, and the
 * draw colors. Initialize must run before Texture or ExplosionDecalData is read. It loads the
 * texture and copies the explosion decal's pixels into an array. SetColorType switches the working
 * colors between the ColorSheet palette and plain white. It also sets the alpha of the transparent
 * and scan-line colors.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceInvader7
{
	public static class SpriteSheet
	{
		/// <summary>
		/// Reference palette. The working colors below copy from it, so they can be restored after
		/// being forced to white.
		/// </summary>
		public static class ColorSheet
		{
			public static Color ColorMain = Color.White;
			public static Color ColorSecond = Color.LimeGreen;
			public static Color ColorAccent = Color.Violet;
		}
		public static Color ColorMain = ColorSheet.ColorMain; //player, ground, shieldouter
		public static Color ColorSecond = ColorSheet.ColorSecond; //enemies, shieldinner
		public static Color ColorAccent = ColorSheet.ColorAccent;  //ufo, score
		public static Color ColorTransparent = new Color(1f, 1f, 1f, 1f); //sheet background, ie Transparent in all cases
		public static Color ColorScanLine = new Color(0f, 0f, 0f, 1f);
		public static Color NoColor = Color.White;

		public static Texture2D Texture { get; private set; }


		public static void SetColorType(bool hasColor, float alpha)
		{
			if (hasColor)
			{
				ColorMain = ColorSheet.ColorMain;
				ColorSecond = ColorSheet.ColorSecond;
				ColorAccent = ColorSheet.ColorAccent;
			}
			else
			{
				// In monochrome mode all three color roles become NoColor, which is white.
				ColorAccent = ColorSecond = ColorMain = NoColor;
			}
			// alpha is taken as 0 to 1, e.g. 0.5 gives (byte)127.5 = 127.
			var b = (byte)(255 * alpha);
			// Color is a struct, so this changes the A field of these static fields in place;
			// copies taken earlier keep the old alpha.
			ColorTransparent.A = ColorScanLine.A = b;
		}

		//Common
		public static Rectangle PlayerExplosionBounds = new Rectangle(0, 32, 16, 8);
		public static Rectangle ExplosionBounds = new Rectangle(112, 17, 12, 8);
		public static Rectangle ExplosionDecalBounds = new Rectangle(128, 17, 12, 8);

		//Player FX
		public static Rectangle AnimatedExplosionInitialBounds = new Rectangle(0, 32, 16, 8);

		//Sprites
		public static Rectangle PlayerBounds = new Rectangle(0, 8, 13, 8);
		public static Rectangle PlayerBulletBounds = new Rectangle(6, 0, 1, 7);
		/// <summary>
		/// 256 entries for one 16 × 16 block; nothing here fills them, so they hold default Color
		/// values (all channels zero).
		/// </summary>
		public static Color[] TransparentColorData = new Color[16 * 16];

		public static Rectangle ShieldBounds = new Rectangle(16, 0, 22, 16);

		public static Rectangle UfoBounds = new Rectangle(32, 32, 16, 7);
		public static Rectangle UfoExplosionBounds = new Rectangle(48, 32, 16, 7);

		public static Rectangle[] EnemyInitialBounds = new Rectangle[]{    //64 construction
			new Rectangle(64,17,8,8), //enemy2,6,10,3,8
			new Rectangle(0,17,11,8), //enemy1,5,9,11,2
			new Rectangle(0,17,11,8), //enemy3,7,11,1,7
			new Rectangle(32,17,12,8), //enemy4,1,5,9,3
			new Rectangle(32,17,12,8) //enemy5,2,6,10,8
			};

		public static Rectangle EnemyBulletWriggleBounds = new Rectangle(80, 17, 4, 8);
		public static Rectangle EnemyBulletStraightBounds = new Rectangle(89, 17, 3, 7);
		public static Rectangle EnemyBulletCrossBounds = new Rectangle(96, 17, 3, 6);

		public static Rectangle GroundLineBounds = new Rectangle(0, 48, 224, 1);

		public static Rectangle ScoreAdvanceBounds = new Rectangle(0, 64, 168, 72);


		public static void Initialize(ContentManager content)
		{
			Texture = content.Load<Texture2D>("Textures/SpriteSheet");
			// Sized to the decal rectangle's area, 12 × 8 = 96 pixels.
			ExplosionDecalData = new Color[ExplosionDecalBounds.Width * ExplosionDecalBounds.Height];
			// Reads level-0 pixels inside ExplosionDecalBounds into the array from index 0; the
			// element count must equal the rectangle's area.
			Texture.GetData<Color>(
				0,
				ExplosionDecalBounds,
				ExplosionDecalData,
				0,
				ExplosionDecalData.Length);
		}

		public static Color[] ExplosionDecalData { get; private set; }
	}
}
