/*
 * A plain triangle of three stored points, not tied to any mesh; its normal is computed on each
 * request from B−A crossed with C−A rather than cached.
 */
using Microsoft.Xna.Framework;

namespace RenbeTec.Collisions
{
    public class Triangle
    {
        public Vector3 A;
        public Vector3 B;
        public Vector3 C;
        public void InverseNormal(ref Vector3 point, out Vector3 inverseNormal)
        {
            Normal(out inverseNormal);
            // As in Face.LineOfAction, the normal is flipped when point lies on its side, so the
            // result points from point toward the plane; here A is the reference vertex and no
            // side flag is returned.
            Vector3 vectorToNormal = point - A;
            // If the inverseNormal points away from the player...
            if (Vector3.Dot(inverseNormal, vectorToNormal) > 0)
            {
                Vector3.Multiply(ref inverseNormal, -1, out inverseNormal);
            }
        }

        public void Normal(out Vector3 normal)
        {
            var sideBA = B - A;
            var sideCA = C - A;
            normal = Vector3.Normalize(Vector3.Cross(sideBA, sideCA));
        }
        
        public Triangle()
        {
            A = B = C = Vector3.Zero;
        }

        public Triangle(Vector3 a, Vector3 b, Vector3 c)
        {
            A = a;
            B = b;
            C = c;
        }
    }
}
