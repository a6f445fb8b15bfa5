/*
 * Drives the main page through shell commands and checks the printed screen lines, the scheduled
 * alarm, the saved WAV and the history. Each test starts from the freshly launched app and empty
 * store that PhoneTest sets up. Recording reads the random Speech bytes from the microphone file,
 * and playback appends to the Speaker file, both at 32000 bytes a second (16000 Hz, 2 bytes a
 * sample). The waits in the commands therefore decide how much audio is captured or heard.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using PhoneShell;
using Xunit;

namespace VoiceReminder.Tests
{
    public class MainPageTests : PhoneTest
    {
        [Fact]
        public void LaunchShowsTheAtOptionAnEmptyMemoAndFillsThePickers()
        {
            var screen = Run(Phone, "show");
            Assert.Equal("[MainPage]", screen[0]);
            Assert.Contains("(x) at", screen);
            Assert.Contains("startDatePicker: " + DateTime.Now.ToShortDateString(), screen);
            // Only the time picker's presence is checked, since its value depends on the moment of
            // launch.
            Assert.Contains(screen, line => line.StartsWith("startTimePicker: "));
            Assert.Contains("Empty", screen);
            Assert.Contains("30 seconds left", screen);
            Assert.Contains("[play] (disabled)", screen);
            Assert.DoesNotContain(screen, line => line.StartsWith("daysPicker"));
            // The pickers hold 0–7 days, 0–23 hours and 0–59 minutes, compared as objects because
            // Items holds boxed ints.
            foreach (var (name, count) in new[] { ("daysPicker", 8), ("hoursPicker", 24), ("minutesPicker", 60) })
                Assert.Equal(Enumerable.Range(0, count).Cast<object>(), ((ListPicker)Phone.Page.FindName(name)).Items);
        }

        [Fact]
        public void AfterAndAtSwitchThePickersThatShow()
        {
            var after = Run(Phone, "tap after", "show");
            Assert.Contains("(x) after", after);
            Assert.Contains("( ) at", after);
            // Any line containing "Picker" counts, so a date or time picker left visible after
            // switching would break this exact three-line match.
            Assert.Equal(new[] { "daysPicker: 0", "hoursPicker: 0", "minutesPicker: 0" }, after.Where(line => line.Contains("Picker")));
            var at = Run(Phone, "tap atOption", "show");
            Assert.Equal(2, at.Count(line => line.StartsWith("startDatePicker: ") || line.StartsWith("startTimePicker: ")));
            Assert.DoesNotContain(at, line => line.StartsWith("daysPicker"));
        }

        [Fact]
        public void RecordShowsTheRunningTimeUntilStopped()
        {
            // After 1.3 s the running time shows whole seconds, 0:01.
            var recording = Run(Phone, "tap record", "wait 1.3", "show");
            Assert.Contains("Recording...", recording);
            Assert.Contains("0:01", recording);
            Assert.Contains("[stop]", recording);
            // About 2.3 s in total (1.3 plus 1) must print exactly "2 seconds", with record and
            // play both offered again.
            var stopped = Run(Phone, "wait 1", "tap stop", "show");
            Assert.Contains("Stopped", stopped);
            Assert.Contains("2 seconds", stopped);
            Assert.Contains("[record]", stopped);
            Assert.Contains("[play]", stopped);
        }

        [Fact]
        public void RecordingStopsItselfAt30Seconds()
        {
            // Waiting past the limit still leaves exactly 30 seconds and the record button back.
            var screen = Run(Phone, "tap record", "wait 31", "show");
            Assert.Contains("Stopped", screen);
            Assert.Contains("30 seconds", screen);
            Assert.Contains("[record]", screen);
        }

        [Fact]
        public void PlayPausesResumesAndPlaysTheRecordingOut()
        {
            // 1.2 s of recording is about 38400 bytes at 32000 bytes a second.
            Record(Phone, 1.2);
            Assert.Contains("Playing...", Run(Phone, "tap play", "wait 0.3", "show"));
            // The pause lasts 1.2 s, as long as the whole memo; playback still resumes afterwards,
            // so paused time is not counted as played.
            Assert.Contains("Paused", Run(Phone, "tap playButton", "wait 1.2", "show"));
            Assert.Contains("Playing...", Run(Phone, "tap playButton", "show"));
            Assert.Contains("Stopped", Run(Phone, "wait 1.5", "show"));
            var heard = File.ReadAllBytes(Speaker);
            // Between 38400 and 48000 bytes must be heard, and they must be the start of Speech,
            // so pausing neither skipped nor repeated audio.
            Assert.InRange(heard.Length, 1.2 * 32000, 1.5 * 32000);
            Assert.Equal(Speech.Take(heard.Length), heard);

            // A new recording made while the memo is paused plays from the start.
            Run(Phone, "tap play", "tap playButton");
            Record(Phone, 1.1);
            // The new recording must start playing and finish within 1.5 s, rather than resume
            // from the old position.
            Assert.Contains("Playing...", Run(Phone, "tap play", "show"));
            Assert.Contains("Stopped", Run(Phone, "wait 1.5", "show"));
        }

        [Fact]
        public void CancelEmptiesTheMemoAndZeroesThePickers()
        {
            Record(Phone, 1.1);
            // Two count pickers are set first so that their reset by cancel can be seen.
            var screen = Run(Phone, "tap after", "pick daysPicker 2", "pick minutesPicker 5", "tap cancel", "show");
            Assert.Contains("Empty", screen);
            Assert.Contains("30 seconds left", screen);
            Assert.Contains("[play] (disabled)", screen);
            Assert.Contains("daysPicker: 0", screen);
            Assert.Contains("minutesPicker: 0", screen);
        }

        [Fact]
        public void AddAfterAnHourSavesTheWavSchedulesTheAlarmAndKeepsTheHistory()
        {
            Record(Phone, 1.2);
            var before = DateTime.Now;
            var screen = Run(Phone, "tap after", "pick hoursPicker 1", "tap add", "show");
            Assert.Contains("MessageBox: New voice reminder has been added", screen);
            Assert.Contains("Empty", screen);
            Assert.Contains("hoursPicker: 0", screen);

            // The alarm takes the sound file's name, and the first name handed out is
            // soundfile1.wav.
            var alarm = (Alarm)ScheduledActionService.Find("soundfile1.wav");
            Assert.InRange(alarm.BeginTime, before.AddHours(1), DateTime.Now.AddHours(1));
            Assert.Equal(alarm.BeginTime.AddMinutes(20), alarm.ExpirationTime);
            Assert.Equal(@"\Applications\Data\8B47B3DA-531D-4B5B-A7A9-EF522C51D38C\Data\IsolatedStore\soundfile1.wav", alarm.Sound.OriginalString);

            var wav = new StorageHelper().GetSavedSoundBuffer("soundfile1.wav");
            // Bytes 4–7 hold the RIFF size (file length minus 8) and bytes 40–43 the data size
            // (length minus the 44-byte header).
            Assert.Equal(wav.Length - 8, BitConverter.ToInt32(wav, 4));
            Assert.Equal(wav.Length - 44, BitConverter.ToInt32(wav, 40));
            Assert.InRange(wav.Length - 44, 1.2 * 32000, 1.5 * 32000);
            Assert.Equal(Speech.Take(wav.Length - 44), wav.Skip(44));

            var reminder = Assert.Single(new StorageHelper().GetHistory());
            // A recording of 1.2 s or more is stored as exactly 1 second, so the history keeps
            // whole seconds.
            Assert.Equal(("soundfile1.wav", alarm.BeginTime, TimeSpan.FromSeconds(1)), (reminder.SoundFileName, reminder.ReminderTime, reminder.Duration));

            // The file counter keeps its place over a restart.
            Phone.Close();
            var again = new Shell();
            Record(again, 1.1);
            Run(again, "tap after", "pick minutesPicker 1", "tap add");
            Assert.NotNull(ScheduledActionService.Find("soundfile2.wav"));
        }

        [Fact]
        public void AddAtADateAndTimeSchedulesThen()
        {
            var day = DateTime.Today.AddDays(2);
            Record(Phone, 1.1);
            // Two days ahead at 10:30 gives that day plus 10.5 hours as the alarm time and the
            // history time.
            Run(Phone, "set startDatePicker " + day.ToShortDateString(), "set startTimePicker 10:30", "tap add");
            Assert.Equal(day.AddHours(10.5), ScheduledActionService.Find("soundfile1.wav").BeginTime);
            Assert.Equal(day.AddHours(10.5), Assert.Single(new StorageHelper().GetHistory()).ReminderTime);
        }

        [Fact]
        public void AddRefusesAMissingOrPassedTimeNoCountsAndNoRecording()
        {
            string tomorrow = DateTime.Today.AddDays(1).ToShortDateString();
            // The refusals are reached one at a time: no date, a past date, no recording, and all
            // counts zero.
            Assert.Contains("MessageBox: Start Date can not be empty.", Run(Phone, "set startDatePicker", "tap add"));
            Assert.Contains("MessageBox: Start Date and Time must be a future date time",
                Run(Phone, "set startDatePicker " + DateTime.Today.AddDays(-1).ToShortDateString(), "tap add"));
            Assert.Contains("MessageBox: Please record your voice first.", Run(Phone, "set startDatePicker " + tomorrow, "tap add"));
            Record(Phone, 1.1);
            Assert.Contains("MessageBox: Days, Hours and Minutes can not be both 0", Run(Phone, "tap after", "tap add"));
            Assert.Null(ScheduledActionService.Find("soundfile1.wav"));
            // Nothing was saved apart from files whose names start with "__".
            Assert.DoesNotContain(Store.GetFileNames("*.*"), name => !name.StartsWith("__"));
        }
    }
}
