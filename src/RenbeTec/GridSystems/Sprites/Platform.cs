/*
 * A moving tile that objects can stand on. When an overlapping object has its centre above the
 * platform's top, it is placed on the top. Its downward velocity is cleared, and it gets the
 * platform's velocity plus a fixed downward push. It is then marked as on the ground.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RenbeTec.GridSystems.Tiling;
using RenbeTec.GridSystems.World;

namespace RenbeTec.GridSystems.Sprites
{
	public class Platform : MovingTileBase
	{
		/// <summary>
		/// The constructors read these static rectangles, so they must be set before any platform
		/// is built.
		/// </summary>
		public static Rectangle DefaultCollisionRectangleLocal;
		public static Rectangle SecondCollisionRectangleLocal;

		public Platform(TileMapBase tileMap, Rectangle collisionRectangle, int cellX, int cellY, MovingTileParameters parameters)
			: this(tileMap,cellX,cellY,parameters)
		{
			// The default rectangle is first applied through the other constructor, and this
			// overload then replaces it.
			CollisionRectangleLocal = TransformRectangleByRotation(collisionRectangle);
		}

		public Platform(TileMapBase tileMap, int cellX, int cellY, MovingTileParameters parameters)
			:base(tileMap,cellX,cellY,parameters)
		{
			CollisionRectangleLocal = TransformRectangleByRotation(DefaultCollisionRectangleLocal);
			DrawDepth = 0.85f;
		}

		public override bool CheckCollisionsWith(GameObject gameObject)
		{
			// Work with platforms.

			Rectangle c = CollisionRectangle;

			if (gameObject.CollisionRectangle.Intersects(c))
			{
				if (gameObject.WorldCenter.Y < c.Y)
				{
					// Aligns the bottom of the object's collision box with the platform's top. For
					// example, a top of 200 with a local top of 4 and a height of 28 gives Y 168.
					gameObject.WorldLocation = new Vector2(gameObject.WorldLocation.X,
						(float)c.Top - gameObject.CollisionRectangleLocal.Height - gameObject.CollisionRectangleLocal.Top);
					
					// He stands on the platform - zero his velocity. The platform will carry him.
					if (gameObject.Velocity.Y > 0)
						gameObject.Velocity.Y = 0;

					gameObject.AddExternalFrameVelocity(Velocity);
					// A constant push of 100 units downward is added on every frame the object
					// rests here.
					gameObject.AddExternalFrameVelocity(new Vector2(0,100.0f));


					gameObject.OnGround = true;

					return true;
				}
			}

			return false;
		}

	}
}
