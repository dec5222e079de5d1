/*
 * Sets up Car2D with Formula 1 figures and an automatic gearbox, deriving the wheel circumference,
 * the wheel base and the static axle loads from the given lengths and mass.
 */
using System;

namespace RenbeTec.Physics.Vehicles
{
	public class Formula1Car2D : Car2D
	{
		public Formula1Car2D()
		{
			Mass = 1500; // kg
			WheelRadius = 1; // m
			WheelLength = WheelRadius * (float) Math.PI * 2;
			
			FrontAxleDistance = 4.47f; // m
			RearAxleDistance = 4.5f; // m
			WheelBase = FrontAxleDistance + RearAxleDistance;
			Height = 3.8f; // m
			// Front load uses the rear distance, so 4.5 / 8.97 of the weight sits on the front.
			FrontWeight = RearAxleDistance / WheelBase * Mass * WorldValues.Gravity;
			RearWeight = FrontAxleDistance / WheelBase * Mass * WorldValues.Gravity;
			Inertia = 2800;

			MaxGripFront =24;
			MaxGripRear = 24.1f;
			TireMu = 2;
			
			DragFront = 0.3f; 
			DragSide = 0.3f;
			
			FrontCornerStiffness = -40;
			RearCornerStiffness = -40;
			
			DownforceDouble = 600; // Speed it takes to double normal grip
			// Index 0 is reverse for Direction, and upshifting at RpmOptimal (16000) changes gear
			// at the torque peak.
			GearRatios = new[]{3.6f, 3.6f, 2.3f, 1.71f, 1.39f, 1.16f, 0.94f, 0.80f};
			DifferentialRatio = 4.42f;
			CoeffBraking = 200000;
			TorqueStart = 60000;
			TorqueMax = 65000;

			TorqueEnd = 0; // F1's have a severe engine cut-off curve
			RpmStart = 6000;
			RpmChangeDown = 11000;
			RpmOptimal = 16000;
			RpmChangeUp = 16000;
			RpmRedLine = 18000;
			CurrentGear = 1;
			IsAutomatic = true;
		}
	}
}
