/*
 * Simulates a car's straight-line motion through a gearbox. Each Update reads the previous step's
 * Rpm, Acceleration and WheelRotationRate, turns interpolated engine torque into a grip-limited
 * drive force, integrates wheel speed and derives the next Rpm. Presets.Formula1 is built once in
 * a static constructor, which computes the wheel base, the static axle loads and the doubled
 * torque table after the initializer has set their inputs.
 */
using System;
using Microsoft.Xna.Framework;

namespace RenbeTec.Physics
{
	public class Transmission
	{
		public static class Presets
		{
			public static Transmission Formula1;
			
			static Presets()
			{
				Formula1 = new Transmission
				{
					IsAutomatic = false,
					
					MinRpm = 6000,
					DownShiftRpm = 12000,
					MaxRpm = 18000,
					
					DifferentialRatio = 7.5f,
					Efficiency = 0.7f,
					Resistance = 30,
					BrakeForce = 30000,
					
					Car_Height = 1.0f,
					Car_Mass = 500f,
					Car_WheelRadius = 0.33f,
					Car_FrontAxleDistance = 0.7f,
					Car_RearAxleDistance = 0.7f,
					Car_TireGrip = 1.5f,
					Car_Drag = 0.42f,

					TorqueLookups = new float[]{
						0, 1290, 1350, 1537, 1650, 1620, 1308, 0
					},
					TorqueLookupBlockSize = 3000,

					Gears = new[] {
						2.33f, 0, 3.6f, 2.3f, 1.71f, 1.39f, 1.16f, 0.94f, 0.85f
					}
				};

				Formula1.Car_WheelBase = Formula1.Car_FrontAxleDistance + Formula1.Car_RearAxleDistance;
				// Each axle carries the share set by the other axle's distance; with both at 0.7
				// m, each carries half.
				Formula1.Car_FrontWeight = (Formula1.Car_RearAxleDistance / Formula1.Car_WheelBase) * Formula1.Car_Mass * WorldValues.Gravity;
				Formula1.Car_RearWeight = (Formula1.Car_FrontAxleDistance / Formula1.Car_WheelBase) * Formula1.Car_Mass * WorldValues.Gravity;

				for(int i = 0; i < Formula1.TorqueLookups.Length; i++)
					Formula1.TorqueLookups[i] *= 2.0f;
			}
		}

		/// <summary>
		/// Index 0 is reverse and index 1 is neutral (ratio 0); CurrentGear reads these with an
		/// offset of one.
		/// </summary>
		public float[] Gears;
		public float DifferentialRatio;
		public float Efficiency;
		public float[] TorqueLookups;
		public float TorqueLookupBlockSize;
		public float Resistance;
		public float BrakeForce;
		public bool IsAutomatic;
		public float Car_WheelRadius;
		public float Car_Height;
		public float Car_WheelBase;
		public float Car_Mass;
		public float Car_RearAxleDistance;
		public float Car_FrontAxleDistance;
		public float Car_FrontWeight;
		public float Car_RearWeight;
		public float Car_TireGrip;
		public float Car_Drag;
		public float MinRpm;
		public float DownShiftRpm;
		public float MaxRpm;
		public float Throttle;
		public float Brake;
		public float WeightFront;
		public float WeightRear;
		public float Acceleration;
		public float Rpm;
		public float WheelSpin;
		public float WheelRotationRate;
		public float DriveForce;
		public float TotalForce;
		public float Velocity;
		public float Mph;

		const float RadsPerSecondToRevolutionsPerMinute = 60 / MathHelper.TwoPi;
		public const float MetresPerSecondToMilesPerHour = 2.2369363f;

		int _currentGearIndex;

		public int CurrentGear
		{
			set
			{
				// Setting 1 stores index 2 (ratio 3.6), setting -5 stores 0 and reads back -1, and
				// setting 20 on nine gears stores 8.
				var clamped = value + 1;
				clamped = Math.Min(clamped, Gears.Length - 1);
				clamped = Math.Max(clamped, 0);
				_currentGearIndex = clamped;
			}
			get
			{
				return _currentGearIndex - 1;
			}
		}

		public Transmission()
		{
		}

		public void Update(float dt)
		{
			var gear = Math.Sign(CurrentGear);
			var resistance = -Resistance * Velocity;
			var braking = -Brake * Math.Sign(WheelRotationRate) * BrakeForce;
			WheelSpin = 0;

			// At Rpm 7500 with blocks of 3000, blockIndex is 2 and fraction is 0.5, so mod lies
			// midway between entries 2 and 3; the clamp keeps blockIndex + 1 inside the table.
			var blockIndex = Math.Max(0, Math.Min(TorqueLookups.Length - 2, (int) (Rpm / TorqueLookupBlockSize)));
			var fraction = (Rpm - blockIndex * TorqueLookupBlockSize) / TorqueLookupBlockSize;
			fraction = Math.Max(fraction, 0);
			fraction = Math.Min(fraction, 1.0f);

			var mod = MathHelper.Lerp(TorqueLookups[blockIndex], TorqueLookups[blockIndex + 1], fraction);
			var rotation =
				(
					Throttle * mod * Gears[_currentGearIndex] * DifferentialRatio * Efficiency
					+ braking
					+ resistance
				) / Car_WheelRadius;
			// Forward acceleration shifts load rearward; the sign of gear flips this in reverse
			// and zeroes it in neutral.
			var weightDelta = gear * (Car_Height / Car_WheelBase) * Car_Mass * Acceleration;
			WeightFront = Car_FrontWeight - weightDelta;
			WeightRear = Car_RearWeight + weightDelta;
			WheelSpin = Math.Max(0, (rotation - Car_TireGrip * WeightRear));
			DriveForce = Math.Min(rotation, Car_TireGrip * WeightRear);
			Velocity = WheelRotationRate * Car_WheelRadius;
			var drag = -Car_Drag * Velocity * Math.Abs(Velocity);

			Mph = Velocity * MetresPerSecondToMilesPerHour;

			TotalForce = DriveForce + drag;
			Acceleration = TotalForce / Car_Mass;
			WheelRotationRate += Acceleration * dt; // Wheel rad/s
			// Wheel rate stops at zero, so braking cannot roll the car backward.
			WheelRotationRate = Math.Max(0, WheelRotationRate);

			if (CurrentGear == 0)
			{
				// Throttle 0.5 on the preset gives 6000 + 0.5 * 12000 = 12000.
				Rpm = MinRpm + Throttle * (MaxRpm - MinRpm);
				return;
			}

			var wheelSpinRate = WeightRear <= 0 ? 0 : WheelSpin / Car_Mass;

			// A rate of 30 in gear index 2 (3.6) with differential 7.5 gives 30 * 27 * 60 / 2π ≈
			// 7735 rpm.
			Rpm = (wheelSpinRate + WheelRotationRate) * Gears[_currentGearIndex] * DifferentialRatio * RadsPerSecondToRevolutionsPerMinute;
			Rpm = Math.Max(Rpm, MinRpm);
		}
	}
}
