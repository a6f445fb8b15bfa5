/*
 * Describes one recording by a file name that encodes a timestamp, plus its size, its duration and
 * a playing flag that raises change notification. The DateTime-based constructor builds that name
 * as a fixed-width digit string. The DateTime property reverses it by parsing the digits back as a
 * UTC time and converting to local time.
 */
using System;
using System.ComponentModel;

namespace VoiceReminder
{
    public class ReminderInfo : INotifyPropertyChanged
    {
        public ReminderInfo(String filename, long filesize, TimeSpan duration)
        {
            FileName = filename;
            // Size and duration are kept together as the Space and Time of one SpaceTime.
            SpaceTime = new SpaceTime { Space = filesize, Time = duration };
        }

        /// <summary>
        /// The chained constructor first sets FileName to null, and the body then overwrites it.
        /// </summary>
        public ReminderInfo(DateTime datetime, long filesize, TimeSpan duration)
            : this(null, filesize, duration)
        {
            // Each field is zero-padded to a fixed width (4,2,2,2,2,2,3 digits), so month 3
            // becomes 03 and millisecond 42 becomes 042, always giving 17 characters.
            FileName = string.Format(@"{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}{6:D3}", datetime.Year, datetime.Month,
                datetime.Day, datetime.Hour, datetime.Minute, datetime.Second, datetime.Millisecond);
        }

        private bool isPlaying;
        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsPlaying
        {
            get
            {
                return isPlaying;
            }
            set
            {
                if (value != isPlaying)
                {
                    isPlaying = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("IsPlaying"));
                    }
                }
            }
        }

        /// <summary>
        /// Unlike IsPlaying, this flag raises no change notification.
        /// </summary>
        public bool IsPaused { get; set; }
        public String FileName { get; protected set; }
        public SpaceTime SpaceTime { get; protected set; }

        public DateTime DateTime
        {
            get
            {
                // filename format YYYYMMDDhhmmssfff

                int year = int.Parse(FileName.Substring(0, 4));
                // A name that does not follow the 17-digit layout, such as one passed to the
                // string constructor, makes Substring or int.Parse throw.
                int month = int.Parse(FileName.Substring(4, 2));
                int day = int.Parse(FileName.Substring(6, 2));
                int hour = int.Parse(FileName.Substring(8, 2));
                int minute = int.Parse(FileName.Substring(10, 2));
                int second = int.Parse(FileName.Substring(12, 2));
                int millisecond = int.Parse(FileName.Substring(14, 3));

                // The digits are read as a UTC time before conversion to local time, so the name
                // is expected to encode UTC.
                DateTime dateTimeUTC = new DateTime(year, month, day, hour, minute, second, millisecond, DateTimeKind.Utc);
                return dateTimeUTC.ToLocalTime();
            }
        }
    }
}
