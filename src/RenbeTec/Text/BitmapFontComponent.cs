/*
 * Treats a texture as a grid of square cells, one per character code, and draws strings by drawing
 * each character's cell in turn. LoadContent loads the texture through the component's own
 * ContentManager, which uses the root directory of the manager registered in the game services,
 * and it builds the cell table. UnloadContent releases that manager. Drawing and frame lookup need
 * LoadContent to have run first. The component starts hidden and disabled, so it acts only through
 * direct calls.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using RenbeTec.VertexTypes;

namespace RenbeTec.Text
{
    public class BitmapFontComponent : DrawableGameComponent
    {
        #region Fields
        private string _textureName;
        private Rectangle[] _frames;
        private ContentManager _content;
        public int CellSize { get; private set; }
        public Texture2D Texture { get; private set; }
        #endregion

        public BitmapFontComponent(Game game, string textureName, int cellSize)
            : base(game)
        {
            this.Visible = this.Enabled = false;
            _textureName = textureName;
            CellSize = cellSize;
        }

        protected override void LoadContent()
        {
            if (_content == null)
            {
                ContentManager content = Game.Services.GetService(typeof(ContentManager)) as ContentManager;
                _content = new ContentManager(Game.Services, content.RootDirectory);
            }
            
            Texture = _content.Load<Texture2D>(_textureName);
            // Integer division drops any partial cells at the right and bottom edges of the
            // texture.
            int columns = Texture.Width / CellSize;
            int rows = Texture.Height / CellSize;

            _frames = new Rectangle[columns * rows];
            for (int x = 0; x < columns; x++)
            {
                for (int y = 0; y < rows; y++)
                {
                    // Cells are indexed row by row: with a 256-pixel-wide texture and 16-pixel
                    // cells there are 16 columns, so code 65 maps to column 1, row 4, at (16, 64).
                    _frames[x + y * columns] = new Rectangle(x * CellSize, y * CellSize, CellSize, CellSize);
                }
            }
            base.LoadContent();
        }

        protected override void UnloadContent()
        {
            if (_content != null)
            {
                _content.Unload();
            }
            _content = null;
            base.UnloadContent();
        }

        /// <summary>
        /// The character code is the array index, so any code at or beyond columns × rows throws
        /// IndexOutOfRangeException.
        /// </summary>
        public Rectangle GetCharFrame(char c)
        {
            return _frames[c];
        }

        /// <summary>
        /// Returns the bounding rectangle of both cells; two neighbouring cells in one row give a
        /// double-width rectangle.
        /// </summary>
        public Rectangle GetDoubleCharFrame(char c1, char c2)
        {
            return Rectangle.Union(_frames[c1], _frames[c2]);
        }

        /// <summary>
        /// Advances by CellSize per character with no scaling, and newlines are not treated
        /// specially.
        /// </summary>
        public void DrawText(SpriteBatch spriteBatch, string text, Vector2 location, Color color)
        {
            char[] chars = text.ToCharArray();
            foreach (char c in chars)
            {
                spriteBatch.Draw(Texture, location, _frames[c], color);
                location.X += CellSize;
            }
        }
        public void DrawText(SpriteBatch spriteBatch, string text, Vector2 location, Color color, float scale)
        {
            DrawText(spriteBatch, text, location, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// The advance is CellSize × scale along X only, whatever the rotation, so rotated text
        /// keeps horizontal spacing.
        /// </summary>
        public void DrawText(SpriteBatch spriteBatch, string text, Vector2 location, Color color, float rotation, Vector2 origin, float scale, SpriteEffects spriteEffects, float layerDepth)
        {
            char[] chars = text.ToCharArray();
            foreach (char c in chars)
            {
                spriteBatch.Draw(Texture, location, _frames[c], color, rotation, origin, scale, spriteEffects, layerDepth);
                location.X += CellSize * scale;
            }
        }

        /// <summary>
        /// The size ignores scale; for example, five characters with 16-pixel cells measure 80 ×
        /// 16.
        /// </summary>
        public Vector2 MeasureText(string text)
        {
            return new Vector2(text.Length * CellSize, CellSize);
        }
    }
}
