using System;

namespace Branelor.Multiwell.GUI.Utils
{
    /// <summary>
    /// A <see cref="EventArgs"/> object for fireing an event when the disconnect timer has been enabled or disabled.
    /// </summary>
    public class DisconnectTimerChangedEventArgs : EventArgs
    {
        /// <summary>
        /// True when the disconnect timer was enabled, false when it was disabled.
        /// </summary>
        public bool TimerEnabled { get; set; }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="timerEnabled">Whether the timer is enabled</param>
        public DisconnectTimerChangedEventArgs(bool timerEnabled)
        {
            TimerEnabled = timerEnabled;
        }
    }
}
