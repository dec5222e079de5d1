/*
 * Moves a sprite across a tile map, animates it and keeps the camera following it. Each Update
 * first advances the current animation. It then adds Velocity to any velocity queued through
 * AddExternalFrameVelocity and scales the sum by the elapsed time. The move is trimmed by a
 * horizontal tile test and then a vertical one, and the result is clamped to the camera's world
 * rectangle. Draw renders the current animation frame at its screen position. The camera methods
 * turn WorldRectangle into screen space and push the camera when the sprite leaves
 * ScrollAreaRectangle, so SetupScrollAreaRectangle must run before them.
 */
namespace RenbeTec.GridSystems.Sprites
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public abstract class GameObject
    {
        /// <summary>
        /// Frame size in pixels, set by subclasses; it sizes WorldRectangle and WorldCenter, and
        /// sets the upper clamp bounds in Update.
        /// </summary>
        protected int FrameWidth;
        protected int FrameHeight;
        /// <summary>
        /// Only mirrors the drawn frame; collision rectangles are not mirrored.
        /// </summary>
        protected bool Flipped;
        public bool Dead;
        /// <summary>
        /// Starts at 100 and changes only in Hurt, with no lower bound, so it can go below zero.
        /// </summary>
        private int _health = 100;

        /// <summary>
        /// Screen-space rectangle; the camera moves only when the sprite's screen rectangle crosses
        /// one of its edges.
        /// </summary>
        protected Rectangle ScrollAreaRectangle;
        protected TileMapBase TileMap;

        public bool OnGround;

        /// <summary>
        /// Summed over any number of calls, then used by exactly one Update and reset there.
        /// </summary>
        private Vector2 _externalFrameVelocity = Vector2.Zero;
        /// <summary>
        /// When false, Update skips both tile tests, and only the camera world clamp limits
        /// movement.
        /// </summary>
        public bool CollidesWithTileMap=true;
        /// <summary>
        /// When true, a cell whose code value is exactly "BLOCK" stops movement even if the map
        /// reports it passable.
        /// </summary>
        protected bool CodeBasedBlocks = true;

        /// <summary>
        /// Passed as the layer depth to SpriteBatch.Draw.
        /// </summary>
        protected float DrawDepth = 0.75f;

        protected Dictionary<string, AnimationStrip> Animations = new Dictionary<string, AnimationStrip>();
        /// <summary>
        /// While this names no key in Animations, nothing is animated or drawn.
        /// </summary>
        protected string CurrentAnimation = "";

        public int Health { get { return _health; } }

        public Vector2 Velocity = Vector2.Zero;
        public Vector2 WorldLocation = Vector2.Zero;
        public bool Enabled = true;

        /// <summary>
        /// Offset and size relative to WorldLocation; until a subclass sets it, it is zero-sized at
        /// the origin.
        /// </summary>
        public Rectangle CollisionRectangleLocal { get; protected set; }

        public Vector2 WorldCenter
        {
            get
            {
                // Truncates the location, then adds half the frame using shifts; location (10.7,
                // 20.2) with a 32x48 frame gives (26, 44).
                return new Vector2((int)WorldLocation.X + (FrameWidth >> 1),
                    (int)WorldLocation.Y + (FrameHeight >> 1));
            }
        }

        public Rectangle WorldRectangle
        {
            get
            {
                return new Rectangle((int)WorldLocation.X, (int)WorldLocation.Y,
                    FrameWidth, FrameHeight);
            }
        }

        public Rectangle CollisionRectangle
        {
            get
            {
                // Shifts the local box by the truncated location; location (100, 200) with local
                // (4, 8, 24, 40) gives (104, 208, 24, 40).
                return new Rectangle((int)WorldLocation.X + CollisionRectangleLocal.X,
                    (int)WorldLocation.Y + CollisionRectangleLocal.Y,
                    CollisionRectangleLocal.Width, CollisionRectangleLocal.Height);
            }
        }

        public GameObject(TileMapBase tileMap)
        {
            TileMap = tileMap;
        }

        /// <summary>
        /// Centres a box that is twice the frame size inside the viewport. With an 800x480 viewport
        /// and a 32x48 frame, the margins are 368 and 192, giving (368, 192, 64, 96). A frame
        /// larger than half the viewport makes the margins negative, and the box then spreads past
        /// the viewport.
        /// </summary>
        protected void SetupScrollAreaRectangle(int frameWidth,int frameHeight)
        {
            // Get camena view port
            Rectangle cameraViewPort = TileMap.Camera.ViewPort;
            int marginX = (cameraViewPort.Width >> 1) - frameWidth;
            int marginY = (cameraViewPort.Height >> 1) - frameHeight;
            // Vertical and horizontal margin for scroll area rect
            // Setup scroll area
            ScrollAreaRectangle = new Rectangle(marginX, marginY,
                    cameraViewPort.Width - (marginX << 1),
                    cameraViewPort.Height - (marginY << 1));
        }
        // Move and scroll camera as vasra hero walks left and right
        // and hits scroll area margin rectangle
        protected void ScrollCameraToX(ref Rectangle posScreenSpace)
        {
            // X-axis scrolling conditions:
            if (posScreenSpace.X < ScrollAreaRectangle.X)
            {
                // Vasra hits left margin of scroll area rectangle
                TileMap.Camera.Scroll(new Vector2(
                    posScreenSpace.X - ScrollAreaRectangle.X, 0));
            }
            else if (posScreenSpace.Right > ScrollAreaRectangle.Right)
            {
                // Vasra hits right margin of scroll area rectangle
                TileMap.Camera.Scroll(new Vector2(
                    posScreenSpace.Right - ScrollAreaRectangle.Right, 0));
            }
        }

        // Move and scroll camera as vasra walks top and bottom 
        // and hits scroll area margin rectangle
        protected void ScrollCameraToY(ref Rectangle posScreenSpace)
        {
            // Y-axis scrolling conditions:
            if (posScreenSpace.Y < ScrollAreaRectangle.Y)
            {
                // Vasra hits top margin of scroll area rectangle
                TileMap.Camera.Scroll(new Vector2(0,
                    posScreenSpace.Y - ScrollAreaRectangle.Y));
            }
            else if (posScreenSpace.Bottom > ScrollAreaRectangle.Bottom)
            {
                // Vasra hits bottom margin of scroll area rectangle
                TileMap.Camera.Scroll(new Vector2(0,
                    posScreenSpace.Bottom - ScrollAreaRectangle.Bottom));
            }
        }

        // Move camera as vasra walks left and right
        // and hits scroll area margin rectangle
        protected void MoveCameraToX(ref Rectangle posScreenSpace)
        {
            // X-axis scrolling conditions:
            if (posScreenSpace.X < ScrollAreaRectangle.X)
            {
                // Vasra hits left margin of scroll area rectangle
                TileMap.Camera.Move(new Vector2(
                    posScreenSpace.X - ScrollAreaRectangle.X, 0));
            }
            else if (posScreenSpace.Right > ScrollAreaRectangle.Right)
            {
                // Vasra hits right margin of scroll area rectangle
                TileMap.Camera.Move(new Vector2(
                    posScreenSpace.Right - ScrollAreaRectangle.Right, 0));
            }
        }

        // Move camera as vasra walks top and bottom 
        // and hits scroll area margin rectangle
        protected void MoveCameraToY(ref Rectangle posScreenSpace)
        {
            // Y-axis scrolling conditions:
            if (posScreenSpace.Y < ScrollAreaRectangle.Y)
            {
                // Vasra hits top margin of scroll area rectangle
                TileMap.Camera.Move(new Vector2(0,
                    posScreenSpace.Y - ScrollAreaRectangle.Y));
            }
            else if (posScreenSpace.Bottom > ScrollAreaRectangle.Bottom)
            {
                // Vasra hits bottom margin of scroll area rectangle
                TileMap.Camera.Move(new Vector2(0,
                    posScreenSpace.Bottom - ScrollAreaRectangle.Bottom));
            }
        }

        /// <summary>
        /// A finished strip is not updated; control passes to its NextAnimation instead. If that
        /// name is null or unknown, PlayAnimation ignores it and CurrentAnimation stays the same.
        /// </summary>
        private void UpdateAnimation(GameTime gameTime)
        {
            if (Animations.ContainsKey(CurrentAnimation))
            {
                if (Animations[CurrentAnimation].FinishedPlaying)
                {
                    PlayAnimation(Animations[CurrentAnimation].NextAnimation);
                }
                else Animations[CurrentAnimation].Update(gameTime);
            }
        }

        /// <summary>
        /// A negative amount raises health. Kill runs on every hit while health is at or below
        /// zero, including hits after death, and receives the source object.
        /// </summary>
        public virtual void Hurt(GameObject gameObject, int amount)
        {
            _health -= amount;
            if (Health <= 0)
            {
                Kill(gameObject);
            }
        }

        /// <summary>
        /// Only sets Dead. Enabled stays true, so Update and Draw keep running unless a subclass
        /// changes that.
        /// </summary>
        public virtual void Kill(GameObject gameObject)
        {
            Dead = true;
        }

        // Applies the currently calculated external force
        // This is necessary since the force must be applied
        // in the object's update, but the forces are currently
        // being calculated outside the update loop.
        public void AddExternalFrameVelocity(Vector2 velocityToAdd)
        {
            // Several calls in one frame add together; the total is scaled by elapsed time in the
            // next Update.
            _externalFrameVelocity += velocityToAdd;
        }

        /// <summary>
        /// Uses Camera.Scroll, while MoveCameraTo below uses Camera.Move; both follow the same
        /// margin rules.
        /// </summary>
        public void ScrollCameraTo()
        {
            // Convert player's world space to screen space 
            // and scroll the camera if the player is in the margin
            Rectangle screenRectangle = TileMap.Camera.WorldToScreen
                (WorldRectangle);

            // Both axes test the same rectangle, which was converted before any scrolling, so the
            // X scroll does not change the Y test.
            ScrollCameraToX(ref screenRectangle);
            ScrollCameraToY(ref screenRectangle);
        }

        public void MoveCameraTo()
        {
            // Convert player's world space to sceen space 
            // and move the camera if the player is in the margin
            Rectangle screenRectangle = TileMap.Camera.WorldToScreen
                (WorldRectangle);

            MoveCameraToX(ref screenRectangle);
            MoveCameraToY(ref screenRectangle);
        }

        /// <summary>
        /// Play is called even when name is already current, so calling this every frame restarts
        /// the strip each time.
        /// </summary>
        public void PlayAnimation(string name)
        {
            // Ignore unknown animations
            if (name != null && Animations.ContainsKey(name))
            {
                CurrentAnimation = name;
                Animations[name].Play();
            }
        }

        public virtual void Update(GameTime gameTime)
        {
            // A disabled object keeps its queued external velocity until it is enabled again.
            if (!Enabled) return;

            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            UpdateAnimation(gameTime);

            // If we are changing vertical direction, we are not on the ground
            if (Velocity.Y != 0) OnGround = false;

            // This is the amount to move this frame before we do 
            // collision detection
            Vector2 moveAmount = (Velocity + _externalFrameVelocity) * elapsed;
            // The reset makes external velocity last exactly one frame.
            _externalFrameVelocity = Vector2.Zero;

            // Check if we need to collision test with the tile map
            if (CollidesWithTileMap)
            {

                // Detect the horizontal collisions and modifies 
                // the moveAmount.X property if there is a horizontal collision
                moveAmount = HorizontalCollisionTest(moveAmount);

                // Detect the vertical collisions and modifies 
                // the moveAmount.Y property  if there is vertical collision
                moveAmount = VerticalCollisionTest(moveAmount);
            }
            // Apply our new movement vector
            Vector2 position = WorldLocation + moveAmount;

            // The Y lower bound is one tile above the world top, so a sprite can rise partly out
            // of the world. With world (0, 0, 3200, 640), 32-pixel tiles and a 32x48 frame, X
            // stays in [0, 3168] and Y stays in [-32, 592].
            position = new Vector2(
                MathHelper.Clamp(position.X,
                    TileMap.Camera.WorldRectangle.X,
                    TileMap.Camera.WorldRectangle.Right - FrameWidth),
                MathHelper.Clamp(position.Y,
                    TileMap.Camera.WorldRectangle.Y - TileMap.TileHeight,
                    TileMap.Camera.WorldRectangle.Bottom - FrameHeight));

            // WorldLocation changes only here, after both tile tests.
            WorldLocation = position;
        }

        public virtual void Draw(SpriteBatch spriteBatch)
        {
            if (!Enabled) return;

            if (!TileMap.Camera.ViewPort.Intersects(WorldRectangle))
                // Cull images that don't intersect the camera viewport
                return;

            if (Animations.ContainsKey(CurrentAnimation))
            {
                // Flip the sprite when it moves left
                SpriteEffects spriteEffect = SpriteEffects.None;
                // Flipping applies only to drawing, whatever the current velocity.
                if (Flipped) spriteEffect = SpriteEffects.FlipHorizontally;
                // Draw the sprite at the appropriate frame and correct place in the world
                spriteBatch.Draw(Animations[CurrentAnimation].Texture,
                    TileMap.Camera.WorldToScreen(WorldRectangle), Animations[CurrentAnimation].FrameRectangle,
                    Color.White, 0.0f, Vector2.Zero, spriteEffect,
                    DrawDepth);
            }
        }

        // Checks for horizontal collisions
        private Vector2 HorizontalCollisionTest(Vector2 moveAmount)
        {
            // See if we're moving
            if (moveAmount.X == 0) return moveAmount;

            // Figure out hero's collision rectangle after we move horizontally
            Rectangle r = CollisionRectangle;
            // The offset is truncated, so a move between -1 and 1 pixel is tested at the current
            // position; for example, 0.6 becomes 0.
            r.Offset((int)moveAmount.X, 0);

            // Setup variables for left/right test.
            Vector2 cellTest1, cellTest2;
            // Find the left and right cells we are colliding with
            // Collect points of bounding box in direction of moving
            // and test cells by those points
            if (moveAmount.X < 0)
            {
                // Rectangle.Bottom is one past the lowest row, so Top + 1 and Bottom - 1 keep the
                // probes inside the box's height. Ground flush under the feet is then not taken
                // for a wall.
                cellTest1 = new Vector2(r.Left, r.Top + 1);
                cellTest2 = new Vector2(r.Left, r.Bottom - 1);
            }
            else
            {
                // Right is one past the last column, so these probes sample the column just beyond
                // the moving edge.
                cellTest1 = new Vector2(r.Right, r.Top + 1);
                cellTest2 = new Vector2(r.Right, r.Bottom - 1);
            }
            Vector2 cellTestIndex1 = TileMap.GetCellByPixel(cellTest1);
            Vector2 cellTestIndex2 = TileMap.GetCellByPixel(cellTest2);

            // See if we need to stop moving when we are blocked
            if (!(TileMap.CellIsPassable(cellTestIndex1) &&
                TileMap.CellIsPassable(cellTestIndex2)))
            {
                // Stop the horizontal movement
                moveAmount.X = 0;
                // The whole move is dropped rather than snapped to the wall, and the velocity is
                // zeroed so the next frame does not push again.
                Velocity.X = 0;
            }
            // Runs whatever the passability result was, so a passable cell tagged "BLOCK" still
            // stops the move.
            if (CodeBasedBlocks)
            {
                // Check for in which cells we are based on code values (e.g. BLOCK)
                if (TileMap.CellCodeValue(cellTestIndex1) == "BLOCK" ||
                   TileMap.CellCodeValue(cellTestIndex2) == "BLOCK")
                {
                    // Stop the horizontal movement
                    moveAmount.X = 0;
                    Velocity.X = 0;
                }
            }
            // Return the modified moveAmount if we are in a collision
            return moveAmount;
        }


        // Checks for vertical collisions
        private Vector2 VerticalCollisionTest(Vector2 moveAmount)
        {
            // See if we're moving
            if (moveAmount.Y == 0) return moveAmount;

            // Get hero bounding box with moved world location
            Rectangle bb = CollisionRectangle;
            // The box is also shifted by the already-corrected X, so the vertical probes sit at
            // the diagonal destination.
            bb.Offset((int)moveAmount.X, (int)moveAmount.Y);

            // Setup variables for top/bottom test.
            Vector2 cellTest1, cellTest2;

            // Find top or bottom cells we are colliding with
            // Collect top or bottom points of bounding box in direction of moving
            // and test cells by those points
            if (moveAmount.Y < 0)
            {
                // Probes sit just inside the sides, so a wall flush beside the sprite is not read
                // as ceiling or floor.
                cellTest1 = new Vector2(bb.Left + 1, bb.Top);
                cellTest2 = new Vector2(bb.Right - 1, bb.Top);
            }
            else
            {
                // Bottom is one row below the box, so these probe the row the feet would stand on.
                cellTest1 = new Vector2(bb.Left + 1, bb.Bottom);
                cellTest2 = new Vector2(bb.Right - 1, bb.Bottom);
            }
            Vector2 cellTestIndex1 = TileMap.GetCellByPixel(cellTest1);
            Vector2 cellTestIndex2 = TileMap.GetCellByPixel(cellTest2);

            // First - test overlaped for passable check
            if (!(TileMap.CellIsPassable(cellTestIndex1) &&
                TileMap.CellIsPassable(cellTestIndex2)))
            {
                // Second - collision was detected
                // Check if hero's feet are overlaped a ground tile
                // then adjust the hero to possition that equal a ground tile top minus hero's height
                if (moveAmount.Y > 0)
                {
                    // Stays true in later frames only while Velocity.Y is zero, because Update
                    // clears it whenever Velocity.Y is nonzero.
                    OnGround = true;
                    Vector2 cellIndexGround = cellTestIndex1;
                    // The left probe's cell is used unless only the right probe hit something
                    // solid.
                    if (TileMap.CellIsPassable(cellTestIndex1) &&
                        !TileMap.CellIsPassable(cellTestIndex2))
                    {
                        cellIndexGround = cellTestIndex2;
                    }

                    // Puts the collision box bottom on the cell top. A cell top of 320 with local
                    // (4, 8, 24, 40) gives 320 - 40 - 8 = 272, and 272 + 8 + 40 = 320. If the
                    // sprite already overlaps the tile, the move becomes negative and pushes it
                    // up.
                    float top = TileMap.CellWorldLocation(cellIndexGround).Y - CollisionRectangleLocal.Height - CollisionRectangleLocal.Top;

                    // Adjust by Y axis only with height of hero sprite
                    moveAmount.Y = top - WorldLocation.Y;
                }
                else
                {
                    // Stop the vertical movement
                    moveAmount.Y = 0;
                }
                // Zeroed for both floor and ceiling hits, so hitting a ceiling ends upward motion.
                Velocity.Y = 0;
            }

            // A "BLOCK" hit replaces any ground snap with a zero move, so the sprite stops where
            // it is instead of resting on the tile top.
            if (CodeBasedBlocks)
            {
                // Check for in which cells we are based on code values (e.g. BLOCK)
                if (TileMap.CellCodeValue(cellTestIndex1) == "BLOCK" ||
                    TileMap.CellCodeValue(cellTestIndex2) == "BLOCK")
                {
                    // If the hero is moving downward on a block,
                    // it is on the ground
                    if (moveAmount.Y > 0) OnGround = true;

                    // Stop the vertical movement
                    moveAmount.Y = 0;
                    // The velocity is cleared here too, so the block keeps holding the sprite in
                    // later frames.
                    Velocity.Y = 0;
                }
            }
            // Return the modified moveAmount if we are in a collision
            return moveAmount;
        }

    }
}
