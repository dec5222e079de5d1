/*
 * Builds stencil shadow volumes as triangle lists, clockwise seen from outside the volume as
 * the two-sided stencil states expect. Each silhouette edge becomes a quad from the edge moved by
 * offset to the edge moved by extrusion; with caps, the lit faces close the volume at the offset
 * (near cap) and, turned round, at the extrusion (far cap). Volumes of several silhouettes are
 * appended one after another until ClearGeneratedData.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RenbeTec.Rendering.VolumeShadows
{
    public class VolumeShadowGenerator
    {
        public List<VertexPosition> GeneratedVertices = new List<VertexPosition>();
        public List<Vector3> GeneratedPoints = new List<Vector3>();

        public Type VertexType
        {
            get { return typeof(VertexPosition); }
        }

        public void Generate(Silhouette silhouette, Vector3 offset, Vector3 extrusion)
        {
            for (int i = 0; i < silhouette.Edges.Count; i += 2)
            {
                Vector3 a = silhouette.Edges[i];
                Vector3 b = silhouette.Edges[i + 1];
                _Add(a + offset, b + offset, b + extrusion);
                _Add(a + offset, b + extrusion, a + extrusion);
            }
            for (int i = 0; i < silhouette.LitFaces.Count; i += 3)
            {
                Vector3 a = silhouette.LitFaces[i];
                Vector3 b = silhouette.LitFaces[i + 1];
                Vector3 c = silhouette.LitFaces[i + 2];
                _Add(c + offset, b + offset, a + offset);
                _Add(a + extrusion, b + extrusion, c + extrusion);
            }
        }

        public void ClearGeneratedData()
        {
            GeneratedVertices.Clear();
            GeneratedPoints.Clear();
        }

        private void _Add(Vector3 a, Vector3 b, Vector3 c)
        {
            GeneratedVertices.Add(new VertexPosition(a));
            GeneratedVertices.Add(new VertexPosition(b));
            GeneratedVertices.Add(new VertexPosition(c));
            GeneratedPoints.Add(a);
            GeneratedPoints.Add(b);
            GeneratedPoints.Add(c);
        }
    }
}
