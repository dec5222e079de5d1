using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RenbeTec.VertexTypes
{
    public struct VertexPositionColorNormal
    {
        public Vector3 Position;
        public Color Color;
        public Vector3 Normal;

        public VertexPositionColorNormal(Vector3 position, Color color, Vector3 normal)
        {
            Position = position;
            Color = color;
            Normal = normal;
        }

        // The vertex declaration tells the graphics device what the vertex structure looks like.
        // All this vertex contains is a Position, a color value and a normal.
        // The color value is a member of the color element, and the normal is a 
        // member of the normal element.
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
               new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
               new VertexElement(12, VertexElementFormat.Color, VertexElementUsage.Color, 0),
               new VertexElement(16, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0)
        );
    }
}
