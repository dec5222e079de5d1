/*
 * Draws a 3D object through a separate occluder model and precomputes stencil shadow volumes for
 * that occluder. LoadContent takes the light direction from BasicEffect's default lighting and
 * builds a silhouette and an extruded volume for each collision mesh part. Every part's volume
 * goes into one vertex buffer, with a start offset and a bounding box kept per part.
 * DrawStencilShadow then draws each part whose box meets a visibility frustum. The volumes are
 * built only in LoadContent, so they move with World but use the light direction read at load
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using RenbeTec.Collisions;
using RenbeTec.Components.Cameras;
using RenbeTec.Rendering.VolumeShadows;

using RenbeTec.Extensions;

namespace RenbeTec.Components.VolumeShadows
{
    public class Object3DWithStaticShadow : Object3D, IHaveVolumeShadow, IHaveShadow
    {
        public bool UseZFail;
        /// <summary>
        /// Used instead of the camera's projection when culling volumes: a 45-degree, 16:9 frustum
        /// reaching out to 1000 units.
        /// </summary>
        public Matrix VisibilityProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 16.0f / 9.0f, 1.0f, 1000.0f);

        // The model displayed when rendering the scene, and the model used to occlude light
        protected Model OccluderModel;
        /// <summary>
        /// Absolute bone transforms, copied once at load and reused by Draw.
        /// </summary>
        protected Matrix[] OccluderTransforms;

        // Collision structures used to generate shadow volumes
        protected BasicEffect ShadowEffect;

        private VertexBuffer _vertexBuffer;
        /// <summary>
        /// Start vertex of each part's volume in the shared buffer. A part ends where the next one
        /// begins, and the last part ends at the buffer's vertex count.
        /// </summary>
        private int[] _vbOffsets;
        /// <summary>
        /// One box per part, built in object space from only that part's generated points.
        /// </summary>
        private BoundingBox[] _boundingBoxes;
        private string _occluderModelName;
        private BoundingFrustum _visibilityFrustum = new BoundingFrustum(Matrix.Identity);

        #region Initialization

        public Object3DWithStaticShadow(Game game, bool useZFail, string modelName, string occluderModelName) : base(game, modelName)
        {
            UseZFail = useZFail;
            _occluderModelName = occluderModelName;
        }

        protected override void LoadContent()
        {
            OccluderModel = ContentManager.Load<Model>(_occluderModelName);

            // Store the original transforms for the occluder model's bones.
            OccluderTransforms = new Matrix[OccluderModel.Bones.Count];
            OccluderModel.CopyAbsoluteBoneTransformsTo(OccluderTransforms);

            ShadowEffect = new BasicEffect(GraphicsDevice);
            // Default lighting is enabled only to read DirectionalLight0's direction; lighting is
            // then switched off, so the volumes draw in a flat color.
            ShadowEffect.EnableDefaultLighting();
            LightDirection = ShadowEffect.DirectionalLight0.Direction;
            ShadowEffect.LightingEnabled = false;
            ShadowEffect.VertexColorEnabled = false;
            ShadowEffect.Alpha = 1.0f;

            // The occluder model must have been exported using the Collision pipeline exporter
            // in order for us to be able to access the collision positions and indices.
            Dictionary<string, List<Vector3>> tagData = OccluderModel.Tag as Dictionary<string, List<Vector3>>;
            // Loading stops with this exception when the Tag is missing or of any other type.
            if (tagData == null)
            {
                throw new ArgumentNullException("The occluder model was likely not imported using the Collision pipeline.");
            }

            CollisionMesh collisionMesh = new CollisionMesh(tagData, Vector3.One);

            _boundingBoxes = new BoundingBox[collisionMesh.MeshParts.Count];
            _vbOffsets = new int[collisionMesh.MeshParts.Count];

            VolumeShadowGenerator volumeShadowGenerator = new VolumeShadowGenerator();

            for (int i = 0; i < collisionMesh.MeshParts.Count; i++)
            {
                // Recorded before generating, because GeneratedVertices keeps growing across
                // parts.
                _vbOffsets[i] = volumeShadowGenerator.GeneratedVertices.Count;

                SilhouetteGenerator silhouette = new SilhouetteGenerator(collisionMesh.MeshParts[i]);
                // GeneratedPoints is cleared for each part so the bounding box covers that part
                // alone, while the vertices keep accumulating.
                volumeShadowGenerator.GeneratedPoints.Clear();
                // The silhouette depends on the light direction and UseZFail, and the volume is
                // built from the light direction scaled by 0.8 and by 400.
                volumeShadowGenerator.Generate(silhouette.GenerateSilhouette(LightDirection, UseZFail), LightDirection * 0.8f, LightDirection * 400f);

                _boundingBoxes[i] = BoundingBox.CreateFromPoints(volumeShadowGenerator.GeneratedPoints);
            }

            _vertexBuffer = new VertexBuffer(GraphicsDevice, volumeShadowGenerator.VertexType, volumeShadowGenerator.GeneratedVertices.Count, BufferUsage.WriteOnly);
            _vertexBuffer.SetData(volumeShadowGenerator.GeneratedVertices.ToArray());

            base.LoadContent();
        }

        #endregion

        public override void Draw(GameTime gameTime)
        {
            ICamera camera = CurrentCamera;

            // Copy the model vertex, index, and transform data to the graphics device for rendering
            foreach (ModelMesh mesh in OccluderModel.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    // Applies the bone transform first and then World, so each mesh sits where the
                    // occluder's bone hierarchy places it.
                    effect.World = OccluderTransforms[mesh.ParentBone.Index] * World;
                    effect.View = camera.View;
                    effect.Projection = camera.Projection;

                    SetEffectSettings(effect);
                }
                mesh.Draw();
            }

            base.Draw(gameTime);
        }

        public void DrawDepth(GameTime gameTime)
        {
            ICamera camera = CurrentCamera;

            // Copy the model vertex, index, and transform data to the graphics device for rendering
            foreach (ModelMesh mesh in OccluderModel.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    // Only View is updated here; World and Projection keep whatever the last Draw
                    // set.
                    effect.View = camera.View;
                }
                mesh.Draw();
            }

            base.Draw(gameTime);
        }

        public override int DrawStencilShadow()
        {
            ICamera camera = CurrentCamera;

            ShadowEffect.World = World;
            ShadowEffect.View = camera.View;
            ShadowEffect.Projection = camera.Projection;
            ShadowEffect.DiffuseColor = Vector3.Zero;
            ShadowEffect.Alpha = 0.1f;

            // Including World lets the object-space part boxes be tested directly.
            _visibilityFrustum.Matrix = World * camera.View * VisibilityProjection;
            int rendered = 0;

            GraphicsDevice.SetVertexBuffer(_vertexBuffer);

            // Applied once before the loop; every per-part draw uses the same effect state.
            ShadowEffect.CurrentTechnique.Passes[0].Apply();

            for (int i = 0; i < _boundingBoxes.Length; i++)
            {
                // Example: with offsets 0 and 90 in a 150-vertex buffer, part 0 draws 30 triangles
                // from vertex 0 and part 1 draws 20 from vertex 90, each only if its box
                // intersects.
                int end = i < (_vbOffsets.Length - 1) ? _vbOffsets[i + 1] : _vertexBuffer.VertexCount;
                if (_visibilityFrustum.Intersects(_boundingBoxes[i]))
                {
                    ++rendered;
                    GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, _vbOffsets[i], (end - _vbOffsets[i]) / 3);
                }
            }
            // The count of parts drawn, which the render component adds to VolumesRendered.
            return rendered;
        }
    }
}
