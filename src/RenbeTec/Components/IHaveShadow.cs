/*
 * Declares one method that draws a stencil shadow and returns an int.
 */
using Microsoft.Xna.Framework;
using RenbeTec.Collisions;

namespace RenbeTec.Components
{
    public interface IHaveShadow
    {
        int DrawStencilShadow();
    }
}
