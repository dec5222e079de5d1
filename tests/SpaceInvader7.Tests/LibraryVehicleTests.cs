/*
 * Drives a Formula1Car2D and the Formula1 Transmission preset in fixed 1/60 s steps and checks the
 * outcomes: speed and upshifts, driving straight, turning with and without slip, braking to rest,
 * a gear 0 that holds, engine torque at chosen speeds, engine speed per gear and gear clamping.
 * Each test sets inputs as public fields, steps Update in a loop and reads the outputs.
 */
using System;
using Microsoft.Xna.Framework;
using RenbeTec.Physics;
using RenbeTec.Physics.Vehicles;
using Xunit;

namespace SpaceInvader7.Tests
{
    public class LibraryVehicleTests
    {
        // Steps a car at 60 updates a second, as Car3D does from the game's clock.
        private static void Drive(Car2D car, double seconds)
        {
            // Runs seconds * 60 steps, for example 120 steps for 2 seconds and 30 for 0.5.
            for (int i = 0; i < seconds * 60; i++)
            {
                // 1 / 60f is float division; an integer 1 / 60 would be zero and nothing would
                // move.
                car.Update(1 / 60f);
            }
        }

        [Fact]
        public void Formula1Car_AcceleratesStraightTurnsSlidesAndBrakes()
        {
            var car = new Formula1Car2D { Throttle = 1 };
            Drive(car, 2);
            Assert.True(car.Kph > 100 && car.CurrentGear > 1);
            // With no steering, X and Angle stay exactly zero.
            Assert.Equal((0f, 0f), (car.Position.X, car.Angle));

            car.Throttle = 0.3f;
            car.SteerAngle = 0.1f;
            Drive(car, 0.5);
            Assert.True(car.Angle > 0.3f && car.VelocityWorld.X > 0);
            // A 0.1 steer turns the car past 0.3 without slip; 0.8 below makes both axles slip.
            Assert.False(car.IsFrontSlipping || car.IsRearSlipping);

            car.SteerAngle = 0.8f;
            Drive(car, 0.2);
            Assert.True(car.IsFrontSlipping && car.IsRearSlipping);

            car.SteerAngle = car.Throttle = 0;
            car.Brake = 1;
            Drive(car, 5);
            Assert.True(car.VelocityWorld.Length() < 1);
            // Five seconds of full brake bring the speed below 1 and the gearbox back to gear 1.
            Assert.Equal(1, car.CurrentGear);

            // Reverse stays engaged however fast the engine turns
            car.Brake = 0;
            car.Throttle = 1;
            car.CurrentGear = 0;
            Drive(car, 10);
            Assert.True(car.RpmEngine > car.RpmChangeUp && car.VelocityLocal.X < 0);
            Assert.Equal(0, car.CurrentGear);
        }

        [Fact]
        public void Car_DrivesWithTheTorqueOfItsCurveAtTheEngineSpeed()
        {
            // Torque at engine start, just below the optimal speed and at the red line.
            var torques = new float[3];
            float[] rpms = { 6000, 15990, 18000 };
            for (int i = 0; i < rpms.Length; i++)
            {
                var car = new Formula1Car2D { IsAutomatic = false, Throttle = 1 };
                // Sets the speed so that, through the same factors the force is divided by below,
                // the engine turns at rpms[i] during the single update.
                car.VelocityWorld.Y = rpms[i] / (60 * 3.6f * 4.42f) * car.WheelLength;
                car.Update(1 / 60f);
                // The asserts expect about 60000 at 6000 rpm, 65000 at 15990 and none at 18000.
                torques[i] = car.ForceLong / (3.6f * 4.42f * 0.7f);
            }

            Assert.InRange(torques[0], 59990, 60010);
            Assert.InRange(torques[1], 64990, 65010);
            Assert.InRange(torques[2], -10, 10);
        }

        [Fact]
        public void Transmission_GivesEngineSpeedThroughTheSelectedGear()
        {
            Transmission gearbox = Transmission.Presets.Formula1;
            gearbox.WheelRotationRate = gearbox.Acceleration = gearbox.Brake = 0;
            gearbox.Throttle = 0.02f;
            gearbox.CurrentGear = 1;
            for (int i = 0; i < 480; i++)
            {
                gearbox.Update(1 / 60f);
            }
            // 60 / (2π) turns radians per second into revolutions per minute.
            const float toRpm = 7.5f * 60 / (2 * MathF.PI);
            Assert.Equal(gearbox.WheelRotationRate * 3.6f * toRpm, gearbox.Rpm, 0.5f);
            Assert.True(gearbox.Velocity > 10);

            gearbox.CurrentGear = 2;
            gearbox.Update(1 / 60f);
            Assert.Equal(gearbox.WheelRotationRate * 2.3f * toRpm, gearbox.Rpm, 0.5f);

            gearbox.CurrentGear = 0;
            gearbox.Update(1 / 60f);
            // In gear 0 the engine follows the throttle, not the wheels: 6000 + 0.02 * 12000 =
            // 6240.
            Assert.Equal(6000 + 0.02f * 12000, gearbox.Rpm, 0.5f);

            // Out-of-range gears are clamped: 99 becomes 7 and -5 becomes -1.
            gearbox.CurrentGear = 99;
            int top = gearbox.CurrentGear;
            gearbox.CurrentGear = -5;
            Assert.Equal((7, -1), (top, gearbox.CurrentGear));
        }

        [Fact]
        public void Transmission_BrakesTheWheelsToRest()
        {
            Transmission gearbox = Transmission.Presets.Formula1;
            gearbox.WheelRotationRate = 30;
            gearbox.Acceleration = gearbox.Throttle = 0;
            gearbox.Brake = 1;
            gearbox.CurrentGear = 1;
            for (int i = 0; i < 120; i++)
            {
                gearbox.Update(1 / 60f);
            }

            // Two seconds (120 steps) of full brake stop the wheels exactly, and the engine stays
            // at 6000.
            Assert.Equal((0f, 0f), (gearbox.WheelRotationRate, gearbox.Velocity));
            Assert.Equal(6000, gearbox.Rpm);
        }
    }
}
