/*
 * Holds one triangle of a CollisionMesh as three indices into that mesh's Vertices list, so A, B
 * and C read the current basis-scaled vertices. Sides, unit normal, plane distance and centroid
 * are cached. They are refreshed only by ComputeStaticValues, which the constructor runs and
 * CollisionMesh.SetBasis reruns for every face after rescaling. CollisionDetection uses these
 * values for its side test, its ray-triangle test, and its edge and vertex contacts.
 */
using System;
using Microsoft.Xna.Framework;

namespace RenbeTec.Collisions
{
    public class Face
    {
        /// <summary>
        /// CollisionMesh fills these in reverse source order (i+2, i+1, i), which sets the
        /// direction of Normal.
        /// </summary>
        public int I1;
        public int I2;
        public int I3;
        public CollisionMeshPart MeshPart { get; private set; }
        // The first vertex
        public Vector3 A => MeshPart.CollisionMesh.Vertices[I1];
        // The second vertex
        public Vector3 B => MeshPart.CollisionMesh.Vertices[I2];
        // The third vertex
        public Vector3 C => MeshPart.CollisionMesh.Vertices[I3];
        
        public Vector3 Normal = Vector3.Zero;
        public Vector3 Center = Vector3.Zero;
        
        public Vector3 SideBA;
        public Vector3 SideCB;
        public Vector3 SideCA;
        public float PlaneDistance;

        public Face(CollisionMeshPart meshPart, int i1, int i2, int i3)
        {
            MeshPart = meshPart;
            I1 = i1;
            I2 = i2;
            I3 = i3;
            ComputeStaticValues();
        }

        public void ComputeStaticValues()
        {
            // Order matters: ComputeNormal reads the sides, and ComputePlaneDistance reads Normal.
            ComputeSides();
            ComputeNormal();
            ComputePlaneDistance();
            ComputeCenter();
        }

        private void ComputeSides()
        {
            SideBA = B - A;
            SideCB = C - B;
            SideCA = C - A;
        }

        private void ComputeNormal()
        {
            // Equal to the cross of B−A and C−A, so Normal points to the side from which A, B, C
            // run counter-clockwise.
            Normal = Vector3.Cross(SideBA, SideCB);
            Normal.Normalize();
        }

        private void ComputePlaneDistance()
        {
            //Normal.Dot(Vector) is the distance from the plane for point vector.
            PlaneDistance = Vector3.Dot(B, Normal);
        }

        private void ComputeCenter()
        {
            Center = (A + B + C) / 3;
        }

        public void GetEdgeNormal(ref Vector3 edgePoint, ref Vector3 edgeVector, ref Vector3 position, out float distance, out Vector3 lineOfAction)
        {
            GetEdgeNormal(this, ref edgePoint, ref edgeVector, ref position, out distance, out lineOfAction);
        }
        
        public static void GetEdgeNormal(Face face, ref Vector3 edgePoint, ref Vector3 edgeVector, ref Vector3 position, out float distance, out Vector3 lineOfAction)
        {
            Vector3 vectorToNormal = edgePoint - position;
            Vector3 cross1;

            // edgeVector × (v × edgeVector) is the part of v that is perpendicular to the edge. So
            // lineOfAction points from position straight at the edge's line, and distance is that
            // gap; an edge point at the origin, edge (1,0,0) and position (0,2,0) give (0,−1,0)
            // and 2.
            Vector3.Cross(ref vectorToNormal, ref edgeVector, out cross1);
            Vector3.Cross(ref edgeVector, ref cross1, out lineOfAction);
            lineOfAction.Normalize();
            
            distance = Vector3.Dot(vectorToNormal, lineOfAction);
        }

        public float AngleToPosition(Vector3 position)
        {
            return AngleToPosition(this, position);
        }
        public static float AngleToPosition(Face face, Vector3 position)
        {
            Vector3 vectorToFace = face.B - position;
            vectorToFace.Normalize();
            return VRMath.AngleBetweenNormals(vectorToFace, face.Normal);
        }

        public float DistanceToPosition(Vector3 position)
        {
            return DistanceToPosition(this, position);
        }
        public static float DistanceToPosition(Face face, Vector3 position)
        {
            // Signed: Normal (0,1,0), B at the origin and position (0,2,0) give −2.
            Vector3 vectorToFace = face.B - position;
            return Vector3.Dot(vectorToFace, face.Normal);
        }

        public bool LineOfAction(ref Vector3 position, out Vector3 inverseNormal)
        {
            return LineOfAction(this, ref position, out inverseNormal);
        }

        public static bool LineOfAction(Face face, ref Vector3 position, out Vector3 inverseNormal)
        {
            // Either way, inverseNormal points from position toward the plane: with Normal (0,1,0)
            // and B at the origin, (0,2,0) returns true with (0,−1,0), and (0,−2,0) returns false
            // with (0,1,0).
            Vector3 vectorToPosition = position - face.B;
            inverseNormal = face.Normal;
            // If the inverseNormal points away from the player...
            if (Vector3.Dot(vectorToPosition, inverseNormal) > 0)
            {
                Vector3.Multiply(ref inverseNormal, -1, out inverseNormal);
                return true;
            }
            return false;
        }
    }
}
