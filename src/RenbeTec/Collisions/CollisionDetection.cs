using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Linq;

namespace RenbeTec.Collisions
{
    public static class CollisionDetection
    {
        public static List<CollisionInfo> Infos = new List<CollisionInfo>();
        public static bool CheckBackside = false;
        public static int FacesChecked = 0;
        public static int EdgesChecked = 0;

        public static void AverageCollision(List<CollisionInfo> collisions, out Vector3 lineOfAction, out float distance)
        {
            lineOfAction = Vector3.Zero;
            distance = 0;
            // A collision without points (a face collision) first in the list is used as it is;
            // otherwise all collisions are averaged.
            if (collisions[0].PointCount == 0)
            {
                lineOfAction = collisions[0].LineOfAction;
                distance = collisions[0].Distance;
            }
            else
            {
                foreach (var collision in collisions)
                {
                    lineOfAction += collision.LineOfAction;
                    distance += collision.Distance;
                }
                lineOfAction = lineOfAction / collisions.Count;
                lineOfAction.Normalize();
                distance = distance / collisions.Count;
            }
        }	

        public static bool CheckCollisions(Ray ray, float? maxDistance, CollisionMesh collisionMesh, Matrix world, Matrix invWorld)
        {
            // define a bounding sphere of the max distance - to check if collision meshparts are close enough
            BoundingSphere maxDistanceSphere = new BoundingSphere();
            if (maxDistance.HasValue)
            {	
				maxDistanceSphere = new BoundingSphere(ray.Position, maxDistance.Value);
				Vector3.Transform(ref maxDistanceSphere.Center, ref invWorld, out maxDistanceSphere.Center);
				maxDistanceSphere.Center = maxDistanceSphere.Center / collisionMesh.Basis;
			}
            // transform the ray into model-space
            Vector3.Transform(ref ray.Position, ref invWorld, out ray.Position);
            Vector3.TransformNormal(ref ray.Direction, ref invWorld, out ray.Direction);
            ray.Position = ray.Position / collisionMesh.Basis;
            ray.Direction = ray.Direction / collisionMesh.Basis;
            ray.Direction.Normalize();
            Infos.Clear();
            if (!maxDistance.HasValue)
            {
                foreach (CollisionMeshPart meshPart in collisionMesh.MeshParts)
                {
                    if (ray.Intersects(meshPart.BoundingSphere) != null)
                    {
                        foreach (Face face in meshPart.Faces)
                        {
                            FacesChecked++;
                            RayFaceCollision(ref ray, maxDistance, face);
                        }
                    }
                }
            }
            else
            {
				foreach (CollisionMeshPart meshPart in collisionMesh.MeshParts)
				{
					if (maxDistanceSphere.Contains(meshPart.BoundingSphere) != ContainmentType.Disjoint)
					{
						foreach (Face face in meshPart.Faces)
						{
                            FacesChecked++;
                            RayFaceCollision(ref ray, maxDistance, face);
						}
					}
				}
			}
            for (var i = 0; i < Infos.Count; i++)
            {
                var info = Infos[i];
                info.LineOfAction *= collisionMesh.Basis;
                info.LineOfAction = Vector3.TransformNormal(info.LineOfAction, world);
            }
            if (Infos.Count > 1)
	            Infos = Infos.OrderBy(s => s.Distance).ToList();
            return Infos.Count > 0;
        }

        public static bool CheckCollisions(BoundingSphere sphere, CollisionMesh collisionMesh, Matrix world, Matrix invWorld)
        {
            Vector3.Transform(ref sphere.Center, ref invWorld, out sphere.Center);
            sphere.Center /= collisionMesh.Basis;
            Infos.Clear();
            foreach (CollisionMeshPart meshPart in collisionMesh.MeshParts)
            {
                if (sphere.Contains(meshPart.BoundingSphere) != ContainmentType.Disjoint)
                {
                    foreach (Face face in meshPart.Faces)
                    {
                        FacesChecked++;
                        if (!SphereFaceCollision(ref sphere, face))
                        {
                            EdgesChecked++;
                            SphereEdgeCollision(ref sphere, face);
                        }
                    }
                }
            }
            for (int i = 0; i < Infos.Count; i++)
            {
                var info = Infos[i];
                info.LineOfAction *= collisionMesh.Basis;
                info.LineOfAction = Vector3.TransformNormal(info.LineOfAction, world);
            }
	        if (Infos.Count > 1)
		        Infos = Infos.OrderBy(s => s.Distance).ToList();
            return Infos.Count > 0;
        }

        public static bool RayFaceCollision(ref Ray ray, float? maxDistance, Face face)
        {
            Vector3 inverseNormal;
            // ignore collision if the shooter is on the backside of the face and backside checking is disabled
            if (!face.LineOfAction(ref ray.Position, out inverseNormal) && !CheckBackside)
                return false;
            float? currentDistance = RayFaceIntersects(ref ray, face);
            if (currentDistance != null && currentDistance > 0)
            {
                if (!maxDistance.HasValue || currentDistance <= maxDistance.Value)
                {
                    Infos.Add(new CollisionInfo(face, currentDistance.Value, ray.Direction, null, null));
                    return true;
                }
            }
            return false;
        }

        public static bool SphereFaceCollision(ref BoundingSphere sphere, Face face)
        {
            Ray ray = new Ray();
            ray.Position = sphere.Center;
            Vector3 inverseNormal;
            bool inFront = face.LineOfAction(ref ray.Position, out inverseNormal);
            ray.Direction = inverseNormal;
            // ignore collision if the player is on the backside of the face and backside checking is disabled
            if (!inFront && !CheckBackside)
                return false;
            float? currentDistance = RayFaceIntersects(ref ray, face);
            if (currentDistance != null && currentDistance > 0 && currentDistance <= sphere.Radius)
            {
                Infos.Add(new CollisionInfo(face, currentDistance.Value, inverseNormal, null, null));
                return true;
            }
            return false;
        }

        public static bool SphereEdgeCollision(ref BoundingSphere sphere, Face face)
        {
            if (!face.LineOfAction(ref sphere.Center, out var inverseNormal) && !CheckBackside)
                return false;
            bool collided = false;

            // Check to see if A is inside the sphere, if so we have a collision
            if (sphere.Contains(face.A) != ContainmentType.Disjoint)
            {
                Vector3 vectorToNormal = sphere.Center - face.A;
                float distance = vectorToNormal.Length();
                Vector3 lineOfAction = face.Center - face.A;
                lineOfAction.Normalize();
                Infos.Add(new CollisionInfo(face, distance, lineOfAction, face.A, null));
                collided = true;
            }
            // Check to see if B is inside the sphere
            if (sphere.Contains(face.B) != ContainmentType.Disjoint)
            {
                Vector3 vectorToNormal = sphere.Center - face.B;
                float distance = vectorToNormal.Length();
                Vector3 lineOfAction = face.Center - face.B;
                lineOfAction.Normalize();
                Infos.Add(new CollisionInfo(face, distance, lineOfAction, face.B, null));
                collided = true;
            }
            // Check to see if C is inside the sphere
            if (sphere.Contains(face.C) != ContainmentType.Disjoint)
            {
                Vector3 vectorToNormal = sphere.Center - face.C;
                float distance = vectorToNormal.Length();
                Vector3 lineOfAction = face.Center - face.C;
                lineOfAction.Normalize();
                Infos.Add(new CollisionInfo(face, distance, lineOfAction, face.C, null));
                collided = true;
            }
            // Now we see if we intersect one of the triangle edges, starting with edge A->B.
            Vector3 side = face.SideBA;
            Ray ray = new Ray(face.A, Vector3.Normalize(side));
            float sideLength = 0;
            float? intersects;
            sphere.Intersects(ref ray, out intersects);
            if (intersects != null)
            {
                sideLength = intersects.Value * intersects.Value;
                if (intersects > 0 && sideLength < side.LengthSquared())
                {
                    face.GetEdgeNormal(ref ray.Position, ref side, ref sphere.Center, out var distance, out var lineOfAction);
                    Infos.Add(new CollisionInfo(face, distance, lineOfAction, face.B, face.A));
                    collided = true;
                }
            }
            // Set variables to check edges C->A and B->C.
            side = face.SideCA;
            ray.Direction = Vector3.Normalize(side);
            intersects = null; //To reset
            sphere.Intersects(ref ray, out intersects);
            if (intersects != null)
            {
                sideLength = intersects.Value * intersects.Value;
                if (intersects > 0 && sideLength < side.LengthSquared())
                {
                    face.GetEdgeNormal(ref ray.Position, ref side, ref sphere.Center, out var distance, out var lineOfAction);
                    Infos.Add(new CollisionInfo(face, distance, lineOfAction, face.C, face.A));
                    collided = true;
                }
            }
            side = face.SideCB;
            ray.Position = face.B;
            ray.Direction = Vector3.Normalize(side);
            intersects = null; //To reset
            sphere.Intersects(ref ray, out intersects);
            if (intersects != null)
            {
                sideLength = intersects.Value * intersects.Value;
                if (intersects > 0 && sideLength < side.LengthSquared())
                {
                    face.GetEdgeNormal(ref ray.Position, ref side, ref sphere.Center, out var distance, out var lineOfAction);
                    Infos.Add(new CollisionInfo(face, distance, lineOfAction, face.C, face.B));
                    collided = true;
                }
            }
            return collided;
        }

        public static float? RayFaceIntersects(ref Ray ray, Face face)
        {
            // Compute vectors for two edges of the triangle.

            Vector3 edge1 = face.SideBA;
            Vector3 edge2 = face.SideCA;

            // Begin calculating determinant - also used to calculate U parameter.
            Vector3 p = Vector3.Cross(ray.Direction, edge2);

            // If determinant is near zero, ray lies in plane of triangle.
            float det = Vector3.Dot(edge1, p);

            float u, v;
            
            if (det >= float.Epsilon)
            {
                // Calculate distance from vertex1 to ray origin.
                Vector3 t = ray.Position - face.A;
                
                // Calculate U parameter and test bound.
                u = Vector3.Dot(t, p);
                if (u < 0 || u > det)
                    return null;
                // Prepare to test V parameter.
                Vector3 q = Vector3.Cross(t, edge1);

                // Calculate V parameter and test bound.
                v = Vector3.Dot(ray.Direction, q);
                
                if (v < 0 || u + v > det)
                    return null;
                
                // Calculate t, ray intersects triangle.
                v = Vector3.Dot(edge2, q);

                if (v < 0)
                    return null;
            }
            // non-culling "backside" collision
            else if (det <= -float.Epsilon)
            {
                // ignore face if backside face collision is disabled
                if (!CheckBackside)
                    return null;
                // Calculate distance from vertex1 to ray origin.
                Vector3 t = ray.Position - face.A;

                // Calculate U parameter and test bound.
                u = Vector3.Dot(t, p);
                if (u > 0 || u < det)
                    return null;

                // Prepare to test V parameter.
                Vector3 q = Vector3.Cross(t, edge1);

                // Calculate V parameter and test bound.
                v = Vector3.Dot(ray.Direction, q);
                if (v > 0 || u + v < det)
                    return null;

                // Calculate t, ray intersects triangle.
                v = Vector3.Dot(edge2, q);
                if (v > 0)
                    return null;
            }
            else
                return null;

            // Success! Distance (based on how much of the vector is represented by t).
            return v / det;
        }

        
    }
}
