/*
 * Draws a textured sky box that is only half as tall as it is wide: an open box centred on the
 * viewer whose sides rise from y = 0 to half the cube width. LoadContent loads a cube map through
 * the ContentManager service, copies six of its faces into separate 2D textures, and builds one
 * 24-vertex, 36-index buffer pair. Each frame, Draw reads the ICamera service and removes the
 * camera translation so the box stays around the eye. It then draws the quads one at a time, with
 * a different face texture bound for each.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using RenbeTec.Components.Cameras;

namespace RenbeTec.Components
{

    public class SkyHalfCube : DrawableGameComponent
    {
        #region Properties

        /// <summary>
        /// Returns the cube map loaded in LoadContent, so it is null until content has loaded.
        /// </summary>
        public TextureCube Texture
        {
            get { return _texture; }
        }

        #endregion

        #region Variables & Constructors

        /// <summary>
        /// Multiplied in front of the camera view in Draw, so only its rotation and scale reach the
        /// sky; the translation of the combined matrix is zeroed, which discards any translation
        /// set here.
        /// </summary>
        public Matrix World = Matrix.Identity;

        /// <summary>
        /// Defaults to a width of 2, giving a box from -1 to 1 on x and z and from 0 to 1 on y,
        /// with depth writes off.
        /// </summary>
        public SkyHalfCube(Game game, string texturePath) : this(game, texturePath, 2, false) { }
        public SkyHalfCube(Game game, string texturePath, float cubeWidth, bool depthBufferWriteEnable) : base(game)
        {
            _texturePath = texturePath;
            _cubeWidth = cubeWidth;

            // Only the write flag is configurable, and depth testing stays on, so geometry already
            // in the depth buffer can still hide the sky.
            _noZBuffer.DepthBufferWriteEnable = depthBufferWriteEnable;
        }

        /// <summary>
        /// Tests depth but, unless the constructor enables it, writes none, so the sky does not
        /// block anything drawn after it.
        /// </summary>
        private DepthStencilState _noZBuffer = new DepthStencilState() { DepthBufferEnable = true, DepthBufferWriteEnable = false };
        /// <summary>
        /// Bound to sampler 0 only while Draw runs; the quads' coordinates stay within 0..1.
        /// </summary>
        private SamplerState _samplerMirror = new SamplerState() { AddressU = TextureAddressMode.Mirror, AddressV = TextureAddressMode.Mirror };

        private TextureCube _texture;
        private string _texturePath;
        private float _cubeWidth = 2.0f;

        private VertexBuffer _vb;
        private IndexBuffer _ib;

        private BasicEffect _effect;

        /// <summary>
        /// Six quads of two triangles each give 24 vertices and 36 indices; vertices are not shared
        /// between quads, so each face carries its own texture coordinates.
        /// </summary>
        const int numQuads = 6;
        const int numTriangles = numQuads * 2;
        const int numVerts = numQuads * 4;
        const int numIndices = numTriangles * 3;

        /// <summary>
        /// Filled in the order NegativeZ, NegativeX, PositiveZ, PositiveX, NegativeY, PositiveY;
        /// slot k is the texture bound while quad k is drawn.
        /// </summary>
        private Texture2D[] _texture_faces = new Texture2D[6];

        #endregion

        #region Loading & Initialization

        protected override void LoadContent()
        {
            _effect = new BasicEffect(GraphicsDevice);
            _effect.DiffuseColor = Vector3.One;
            _effect.SpecularColor = Vector3.Zero;
            _effect.LightingEnabled = false;
            _effect.TextureEnabled = true;

            ContentManager cm = Game.Services.GetService(typeof(ContentManager)) as ContentManager;
            // Must be assigned before _ExtractTextureFaceData runs, because that method reads the
            // face size through the Texture property.
            _texture = cm.Load<TextureCube>(_texturePath);

            _ExtractTextureFaceData(_texture);

            _CreateBuffers();

            base.LoadContent();
        }


        /// <summary>
        /// Builds the vertex and index arrays on the CPU and uploads each once into a write-only
        /// GPU buffer.
        /// </summary>
        private void _CreateBuffers()
        {
            //Create the skybox vertices
            var vb = new VertexPositionTexture[numVerts];
            int vbIdx = 0;

            //Dist from center of cube
            float distance = _cubeWidth / 2f;
            // Corners 0-3 lie in the z = -distance plane and 4-7 in z = +distance; corners with y
            // = 0 form the floor edge. With width 2, corner 4 is (1, 1, 1).
            Vector3[] verts = new Vector3[]
                        {
                            new Vector3(-distance, distance, -distance), //TLNear
                            new Vector3(distance, distance, -distance), //TLFar
                            new Vector3(distance, 0, -distance), //BLFar
                            new Vector3(-distance, 0, -distance), //BLNear
                            new Vector3(distance, distance, distance), //TRFar
                            new Vector3(-distance, distance, distance),  //TRNear
                            new Vector3(-distance, 0, distance),  //BRNear
                            new Vector3(distance, 0, distance)  //BRFar
                        };
            //top
            vb[vbIdx++] = new VertexPositionTexture(verts[0], new Vector2(0f, 0f));
            // Vertices 0-3 form the quad in the z = -distance plane, which is drawn with face slot
            // 0.
            vb[vbIdx++] = new VertexPositionTexture(verts[1], new Vector2(1f, 0f));
            // The side quads stop at v = 0.5 because they are half as tall as they are wide, so
            // they sample the upper half of the face at the same scale as u.
            vb[vbIdx++] = new VertexPositionTexture(verts[2], new Vector2(1f, 0.5f));
            vb[vbIdx++] = new VertexPositionTexture(verts[3], new Vector2(0f, 0.5f));

            //  back
            vb[vbIdx++] = new VertexPositionTexture(verts[1], new Vector2(0f, 0f));
            vb[vbIdx++] = new VertexPositionTexture(verts[4], new Vector2(1f, 0f));
            vb[vbIdx++] = new VertexPositionTexture(verts[7], new Vector2(1f, 0.5f));
            vb[vbIdx++] = new VertexPositionTexture(verts[2], new Vector2(0f, 0.5f));

            //  right
            vb[vbIdx++] = new VertexPositionTexture(verts[4], new Vector2(0f, 0f));
            vb[vbIdx++] = new VertexPositionTexture(verts[5], new Vector2(1f, 0f));
            vb[vbIdx++] = new VertexPositionTexture(verts[6], new Vector2(1f, 0.5f));
            vb[vbIdx++] = new VertexPositionTexture(verts[7], new Vector2(0f, 0.5f));

            //  left
            vb[vbIdx++] = new VertexPositionTexture(verts[5], new Vector2(0f, 0f));
            vb[vbIdx++] = new VertexPositionTexture(verts[0], new Vector2(1f, 0f));
            vb[vbIdx++] = new VertexPositionTexture(verts[3], new Vector2(1f, 0.5f));
            vb[vbIdx++] = new VertexPositionTexture(verts[6], new Vector2(0f, 0.5f));

            //  bottom
            vb[vbIdx++] = new VertexPositionTexture(verts[7], new Vector2(0f, 0f));
            // This quad lies in the y = 0 plane and uses the full 0..1 v range; Draw never submits
            // its indices, which start at 24.
            vb[vbIdx++] = new VertexPositionTexture(verts[6], new Vector2(1f, 0f));
            vb[vbIdx++] = new VertexPositionTexture(verts[3], new Vector2(1f, 1f));
            vb[vbIdx++] = new VertexPositionTexture(verts[2], new Vector2(0f, 1f));

            //  front
            vb[vbIdx++] = new VertexPositionTexture(verts[1], new Vector2(0f, 0f));
            // This quad lies in the y = distance plane and closes the top of the box; Draw
            // textures it with slot 5, the PositiveY copy.
            vb[vbIdx++] = new VertexPositionTexture(verts[0], new Vector2(1f, 0f));
            vb[vbIdx++] = new VertexPositionTexture(verts[5], new Vector2(1f, 1f));
            vb[vbIdx++] = new VertexPositionTexture(verts[4], new Vector2(0f, 1f));

            //Create indices into the vertex buffer
            vbIdx = 0;
            var ib = new short[numIndices];
            int index = 0;
            // Quad i uses vertices 4i..4i+3 as the triangles (0,1,2) and (2,3,0). For i = 2 that
            // gives 8,9,10 and 10,11,8. vbIdx is reused here as the write position in the index
            // array.
            for (var i = 0; i < numQuads; ++i)
            {
                ib[vbIdx++] = (short)(index + 0);
                ib[vbIdx++] = (short)(index + 1);
                ib[vbIdx++] = (short)(index + 2);

                ib[vbIdx++] = (short)(index + 2);
                ib[vbIdx++] = (short)(index + 3);
                ib[vbIdx++] = (short)(index + 0);

                index += 4;
            }

            // Create the buffers
            _vb = new VertexBuffer(GraphicsDevice, typeof(VertexPositionTexture), numVerts, BufferUsage.WriteOnly);
            _ib = new IndexBuffer(GraphicsDevice, IndexElementSize.SixteenBits, numIndices, BufferUsage.WriteOnly);

            _vb.SetData(vb);
            _ib.SetData(ib);
        }

        /// <summary>
        /// Reads each face into one shared Color array sized Size*Size and uploads it to a new
        /// Color-format texture without mipmaps.
        /// </summary>
        private void _ExtractTextureFaceData(TextureCube texture)
        {
            Color[] faceImageData = new Color[Texture.Size * Texture.Size];
            texture.GetData(CubeMapFace.NegativeZ, faceImageData);
            _texture_faces[0] = new Texture2D(GraphicsDevice, Texture.Size, Texture.Size, false, SurfaceFormat.Color);
            _texture_faces[0].SetData(faceImageData);

            texture.GetData(CubeMapFace.NegativeX, faceImageData);
            _texture_faces[1] = new Texture2D(GraphicsDevice, Texture.Size, Texture.Size, false, SurfaceFormat.Color);
            _texture_faces[1].SetData(faceImageData);

            texture.GetData(CubeMapFace.PositiveZ, faceImageData);
            _texture_faces[2] = new Texture2D(GraphicsDevice, Texture.Size, Texture.Size, false, SurfaceFormat.Color);
            _texture_faces[2].SetData(faceImageData);

            texture.GetData(CubeMapFace.PositiveX, faceImageData);
            _texture_faces[3] = new Texture2D(GraphicsDevice, Texture.Size, Texture.Size, false, SurfaceFormat.Color);
            _texture_faces[3].SetData(faceImageData);

            texture.GetData(CubeMapFace.NegativeY, faceImageData);
            _texture_faces[4] = new Texture2D(GraphicsDevice, Texture.Size, Texture.Size, false, SurfaceFormat.Color);
            _texture_faces[4].SetData(faceImageData);

            texture.GetData(CubeMapFace.PositiveY, faceImageData);
            _texture_faces[5] = new Texture2D(GraphicsDevice, Texture.Size, Texture.Size, false, SurfaceFormat.Color);
            _texture_faces[5].SetData(faceImageData);
        }

        #endregion

        #region Drawing

        public override void Draw(GameTime gameTime)
        {
            // The service is looked up on every draw, so an ICamera must be registered before the
            // first frame.
            ICamera currentCamera = Game.Services.GetService(typeof(ICamera)) as ICamera;

            Matrix view = World * currentCamera.View;
            // Clearing the translation after combining keeps the box centred on the eye; the
            // result is already a view-space transform, so it becomes the effect's World.
            view.Translation = Vector3.Zero;

            _effect.World = view;
            //The vertices are already transformed into view space
            _effect.View = Matrix.Identity;
            _effect.Projection = currentCamera.Projection;

            // Depth-stencil state and sampler 0 are cached and restored at the end; Textures[0] is
            // left holding the last face drawn.
            DepthStencilState cacheDss = GraphicsDevice.DepthStencilState;
            SamplerState cacheSs = GraphicsDevice.SamplerStates[0];
            GraphicsDevice.DepthStencilState = _noZBuffer;
            GraphicsDevice.SamplerStates[0] = _samplerMirror;
            GraphicsDevice.SetVertexBuffer(_vb);
            GraphicsDevice.Indices = _ib;
            _effect.Texture = _texture_faces[0];

            // The pass is applied once with slot 0. Later faces are swapped by writing
            // GraphicsDevice.Textures[0] directly, which changes the sampled texture without
            // applying the effect again.
            _effect.CurrentTechnique.Passes[0].Apply();
            // Each call draws two triangles starting at index 6k for quad k; start indices 0, 6,
            // 12, 18 and 30 are submitted, so five quads appear.
            GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, numVerts, 0, 2);

            GraphicsDevice.Textures[0] = _texture_faces[1];
            GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, numVerts, 6, 2);

            GraphicsDevice.Textures[0] = _texture_faces[2];
            GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, numVerts, 12, 2);

            GraphicsDevice.Textures[0] = _texture_faces[3];
            GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, numVerts, 18, 2);

            GraphicsDevice.Textures[0] = _texture_faces[5];
            GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, numVerts, 30, 2);

            GraphicsDevice.DepthStencilState = cacheDss;
            GraphicsDevice.SamplerStates[0] = cacheSs;

            base.Draw(gameTime);
        }

        #endregion
    }
}
