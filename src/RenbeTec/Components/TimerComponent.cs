/*
 * Counts game time while enabled and raises Tick at a fixed spacing. A companion class holds the
 * timer's state as tick counts in XML attributes. A timer does nothing until Run resets its
 * counters and enables it. Update then accumulates elapsed time, and Serialize and Deserialize
 * copy every stored value out and back.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace RenbeTec.Components
{
    public class TimerComponent_Serializable
    {
        [XmlAttribute]
        public long Duration { get; set; }
        [XmlAttribute]
        public long Delay { get; set; }
        [XmlAttribute]
        public long _currentPosition { get; set; }
        [XmlAttribute]
        public long _runningTime { get; set; }
        [XmlAttribute]
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// Raises Tick every Delay while it runs, and Stopped when its duration has run out or Stop is
    /// called. A zero duration runs until stopped.
    /// </summary>
    public class TimerComponent : GameComponent
    {
        private TimeSpan _currentPosition;
        private TimeSpan _runningTime;

        public event EventHandler<TimerComponentEventArgs> Tick;
        public event EventHandler Stopped;

        public TimeSpan Delay { get; set; }
        public TimeSpan Duration { get; set; }

        public TimerComponent(Game game, TimeSpan delay)
            : base(game)
        {
            Delay = delay;
            // Starts disabled, so Update ignores the timer until Run is called.
            Enabled = false;
        }

        public void Run(TimeSpan duration)
        {
            Duration = duration;
            _currentPosition = TimeSpan.Zero;
            _runningTime = TimeSpan.Zero;
            Enabled = true;
        }

        public void Stop()
        {
            // The guard means repeated calls, including a Stop made from a Tick handler, raise
            // Stopped only once.
            if (Enabled)
            {
                Enabled = false;
                Stopped?.Invoke(this, EventArgs.Empty);
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (!Enabled)
            {
                return;
            }

            // Running time grows by the whole frame before any Tick, so every Tick raised in one
            // Update reports the same running time.
            _runningTime += gameTime.ElapsedGameTime;
            _currentPosition += gameTime.ElapsedGameTime;
            // Catches up when a frame spans several delays. With Delay at 100 ms and 250 ms
            // elapsed, two Ticks fire and 50 ms carries over to the next frame. Rechecking Enabled
            // lets a handler end the loop.
            while (Enabled && _currentPosition >= Delay)
            {
                _currentPosition -= Delay;
                Tick?.Invoke(this, new TimerComponentEventArgs(_runningTime));
                // Subtracting a zero or negative Delay never lowers the position, so this break
                // limits such a timer to one Tick per Update.
                if (Delay <= TimeSpan.Zero)
                {
                    break;
                }
            }

            // Stop comes after the loop, so the frame that reaches Duration still fires its
            // pending Ticks first.
            if (Duration > TimeSpan.Zero && _runningTime >= Duration)
            {
                Stop();
            }
        }

        public TimerComponent_Serializable Serialize()
        {
            return new TimerComponent_Serializable()
            {
                Duration = Duration.Ticks,
                Delay = Delay.Ticks,
                _currentPosition = _currentPosition.Ticks,
                _runningTime = _runningTime.Ticks,
                Enabled = Enabled
            };
        }

        /// <summary>
        /// Restores the state without raising events; a timer saved while enabled resumes ticking
        /// on its next Update.
        /// </summary>
        public void Deserialize(TimerComponent_Serializable serialized)
        {
            Duration = TimeSpan.FromTicks(serialized.Duration);
            Delay = TimeSpan.FromTicks(serialized.Delay);
            _currentPosition = TimeSpan.FromTicks(serialized._currentPosition);
            _runningTime = TimeSpan.FromTicks(serialized._runningTime);
            Enabled = serialized.Enabled;
        }
    }

    /// <summary>
    /// Arguments detailing the passage of time.
    /// </summary>
    public class TimerComponentEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the total time since the timer started.
        /// </summary>
        public TimeSpan RunningTime { get; protected set; }

        /// <summary>
        /// Creates and initializes a new instance of the <see cref="TimerComponentEventArgs"/> class.
        /// </summary>
        /// <param name="runningTime">The total time passed since the timer started.</param>
        public TimerComponentEventArgs(TimeSpan runningTime)
        {
            RunningTime = runningTime;
        }
    }
}
