/*
 * Accepts shapes as plain points or as colored vertices, optionally with a color and a closed
 * flag, and reports Enabled and Visible.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RenbeTec.Debugging
{
    public interface IDebugDrawer
    {
        void SetDrawShape(IList<Vector3> shape);
        void SetDrawShape(IList<Vector3> shape, Color color, bool closed);
        void SetDrawShape(IList<VertexPositionColor> shape);
        void SetDrawShape(IList<VertexPositionColor> shape, Color color, bool closed);
        bool Enabled { get; }
        bool Visible { get; }
    }
}
