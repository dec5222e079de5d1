using System;
using Microsoft.Xna.Framework;
using RenbeTec.Collisions;

namespace RenbeTec.Rendering.VolumeShadows
{
    public class SilhouetteGenerator
    {
        public SilhouetteGenerator(CollisionMeshPart meshPart) { throw new NotImplementedException(); }
        public object GenerateSilhouette(Vector3 lightDirection, bool createCaps) { throw new NotImplementedException(); }
    }
}
