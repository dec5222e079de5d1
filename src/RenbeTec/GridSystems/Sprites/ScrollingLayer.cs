/*
 * Draws an endlessly repeating background built from textures named basePath_0, basePath_1, and so
 * on. The camera position, scaled by ScrollRate, picks which texture shows and how far it is
 * shifted. One image is drawn, and the next is drawn beside it when the first does not reach the
 * right edge of the viewport.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using RenbeTec.GridSystems.Tiling;

namespace RenbeTec.GridSystems.Sprites
{
	/// <summary>
	/// An infinitely repeated scrolling background. Used for
	/// mountains, rivers etc.
	/// </summary>
	public class ScrollingLayer
	{
		private TileMapBase _tileMap;

		public Texture2D[] Textures { get; private set; }

		// How much movement of the scrolling backgound should step behind the
		// player's or camera's movement.
		public float ScrollRate { get; private set; }

		public float DrawDepth { get; private set; }

		public ScrollingLayer(TileMapBase tileMap, ContentManager content, string basePath, int numImages, float scrollRate, float drawDepth)
		{
			_tileMap = tileMap;
			Textures = new Texture2D[numImages];
			for (int i = 0; i < numImages; i++)
			{
				Textures[i] = content.Load<Texture2D>(basePath + "_" + i);
			}
			ScrollRate = scrollRate;
			DrawDepth = drawDepth;
		}

		public void Draw(SpriteBatch spriteBatch)
		{
			// All textures are laid out using the size of the first one.
			int textureWidth = Textures[0].Width;
			int textureHeight = Textures[0].Height;

			float worldX = _tileMap.Camera.Position.X * ScrollRate;
			// Y is negated, so as the camera position Y grows, the layer is drawn higher on
			// screen.
			float worldY = -_tileMap.Camera.Position.Y * ScrollRate;

			// For example, with a width of 800 and a scaled X of 2000, whichOne is 2 and the
			// fractional 0.5 gives a draw X of -400. The second image then starts at 400.
			int whichOne = (int)Math.Floor(worldX / textureWidth);
			int whichTwo = whichOne + 1;

			worldX = ((worldX / textureWidth) - whichOne) * -textureWidth;
			spriteBatch.Draw(
				Textures[whichOne % Textures.Length],
				new Vector2(worldX, worldY),
				null, // source rectangle
				Color.White,
				0,
				Vector2.Zero,
				1.0f, // scale
				SpriteEffects.None, // rotation
				DrawDepth); // layer
			// The second image is needed only when the first image's right edge falls short of the
			// viewport width.
			if ((worldX + textureWidth) < _tileMap.Camera.ViewPortWidth)
			{
				spriteBatch.Draw(
					Textures[whichTwo % Textures.Length],
					new Vector2(worldX + textureWidth, worldY),
					null, // source rectangle
					Color.White,
					0,
					Vector2.Zero,
					1.0f, // scale
					SpriteEffects.None, // rotation
					DrawDepth); // layer
			}
		}
	}
}
