/*
 * Bends a flag model on the CPU by moving vertex Z along a sine wave, and keeps a stencil shadow
 * volume matched to the bent shape. LoadContent copies the first mesh part's vertices, builds a
 * CollisionMesh from the model's Tag with one SilhouetteGenerator per part, and builds the first
 * volume. Each Update that passes the visibility test bends the collision mesh, rebuilds the
 * volume from its silhouettes and bends the drawn vertices, all using total game time.
 * DrawStencilShadow draws each part's slice of the shared shadow buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using RenbeTec.Collisions;
using RenbeTec.Components;
using RenbeTec.Components.Cameras;
using RenbeTec.Extensions;
using RenbeTec.Rendering.VolumeShadows;
using RenbeTec.Components.VolumeShadows;
using RenbeTec.VertexTypes;


namespace RenbeTec.Physics.Flags
{
    public class AnimatedFlag : Object3D, IHaveVolumeShadow, IHaveShadow {
        private ModelMeshPart _meshPart;
        private VertexBuffer _vb;
        private VertexPositionNormalTextureTexture[] _vertices;
        private VertexPositionNormalTextureTexture[] _originalVertices;
        private CollisionMesh _collisionMesh;

        SamplerState _highlightSamplerState = new SamplerState() { AddressU = TextureAddressMode.Clamp};
        /// <summary>
        /// Holds every shadow vertex buffer built so far, one per distinct vertex count, so a
        /// silhouette size seen before reuses its buffer.
        /// </summary>
        List<DynamicVertexBuffer> _vertexBufferList = new List<DynamicVertexBuffer>();

        BasicEffect _shadowEffect;

        VolumeShadowGenerator _volumeShadowGenerator = new VolumeShadowGenerator();
        DynamicVertexBuffer _currentVertexBuffer;
        SilhouetteGenerator[] _silhouetteGenerators;
        /// <summary>
        /// _vbOffsets[i] is the first vertex of collision mesh part i in the shadow buffer; part i
        /// ends where part i+1 begins.
        /// </summary>
        int[] _vbOffsets;
        

        public bool ShadowAnimationEnabled = true;
        public float OffsetBias = 0.01f;
        public float ExtrusionLength = 50f;
        public bool HasShadowCaps = true;
        BoundingSphere[] _boundingSpheres;

        protected BoundingSphere TotalVolumeBoundingSphere;

        BoundingFrustum _visibilityFrustum = new BoundingFrustum(Matrix.Identity);
        /// <summary>
        /// Used in place of the camera's own projection for the culling frustum, so a fixed
        /// 45-degree, 16:9 view reaching 100 units decides what animates and which shadow parts
        /// draw.
        /// </summary>
        public Matrix VisibilityUpdateProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 16f/9f, 1f, 100f);

        protected BoundingSphere FlagBoundingSphere;

        /// <summary>
        /// X and Y bound the model-space X range, and Z and W bound the Y range. Only vertices
        /// strictly inside the range move, and the default range covers ±1000.
        /// </summary>
        public Vector4 FlutterRegion = new Vector4(-1000, 1000, -1000, 1000);
        public float Speed = 10;
        public float Magnitude = 8;
        public float Stiffness = 10;

        public AnimatedFlag(Game game, string modelName) : base(game, modelName)
        {
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            ReadVerticesFromModelMesh();
            // The model's Tag must hold a dictionary of named Vector3 lists, from which the
            // collision mesh is built.
            var readData = Model.Tag as Dictionary<string, List<Vector3>>;
            _collisionMesh = new CollisionMesh(readData, Vector3.One);
            _boundingSpheres = new BoundingSphere[_collisionMesh.MeshParts.Count];
            _vbOffsets = new int[_collisionMesh.MeshParts.Count];
            _silhouetteGenerators = new SilhouetteGenerator[_collisionMesh.MeshParts.Count];
            for (int i = 0; i < _collisionMesh.MeshParts.Count; i++)
            {
                _vbOffsets[i] = _volumeShadowGenerator.GeneratedVertices.Count;
                _silhouetteGenerators[i] = new SilhouetteGenerator(_collisionMesh.MeshParts[i]);
            }
            _shadowEffect = new BasicEffect(GraphicsDevice);
            _shadowEffect.EnableDefaultLighting();
            // The key light of BasicEffect's default lighting becomes the shadow light. Lighting
            // is then turned off so the volume draws as flat colour.
            LightDirection = (_shadowEffect.DirectionalLight0.Direction);
            _shadowEffect.LightingEnabled = false;
            // Builds the collision mesh at time 0 and the first shadow volume, so
            // _currentVertexBuffer exists before Update first reads it.
            _UpdateCollisionMesh(0);
            _UpdateVolumeShadows();
        }

        protected virtual void ReadVerticesFromModelMesh()
        {
            _meshPart = Model.Meshes[0].MeshParts[0];
            _vb = _meshPart.VertexBuffer;
            _vertices = new VertexPositionNormalTextureTexture[_vb.VertexCount];
            _originalVertices = new VertexPositionNormalTextureTexture[_vertices.Length];
            _vb.GetData(_vertices);
            // The untouched copy is the rest pose. Each frame computes Z from it, so displacement
            // never accumulates.
            _vertices.CopyTo(_originalVertices, 0);
        }

        void _UpdateCollisionMesh(float totalSeconds)
        {
            for (int i = 0; i < _collisionMesh.Vertices.Count; i++)
            {

                Vector3 vertex = _collisionMesh.Vertices[i];
                if (vertex.X > FlutterRegion.X && vertex.X < FlutterRegion.Y &&
                    vertex.Y > FlutterRegion.Z && vertex.Y < FlutterRegion.W)
                {
                    // With Speed 10, Stiffness 10 and Magnitude 8, a vertex at X 0, Y 10 sits
                    // sin(1)*8 ≈ 6.7 from its rest Z at time 0 and sin(2)*8 ≈ 7.3 at time 0.1.
                    // The wave repeats every 2π/Speed ≈ 0.63 s, and its phase runs diagonally
                    // through (Y - X)/Stiffness.
                    vertex.Z = _collisionMesh.OriginalVertices[i].Z + (float)Math.Sin(totalSeconds * Speed + (vertex.Y - vertex.X) / Stiffness)*Magnitude;
                    _collisionMesh.Vertices[i] = vertex;
                }
            }

            FlagBoundingSphere =
                BoundingSphere.CreateFromPoints(_collisionMesh.Vertices).Transform(World);

        }

        protected virtual void UpdateDrawingMesh(float totalSeconds)
        {
            // A vertex buffer that is set on the device cannot be written with SetData, so it is
            // unbound first; the same applies before the shadow upload.
            GraphicsDevice.SetVertexBuffer(null);
            for (int i = _meshPart.VertexOffset; i < _meshPart.VertexOffset + _meshPart.NumVertices; i++)
            {
                if (_vertices[i].Position.X > FlutterRegion.X && _vertices[i].Position.X < FlutterRegion.Y &&
                    _vertices[i].Position.Y > FlutterRegion.Z && _vertices[i].Position.Y < FlutterRegion.W)
                {
                    _vertices[i].Position.Z = _originalVertices[i].Position.Z + (float)Math.Sin(totalSeconds * Speed + (_vertices[i].Position.Y - _vertices[i].Position.X) / Stiffness) * Magnitude;
                }
                // This is written for every vertex of the part, inside the region or not. With a
                // rest Z of 0, a displacement from -Magnitude to +Magnitude maps to 0..1.
                _vertices[i].TexCoord1.X = _vertices[i].Position.Z/Magnitude/2 + 0.5f;

            }
            _vb.SetData(_vertices);
            
        }

        void _UpdateVolumeShadows()
        {
            _volumeShadowGenerator.ClearGeneratedData();
            
            Vector3 modelSpaceLightDirection = (Vector3.TransformNormal(LightDirection,
                                                                        Matrix.Invert(World)));
            for (int i = 0; i < _silhouetteGenerators.Length; i++)
            {
                // Parts are appended one after another, so the vertex count before Generate is
                // where this part starts.
                _vbOffsets[i] = _volumeShadowGenerator.GeneratedVertices.Count;
                _volumeShadowGenerator.GeneratedPoints.Clear();
                // The light direction, taken into the mesh's own coordinates by the inverse World
                // matrix, is scaled by OffsetBias and by ExtrusionLength for the two offset
                // vectors.
                _volumeShadowGenerator.Generate(
                    _silhouetteGenerators[i].GenerateSilhouette(modelSpaceLightDirection, HasShadowCaps),
                    modelSpaceLightDirection * OffsetBias,
                    modelSpaceLightDirection * ExtrusionLength);

                var boundingSphere = BoundingSphere.CreateFromPoints(_volumeShadowGenerator.GeneratedPoints);
                // The spheres are merged in model space, and the total is moved to world space
                // once after the loop; each part's own sphere is moved separately.
                TotalVolumeBoundingSphere = i == 0 ? boundingSphere : BoundingSphere.CreateMerged(TotalVolumeBoundingSphere, boundingSphere);
                _boundingSpheres[i] = boundingSphere.Transform(World);
                
            }
            TotalVolumeBoundingSphere = TotalVolumeBoundingSphere.Transform(World);
            

            // Re-use or build vertex buffer
            if (_currentVertexBuffer == null || _currentVertexBuffer.VertexCount != _volumeShadowGenerator.GeneratedVertices.Count)
            {
                _currentVertexBuffer =
                    _vertexBufferList.SingleOrDefault(
                        vb => vb.VertexCount == _volumeShadowGenerator.GeneratedVertices.Count);
                if (_currentVertexBuffer == null)
                {
                    _currentVertexBuffer = new DynamicVertexBuffer(GraphicsDevice, _volumeShadowGenerator.VertexType,
                                                               _volumeShadowGenerator.GeneratedVertices.Count,
                                                               BufferUsage.WriteOnly);
                    _vertexBufferList.Add(_currentVertexBuffer);
                }
            }
            GraphicsDevice.SetVertexBuffer(null);
            _currentVertexBuffer.SetData(_volumeShadowGenerator.GeneratedVertices.ToArray(), 0,
                                        _volumeShadowGenerator.GeneratedVertices.Count, SetDataOptions.Discard);
            
        }

        void _UpdateAnimation(float totalSeconds)
        {
            bool dataLost = _currentVertexBuffer.IsContentLost;
            // When ShadowAnimationEnabled is false the shadow stays frozen, except that it is
            // rebuilt when the device has dropped the buffer's contents. The drawn mesh always
            // animates.
            if (ShadowAnimationEnabled || dataLost)
            {
                _UpdateCollisionMesh(totalSeconds);
                _UpdateVolumeShadows();
            }
            UpdateDrawingMesh(totalSeconds);
        }

        public override void Update(GameTime gameTime)
        {
            var camera = CurrentCamera;
            // The frustum is refreshed before the early return, so DrawStencilShadow culls against
            // this frame's view even when animation is skipped.
            _visibilityFrustum.Matrix = camera.View*VisibilityUpdateProjection;
            if (!_visibilityFrustum.Intersects(TotalVolumeBoundingSphere))
            {
                return;
            }
            float totalSeconds = (float)gameTime.TotalGameTime.TotalSeconds;
            _UpdateAnimation(totalSeconds);
        }

        public override void Draw(GameTime gameTime)
        {
            if (!CurrentCamera.BoundingVolumeIsInView(FlagBoundingSphere))
            {
                return;
            }
            GraphicsDevice.SamplerStates[1] = _highlightSamplerState;
            base.Draw(gameTime);
        }

        public void DrawDepth(GameTime gameTime)
        {
            Draw(gameTime);
        }

        #region Shadow stuff
        /// <summary>
        /// Returns the number of collision mesh parts drawn, not a triangle count. Part i spans
        /// from its offset to the next offset, and the last part runs to the end of the buffer. For
        /// example, with offsets 0, 120 and 300 in a 450-vertex buffer, part 1 draws 180 vertices
        /// as 60 triangles.
        /// </summary>
        public override int DrawStencilShadow()
        {
            var camera = CurrentCamera;
            _shadowEffect.World = World;
            _shadowEffect.View = camera.View;
            _shadowEffect.Projection = camera.Projection;
            _shadowEffect.DiffuseColor = Vector3.Zero;
            _shadowEffect.Alpha = 0.1f;
            var renderedParts = 0;
            if (_currentVertexBuffer == null)
            {
                return renderedParts;
            }
            GraphicsDevice.SetVertexBuffer(_currentVertexBuffer);
            _shadowEffect.CurrentTechnique.Passes[0].Apply();
            for (int i = 0; i < _boundingSpheres.Length; i++)
            {
                if (_visibilityFrustum.Intersects(_boundingSpheres[i]))
                {
                    int nextOffset = i < (_vbOffsets.Length - 1)
                        ? _vbOffsets[i + 1]
                        : _currentVertexBuffer.VertexCount;
                    renderedParts++;
                    GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, _vbOffsets[i], (nextOffset - _vbOffsets[i]) / 3);
                }
                
            }
            return renderedParts;


        }
        #endregion
    }
}
