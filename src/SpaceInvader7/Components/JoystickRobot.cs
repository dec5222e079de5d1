/*
 * Plays a fixed script of stick and fire settings for auto-play, each held for a count of Update
 * calls. Joystick creates it, calls Update each frame, reads GetCurrentInstruction, and disposes
 * it once IsFinished is set. The 14 steps' durations total 1370 frames.
 */
namespace SpaceInvader7.Components
{
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// One scripted step: stick value, fire flag and how many frames it lasts.
    /// </summary>
    public class JoystickEvent
    {
        public int DurationFrames;
        public float Value;
        public bool Fire;

        public JoystickEvent(float value, bool fire, int durationFrames)
        {
            Value = value;
            Fire = fire;
            DurationFrames = durationFrames;
        }
    }

    public class JoystickRobot : GameComponent
    {
        List<JoystickEvent> _instructions;
        /// <summary>
        /// Length of the current step, copied from DurationFrames when the step begins; _wait
        /// counts frames spent in it.
        /// </summary>
        int _currentDelay;

        int _wait;
        int _currentInstruction;
        public bool IsFinished;

        /// <summary>
        /// Call only while IsFinished is false; after the last step the index equals the list
        /// count.
        /// </summary>
        public JoystickEvent GetCurrentInstruction()
        {
            return _instructions[_currentInstruction];
        }

        public JoystickRobot(Game game)
            : base(game)
        {
            var instructions = new List<JoystickEvent>();
            // center
            instructions.Add(new JoystickEvent(0f, false, 240));
            // right & fire
            instructions.Add(new JoystickEvent(1, true, 120));
            // center
            instructions.Add(new JoystickEvent(0, true, 120));
            // left
            instructions.Add(new JoystickEvent(-1, true, 60));
            // right, release fire
            instructions.Add(new JoystickEvent(1, false, 120));
            // left
            instructions.Add(new JoystickEvent(-1, true, 60));
            // Center
            instructions.Add(new JoystickEvent( 0, true, 180));
            // Left
            instructions.Add(new JoystickEvent(-1, true, 60));
            // right, no fire
            instructions.Add(new JoystickEvent(1, false, 30));
            // left, no fire
            instructions.Add(new JoystickEvent(-1, false, 60));
            // center
            instructions.Add(new JoystickEvent(0, true, 80));
            // left
            instructions.Add(new JoystickEvent(-1, true, 80));
            // right fire
            instructions.Add(new JoystickEvent(1, true, 60));
            // left fire
            instructions.Add(new JoystickEvent(-1, true, 100));


            _instructions = instructions;
            // _currentInstruction is still 0, so the first delay is 240 frames.
            _currentDelay = _instructions[_currentInstruction].DurationFrames;
        }

        public override void Update(GameTime gameTime)
        {
            // A step changes on the update where _wait reaches its delay plus one; the first
            // 240-frame step gives way on the 241st call.
            _wait++;

            if (_wait > _currentDelay)
            {
                _wait = 0;

                _currentInstruction++;
                // Past the last step only IsFinished is set; the index stays at Count.
                if (_currentInstruction >= _instructions.Count)
                    IsFinished = true;
                else
                _currentDelay = GetCurrentInstruction().DurationFrames;
            }
            
            base.Update(gameTime);
        }
    }
}
