/*
 * Loads a named model through the ContentManager service and draws each mesh with the ICamera
 * service's view and projection, placing it by its absolute bone transform combined with World.
 * Initialize must fetch the ContentManager before LoadContent uses it. Draw must run before
 * DrawStencilShadow, which flattens the World matrices that Draw left on the effects onto
 * GroundPlane and reports one shadow to the caller summing its result.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using RenbeTec.Components.Cameras;

namespace RenbeTec.Components
{
    public class Object3D : DrawableGameComponent, IHaveShadow
    {
        private string _modelName;
        public Matrix World { get; set; }
        public string ModelName { get { return _modelName; } }
        protected Model Model;
        protected Matrix[] ModelTransforms;
        protected ContentManager ContentManager;

        public Vector3 LightDirection = Vector3.Down;
        protected Plane GroundPlane = new Plane(Vector3.Down, 0);

        protected ICamera CurrentCamera
        {
            get { return Game.Services.GetService(typeof(ICamera)) as ICamera; }
        }

        public Object3D(Game game, string modelName)
            : base(game)
        {
            World = Matrix.Identity;
            _modelName = modelName;
        }

        public override void Initialize()
        {
            // This is set before base.Initialize because DrawableGameComponent.Initialize calls
            // LoadContent, which reads this field.
            ContentManager = Game.Services.GetService(typeof (ContentManager)) as ContentManager;
            base.Initialize();
        }

        protected override void LoadContent()
        {
            Model = ContentManager.Load<Model>(_modelName);
            // There is one matrix per bone, computed once at load, so Draw does not see later
            // changes to the model's bones.
            ModelTransforms = new Matrix[Model.Bones.Count];
            Model.CopyAbsoluteBoneTransformsTo(ModelTransforms);
            base.LoadContent();
        }

        protected virtual void SetEffectSettings(IEffectMatrices effect)
        {

        }
        
        public override void Draw(GameTime gameTime)
        {
            var camera = CurrentCamera;

            foreach (ModelMesh mesh in Model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    IEffectMatrices matrices = (IEffectMatrices)effect;

                    // The bone transform comes first and then the object's World, so each mesh
                    // keeps its placement inside the model.
                    matrices.World = (ModelTransforms[mesh.ParentBone.Index] * World);
                    matrices.View = camera.View;
                    matrices.Projection = camera.Projection;
                    SetEffectSettings(matrices);
                }
                mesh.Draw();
            }
            base.Draw(gameTime);
        }

        public virtual int DrawStencilShadow()
        {
            var shadowMatrix = Matrix.CreateShadow(LightDirection, GroundPlane);

            foreach (var mesh in Model.Meshes)
            {
                foreach (var e in mesh.Effects)
                {
                    var matrices = (IEffectMatrices)e;
                    // This multiplies onto whatever World the last Draw assigned, rather than
                    // rebuilding it from ModelTransforms.
                    matrices.World *= shadowMatrix;
                }
                mesh.Draw();
            }
            // ShadowRenderComponent adds this to ShadowsRendered, and a nonzero total makes it
            // draw its mask.
            return 1;
        }
    }
}
