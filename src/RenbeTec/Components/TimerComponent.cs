using System;
using System.Xml.Serialization;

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
