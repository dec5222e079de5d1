/*
 * Draws a skybox model centred on the camera, keeping only the rotation part of the view. Depth
 * testing and writing are switched off and texture addressing mirrors, and both device states are
 * restored afterwards. Because depth is ignored, the sky overwrites anything drawn before it, so
 * it belongs before the rest of the scene.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RenbeTec.Components.Cameras;

namespace RenbeTec.Components
{
    public class SkyComponent : Object3D
    {
        private DepthStencilState _noZBuffer = new DepthStencilState
        {
            DepthBufferEnable = false,
            DepthBufferWriteEnable = false
        };

        private SamplerState _sampler = new SamplerState
        {
            AddressU = TextureAddressMode.Mirror,
            AddressV = TextureAddressMode.Mirror
        };

        public SkyComponent(Game game, string modelName) : base(game, modelName)
        {
        }

        public override void Draw(GameTime gameTime)
        {
            DepthStencilState pastZBuffer = GraphicsDevice.DepthStencilState;
            SamplerState pastSampler = GraphicsDevice.SamplerStates[0];
            GraphicsDevice.DepthStencilState = _noZBuffer;
            GraphicsDevice.SamplerStates[0] = _sampler;
            var camera = Game.Services.GetService(typeof (ICamera)) as ICamera;
            var viewMatrix = camera.View;
            // Dropping the translation keeps the sky at a fixed distance however the camera moves,
            // while rotation still turns it.
            viewMatrix.Translation = Vector3.Zero;
          
            foreach (ModelMesh mesh in Model.Meshes)
            {
                // Every effect is cast to BasicEffect, so a model using other effect types throws
                // here.
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.DiffuseColor = Vector3.One;
                    effect.World = ModelTransforms[mesh.ParentBone.Index] * viewMatrix;
                    effect.View = Matrix.Identity;
                    effect.Projection = camera.Projection;
                }
                mesh.Draw();
            }
            GraphicsDevice.DepthStencilState = pastZBuffer;
            GraphicsDevice.SamplerStates[0] = pastSampler;
        }

    }
}
