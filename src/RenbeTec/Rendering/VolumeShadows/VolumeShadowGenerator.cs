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
        public Type VertexType { get { return typeof(VertexPosition); } }
        public void Generate(object silhouette, Vector3 offset, Vector3 extrusion) { throw new NotImplementedException(); }
        public void ClearGeneratedData() { throw new NotImplementedException(); }
    }
}
