/*
 * Tests the list page against two reminders saved straight through StorageHelper, with an alarm
 * added for only the newer one. Each test opens the list from the main page with commands, then
 * checks the row order, playback state, deletion and what remains in storage.
 */
using Microsoft.Phone.Scheduler;
using Xunit;

namespace VoiceReminder.Tests
{
    public class ReminderListPageTests : PhoneTest
    {
        /// <summary>
        /// Older is tomorrow at 9:00 and Newer five hours later, so both are in the future.
        /// </summary>
        static readonly DateTime Older = DateTime.Today.AddDays(1).AddHours(9), Newer = Older.AddHours(5);

        // Two saved reminders, the older one first, each with its sound; the newer one has an alarm.
        // The app is launched before they are saved.
        public ReminderListPageTests()
        {
            var helper = new StorageHelper();
            // Playback follows the bytes, not Duration: 16000 bytes play out in 0.5 s, so one
            // second's wait is enough, while the row still shows "1 second".
            helper.SaveSoundFile(Speech[..16000], "soundfile1.wav");
            helper.SaveSoundFile(Speech[16000..96000], "soundfile2.wav");
            helper.SaveHistory(new List<Reminder>
            {
                new Reminder { SoundFileName = "soundfile1.wav", ReminderTime = Older, Duration = TimeSpan.FromSeconds(1) },
                new Reminder { SoundFileName = "soundfile2.wav", ReminderTime = Newer, Duration = TimeSpan.FromSeconds(2.5) },
            });
            // The next name to be handed out is soundfile3.wav, as the last test relies on.
            helper.SaveSoundFileIndex(3);
            ScheduledActionService.Add(new Alarm("soundfile2.wav") { BeginTime = Newer });
        }

        static string Row(string button, DateTime time, string duration) => button + "  " + time.ToString("g") + "  " + duration;

        [Fact]
        public void ListShowsTheRemindersNewestFirstAndBackReturns()
        {
            var screen = Run(Phone, "tap list", "show");
            Assert.Equal("[ReminderListPage]", screen[0]);
            // The rows come newest first, and delete stays disabled while nothing is selected.
            Assert.Equal(new[] { Row("[play]", Newer, "2.5 seconds"), Row("[play]", Older, "1 second"), "[delete] (disabled)" }, screen[2..5]);
            Assert.Equal("[MainPage]", Run(Phone, "back", "show")[0]);
        }

        [Fact]
        public void PlayFlipsTheRowToStopUntilItPlaysOutOrIsTappedAgain()
        {
            // "play 1" refers to the second row shown, which is the older reminder.
            var playing = Run(Phone, "tap list", "tap play 1", "show");
            Assert.Contains(Row("[play]", Newer, "2.5 seconds"), playing);
            Assert.Contains("> " + Row("[stop]", Older, "1 second"), playing);
            Assert.Contains("> " + Row("[play]", Older, "1 second"), Run(Phone, "wait 1", "show"));
            // The speaker must have received exactly the saved bytes, with nothing added or cut.
            Assert.Equal(new StorageHelper().GetSavedSoundBuffer("soundfile1.wav"), File.ReadAllBytes(Speaker));

            Assert.Contains("> " + Row("[stop]", Newer, "2.5 seconds"), Run(Phone, "tap play 0", "show"));
            Assert.Contains("> " + Row("[play]", Newer, "2.5 seconds"), Run(Phone, "tap stop", "show"));
        }

        [Fact]
        public void DeleteAsksThenRemovesTheAlarmTheSoundAndTheEntry()
        {
            var asking = Run(Phone, "tap list", "select reminderListBox 0", "tap delete", "show");
            Assert.Equal(new[] { "[ok]", "[cancel]" }, asking[4..6]);
            Assert.Contains("[delete]", Run(Phone, "tap cancel", "show"));
            Assert.Equal(2, new StorageHelper().GetHistory().Count);

            // Confirming removes the alarm, the sound file and the history entry together.
            var done = Run(Phone, "tap delete", "tap ok", "show");
            Assert.Equal(new[] { Row("[play]", Older, "1 second"), "[delete] (disabled)" }, done[2..4]);
            Assert.Equal("soundfile1.wav", Assert.Single(new StorageHelper().GetHistory()).SoundFileName);
            Assert.Null(ScheduledActionService.Find("soundfile2.wav"));
            Assert.False(Store.FileExists("soundfile2.wav"));
        }

        [Fact]
        public void AReminderDeletedOnTheListStaysDeletedWhenAnotherIsAdded()
        {
            Phone.Close();
            // A new shell reads the saved history, so the delete and the later add both work on
            // stored state.
            var shell = new PhoneShell.Shell();
            Run(shell, "tap list", "select reminderListBox 0", "tap delete", "tap ok", "back");
            Record(shell, 1.1);
            Run(shell, "tap after", "pick minutesPicker 10", "tap add");
            // The deleted entry must not come back when the page's list is saved again, and the
            // new file takes the stored index 3.
            Assert.Equal(new[] { "soundfile1.wav", "soundfile3.wav" }, new StorageHelper().GetHistory().Select(r => r.SoundFileName));
            // Run fails the test if either play stops the app.
            Run(shell, "tap list", "tap play 0", "tap play 1");
        }
    }
}
