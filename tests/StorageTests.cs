/*
 * Checks StorageHelper and the reminder types directly, without going through pages: the WAV
 * header bytes, the XML history file, file-name numbering, duration text and ReminderInfo's time
 * handling.
 */
using System.ComponentModel;
using System.Text;
using Xunit;

namespace VoiceReminder.Tests
{
    public class StorageTests : PhoneTest
    {
        [Fact]
        public void WavHeaderDescribes16BitMonoWithItsSizesPatched()
        {
            var helper = new StorageHelper();
            var stream = new MemoryStream();
            helper.WriteWavHeader(stream, StorageHelper.SAMPLE_RATE);
            stream.Write(new byte[100]);
            // After 100 data bytes the sizes are patched in and the stream is left at its end, 44
            // + 100 = 144.
            helper.UpdateWavHeader(stream);
            Assert.Equal(144, stream.Position);
            var r = new BinaryReader(new MemoryStream(stream.ToArray()));
            string Tag() => Encoding.ASCII.GetString(r.ReadBytes(4));
            // RIFF size 136 = 144 − 8; format 1 (PCM), 1 channel, 16000 Hz, 32000 bytes a second,
            // block align 2, 16 bits; data 100.
            Assert.Equal("RIFF 136 WAVE fmt  16 1 1 16000 32000 2 16 data 100", string.Join(" ", Tag(), r.ReadInt32(), Tag(), Tag(),
                r.ReadInt32(), r.ReadInt16(), r.ReadInt16(), r.ReadInt32(), r.ReadInt32(), r.ReadInt16(), r.ReadInt16(), Tag(), r.ReadInt32()));
        }

        [Fact]
        public void HistoryRoundTripsWithItsDurationAsXsDurationAndIsEmptyWhenMissingOrBroken()
        {
            var helper = new StorageHelper();
            Assert.Empty(helper.GetHistory());
            var time = new DateTime(2026, 12, 24, 18, 30, 0);
            helper.SaveHistory(new List<Reminder> { new Reminder { SoundFileName = "soundfile3.wav", ReminderTime = time, Duration = TimeSpan.FromSeconds(5.5) } });
            // The duration is written in xs:duration form, so 5.5 seconds becomes PT5.5S.
            using (var reader = new StreamReader(Store.OpenFile("ReminderHistory.xml", FileMode.Open)))
                Assert.Contains("<Duration>PT5.5S</Duration>", reader.ReadToEnd());
            var back = Assert.Single(helper.GetHistory());
            Assert.Equal(("soundfile3.wav", time, 5.5), (back.SoundFileName, back.ReminderTime, back.Duration.TotalSeconds));

            // An XML file cut off midway must yield an empty history rather than an exception.
            using (var writer = new StreamWriter(Store.CreateFile("ReminderHistory.xml")))
                writer.Write("<ArrayOfReminder><Reminder><SoundFileName>x");
            Assert.Empty(helper.GetHistory());
        }

        [Fact]
        public void FileNamesCountFromOne()
        {
            var helper = new StorageHelper();
            // Each call uses up a number, so after two names the stored index is 3.
            Assert.Equal("soundfile1.wav", helper.GetAvailableFileName());
            Assert.Equal("soundfile2.wav", helper.GetAvailableFileName());
            Assert.Equal(3, helper.GetSoundFileIndex());
        }

        [Fact]
        public void VoiceDurationIsEmptyUnderASecondAndRoundsToTwoPlacesUnderTenElseOne()
        {
            string Text(double seconds) => new Reminder { Duration = TimeSpan.FromSeconds(seconds) }.VoiceDuration;
            // 0.5 gives nothing, 1 is singular, 3.456 rounds to 3.46 and 12.34 to 12.3.
            Assert.Equal(new[] { "", "1 second", "3.46 seconds", "12.3 seconds" }, new[] { 0.5, 1, 3.456, 12.34 }.Select(Text));
        }

        [Fact]
        public void ReminderInfoNamesAUtcTimeAndReadsItBackAsLocalTime()
        {
            var utc = new DateTime(2026, 3, 4, 5, 6, 7, 89, DateTimeKind.Utc);
            var info = new ReminderInfo(utc, 0, TimeSpan.Zero);
            // The file name is the UTC time's digits from the year down to the milliseconds, with
            // no separators.
            Assert.Equal("20260304050607089", info.FileName);
            Assert.Equal(utc.ToLocalTime(), info.DateTime);
            string changed = null;
            ((INotifyPropertyChanged)info).PropertyChanged += (sender, e) => changed = e.PropertyName;
            info.IsPlaying = true;
            Assert.Equal("IsPlaying", changed);
        }
    }
}
