/*
 * Moves the visible flag's wave onto a shader while keeping the base class's CPU path for the
 * collision mesh and the shadow volume. Vertex reading and the CPU vertex update are switched off,
 * and every DualTextureEffect in the model is replaced by a clone of the AnimatedFlagGpu effect.
 * Each frame, the base Update passes total time in through UpdateDrawingMesh, and Draw sets the
 * matrices and wave values.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RenbeTec.Components;
using RenbeTec.Components.Cameras;

namespace RenbeTec.Physics.Flags
{
    public class AnimatedFlagGpu : AnimatedFlag
    {
        Effect _effect;

        public AnimatedFlagGpu(Game game, string modelName) : base(game, modelName)
        {
        }

        /// <summary>
        /// Left empty, so _vertices stays null; the base class reads it only in UpdateDrawingMesh,
        /// which is overridden here too.
        /// </summary>
        protected override void ReadVerticesFromModelMesh()
        {
            //No need on the GPU version
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            _effect = LibraryContentManager.GetInstance(Game.Services).Load<Effect>("RenbeTecFX/AnimatedFlagGpu");
            foreach (ModelMesh mesh in Model.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    var dualTextureEffect = meshPart.Effect as DualTextureEffect;
                    if (dualTextureEffect != null)
                    {
                        // Each part gets its own clone so it keeps its own textures; the
                        // dual-texture effect's two textures become Texture and HighlightTexture.
                        meshPart.Effect = _effect.Clone();
                        meshPart.Effect.Parameters["Texture"].SetValue(dualTextureEffect.Texture);
                        meshPart.Effect.Parameters["HighlightTexture"].SetValue(dualTextureEffect.Texture2);
                    }
                }
            }
        }

        protected override void UpdateDrawingMesh(float totalSeconds)
        {
            foreach (ModelMesh mesh in Model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    // The total game time from the base Update, sent to the shader as TotalTime.
                    effect.Parameters["TotalTime"].SetValue(totalSeconds);
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Base Draw is not called, so sampler slot 1 keeps whatever state it already had.
            ICamera camera = CurrentCamera;
            if (!camera.BoundingVolumeIsInView(FlagBoundingSphere))
            {
                return;
            }

            foreach (ModelMesh mesh in Model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    effect.Parameters["World"].SetValue(ModelTransforms[mesh.ParentBone.Index]*World);
                    effect.Parameters["View"].SetValue(camera.View);
                    effect.Parameters["Projection"].SetValue(camera.Projection);
                    // These are the same values the base class uses to bend the collision mesh.
                    effect.Parameters["Speed"].SetValue(Speed);
                    effect.Parameters["Magnitude"].SetValue(Magnitude);
                    effect.Parameters["Stiffness"].SetValue(Stiffness);
                    effect.Parameters["FlutterRegion"].SetValue(FlutterRegion);
                }
                mesh.Draw();
            }
        }
    }
}
