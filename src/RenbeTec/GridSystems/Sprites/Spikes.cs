/*
 * A moving hazard tile. Every check that finds a living object overlapping it hurts that object by
 * 10, and its collision box is mirrored to match the tile's flip.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RenbeTec.GridSystems.Tiling;
using RenbeTec.GridSystems.World;

namespace RenbeTec.GridSystems.Sprites
{
	public class Spikes : MovingTileBase
	{
		public static Rectangle DefaultCollisionRectangleHorizontal;
		public static Rectangle DefaultCollisionRectangleVertical;

		public Spikes(TileMapBase tileMap, Rectangle collisionRectangle, int cellX, int cellY, MovingTileParameters parameters)
			: base(tileMap, cellX, cellY, parameters)
		{
			CollisionRectangleLocal = TransformRectangleByRotation(collisionRectangle);
			DrawDepth = 0.85f;
		}

		public override bool CheckCollisionsWith(GameObject gameObject)
		{
			// Work with spikes.

			if (gameObject.Dead)
				return false;

			if (gameObject.CollisionRectangle.Intersects(CollisionRectangle))
			{
				// The game object gets hurt.
				gameObject.Hurt(this, 10);
				return true;
			}
			
			return false;
		}

	}
}
