/*
 * Lets an implementer have a sprite batch assigned to it and read back.
 */
using Microsoft.Xna.Framework.Graphics;

namespace RenbeTec
{
    public interface INeedSpriteBatch
    {
        SpriteBatch SpriteBatch { get; set; }
    }
}
