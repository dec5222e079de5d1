/*
 * Tests RenbeTec.Collisions directly: collision meshes built from triangle dictionaries or from a
 * hand-made Model, and ray and sphere queries under a world matrix and its inverse. Each query
 * leaves its contacts in the static CollisionDetection.Infos, which the tests read right after the
 * call or reduce with AverageCollision into one push direction and depth. Ground supplies a 2x2
 * up-facing square for most tests. The static CheckBackside switch is set and reset inside one
 * test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RenbeTec.Collisions;
using Xunit;

namespace SpaceInvader7.Tests
{
    /// <summary>
    /// Shares the collection with the device tests, so the LibraryGame below never runs alongside
    /// them.
    /// </summary>
    [Collection("Graphics")]
    public class LibraryCollisionTests
    {
        // A 2 x 2 ground square at height 0 as the collision exporter writes it: triangles wound
        // clockwise seen from above, so their faces look up.
        private static CollisionMesh Ground()
        {
            // Spans x 0..2 and z -2..0.
            var square = new List<Vector3>
            {
                new Vector3(0, 0, 0), new Vector3(0, 0, -2), new Vector3(2, 0, -2),
                new Vector3(0, 0, 0), new Vector3(2, 0, -2), new Vector3(2, 0, 0)
            };
            return new CollisionMesh(new Dictionary<string, List<Vector3>> { ["Ground"] = square }, Vector3.One);
        }

        [Fact]
        public void CollisionDetection_FindsTheGroundUnderARayAndUnderASphere()
        {
            CollisionMesh ground = Ground();
            // Lowers the surface to y = -2, so a downward ray from y = 5 meets it after 7 units.
            Matrix world = Matrix.CreateTranslation(0, -2, 0);

            Assert.True(CollisionDetection.CheckCollisions(new Ray(new Vector3(1, 5, -0.5f), Vector3.Down), null, ground, world, Matrix.Invert(world)));
            CollisionInfo hit = CollisionDetection.Infos[0];
            Assert.Equal((7f, Vector3.Down, Vector3.Up), (hit.Distance, hit.LineOfAction, hit.Face.Normal));

            // The centre is 0.5 above the lowered surface with radius 1, so the overlap depth is
            // 0.5.
            Assert.True(CollisionDetection.CheckCollisions(new BoundingSphere(new Vector3(1.5f, -1.5f, -0.5f), 1), ground, world, Matrix.Invert(world)));
            CollisionDetection.AverageCollision(CollisionDetection.Infos, out Vector3 push, out float depth);
            Assert.Equal((Vector3.Down, 0.5f), (push, depth));
        }

        [Fact]
        public void CollisionDetection_SkipsBacksidesAndMissesBeyondMaxDistance()
        {
            CollisionMesh ground = Ground();
            // Starts under the square and points up, so it meets the face's back side.
            var fromBelow = new Ray(new Vector3(1, -3, -0.5f), Vector3.Up);
            try
            {
                bool front = CollisionDetection.CheckCollisions(fromBelow, null, ground, Matrix.Identity, Matrix.Identity);
                CollisionDetection.CheckBackside = true;
                bool back = CollisionDetection.CheckCollisions(fromBelow, null, ground, Matrix.Identity, Matrix.Identity);
                // The surface is 3 units away, beyond the maximum distance of 2.
                bool tooFar = CollisionDetection.CheckCollisions(fromBelow, 2, ground, Matrix.Identity, Matrix.Identity);

                Assert.Equal((false, true, false), (front, back, tooFar));
            }
            finally
            {
                // CheckBackside is static, so it is restored even when an assertion fails.
                CollisionDetection.CheckBackside = false;
            }
        }

        [Fact]
        public void CollisionDetection_PushesASphereOffAnEdgeItOverhangs()
        {
            // Beyond the square's x = 2 edge, 0.5 out and 0.3 up: √(0.25 + 0.09) = √0.34 ≈ 0.58
            // from the edge, inside radius 1, so only the edge is touched.
            var centre = new Vector3(2.5f, 0.3f, -1);

            Assert.True(CollisionDetection.CheckCollisions(new BoundingSphere(centre, 1), Ground(), Matrix.Identity, Matrix.Identity));
            CollisionInfo edge = Assert.Single(CollisionDetection.Infos);
            Assert.Equal((2, new Vector3(2, 0, -2), new Vector3(2, 0, 0)), (edge.PointCount, edge.Point1.Value, edge.Point2.Value));
            CollisionDetection.AverageCollision(CollisionDetection.Infos, out Vector3 push, out float depth);
            Assert.Equal(Vector3.Normalize(new Vector3(-0.5f, -0.3f, 0)), push);
            Assert.Equal(MathF.Sqrt(0.34f), depth, 5);
        }

        [Fact]
        public void Triangle_TurnsItsInverseNormalFromThePointTowardItself()
        {
            // Lies in the y = 0 plane; the expected result points from each point toward the
            // plane.
            var triangle = new Triangle(Vector3.Zero, Vector3.UnitX, -Vector3.UnitZ);
            Vector3 above = Vector3.Up, below = Vector3.Down;

            triangle.InverseNormal(ref above, out Vector3 fromAbove);
            triangle.InverseNormal(ref below, out Vector3 fromBelow);

            Assert.Equal((Vector3.Down, Vector3.Up), (fromAbove, fromBelow));
        }

        [Fact]
        public void CollisionMesh_TakesEveryModelMeshPartAndRefuses32BitIndices()
        {
            using var game = new LibraryGame();
            // One mesh, two parts sharing one buffer: the same triangle at X 0 and at X 10,
            // lifted one unit by the mesh's bone.
            GraphicsDevice device = game.GraphicsDevice;
            var vertices = new VertexBuffer(device, VertexPosition.VertexDeclaration, 6, BufferUsage.None);
            // Three floats per vertex: (0,0,0), (0,0,-1), (1,0,0), then the same triangle shifted
            // by 10 in x.
            vertices.SetData(new float[] { 0, 0, 0, 0, 0, -1, 1, 0, 0, 10, 0, 0, 10, 0, -1, 11, 0, 0 });
            Func<IndexElementSize, Model> build = size =>
            {
                var indices = new IndexBuffer(device, size, 6, BufferUsage.None);
                // Part p starts at vertex p × 3 and index p × 3, so the shared indices 0, 1, 2
                // pick different vertices in each part.
                var parts = Enumerable.Range(0, 2).Select(p => new ModelMeshPart
                {
                    VertexBuffer = vertices, IndexBuffer = indices, VertexOffset = p * 3, NumVertices = 3, StartIndex = p * 3, PrimitiveCount = 1
                }).ToList();
                var bone = new ModelBone { Transform = Matrix.CreateTranslation(0, 1, 0) };
                var mesh = new ModelMesh(device, parts) { ParentBone = bone, BoundingSphere = new BoundingSphere(Vector3.Zero, 20) };
                return new Model(device, new List<ModelBone> { bone }, new List<ModelMesh> { mesh });
            };
            Model model = build(IndexElementSize.SixteenBits);
            model.Meshes[0].MeshParts[0].IndexBuffer.SetData(new short[] { 0, 1, 2, 0, 1, 2 });

            var track = new CollisionMesh(model, Vector3.One);

            // Both parts of the single mesh end up as two faces of MeshParts[0].
            Assert.Equal(2, track.MeshParts[0].Faces.Count);
            // The lifted triangle at x 10..11 is at y = 1, so the ray from y = 5 hits it after 4
            // units.
            Assert.True(CollisionDetection.CheckCollisions(new Ray(new Vector3(10.25f, 5, -0.25f), Vector3.Down), null, track, Matrix.Identity, Matrix.Identity));
            Assert.Equal(4, CollisionDetection.Infos[0].Distance, 5);
            // Assert.Throws requires exactly Exception, not a subclass.
            Assert.Throws<Exception>(() => new CollisionMesh(build(IndexElementSize.ThirtyTwoBits), Vector3.One));
        }
    }
}
