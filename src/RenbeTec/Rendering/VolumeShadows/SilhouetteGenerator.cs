/*
 * Finds the silhouette of a collision mesh part as seen from a directional light. Faces whose
 * outward normal points against the light direction are lit. An edge is on the silhouette when
 * it joins a lit face to an unlit one, or when a lit face has no neighbour across it. Faces meet
 * where their vertices share a position (tag data gives every face its own three vertices).
 * When no face is lit, the part (such as a flag, a single sheet) is seen from its back: the faces
 * turned away are taken as lit, and their edges and caps are given in reversed order, so the
 * volume's outside stays outward. A closed mesh always has a lit face.
 * Positions and normals are read from the mesh on every call, so a mesh whose vertices move
 * (such as a waving flag) gets the silhouette of its current shape.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using RenbeTec.Collisions;

namespace RenbeTec.Rendering.VolumeShadows
{
    public class SilhouetteGenerator
    {
        private readonly CollisionMeshPart _meshPart;
        // For each face, the face across each of its edges (I1-I2, I2-I3, I3-I1), or -1
        private readonly int[][] _neighbours;

        public SilhouetteGenerator(CollisionMeshPart meshPart)
        {
            _meshPart = meshPart;
            var vertices = meshPart.CollisionMesh.Vertices;
            var faces = meshPart.Faces;
            var positionIds = new Dictionary<Vector3, int>();
            // Edges seen on one face only so far, by their two position ids: face * 3 + edge
            var openEdges = new Dictionary<long, int>();
            _neighbours = new int[faces.Count][];
            for (int i = 0; i < faces.Count; i++)
            {
                _neighbours[i] = new[] { -1, -1, -1 };
                var ids = new int[3];
                var indices = new[] { faces[i].I1, faces[i].I2, faces[i].I3 };
                for (int k = 0; k < 3; k++)
                {
                    if (!positionIds.TryGetValue(vertices[indices[k]], out ids[k]))
                    {
                        ids[k] = positionIds.Count;
                        positionIds.Add(vertices[indices[k]], ids[k]);
                    }
                }
                for (int k = 0; k < 3; k++)
                {
                    int a = ids[k], b = ids[(k + 1) % 3];
                    long key = a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;
                    int other;
                    if (openEdges.TryGetValue(key, out other))
                    {
                        _neighbours[i][k] = other / 3;
                        _neighbours[other / 3][other % 3] = i;
                        openEdges.Remove(key);
                    }
                    else
                    {
                        openEdges.Add(key, i * 3 + k);
                    }
                }
            }
        }

        public Silhouette GenerateSilhouette(Vector3 lightDirection, bool createCaps)
        {
            var silhouette = new Silhouette();
            var vertices = _meshPart.CollisionMesh.Vertices;
            var faces = _meshPart.Faces;
            var facing = new float[faces.Count];
            for (int i = 0; i < faces.Count; i++)
            {
                Face face = faces[i];
                facing[i] = Vector3.Dot(Vector3.Cross(face.B - face.A, face.C - face.B), lightDirection);
            }
            bool back = !Array.Exists(facing, f => f < 0);
            var lit = Array.ConvertAll(facing, f => back ? f > 0 : f < 0);
            for (int i = 0; i < faces.Count; i++)
            {
                if (!lit[i])
                {
                    continue;
                }
                var indices = new[] { faces[i].I1, faces[i].I2, faces[i].I3 };
                for (int k = 0; k < 3; k++)
                {
                    int neighbour = _neighbours[i][k];
                    if (neighbour < 0 || !lit[neighbour])
                    {
                        // Kept in the lit face's own order (reversed from the back), which tells
                        // the volume its outside
                        silhouette.Edges.Add(vertices[indices[back ? (k + 1) % 3 : k]]);
                        silhouette.Edges.Add(vertices[indices[back ? k : (k + 1) % 3]]);
                    }
                }
                if (createCaps)
                {
                    silhouette.LitFaces.Add(faces[i].A);
                    silhouette.LitFaces.Add(back ? faces[i].C : faces[i].B);
                    silhouette.LitFaces.Add(back ? faces[i].B : faces[i].C);
                }
            }
            return silhouette;
        }
    }

    /// <summary>
    /// Silhouette edges as pairs of points, and the lit faces as triples when caps were asked
    /// for; both in the order of the collision mesh's faces (anticlockwise seen from outside).
    /// </summary>
    public class Silhouette
    {
        public readonly List<Vector3> Edges = new List<Vector3>();
        public readonly List<Vector3> LitFaces = new List<Vector3>();
    }
}
