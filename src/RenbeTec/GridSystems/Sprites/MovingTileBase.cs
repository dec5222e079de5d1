/*
 * Lifts the tile in the last layer of one map cell out of the tile map, leaves a transparent tile
 * in its place, and moves that tile between its own cell and a cell offset by the parameters. Each
 * frame, Update moves a timeline value between 0 and 1 and reverses direction at each end.
 * UpdateVelocity then turns the eased point on that path into a velocity. A delay holds the tile
 * still before its first move and again each time it returns to the start. Subclasses decide what
 * contact with another object does.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RenbeTec.GridSystems.Tiling;
using RenbeTec.GridSystems.World;

namespace RenbeTec.GridSystems.Sprites
{
	/// <summary>
	/// A tile taken out of the tile map that moves back and forth by itself.
	/// </summary>
	public abstract class MovingTileBase : GameObject
	{
		private Vector2 _startPosition;
		private Vector2 _endPosition;
		private double _timelinePosition; // position in 0 .. 1
		private float _loopTimer;

		protected SpriteEffects Rotation;

		protected Rectangle TileFrame;

		/// <summary>
		/// The cell of the tile map this tile was taken from.
		/// </summary>
		public int CellX { get; private set; }

		public int CellY { get; private set; }

		public int TileIndex { get; private set; }

		public MovingTileParameters Parameters;

		public MovingTileBase(TileMapBase tileMap, int cellX, int cellY, MovingTileParameters parameters)
			: base(tileMap)
		{
			_totalMove = Vector2.Zero;
			_moveDirection = 1;

			CellX = cellX;
			CellY = cellY;

			MapSquare mapSquare = tileMap.GetMapSquareAtCell(cellX, cellY);

			// Only the last layer of the cell is taken; the map cell gets the transparent tile, so
			// the tile is drawn only by this object from now on.
			int tileIndex = mapSquare.LayerTiles[mapSquare.LayerTiles.Length - 1];
			TileIndex = tileIndex;

			mapSquare.LayerTiles[mapSquare.LayerTiles.Length - 1] = TileMapBase.TransparentTileNumber;
			// The stored rotation value of that same layer is reused as the sprite's flip mode.
			Rotation = (SpriteEffects)mapSquare.Rotations[mapSquare.Rotations.Length - 1];

			Parameters = parameters;

			TileFrame = TileMap.TileSourceRectangle(tileIndex);
			FrameWidth = TileMap.TileWidth;
			FrameHeight = TileMap.TileHeight;
			CollisionRectangleLocal = new Rectangle(0, 0, FrameWidth, FrameHeight);

			WorldLocation = TileMap.CellWorldLocation(cellX, cellY);

			_startPosition = WorldLocation;
			// For example, cell (3,5) with MoveX 4 and MoveY 0 gives an end point at cell (7,5),
			// and _totalMove is the world distance between the two cells.
			_endPosition = TileMap.CellWorldLocation(cellX + parameters.MoveX, cellY + parameters.MoveY);
			_totalMove = _endPosition - _startPosition;

			_timelinePosition = parameters.TimelineStart;

			_loopTimer = parameters.StartDelay;

			// Draw this tile in front of (perhaps) all scenery.
			DrawDepth = 0.75f;

			// We do NOT want the tile to collide against the tile map.
			CollidesWithTileMap = false;

			Enabled = true;
		}


		public abstract bool CheckCollisionsWith(GameObject gameObject);
		private Vector2 _totalMove;
		private int _moveDirection;

		/// <summary>
		/// Mirrors a rectangle inside the tile frame. For example, with FrameWidth 32, a rectangle
		/// at X 0 and width 8 moves to X 24 under FlipHorizontally. Any other Rotation value
		/// returns the rectangle unchanged.
		/// </summary>
		protected Rectangle TransformRectangleByRotation(Rectangle localRectangle)
		{
			if (Rotation == SpriteEffects.FlipHorizontally)
			{
				return new Rectangle(FrameWidth - localRectangle.Right, localRectangle.Y,
			                           localRectangle.Width, localRectangle.Height);
			}
			if (Rotation == SpriteEffects.FlipVertically)
			{
				return new Rectangle(localRectangle.X, FrameHeight - localRectangle.Bottom, 
				                               localRectangle.Width, localRectangle.Height);
			}
			return localRectangle;
		}

		private void UpdateVelocity(float dt)
		{
			// The share of the path is the timeline raised to PowerCurve. With PowerCurve 2, a
			// timeline of 0.5 gives 25% of the path, so the motion eases in. Dividing by dt sets a
			// velocity that covers the gap in one frame.
			Vector2 idealWorldLocation = _startPosition + _totalMove * (float)Math.Pow(_timelinePosition, Parameters.PowerCurve);
			Vector2 move = idealWorldLocation - WorldLocation;
			Velocity = move / dt;
		}

		/// <summary>
		/// Called once per frame to update this tile.
		/// </summary>
		/// <param name="gameTime"></param>
		public override void Update(GameTime gameTime)
		{
			if (!Enabled)
				return;

			// A tile whose end cell equals its start cell never moves or updates.
			if (_totalMove == Vector2.Zero)
				return;

			float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
			if (_loopTimer > 0)
			{
				_loopTimer -= dt;
				return;
			}
			// Once the delay runs out, the time it overshot carries into this frame. For example,
			// a timer at -0.006 adds 0.006 seconds to dt.
			if (_loopTimer < 0)
			{
				dt -= _loopTimer;
				_loopTimer = 0;
			}

			// SecondsToMove is the time for one trip in one direction.
			_timelinePosition += (_moveDirection * dt) / Parameters.SecondsToMove;
			
			// At the far end, the tile only clamps and reverses, with no delay.
			if (_timelinePosition >= 1.0)
			{
				_timelinePosition = 1.0;
				_moveDirection *= -1;
			}

			else if (_timelinePosition <= 0)
			{
				// At the start, the tile reverses and restarts the delay. The old value is zero or
				// negative here, so the added term never makes the delay longer than LoopDelay.
				double old = _timelinePosition;
				_timelinePosition = 0;
				_moveDirection *= -1;
				_loopTimer = Parameters.LoopDelay + ((float)old * Parameters.SecondsToMove);
			}

			UpdateVelocity(dt);
			
			base.Update(gameTime);
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			if (!Enabled)
				return;

			// Tiles outside the camera viewport are not drawn.
			if (!TileMap.Camera.ViewPort.Intersects(WorldRectangle))
				return;

			// If visible on screen...
			spriteBatch.Draw(
				TileMap.TileSheet,
				TileMap.Camera.WorldToScreen(WorldLocation),
				TileFrame,
				Color.White,
				0,
				Vector2.Zero,
				1.0f,
				Rotation, // rotation
				DrawDepth);
		}

	}
}
