/*
 * Lays out a tree of UI nodes, each holding a position, visibility, a controlling player and a
 * child list. Update and HandleInput pass down the tree through the virtual methods, and BatchDraw
 * walks it inside a single sprite batch. Size is computed lazily from the children's extents and
 * cached. Adding a child clears that cache on the control and on each of its ancestors, so the
 * bounds are computed again on the next read.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RenbeTec.GameState;

namespace RenbeTec.Controls
{
    /// <summary>
    /// A node of a tree of controls. Each control is positioned relative to its parent; the tree is
    /// updated, given input and drawn from the root.
    /// </summary>
    public class Control
    {
        /// <summary>
        /// Children are updated, given input and drawn in the order they were added.
        /// </summary>
        private readonly List<Control> _children = new List<Control>();
        /// <summary>
        /// Cached result of ComputeSize; null means it must be recomputed on the next read of Size.
        /// </summary>
        private Vector2? _size;

        public Vector2 Position { get; set; }
        public bool Visible { get; set; } = true;
        public PlayerIndex? ControllingPlayer { get; set; }
        public Control Parent { get; private set; }

        public Vector2 Size
        {
            get
            {
                // Computes once and keeps the result until InvalidateAutoSize clears it, so a
                // subclass whose content changes must call InvalidateAutoSize itself.
                if (!_size.HasValue)
                {
                    _size = ComputeSize();
                }
                return _size.Value;
            }
        }

        public Control()
        {
        }

        public Control(PlayerIndex? controllingPlayer)
        {
            ControllingPlayer = controllingPlayer;
        }

        public void AddChild(Control child)
        {
            child.Parent = this;
            // The child takes the parent's controlling player at the moment it is added; changing
            // the parent's value later does not reach the child.
            child.ControllingPlayer = ControllingPlayer;
            _children.Add(child);
            InvalidateAutoSize();
        }

        /// <summary>
        /// Walks up through Parent to the root, because every ancestor's size may depend on this
        /// control's size.
        /// </summary>
        public void InvalidateAutoSize()
        {
            _size = null;
            Parent?.InvalidateAutoSize();
        }

        public virtual Vector2 ComputeSize()
        {
            // Starting from zero keeps the result at or above the origin, so a child at a negative
            // position never makes the size negative. With no children the size is zero.
            Vector2 size = Vector2.Zero;
            foreach (Control child in _children)
            {
                // Takes the far corner of each child's box. For example, children at (10,5) of
                // size (20,20) and at (0,40) of size (50,10) give Max((30,25),(50,50)) = (50,50).
                size = Vector2.Max(size, child.Position + child.Size);
            }
            return size;
        }

        /// <summary>
        /// Update and input go to every child whether or not it is Visible; only drawing checks
        /// visibility.
        /// </summary>
        public virtual void Update(GameTime gameTime)
        {
            foreach (Control child in _children)
            {
                child.Update(gameTime);
            }
        }

        public virtual void HandleInput(InputState input)
        {
            foreach (Control child in _children)
            {
                child.HandleInput(input);
            }
        }

        public virtual void Draw(DrawContext context)
        {
        }

        private static void DrawRecursive(Control control, DrawContext context)
        {
            // A hidden control skips drawing for its whole subtree, not just itself.
            if (!control.Visible)
            {
                return;
            }

            // The control's Position is added to the running offset before Draw, so Draw reads its
            // screen location from context.DrawOffset.
            context.DrawOffset += control.Position;
            control.Draw(context);

            foreach (Control child in control._children)
            {
                DrawRecursive(child, context);
            }
        }

        /// <summary>
        /// Draws the tree under control in one sprite batch with the given transform.
        /// </summary>
        public static void BatchDraw(Control control, GraphicsDevice device, SpriteBatch spriteBatch, Vector2 offset, GameTime gameTime, Texture2D blankTexture, Matrix transform)
        {
            DrawContext context = new DrawContext
            {
                Device = device,
                GameTime = gameTime,
                SpriteBatch = spriteBatch,
                BlankTexture = blankTexture,
                DrawOffset = offset
            };

            // Every control in the tree draws inside this single Begin/End, with alpha blending
            // and the given transform.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, transform);
            DrawRecursive(control, context);
            spriteBatch.End();
        }
    }
}
