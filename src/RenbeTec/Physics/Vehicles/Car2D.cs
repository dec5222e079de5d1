/*
 * Models a top-down car with a single-track tyre model and a simple engine. Update rotates world
 * velocity into the car's frame, where local X is forward and matches world Y at angle zero. It
 * then derives slip angles and looks up torque at the engine rpm computed from wheel speed, where
 * an automatic box may shift. It sums drive, braking, drag, rolling resistance and clamped lateral
 * tyre forces, then integrates with Euler steps, using the previous step's acceleration for weight
 * transfer.
 */
using System;
using Microsoft.Xna.Framework;

namespace RenbeTec.Physics.Vehicles
{
	public class Car2D
	{
		public float Mass;
		public float WheelRadius;
		public float WheelLength;
		public bool IsAutomatic;
		public float FrontAxleDistance;
		public float RearAxleDistance;
		public float Height;
		public float FrontWeight;
		public float RearWeight;
		public float WheelBase;
		public float Inertia;
		public float MaxGripFront;
		public float MaxGripRear;
		public float TireMu;
		public float FrontCornerStiffness;
		public float RearCornerStiffness;
		public float DragFront;
		public float DragSide;
		public float DownforceDouble = 600; // Speed it takes to double normal grip
		public float CurrentFrontWeight;
		public float CurrentRearWeight;
		public float Angle;
		public float AngularVelocity;
		public float SteerAngle;
		public float Throttle;
		public float Brake;
		public float Efficiency = 0.7f;
		public float[] GearRatios = {2.9f, 2.66f, 1.78f, 1.3f, 1.0f, 0.74f};
		public float DifferentialRatio = 5.42f;
		public float CoeffBraking = 12000;
		public float TorqueStart = 395;
		public float TorqueMax = 475;
		public float TorqueEnd = 390;
		public float RpmStart = 1000;
		public float RpmOptimal = 4400;
		public float RpmRedLine = 6000;
		public float RpmChangeDown = 3000;
		public float RpmChangeUp = 5500;
		public Vector2 AccelerationLocal = Vector2.Zero;
		public Vector2 AccelerationWorld = Vector2.Zero;
		public Vector2 VelocityLocal = Vector2.Zero;
		public Vector2 VelocityWorld = Vector2.Zero;
		float ForceTraction;
		float ForceBraking;
		public float ForceLong;
		float ForceDragLong;
		float ForceDragSide;
		float ForceRollingResistance;
		float ForceDrive;
		float TorqueDrive;
		float MaxTorque;
		public float Speed;
		public Vector2 Position;
		public float RotationsPerFrame;
		public float DegreeOfRotationPerFrame;
		public float DegreeOfRotationPerSecond;
		/// <summary>
		/// Index into GearRatios; index 0 makes Direction -1, so it acts as reverse.
		/// </summary>
		int _currentGear = 1;
		
		public int CurrentGear
		{
			get { return _currentGear; }
			set
			{
				_currentGear = MathHelper.Clamp(value, 0, GearRatios.Length - 1);
			}
		}

		public int Direction
		{
			get
			{
				if (_currentGear == 0)
				{
					return -1;
				}
				
				return 1;
			}
		}
		
		public bool IsFrontSlipping { get; private set; }
		public bool IsRearSlipping { get; private set; }
		public float ForceWheelSpin { get; private set; }
		public float Kph { get; private set; }
		public float Mph { get; private set; }
		public float RpsWheel { get; private set; }
		public float RpmWheel { get; private set; }
		public float RpmEngine { get; private set; }
		
		float Pow3(float x)
		{
			return x * x * x;
		}

		float EaseIn(float t, float b, float c)
		{
			return c * Pow3(t) + b;
		}

		float EaseOut(float t, float b, float c)
		{
			return c * (Pow3(t - 1) + 1) + b;
		}
		
		/// <summary>
		/// Torque rises on a cubic from TorqueStart at RpmStart to TorqueMax at RpmOptimal, then
		/// falls on a cubic toward TorqueEnd at RpmRedLine, and is floored at 0 past it. With the
		/// defaults, 2700 rpm gives t = 0.5 and 395 + 80 * 0.875 = 465, while 5200 rpm gives 475 -
		/// 85 * 0.125 ≈ 464.4.
		/// </summary>
		float GetTorqueCurve(float rpm)
		{
			if (rpm <= RpmStart)
			{
				rpm = RpmStart;
			}
			
			if (rpm <= RpmOptimal)
			{
				return Math.Max(0, EaseOut((rpm - RpmStart) * (1 / (RpmOptimal - RpmStart)), TorqueStart, TorqueMax - TorqueStart));
			}

			return Math.Max(0, EaseIn((rpm - RpmOptimal) * (1 / (RpmRedLine - RpmOptimal)), TorqueMax, -(TorqueMax - TorqueEnd)));
		}

		float GetRpmWheel(float dt)
		{
			// dt cancels between the per-frame and per-second fields, so RpsWheel equals
			// VelocityLocal.X / WheelLength, and the floor keeps the division by dt defined. For
			// example, 20 m/s on a 2π m wheel gives about 3.18 rev/s and 72 Kph.
			dt = Math.Max(dt, 1 / 60f);
			RotationsPerFrame = VelocityLocal.X / WheelLength * dt;
			DegreeOfRotationPerFrame = RotationsPerFrame * 360;
			DegreeOfRotationPerSecond = DegreeOfRotationPerFrame / dt;
			RpsWheel = DegreeOfRotationPerSecond / 360;
			Kph = RpsWheel * WheelLength * 3600 / 1000;
			Mph = Kph / 1.609344f;
			RpmWheel = RpsWheel * 60;

			return RpmWheel;
		}

		float GetRpmEngine(float dt)
		{
			// Using absolute wheel speed lets reversing rev the engine, and rpm never drops below
			// RpmStart.
			RpmEngine = Math.Abs(GetRpmWheel(dt)) * GearRatios[CurrentGear] * DifferentialRatio;
			RpmEngine = Math.Max(RpmStart, RpmEngine);
			
			if (IsAutomatic)
			{
				// Downshifts stop at index 1 and upshifts never leave index 0, so the automatic
				// box neither enters nor leaves reverse. A gear changed here feeds TorqueDrive in
				// the same Update, although the torque was looked up at the old gear's rpm.
				if (RpmEngine < RpmChangeDown && CurrentGear > 1)
				{
					CurrentGear--;
				}

				if (RpmEngine > RpmChangeUp && CurrentGear > 0)
				{
					CurrentGear++;
				}
			}
			
			return RpmEngine;
		}

		public void Reset()
		{
			// Clears motion and heading only; the gear and the control inputs are kept.
			Position = VelocityWorld = VelocityLocal = AccelerationWorld = AccelerationLocal = Vector2.Zero;
			Angle = AngularVelocity = 0;
		}

		public const float CoeffDrag = 0.42f;
		public const float CoeffRollingResistance = 12.8f;

		/// <param name="dt"> Delta time passed since last update in seconds</param>
		public void Update(float dt)
		{
			var sinA = (float) Math.Sin(Angle);
			var cosA = (float) Math.Cos(Angle);
			VelocityLocal.X = cosA * VelocityWorld.Y + sinA * VelocityWorld.X;
			VelocityLocal.Y = -sinA * VelocityWorld.Y + cosA * VelocityWorld.X;

			float yawSpeed = 0;
			float alpha_f = 0;
			float alpha_r = 0;
			float slipAngleFront = 0;
			float slipAngleRear = 0;

			yawSpeed = WheelBase * 0.5f * AngularVelocity;
			
			// Velocity relative to car
			if (VelocityLocal.X != 0)
			{
				alpha_f = (float) Math.Atan(yawSpeed / VelocityLocal.X);
				alpha_r = (float) Math.Atan(yawSpeed / VelocityLocal.X);

				slipAngleFront = (float) Math.Atan2(VelocityLocal.Y, VelocityLocal.X);
				slipAngleRear = (float) Math.Atan2(VelocityLocal.Y, VelocityLocal.X);
			}

			// At zero forward speed the atan block is skipped, which leaves front slip at
			// -SteerAngle and rear slip at 0.
			slipAngleFront = slipAngleFront + alpha_f - SteerAngle;
			slipAngleRear = slipAngleRear - alpha_r;

			if (VelocityLocal.X < 0)
			{
				// When reversing, the angles are mirrored about π and wrapped back into [-π, π].
				slipAngleFront = MathHelper.WrapAngle(MathHelper.Pi - slipAngleFront);
				slipAngleRear = MathHelper.WrapAngle(MathHelper.Pi - slipAngleRear);
			}

			// F = torque out / wheel radius

			// Note: Extremely simplified ICE model
			MaxTorque = GetTorqueCurve(GetRpmEngine(dt));
			TorqueDrive = MaxTorque * GearRatios[CurrentGear] * DifferentialRatio * Efficiency;
			ForceDrive = TorqueDrive / WheelRadius;
			Speed = (float) Math.Sqrt(VelocityLocal.X * VelocityLocal.X);
			ForceTraction = Throttle * Direction * ForceDrive;
			var braking = CoeffBraking;
			// Below 1 unit/s of forward speed the brake coefficient is divided by Mass, giving
			// 200000 / 1500 ≈ 133 for the Formula 1 values. Math.Sign gives 0 at standstill, so
			// there is no brake force then.
			if (Math.Abs(VelocityLocal.X) < 1)
				braking /= Mass;
			ForceBraking = Math.Sign(VelocityLocal.X) * Brake * -braking;
			ForceLong = ForceTraction + ForceBraking;
			ForceDragLong = CoeffDrag * VelocityLocal.X * Speed;
			ForceDragSide = CoeffDrag * VelocityLocal.Y * Math.Abs(VelocityLocal.Y);
			ForceRollingResistance = CoeffRollingResistance * VelocityLocal.X;

			// Uses AccelerationLocal.X from the previous Update, which moves load rearward under
			// forward acceleration.
			var weightDelta = (Height / WheelBase) * Mass * AccelerationLocal.X;
			CurrentFrontWeight = FrontWeight - weightDelta;
			CurrentRearWeight = RearWeight + weightDelta;
			
			// Get how much wheel spin we're using up
			ForceWheelSpin = CurrentRearWeight <= 0 ? 0 : Math.Max(0, ForceLong - ForceDragLong - CurrentRearWeight * TireMu);

			Vector2 forceLongLat = Vector2.Zero, forceResist = Vector2.Zero;

			forceLongLat.X = ForceLong;

			// Grows linearly with forward speed, times half the car's weight: the factor is 1 at
			// rest, 1.5 at 300 and 2 at DownforceDouble.
			var totalDownforce = (1 + Math.Abs(VelocityLocal.X) / (DownforceDouble)) * Mass * WorldValues.Gravity * 0.5f;

			var frontCornerStiffness = FrontCornerStiffness;
			var rearCornerStiffness = RearCornerStiffness;
			
			// Below half a wheel base of world speed, both axles use a fixed stiffness of -0.2.
			if (VelocityWorld.Length() < WheelBase / 2)
			{
				frontCornerStiffness = -0.2f;
				rearCornerStiffness = -0.2f;
			}
			
			Vector2 forceFrontWheel = Vector2.Zero;
			// With stiffness -40 and MaxGripFront 24, a slip of 0.5 rad gives -20 and still grips,
			// while 0.7 gives -28, which is clamped to -24 and flagged as slipping.
			var frontForce = frontCornerStiffness * slipAngleFront;
			forceFrontWheel.Y = MathHelper.Clamp(frontForce, -MaxGripFront, MaxGripFront);
			IsFrontSlipping = frontForce < -MaxGripFront || frontForce > MaxGripFront;

			forceFrontWheel.Y *= totalDownforce;
			
			Vector2 forceRearWheel = Vector2.Zero;
			var rearForce = rearCornerStiffness * slipAngleRear;
			forceRearWheel.Y = MathHelper.Clamp(rearForce, -MaxGripRear, MaxGripRear);
			IsRearSlipping = rearForce < -MaxGripRear || rearForce > MaxGripRear;
	
			forceRearWheel.Y *= totalDownforce;

			// If either axle is slipping the sign flips, so the subtraction below adds
			// ForceWheelSpin instead.
			if (IsFrontSlipping || IsRearSlipping)
			{
				ForceWheelSpin *= -1;
			}

			forceLongLat.X -= ForceWheelSpin;

			// Rolling resistance and drag act only while the rear axle grips.
			if (!IsRearSlipping)
			{
				forceResist.X = -(ForceRollingResistance + DragFront * ForceDragLong);
				forceResist.Y = -(CoeffRollingResistance * VelocityLocal.Y + DragSide * ForceDragSide);
			}
			
			Vector2 forceTotal = Vector2.Zero;
			forceTotal.X = forceLongLat.X + (float) Math.Sin(SteerAngle) * forceFrontWheel.X + forceRearWheel.X + forceResist.X;
			forceTotal.Y = forceLongLat.Y + (float) Math.Cos(SteerAngle) * forceFrontWheel.Y + forceRearWheel.Y + forceResist.Y;

			var torqueTotal = 0f;
			
			// Signed forward speed picks the lever arms. Below 8 wheel bases (about 71.8 for the
			// Formula 1 car), reversing included, both arms are 0.5; above that, the axle
			// distances are used.
			if (VelocityLocal.X < WheelBase * 8)
			{
				torqueTotal = 0.5f * forceFrontWheel.Y - 0.5f * forceRearWheel.Y;
			}
			else
			{
				torqueTotal = FrontAxleDistance * forceFrontWheel.Y - RearAxleDistance * forceRearWheel.Y;
			}

			AccelerationLocal = forceTotal / Mass;
			
			var angularAcceleration = torqueTotal / Inertia;

			AccelerationWorld.X = cosA * AccelerationLocal.Y + sinA * AccelerationLocal.X;
			AccelerationWorld.Y = -sinA * AccelerationLocal.Y + cosA * AccelerationLocal.X;

			// Position and angle advance with the velocities just updated.
			VelocityWorld += AccelerationWorld * dt;
			AngularVelocity += angularAcceleration * dt;
			Angle += AngularVelocity * dt;
			Position += VelocityWorld * dt;
		}
	}
}
