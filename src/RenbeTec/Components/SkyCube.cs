/*
 * Builds a cube from 24 textured vertices and 36 indices and draws it centred on the camera, one
 * face texture per quad, with an unlit BasicEffect. Face textures come either from a loaded
 * TextureCube, copied face by face into separate 2D textures, or from six named 2D textures. Type
 * selects either a full cube or a half cube whose sides start at y = 0 and whose bottom face is
 * skipped. Depth testing stays on, depth writes follow the constructor flag, and the previous
 * device states are restored after drawing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using RenbeTec.Components.Cameras;

namespace RenbeTec.Components
{
    public class SkyCube : DrawableGameComponent
    {
        /// <summary>
        /// Each quad owns four vertices and six indices, so quad k starts at vertex 4k and index
        /// 6k; Draw relies on this when it passes start indices 0, 6, … 30.
        /// </summary>
        private const int numQuads = 6;
        private const int numTriangles = numQuads*2; //12 (6 sides, 2 triangles per side)
        private const int numVerts = numQuads*4; //24 (6 sides, 4 verts per side)
        private const int numIndices = numTriangles*3; //36 (2 triangles per side, 3 indices per triangle)

        public Matrix World = Matrix.Identity;
        /// <summary>
        /// _CreateBuffers reads Type during LoadContent, so Type must be set before content loads.
        /// Changing it afterwards only changes whether Draw skips the bottom face.
        /// </summary>
        public CubeType Type;

        private TextureCube _texture;
        public TextureCube Texture { get { return _texture; } }
        /// <summary>
        /// Depth testing stays enabled here and only writing is off; the constructor replaces
        /// DepthBufferWriteEnable with its depthBufferWriteEnable argument.
        /// </summary>
        private DepthStencilState _noZBuffer = new DepthStencilState
            {
                DepthBufferEnable = true,
                DepthBufferWriteEnable = false
            };

        private SamplerState _samplerMirror = new SamplerState
        {
            AddressU = TextureAddressMode.Mirror,
            AddressV = TextureAddressMode.Mirror
        };

        private string[] _textureFaceParameters;
        private string _cubeTexturePath;
        private float _cubeWidth = 2.0f;
        /// <summary>
        /// The slots hold the faces in this order: 0 NegativeZ, 1 NegativeX, 2 PositiveZ, 3
        /// PositiveX, 4 NegativeY, 5 PositiveY. Draw binds slot k to quad k.
        /// </summary>
        private Texture2D[] _texture_faces = new Texture2D[6];
        private VertexBuffer _vb;
        private IndexBuffer _ib;
        private BasicEffect _effect;

        /// <summary>
        /// The public overloads each pass one texture source and null for the other; the defaults
        /// give a cube 2 units wide without depth writes.
        /// </summary>
        public SkyCube(Game game, string cubeTexturePath) : this(game, cubeTexturePath, 2f, false)
        {
        }

        public SkyCube(Game game, string cubeTexturePath, float cubeWidth, bool depthBufferWriteEnable) : this(game, cubeTexturePath, null, cubeWidth, depthBufferWriteEnable)
        {
        }

        public SkyCube(Game game, string[] textureFaceParameters) : this(game, null, textureFaceParameters, 2f, false)
        {
        }

        public SkyCube(Game game, string[] textureFaceParameters, float cubeWidth, bool depthBufferWriteEnable) : this(game,null, textureFaceParameters, cubeWidth, depthBufferWriteEnable)
        {
        }

        protected SkyCube(Game game, string cubeTexturePath, string[] textureFaceParameters, float cubeWidth, bool depthBufferWriteEnable) : base(game)
        {
            _cubeTexturePath = cubeTexturePath;
            _textureFaceParameters = textureFaceParameters;
            _cubeWidth = cubeWidth;
            _noZBuffer.DepthBufferWriteEnable = depthBufferWriteEnable;
        }

        protected override void LoadContent()
        {
            _effect = new BasicEffect(GraphicsDevice)
            {
                DiffuseColor = Vector3.One,
                SpecularColor = Vector3.Zero,
                LightingEnabled = false,
                TextureEnabled = true
            };

            var content = Game.Services.GetService(typeof(ContentManager)) as ContentManager;

            // The cube texture path takes precedence when both sources are set; with neither, the
            // face slots stay null.
            if (_cubeTexturePath != null)
            {
                // _texture is assigned first because the extraction reads the face size through
                // the Texture property.
                _texture = content.Load<TextureCube>(_cubeTexturePath);
                _ExtractTextureFaceData(_texture);
            }
            else if (_textureFaceParameters != null)
            {
                _ExtractTextureFaceData(_textureFaceParameters, content);
            }

            _CreateBuffers();

            base.LoadContent();
        }

        private void _CreateBuffers()
        {
            var verts = new VertexPositionTexture[numVerts];
            var i = 0;

            float halfWidth = _cubeWidth / 2.0f;
            int v = 1;

            // For a half cube, with the default width of 2 (halfWidth 1), the sides run from y = 0
            // up to 1 and use V from 0 to .5, so only the upper half of each side texture is
            // mapped. For a full cube, the sides reach y = -1 and V = 1.
            var bottomV = Type == CubeType.Full ? 1f : .5f;
            var bottomY = Type == CubeType.Full ? -halfWidth : 0f;

            // Corners 0–3 lie on the z = -halfWidth side and 4–7 on the z = +halfWidth side; 0, 1,
            // 4 and 5 are the top corners, and the others sit at bottomY.
            var p = new[]
                {
                    new Vector3(-halfWidth, halfWidth, -halfWidth),
                    new Vector3(halfWidth, halfWidth, -halfWidth),
                    new Vector3(halfWidth, bottomY, -halfWidth),
                    new Vector3(-halfWidth, bottomY, -halfWidth),
                    new Vector3(halfWidth, halfWidth, halfWidth),
                    new Vector3(-halfWidth, halfWidth, halfWidth),
                    new Vector3(-halfWidth, bottomY, halfWidth),
                    new Vector3(halfWidth, bottomY, halfWidth),
                };

            verts[i++] = new VertexPositionTexture(p[0], new Vector2(0, 0)); 
            verts[i++] = new VertexPositionTexture(p[1], new Vector2(v, 0)); 
            verts[i++] = new VertexPositionTexture(p[2], new Vector2(v, bottomV)); 
            verts[i++] = new VertexPositionTexture(p[3], new Vector2(0, bottomV));

            verts[i++] = new VertexPositionTexture(p[1], new Vector2(0, 0)); 
            verts[i++] = new VertexPositionTexture(p[4], new Vector2(v, 0)); 
            verts[i++] = new VertexPositionTexture(p[7], new Vector2(v, bottomV)); 
            verts[i++] = new VertexPositionTexture(p[2], new Vector2(0, bottomV));

            verts[i++] = new VertexPositionTexture(p[4], new Vector2(0, 0)); 
            verts[i++] = new VertexPositionTexture(p[5], new Vector2(v, 0)); 
            verts[i++] = new VertexPositionTexture(p[6], new Vector2(v, bottomV)); 
            verts[i++] = new VertexPositionTexture(p[7], new Vector2(0, bottomV));

            verts[i++] = new VertexPositionTexture(p[5], new Vector2(0, 0)); 
            verts[i++] = new VertexPositionTexture(p[0], new Vector2(v, 0)); 
            verts[i++] = new VertexPositionTexture(p[3], new Vector2(v, bottomV)); 
            verts[i++] = new VertexPositionTexture(p[6], new Vector2(0, bottomV));

            // Quad 4 lies at y = bottomY and quad 5 lies at the top, and both use the full 0–1 V
            // range whatever Type is.
            verts[i++] = new VertexPositionTexture(p[7], new Vector2(0, 0)); 
            verts[i++] = new VertexPositionTexture(p[6], new Vector2(v, 0));
            verts[i++] = new VertexPositionTexture(p[3], new Vector2(v, v)); 
            verts[i++] = new VertexPositionTexture(p[2], new Vector2(0, v));

            verts[i++] = new VertexPositionTexture(p[1], new Vector2(0, 0)); 
            verts[i++] = new VertexPositionTexture(p[0], new Vector2(v, 0));
            verts[i++] = new VertexPositionTexture(p[5], new Vector2(v, v)); 
            verts[i++] = new VertexPositionTexture(p[4], new Vector2(0, v));

            i = 0;
            var v2 = 0; //vert #
            var indices = new short[numIndices];
            // Each quad makes two triangles from its four vertices: (v2, v2+1, v2+2) and (v2+2,
            // v2+3, v2). For example, quad 2 uses vertices 8–11 and fills indices 12–17 with 8, 9,
            // 10, 10, 11, 8.
            for (var k = 0; k < numQuads; k++)
            {
                indices[i++] = (short) (v2);
                indices[i++] = (short) (v2 + 1);
                indices[i++] = (short) (v2 + 2);

                indices[i++] = (short) (v2 + 2);
                indices[i++] = (short) (v2 + 3);
                indices[i++] = (short) (v2);

                v2 += 4;
            }

            _vb = new VertexBuffer(GraphicsDevice, typeof(VertexPositionTexture), numVerts, BufferUsage.WriteOnly);
            _ib = new IndexBuffer(GraphicsDevice, IndexElementSize.SixteenBits, numIndices, BufferUsage.WriteOnly);
            _vb.SetData(verts);
            _ib.SetData(indices);
        }

        private void _ExtractTextureFaceData(string[] textures, ContentManager content)
        {
            // The input is read in CubeMapFace order, so textures[i] lands in the slot that the
            // cube path fills from the face with enum value i (PositiveX 0 … NegativeZ 5). The
            // array needs at least six entries.
            _texture_faces[0] = content.Load<Texture2D>(textures[5]);
            _texture_faces[1] = content.Load<Texture2D>(textures[1]);
            _texture_faces[2] = content.Load<Texture2D>(textures[4]);
            _texture_faces[3] = content.Load<Texture2D>(textures[0]); 
            _texture_faces[4] = content.Load<Texture2D>(textures[3]);
            _texture_faces[5] = content.Load<Texture2D>(textures[2]);   
        }

        private void _ExtractTextureFaceData(TextureCube texture)
        {
            // One face-sized buffer is reused for all six reads; each read is copied into its own
            // Color-format 2D texture before the next read overwrites the buffer.
            var colorData = new Color[Texture.Size * Texture.Size];
            texture.GetData(CubeMapFace.NegativeZ, colorData);
            _texture_faces[0] = new Texture2D(GraphicsDevice, Texture.Size, Texture.Size, false, SurfaceFormat.Color);
            _texture_faces[0].SetData(colorData);

            texture.GetData(CubeMapFace.NegativeX, colorData);
            _texture_faces[1] = new Texture2D(GraphicsDevice, Texture.Size, Texture.Size, false, SurfaceFormat.Color);
            _texture_faces[1].SetData(colorData);

            texture.GetData(CubeMapFace.PositiveZ, colorData);
            _texture_faces[2] = new Texture2D(GraphicsDevice, Texture.Size, Texture.Size, false, SurfaceFormat.Color);
            _texture_faces[2].SetData(colorData);

            texture.GetData(CubeMapFace.PositiveX, colorData);
            _texture_faces[3] = new Texture2D(GraphicsDevice, Texture.Size, Texture.Size, false, SurfaceFormat.Color);
            _texture_faces[3].SetData(colorData);

            texture.GetData(CubeMapFace.NegativeY, colorData);
            _texture_faces[4] = new Texture2D(GraphicsDevice, Texture.Size, Texture.Size, false, SurfaceFormat.Color);
            _texture_faces[4].SetData(colorData);

            texture.GetData(CubeMapFace.PositiveY, colorData);
            _texture_faces[5] = new Texture2D(GraphicsDevice, Texture.Size, Texture.Size, false, SurfaceFormat.Color);
            _texture_faces[5].SetData(colorData);

            
        }

        public override void Draw(GameTime gameTime)
        {
            var camera = Game.Services.GetService(typeof(ICamera)) as ICamera;

            // World's rotation and scale are applied before the view, and then the translation is
            // zeroed so the cube stays centred on the camera.
            var viewMatrix = World*camera.View;
            viewMatrix.Translation = Vector3.Zero;

            _effect.World = viewMatrix;
            _effect.View = Matrix.Identity;
            _effect.Projection = camera.Projection;

            var prevDepthState = GraphicsDevice.DepthStencilState;
            var prevSampler = GraphicsDevice.SamplerStates[0];

            GraphicsDevice.DepthStencilState = _noZBuffer;
            GraphicsDevice.SamplerStates[0] = _samplerMirror;

            GraphicsDevice.SetVertexBuffer(_vb);
            GraphicsDevice.Indices = _ib;

            _effect.Texture = _texture_faces[0];
            // The pass is applied once, with face 0. Later faces swap only the texture at sampler
            // 0 and keep the matrices and other effect state.
            _effect.CurrentTechnique.Passes[0].Apply();
            // Each call draws two triangles starting at quad k's first index, 6k, with the vertex
            // range covering the whole buffer.
            GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, numVerts, 0, 2);

            GraphicsDevice.Textures[0] = _texture_faces[1];
            GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, numVerts, 6, 2);

            GraphicsDevice.Textures[0] = _texture_faces[2];
            GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, numVerts, 12, 2);

            GraphicsDevice.Textures[0] = _texture_faces[3];
            GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, numVerts, 18, 2);

            // The bottom face, quad 4, is drawn only for a full cube; the top face below is drawn
            // in both modes.
            if (Type == CubeType.Full)
            {
                GraphicsDevice.Textures[0] = _texture_faces[4];
                GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, numVerts, 24, 2);
            }

            GraphicsDevice.Textures[0] = _texture_faces[5]; 
            GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, numVerts, 30, 2);

            GraphicsDevice.DepthStencilState = prevDepthState;
            GraphicsDevice.SamplerStates[0] = prevSampler;

            base.Draw(gameTime);
        }
    }
}
