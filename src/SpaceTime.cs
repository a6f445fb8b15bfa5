using System;

namespace VoiceReminder
{
    /// <summary>
    /// The size of a recording in bytes and how long it lasts.
    /// </summary>
    public class SpaceTime
    {
        public long Space { get; set; }
        public TimeSpan Time { get; set; }

        /// <summary>
        /// Minutes and seconds, e.g. "0:05" for 5 seconds.
        /// </summary>
        public string FormattedTime
        {
            get
            {
                return string.Format("{0}:{1:D2}", (int)Time.TotalMinutes, Time.Seconds);
            }
        }
    }
}
