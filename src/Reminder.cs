/*
 * Holds one saved reminder (title, time, sound file name and recording length) in a shape
 * XmlSerializer can write and read. It raises a change notification when its playing flag flips,
 * so bound UI can update. The length is kept as a TimeSpan but written to XML through a string
 * property in XML duration format. A readable text for it is built on demand.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

namespace VoiceReminder
{
    public class Reminder : INotifyPropertyChanged
    {
        public string SoundFileName { get; set; }
        public DateTime ReminderTime { get; set; }
        public string ReminderTitle { get; set; }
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
                // Notifies only on a real change, so setting the same value again raises no event.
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
        private TimeSpan _duration = new TimeSpan();
        [XmlIgnore]
        public TimeSpan Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                _duration = value;
            }
        }

        /// <summary>
        /// Serialized in place of Duration, which is XmlIgnore'd; for example a 2.5 second length
        /// is written as PT2.5S.
        /// </summary>
        [XmlElement("Duration", DataType = "duration")]
        public string DurationXml
        {
            get
            {
                return XmlConvert.ToString(_duration);
            }
            set
            {
                // A missing element resets the length to zero instead of failing.
                if (value == null)
                {
                    _duration = TimeSpan.Zero;
                }
                else
                {
                    var timeSpan = XmlConvert.ToTimeSpan(value);

                    if (_duration == timeSpan)
                        return;
                    
                    _duration = timeSpan;
                }
            }
        }

        [XmlIgnore]
        public string VoiceDuration
        {
            get
            {
                return GetVoiceDuration();
            }
        }

        public string GetVoiceDuration()
        {
            // Uses only the Seconds component (0-59) plus milliseconds, so a length under one
            // second yields an empty string.
            if (_duration.Seconds > 0)
            {
                // do some math to get a nice measurement of seconds
                double seconds = Math.Round(_duration.Seconds + _duration.Milliseconds / 1000.0, _duration.Seconds < 10 ? 2 : 1);
                // Rounds to two decimals under ten seconds and one decimal otherwise: 3 s 456 ms
                // gives "3.46 seconds", 12 s 340 ms gives "12.3 seconds", and exactly 1 gives "1
                // second".
                return string.Format("{0} second{1}", seconds, (seconds == 1 ? "" : "s"));
            }
            else
                return "";
        }
    }
}
