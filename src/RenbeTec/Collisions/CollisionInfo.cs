using Microsoft.Xna.Framework;

namespace RenbeTec.Collisions
{
    public class CollisionInfo
    {
        public Vector3? Point1;
        public Vector3? Point2;
        //Holds how many points are in the collision.  This is for use in computing the sums of all collisions correctly
        public int PointCount;
        public Face Face;
        public float Distance;
        public Vector3 LineOfAction = Vector3.Zero;

        public CollisionInfo(Face face, float distance, Vector3 lineOfAction, Vector3? point1, Vector3? point2)
        {
            Face = face;
            Distance = distance;
            LineOfAction = lineOfAction;
            Point1 = point1;
            Point2 = point2;
            if (Point1 != null)
                PointCount++;
            if (Point2 != null)
                PointCount++;
        }
    }
}
