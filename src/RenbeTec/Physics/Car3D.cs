/*
 * Couples a 2D car simulation to a 3D model. Each update advances the 2D car and builds a world
 * matrix from its planar position and heading, keeping the previous height. It then spins and
 * steers the wheel bones, drops each wheel sphere onto the track along a downward ray, and tilts
 * and lifts the world matrix to fit the four wheel centers. Draw renders the lit model, then
 * redraws every mesh flattened onto the last hit ground plane inside stencil drawing to form a
 * shadow. Model, AbsoluteTransforms and the four Wheels entries must be filled before Update or
 * Draw runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using RenbeTec.Collisions;
using RenbeTec.Components.Cameras;
using RenbeTec.Extensions;
using RenbeTec.Physics.Vehicles;
using Plane = Microsoft.Xna.Framework.Plane;

namespace RenbeTec.Physics
{
    public class Car3D : DrawableGameComponent
    {
        public Car2D        Car2D;
        /// <summary>
        /// Its Y translation carries over between frames, because Update reads World.Translation.Y
        /// when rebuilding the matrix.
        /// </summary>
        public Matrix       World = Matrix.Identity;

        protected GamePadState                LastPadState;
        protected Model                       Model;
        protected float                       ChassisHeight;
        protected Matrix[]                    AbsoluteTransforms;
        protected List<ModelMesh>             NoDraws  = new List<ModelMesh>();
        /// <summary>
        /// Entries 0 and 1 are steered and form one axle, with 2 and 3 the other; 0 and 2 share one
        /// side, 1 and 3 the other.
        /// </summary>
        protected CarWheel[]                  Wheels   = new CarWheel[4];
        protected ICollidable                 Track;
        /// <summary>
        /// Keeps the last hit plane, so a frame whose ray misses the track reuses it for the
        /// shadow.
        /// </summary>
        private Plane                         _groundPlane;
        private float                         _wheelRotation;
        /// <summary>
        /// Negative slope-scale bias pulls the flattened shadow forward in depth so it does not
        /// fight with the track surface.
        /// </summary>
        private RasterizerState               _shadowRs = new RasterizerState { SlopeScaleDepthBias = -15 };

        public Car3D(Game game, Car2D car, int chassisHeight, ICollidable track)
            : base(game)
        {
            Track         = track;
            ChassisHeight = chassisHeight;
            Car2D         = car;
        }

        private void _UpdateWheels(float distance)
        {
            // Math.Sign gives -1, 0 or 1, so a negative gear reverses the spin and gear zero stops
            // it.
            _wheelRotation += Math.Sign(Car2D.CurrentGear) * distance;
            for (int k = 0; k < Wheels.Length; k++)
            {
                var wheel = Wheels[k];
                // AbsoluteTransforms is refreshed only in Draw, so this bone position comes from
                // the previous frame.
                var position = AbsoluteTransforms[wheel.BoneIndex].Translation;
                Matrix transform;
                var boneTranslation = Model.Bones[wheel.BoneIndex].Transform.Translation ;

                if (k == 0 || k == 1)
                {
                    // Front wheels spin, then turn by twice the steer angle, then move back to the
                    // bone's own offset, replacing the bone's earlier rotation.
                    transform = Matrix.CreateRotationX(_wheelRotation) * Matrix.CreateRotationZ(Car2D.SteerAngle*2)*Matrix.CreateTranslation(boneTranslation);
                }
                else
                {
                    transform = Matrix.CreateScale(1, 1, 1) * Matrix.CreateRotationX(_wheelRotation) * Matrix.CreateTranslation(boneTranslation);
                }

                Model.Bones[wheel.BoneIndex].Transform = transform;
               
                // Uses the flat World just built in Update, before _AlignModelToWheels tilts it.
                var worldPosition = Vector3.Transform(position, World);
                wheel.Sphere.Center = worldPosition;
            }
        }

        private void _CheckCollisions(ICollidable obj)
        {
            var worldInv = Matrix.Invert(obj.World);

            for (int k = 0; k < Wheels.Length; k++)
            {
                var wheel = Wheels[k];
                var pos   = wheel.Sphere.Center;
                // Lifting the ray start by 2 lets a wheel slightly sunk into the track still find
                // the surface below it.
                pos.Y += 2;
                var ray = new Ray(pos, Vector3.Down);

                if (CollisionDetection.CheckCollisions(ray, null, obj.CollisionMesh, obj.World, worldInv))
                {
                    var info = CollisionDetection.Infos[0];
                    // If LineOfAction is the unit down vector, a ray from Y 12 hitting at distance
                    // 3 with radius 1 puts the center at Y 10, so the sphere rests on the surface.
                    wheel.Sphere.Center = pos + info.LineOfAction * info.Distance - info.LineOfAction * wheel.Sphere.Radius;
                }
            }
        }

        private void _AlignModelToWheels()
        {
            // Adding both side differences averages the two sides, so one raised wheel tilts the
            // axis only partly.
            var front      = Wheels[2].Sphere.Center - Wheels[0].Sphere.Center + Wheels[3].Sphere.Center - Wheels[1].Sphere.Center;
            var right      = Wheels[0].Sphere.Center - Wheels[1].Sphere.Center + Wheels[2].Sphere.Center - Wheels[3].Sphere.Center;
               front.Normalize();
               right.Normalize();

            var up = Vector3.Cross(right, front);
               World.Up      = up;
               World.Right   = right;
               World.Forward = front;

            var pos = Vector3.Zero;
            for (int k = 0; k < Wheels.Length; k++)
            {
                pos.Y += Wheels[k].Sphere.Center.Y;
            }
            // Averages the wheel heights and subtracts ChassisHeight: heights 1, 1, 2, 2 with
            // ChassisHeight 0.5 give 1.0.
            pos.Y /= Wheels.Length;
            pos.Y -= ChassisHeight;

            World.Translation = new Vector3(World.Translation.X, pos.Y, World.Translation.Z);
        }

        public void Reset()
        {
            Car2D.Reset();

            // Wheel spheres restart at the car position; the next Update drops them onto the track
            // again.
            foreach (var wheel in Wheels)
                wheel.Sphere.Center = World.Translation;
        }

        public override void Update(GameTime gameTime)
        {
            // Converts ticks to seconds, e.g. 166667 ticks is about 0.0167 s.
            float time = gameTime.ElapsedGameTime.Ticks / (float)TimeSpan.TicksPerSecond;
          
            Car2D.Update(time);

            //update the position and orientation
            var trans = Matrix.CreateTranslation(Car2D.Position.X, World.Translation.Y, Car2D.Position.Y);
            var rot   = Matrix.CreateRotationY(Car2D.Angle);

            // Rebuilding World this way discards the previous frame's tilt, which
            // _AlignModelToWheels reapplies below.
            World            = rot * trans;

            // Keeps only the forward part of this frame's displacement, which drives the wheel
            // spin.
            float distanceMoved = Vector3.Dot(World.Forward, new Vector3(Car2D.VelocityWorld.X, 0, Car2D.VelocityWorld.Y) * time);

            var ray = new Ray(new Vector3(World.Translation.X, World.Translation.Y + 10, World.Translation.Z), -Vector3.UnitY);          
            if (CollisionDetection.CheckCollisions(ray, null, Track.CollisionMesh, Track.World, Matrix.Invert(Track.World)))
            {
                var cinfo    = CollisionDetection.Infos[0];
                _groundPlane = new Plane(-cinfo.Face.Normal, cinfo.Face.PlaneDistance);
            }
            
            _UpdateWheels(distanceMoved);
            _CheckCollisions(Track);
            _AlignModelToWheels();
        }

        public override void Draw(GameTime gameTime)
        {
            var cam = Game.Services.GetService(typeof(ICamera)) as ICamera;
            var lightDirection = Vector3.Down;

            // This copy also supplies the bone positions that the next Update reads.
            Model.CopyAbsoluteBoneTransformsTo(AbsoluteTransforms);

            foreach (ModelMesh mesh in Model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.World  = AbsoluteTransforms[mesh.ParentBone.Index] * World;
                    effect.View       = cam.View;
                    effect.Projection = cam.Projection;
                    effect.Alpha      = 1;

                    effect.EnableDefaultLighting();
                    // The last effect's default light direction is kept for the shadow projection.
                    lightDirection = effect.DirectionalLight0.Direction;
                }

                // Meshes in NoDraws are skipped here but are still drawn in the shadow pass.
                if (!NoDraws.Contains(mesh))
                    mesh.Draw();
            }
            
            var mat = Matrix.CreateShadow(lightDirection, _groundPlane);

            GraphicsDevice.BeginStencilDrawing(_shadowRs);
            {
                foreach (ModelMesh mesh in Model.Meshes)
                {
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        // Appends the shadow projection to the world set in the lit pass, so that
                        // pass must run first.
                        effect.World      *= mat;
                        effect.AmbientLightColor = Vector3.Zero;
                        effect.Alpha       = 1;

                        effect.DirectionalLight0.Enabled = false;
                        effect.DirectionalLight1.Enabled = false;
                        effect.DirectionalLight2.Enabled = false;
                    }
                    mesh.Draw();
                }
            }
            GraphicsDevice.EndStencilDrawing();
        }
    }

    /// <summary>
    /// Holds a bone index and a world-space sphere whose center Update rewrites each frame.
    /// </summary>
    public class CarWheel
    {
        public int           BoneIndex;
        public BoundingSphere Sphere;

        public CarWheel(int boneIndex, Vector3 position, float radius)
        {
            Sphere    = new BoundingSphere(position, radius);
            BoneIndex = boneIndex;
        }
    }
}
