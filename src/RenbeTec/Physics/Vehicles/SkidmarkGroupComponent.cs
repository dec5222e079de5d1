/*
 * Keeps a set of skidmark trails and draws them all from one shared dynamic vertex buffer. Update
 * advances every Skidmark by the frame's elapsed seconds. Draw copies the vertices of the marks
 * that are currently skidding into one array, uploads it, and draws everything with a single
 * triangle-list call using a black BasicEffect with alpha blending. Skidmarks and buffers are
 * first built in LoadContent; after Initialize, changing NumberOfSkidmarks rebuilds them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using RenbeTec.Components.Cameras;

namespace RenbeTec.Physics.Vehicles
{
    public class SkidmarkGroupComponent : DrawableGameComponent
    {

        DynamicVertexBuffer _vertexBuffer;
        VertexPositionColor[] _vertexArray;

        int _numberOfSkidmarks;
        BasicEffect _effect;
        float _intervalSeconds = 0.5f;
        float _skidmarkWidth = 1.5f;

        bool _isInitialized = false;
        /// <summary>
        /// Before initialization the setter only stores the count. After it, a different value
        /// discards every existing trail and rebuilds the skidmarks and the vertex buffer. Setting
        /// the same value does nothing.
        /// </summary>
        public int NumberOfSkidmarks
        {
            get { return _numberOfSkidmarks; }
            set
            {
                if (value != _numberOfSkidmarks)
                {
                    _numberOfSkidmarks = value;
                    if (_isInitialized)
                    {
                        _CreateSkidmarks();
                    }
                }
            }
        }

        RasterizerState _rasterizerState = new RasterizerState() {CullMode = CullMode.None};

        Skidmark[] _skidmarks;

        public Skidmark this[int i]
        {
            get { return _skidmarks[i]; }
        }
        

        /// <summary>
        /// Passes Skidmark.BufferSize back to itself, so the current static size is kept, with no
        /// skidmarks and a width of 1.
        /// </summary>
        public SkidmarkGroupComponent(Game game, float intervalSeconds) : this(game, intervalSeconds, 0, Skidmark.BufferSize, 1.0f)
        {
        }

        public SkidmarkGroupComponent(Game game, float intervalSeconds, int skidmarkBufferSize, float skidmarkWidth) : this(game, intervalSeconds, 0, skidmarkBufferSize, skidmarkWidth)
        {
        }

        public SkidmarkGroupComponent(Game game, float intervalSeconds, int numberOfSkidmarks, int skidmarkBufferSize, float skidmarkWidth) : base(game)
        {
            // This is static, so it is shared by every Skidmark in this group or any other, and
            // the last group constructed decides it.
            Skidmark.BufferSize = skidmarkBufferSize;
            NumberOfSkidmarks = numberOfSkidmarks;
            _intervalSeconds = intervalSeconds;
            _skidmarkWidth = skidmarkWidth;
        }

        /// <summary>
        /// DrawableGameComponent.Initialize calls LoadContent while _isInitialized is still false,
        /// so the skidmarks are built there once; later changes reach them only through the
        /// NumberOfSkidmarks setter.
        /// </summary>
        public override void Initialize()
        {
            
            base.Initialize();
            _isInitialized = true;
        }

        void _CreateSkidmarks()
        {
            _skidmarks = new Skidmark[NumberOfSkidmarks];
            for (int i = 0; i < _skidmarks.Length; i++)
            {
                _skidmarks[i] = new Skidmark() {IntervalSeconds = _intervalSeconds, Width = _skidmarkWidth};
            }

            if (_vertexBuffer != null)
                _vertexBuffer.Dispose();

            if (NumberOfSkidmarks > 0)
            {
                // There is one fixed slot per skidmark. With a BufferSize of 300 and 4 skidmarks,
                // the array and buffer hold 1200 vertices, and if each Vertices array has
                // BufferSize entries, skidmark i lands at offset i * 300.
                _vertexArray = new VertexPositionColor[Skidmark.BufferSize * NumberOfSkidmarks];
                _vertexBuffer = new DynamicVertexBuffer(GraphicsDevice, VertexPositionColor.VertexDeclaration,
                                                        Skidmark.BufferSize*NumberOfSkidmarks,
                                                        BufferUsage.WriteOnly);
                _vertexBuffer.SetData(_vertexArray, 0, _vertexArray.Length, SetDataOptions.Discard);
            }
        }

        protected override void LoadContent()
        {
            _effect = new BasicEffect(GraphicsDevice);

            if (!_isInitialized)
            {
                _CreateSkidmarks();
            }

            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            for (int i = 0; i < _skidmarks.Length; i++)
            {
                _skidmarks[i].Update(dt);
            }

            base.Update(gameTime);
        }


        public override void Draw(GameTime gameTime)
        {
            if (NumberOfSkidmarks == 0)
                return;

            // Store old settings
            RasterizerState oldRs = GraphicsDevice.RasterizerState;
            // Culling is switched off so the flat marks show whatever their winding order. Both
            // states are restored at the end so later draws are unaffected.
            BlendState oldBlendState = GraphicsDevice.BlendState;

            // Set new render states
            GraphicsDevice.RasterizerState = _rasterizerState;
            GraphicsDevice.BlendState = BlendState.AlphaBlend;

            // The camera is looked up from the game services on every frame, so one must be
            // registered under ICamera.
            ICamera camera = Game.Services.GetService(typeof (ICamera)) as ICamera;
            // Set shader attribs
            _effect.World = Matrix.Identity;
            _effect.View = camera.View;
            _effect.Projection = camera.Projection;
            _effect.DiffuseColor = Vector3.Zero;

            // Set shader
            _effect.CurrentTechnique.Passes[0].Apply();

            // Draw each skidmark
            _effect.Alpha = 0.5f;

            int vertexCount = 0;
            bool needSetData = false;
            for (int i = 0; i < _skidmarks.Length; i++)
            {
                if (_skidmarks[i].Skidding)
                {
                    _skidmarks[i].Vertices.CopyTo(_vertexArray, vertexCount);
                    needSetData = true;
                }
                // The offset advances for every skidmark, skidding or not. Each mark therefore
                // keeps its own slice of the array, and a mark that stopped skidding keeps the
                // vertices last copied there.
                vertexCount += _skidmarks[i].Vertices.Length;
            }
            bool dataLost = _vertexBuffer.IsContentLost;

            // Uploads only when some mark changed or the device has lost the buffer's contents.
            // Discard lets the GPU keep using the old data while the new data is written.
            if (needSetData || dataLost)
                _vertexBuffer.SetData(_vertexArray, 0, vertexCount, SetDataOptions.Discard); 


            GraphicsDevice.SetVertexBuffer(_vertexBuffer);
            // Every slot is drawn as vertexCount/3 triangles; slots that are still zero-filled make
            // zero-area triangles.
            GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, vertexCount/3);

            // Restore states
            GraphicsDevice.BlendState = oldBlendState;
            GraphicsDevice.RasterizerState = oldRs;
        }
    }
}
