/*
 * Drives a 3D model from a Car2D simulation. Update steps the 2D car and places the model at its
 * plane position and heading, keeping the current height. It then records the ground plane below,
 * spins and steers the wheel bones, and drops each wheel sphere onto the track with a downward
 * ray. Finally it tilts and raises the model to sit on the wheels. The wheel placement reads the
 * bone transforms copied by the latest Draw.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RenbeTec.Collisions;
using RenbeTec.Components;
using RenbeTec.Components.Cameras;

namespace RenbeTec.Physics.Vehicles
{
	public class Car3D : Object3D
	{
		public Car2D Car2D;
		protected float ChassisHeight;
		protected List<ModelMesh> NoDraws = new List<ModelMesh>();
		protected Matrix[] AbsoluteTransforms;
		/// <summary>
		/// Slots 0 and 1 are the steered front wheels and slots 2 and 3 are the rear. Every slot
		/// must be filled before Update or Reset runs, because the array starts with empty slots.
		/// </summary>
		protected CarWheel[] Wheels = new CarWheel[4];
		protected ICollidable Track;
		float _wheelRotation;

		private readonly RasterizerState _shadowRs = new RasterizerState {SlopeScaleDepthBias = -5f};

		public Car3D(Microsoft.Xna.Framework.Game game, string modelName, Car2D car2D, int chassisHeight, ICollidable track) : 
		base(game, modelName)
		{
			Track = track;
			ChassisHeight = chassisHeight;
			Car2D = car2D;
		}

		void _UpdateWheels(float rotationDelta)
		{
			_wheelRotation += rotationDelta;

			for (var i = 0; i < Wheels.Length; i++)
			{
				var wheel = Wheels[i];
				// The position comes from the absolute transforms of the last Draw, so it is taken
				// before this frame's bone change.
				var boneTransform = AbsoluteTransforms[wheel.BoneIndex];
				var wheelRelativePosition = boneTransform.Translation;
				var boneTranslation = Model.Bones[wheel.BoneIndex].Transform.Translation;
				Matrix newTransform;

				// Only front wheels turn
				if (i == 0 || i == 1)
				{
					// Steering is drawn at twice SteerAngle around the bone's Z axis; the bone's
					// own translation is kept so the wheel stays in place.
					newTransform =
						Matrix.CreateRotationX(_wheelRotation) *
						Matrix.CreateRotationZ(Car2D.SteerAngle * 2) *
						Matrix.CreateTranslation(boneTranslation);
				}
				else
				{
					newTransform =
						Matrix.CreateScale(1, 1, 1) *
						Matrix.CreateRotationX(_wheelRotation) *
						Matrix.CreateTranslation(boneTranslation);
				}

				// Rotate the wheel meshes
				Model.Bones[wheel.BoneIndex].Transform = newTransform;

				// Use the model matrix to get the world space location
				var wheelWorldPosition = Vector3.Transform(wheelRelativePosition, World);

				// Relocate the collision sphere
				wheel.Sphere.Center = wheelWorldPosition;
			}
		}

		void _CheckCollisions(ICollidable obj)
		{
			var worldInverse = Matrix.Invert(obj.World);

			// Move the wheels up (or not) depending on whats hitting them
			for (var i = 0; i < Wheels.Length; i++)
			{
				var wheel = Wheels[i];
				var rayStart = wheel.Sphere.Center;
				// Casting from 6 units above the wheel centre lets the ray find ground that the
				// sphere has sunk into.
				rayStart.Y += 6;
				var ray = new Ray(rayStart, Vector3.Down);

				if (CollisionDetection.CheckCollisions(ray, null, obj.CollisionMesh, obj.World, worldInverse))
				{
					var info = CollisionDetection.Infos[0];
					// Places the centre one radius back along the ray from the hit point, so the
					// sphere rests on the surface.
					wheel.Sphere.Center = rayStart + info.LineOfAction * info.Distance - info.LineOfAction * wheel.Sphere.Radius;
				}
			}
		}

		void _AlignModelToWheels()
		{
			// The edges from wheels 0→2 and 1→3 give the forward axis, and the edges 1→0 and 3→2
			// give the right axis; summing each pair averages both sides of the car.
			var forwardVec = Wheels[2].Sphere.Center - Wheels[0].Sphere.Center + (Wheels[3].Sphere.Center - Wheels[1].Sphere.Center);
			var rightVec = Wheels[0].Sphere.Center - Wheels[1].Sphere.Center + (Wheels[2].Sphere.Center - Wheels[3].Sphere.Center);

			forwardVec.Normalize();
			rightVec.Normalize();

			var upVec = Vector3.Cross(rightVec, forwardVec);

			var newTransform = World;
			newTransform.Up = upVec;
			newTransform.Right = rightVec;
			newTransform.Forward = forwardVec;

			var avg = Vector3.Zero;

			for (var i = 0; i < Wheels.Length; i++)
			{
				avg.Y += Wheels[i].Sphere.Center.Y;
			}

			avg.Y /= Wheels.Length;

			var avgAlt = avg;
			avgAlt.Y -= ChassisHeight;

			// Only the height changes: it becomes the average wheel height minus ChassisHeight,
			// with X and Z kept from the current World.
			newTransform.Translation = new Vector3(World.Translation.X, avgAlt.Y, World.Translation.Z);
			World = newTransform;
		}
		
		public virtual void Reset()
		{
			Car2D.Reset();

			foreach (var wheel in Wheels)
				wheel.Sphere.Center = World.Translation;
		}

		public virtual Vector3 GetHeadingVelocity()
		{
			return new Vector3(Car2D.VelocityWorld.X, 0, Car2D.VelocityWorld.Y);
		}

		public override void Update(GameTime gameTime)
		{
			var dt = gameTime.ElapsedGameTime.Ticks / (float)TimeSpan.TicksPerSecond;
			Car2D.Update(dt);

			// The Car2D plane maps onto world X and Z; Y is carried over from the previous World.
			var translationMatrix = Matrix.CreateTranslation(Car2D.Position.X, World.Translation.Y, Car2D.Position.Y);
			
			var rotationMatrix = Matrix.CreateRotationY(Car2D.Angle);
			World = rotationMatrix * translationMatrix;
			
			var grabPoint = World.Translation;
			grabPoint.Y += 10;

			if (CollisionDetection.CheckCollisions(new Ray(grabPoint, Vector3.Down), null, Track.CollisionMesh, Track.World,
				Matrix.Invert(Track.World)))
			{
				var minimumCollisionInfo = CollisionDetection.Infos[0];
				// Builds the ground plane from the first recorded hit, with its normal negated.
				GroundPlane = new Plane(
					-minimumCollisionInfo.Face.Normal,
					minimumCollisionInfo.Face.PlaneDistance);
			}

			// Wheel rotation graphic :)
			var wheelRotationDelta = -Car2D.RpsWheel * MathHelper.TwoPi * dt;

			// Move the wheels up (or down) based on the terrain below
			_UpdateWheels(wheelRotationDelta);

			// Multiple intersection fixer
			_CheckCollisions(Track);
			
			// Rotate the car to align with the wheels.
			_AlignModelToWheels();
		}

		public override void Draw(GameTime gameTime)
		{
			var camera = Game.Services.GetService(typeof(ICamera)) as ICamera;
			Model.CopyAbsoluteBoneTransformsTo(AbsoluteTransforms);

			foreach (var mesh in Model.Meshes)
			{
				// The foreach casts each effect to BasicEffect, so a mesh with another effect type
				// throws.
				foreach (BasicEffect effect in mesh.Effects)
				{
					effect.World = AbsoluteTransforms[mesh.ParentBone.Index] * World;
					effect.View = camera.View;
					effect.Projection = camera.Projection;
					effect.EnableDefaultLighting();
					effect.Alpha = 1;
					effect.AmbientLightColor = new Vector3(0.7f, 0.7f, 0.7f);
					effect.SpecularColor = Vector3.One;
					effect.SpecularPower = 24f;
					LightDirection = effect.DirectionalLight0.Direction;
					effect.DirectionalLight1.Enabled = effect.DirectionalLight2.Enabled = false;
				}

				// Meshes in NoDraws still get their effects set but are not drawn.
				if (!NoDraws.Contains(mesh))
					mesh.Draw();
			}
		}
	}
}
