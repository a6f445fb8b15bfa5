/*
 * Records a voice memo from the default microphone in chunks, joins them into one byte array for
 * playback, and on Add saves that audio and schedules a one-time system alarm whose sound is the
 * saved file. Microphone BufferReady events append chunks to memoBufferCollection and refresh the
 * elapsed time in spaceTime, and StopRecording drains the last partial chunk into recordBuffer.
 * Playback submits recordBuffer as a single buffer, and isPlaying and isPaused drive the
 * play/pause toggle. Adding runs verifyInputs first, then addToastNotification takes the alarm
 * time from either the date/time pickers or the day/hour/minute offsets and appends a record to
 * the stored history.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Devices;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using Microsoft.Xna.Framework.Audio;

namespace VoiceReminder
{
    public partial class MainPage : PhoneApplicationPage
    {
        private Microphone microphone;
        private DynamicSoundEffectInstance playback;
        /// <summary>
        /// Holds the whole last recording. StopRecording sets it and ResetVoice sets it to null,
        /// and null means there is nothing to play or add.
        /// </summary>
        private byte[] recordBuffer;
        /// <summary>
        /// Full-size chunks captured while recording. StopRecording concatenates them by index, so
        /// their order is the audio order.
        /// </summary>
        private List<byte[]> memoBufferCollection = new List<byte[]>();
        /// <summary>
        /// While idle, Space holds the free isolated-storage bytes. While recording, Space holds
        /// the bytes captured so far and Time holds their duration, which the 30-second cap, the
        /// stop text and the saved reminder duration all read.
        /// </summary>
        private SpaceTime spaceTime = new SpaceTime();

        /// <summary>
        /// isPlaying stays true from the start of playback until the queued audio drains or a reset
        /// happens, and isPaused only matters while isPlaying is true.
        /// </summary>
        private bool isPlaying;
        private bool isPaused;

        private List<Reminder> reminderList;
        private StorageHelper storageHelper;

        /// <summary>
        /// ChangeStatusText maps each state to a status text and a panel style.
        /// </summary>
        private enum status
        {
            playing,
            stopped,
            recording,
            paused,
            empty
        };
        // Constructor
        public MainPage()
        {
            InitializeComponent();

            microphone = Microphone.Default;
            microphone.BufferReady += OnMicrophoneBufferReady;

            // Uses the microphone's sample rate and mono so the captured bytes can be submitted to
            // playback unchanged.
            playback = new DynamicSoundEffectInstance(microphone.SampleRate, AudioChannels.Mono);
            playback.BufferNeeded += OnPlaybackBufferNeeded;

            recordStatusPanel.Style = recordStatus_Empty;

            storageHelper = new StorageHelper();
            // The history is read again before each new reminder is added, as the list page may have
            // deleted entries meanwhile, and then saved whole.
            reminderList = storageHelper.GetHistory();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/GamePage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// The panels are checked for null because Checked can fire while the page's XAML is still
        /// loading.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (atPanel != null && afterPanel != null)
            {
                atPanel.Visibility = Visibility.Visible;
                afterPanel.Visibility = Visibility.Collapsed;
            }
        }

        private void RadioButton_Checked_1(object sender, RoutedEventArgs e)
        {
            if (atPanel != null && afterPanel != null)
            {
                atPanel.Visibility = Visibility.Collapsed;
                afterPanel.Visibility = Visibility.Visible;
            }
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // When both options agree, as when both are unchecked, the absolute-time option is
            // chosen, and its Checked handler then shows atPanel.
            if (atOption.IsChecked == afterOption.IsChecked)
            {
                atOption.IsChecked = true;
            }

            // add the options to picker;

            if (daysPicker.Items.Count == 0)
            {
                for (int i = 0; i <= 7; i++)
                {
                    daysPicker.Items.Add(i);
                }
            }
            
            if ( hoursPicker.Items.Count == 0)
            {
                for (int i = 0; i < 24; i++)
                {
                    hoursPicker.Items.Add(i);
                }
            }

            if (minutesPicker.Items.Count == 0)
            {
                for (int i = 0; i < 60; i++)
                {
                    minutesPicker.Items.Add(i);
                }
            }
        }

        private void recordBtn_Click(object sender, RoutedEventArgs e)
        {
            // Works as a toggle: a stopped microphone starts a fresh capture with earlier chunks
            // cleared, and any other state stops the recording.
            if (microphone.State == MicrophoneState.Stopped)
            {
                memoBufferCollection.Clear();    //Prepare the buffer list.
                playback.Stop();    //Always stop the playback when prepare to record.
                isPlaying = false;
                isPaused = false;
                playPattern.Visibility = Visibility.Visible;
                pausePattern.Visibility = Visibility.Collapsed;
                microphone.Start();
                stopPattern.Visibility = Visibility.Visible;
                recordPattern.Visibility = Visibility.Collapsed;
            }
            else
            {
                StopRecording();
            }
            // The state is read back from the microphone after the branch, so the display follows
            // what actually happened.
            bool isRecording = microphone.State == MicrophoneState.Started;
            UpdateRecordButton(isRecording);
        }

        //update the status suff based on is it started recording.
        private void UpdateRecordButton(bool isRecording)
        {
            // The stopped branch leaves Time unchanged, so the last recording's length stays
            // available for the stop text and the saved duration.
            if (!isRecording)
            {
                //If stoped, display the space available.
                using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    spaceTime.Space = file.AvailableFreeSpace;
                }

                ChangeStatusText(status.stopped);
            }
            else
            {
                // Counts only the full chunks. For example, 3 chunks of 32,000 bytes give 96,000
                // bytes, and GetSampleDuration turns that byte count back into a time.
                spaceTime.Space = memoBufferCollection.Count * microphone.GetSampleSizeInBytes(microphone.BufferDuration);
                ChangeStatusText(status.recording);
                spaceTime.Time = microphone.GetSampleDuration(
                            (int)Math.Min(spaceTime.Space, int.MaxValue));
                recordTimeText.Text = spaceTime.FormattedTime;
            }
        }

        private void StopRecording()
        {
            int sizeOfBuffer = microphone.GetSampleSizeInBytes(microphone.BufferDuration);
            byte[] lastBuffer = new byte[sizeOfBuffer];
            // GetData is called before Stop to collect the partial buffer still pending, and it
            // returns how many bytes it wrote.
            int lastLength = microphone.GetData(lastBuffer);
            microphone.Stop();

            // For example, 5 chunks of 3,200 bytes plus 1,000 leftover bytes give 17,000 bytes,
            // with chunk i copied at offset i × 3,200 and the leftover bytes at 16,000. This
            // depends on every stored chunk being exactly sizeOfBuffer long, which
            // OnMicrophoneBufferReady ensures.
            int recordLength = memoBufferCollection.Count * sizeOfBuffer + lastLength;
            recordBuffer = new byte[recordLength];
            for (int i = 0; i < memoBufferCollection.Count; i++)
            {
                Buffer.BlockCopy(memoBufferCollection[i], 0, recordBuffer, i * sizeOfBuffer, sizeOfBuffer);
            }
            Buffer.BlockCopy(lastBuffer, 0, recordBuffer, memoBufferCollection.Count * sizeOfBuffer, lastLength);

            memoBufferCollection.Clear();

            stopPattern.Visibility = Visibility.Collapsed;
            recordPattern.Visibility = Visibility.Visible;
            playButton.IsEnabled = true;
            // Uses only the seconds component of Time, and adds "s" above 1, so 1 gives "1 second"
            // and 12 gives "12 seconds".
            recordTimeText.Text = string.Format("{0} second{1}", spaceTime.Time.Seconds, spaceTime.Time.Seconds > 1 ? "s" : "");
        }

        //Microphone is ready
        private void OnMicrophoneBufferReady(object sender, EventArgs args)
        {
            // Each event copies one full buffer and then refreshes Space and Time from the chunk
            // count.
            byte[] b = new byte[microphone.GetSampleSizeInBytes(microphone.BufferDuration)];
            microphone.GetData(b);
            memoBufferCollection.Add(b);

            UpdateRecordButton(true);

            //Stop the microphone when recorded for more than 30 seconds.
            if (spaceTime.Time >= TimeSpan.FromSeconds(30))
            {
                StopRecording();
                UpdateRecordButton(false);
            }
        }

        //Dynamic sound is ready
        private void OnPlaybackBufferNeeded(object sender, EventArgs args)
        {
            // The whole recording is queued as one buffer, so zero pending buffers means playback
            // has finished and the page returns to the stopped state.
            if (playback.PendingBufferCount == 0)
            {
                isPlaying = false;
                isPaused = false;
                playPattern.Visibility = Visibility.Visible;
                pausePattern.Visibility = Visibility.Collapsed;
                ChangeStatusText(status.stopped);
                playback.Stop();
            }
        }

        private void ChangeButtonImg(Image target, string imgName)
        {
            BitmapImage bi = new BitmapImage();
            // Builds a relative Uri under the Images folder from the given file name.
            bi.UriSource = new Uri("Images/" + imgName, UriKind.Relative);
            target.Source = bi;
        }

        private void ChangeStatusText(status sta)
        {
            if (sta == status.playing)
            {
                recordDisplayText.Text = "Playing...";
            }

            // Playing and recording share the recording panel style, while stopped, paused and
            // empty share the empty style.
            switch (sta)
            {
                case status.playing:
                    {
                        recordDisplayText.Text = "Playing...";
                        recordStatusPanel.Style = recordStatus_Recording;
                        break;
                    }
                case status.recording:
                    {
                        recordDisplayText.Text = "Recording...";
                        recordStatusPanel.Style = recordStatus_Recording;
                        break;
                    }
                case status.stopped:
                    {
                        recordDisplayText.Text = "Stopped";
                        recordStatusPanel.Style = recordStatus_Empty;
                        break;
                    }
                case status.paused:
                    {
                        recordDisplayText.Text = "Paused";
                        recordStatusPanel.Style = recordStatus_Empty;
                        break;
                    }

                case status.empty:
                    {
                        recordDisplayText.Text = "Empty";
                        recordStatusPanel.Style = recordStatus_Empty;
                        break;
                    }

                default:
                    {
                        break;
                    }
            }
        }

        private void playButton_Click(object sender, RoutedEventArgs e)
        {
            // While playing, a press toggles between pause and resume. When idle, a press plays
            // the whole recordBuffer from its start, and OnPlaybackBufferNeeded returns the page
            // to idle at the end. The device vibrates on every press, even when there is nothing
            // to play.
            if (isPlaying)
            {
                if (isPaused)
                {
                    playback.Resume();
                    isPaused = false;
                    playPattern.Visibility = Visibility.Collapsed;
                    pausePattern.Visibility = Visibility.Visible;
                    ChangeStatusText(status.playing);
                }
                else
                {
                    playback.Pause();
                    isPaused = true;
                    playPattern.Visibility = Visibility.Visible;
                    pausePattern.Visibility = Visibility.Collapsed;
                    ChangeStatusText(status.paused);
                }
            }
            else
            {
                if (recordBuffer != null)
                {
                    playback.Stop();
                    playback.SubmitBuffer(recordBuffer);
                    playback.Play();
                    isPaused = false;
                    isPlaying = true;
                    playPattern.Visibility = Visibility.Collapsed;
                    pausePattern.Visibility = Visibility.Visible;
                    ChangeStatusText(status.playing);
                }
            }
            vibrateDevice();
        }


        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Ends any capture through StopRecording, after which ResetVoice discards the
            // resulting recordBuffer and resets the controls.
            StopRecording();
            ResetVoice();
            vibrateDevice();
        }

        private void addBtn_Click(object sender, EventArgs e)
        {
            // Vibrates before validating, so the user gets feedback even when the inputs are
            // rejected.
            vibrateDevice();

            if(!verifyInputs())
            {
                return;
            }

            StorageHelper fileHelper = new StorageHelper();
            string soundfile = "";
            string fullsoundname = "";
            if (recordBuffer != null)
            {
                // The file name also becomes the alarm's name, and ScheduledActionService.Add
                // rejects a name that is already scheduled.
                soundfile = fileHelper.GetAvailableFileName();
                fullsoundname = fileHelper.SaveSoundFile(recordBuffer, soundfile);
            }
            addToastNotification(fullsoundname, soundfile, spaceTime.Time);
            ResetVoice();
            MessageBox.Show("New voice reminder has been added");
        }

        /// <summary>
        /// Returns the page to its empty state: no recording, playback stopped, play disabled and
        /// every offset picker at 0.
        /// </summary>
        private void ResetVoice()
        {
            isPlaying = false;
            isPaused = false;
            playback.Stop();
            recordBuffer = null;
            recordTimeText.Text = "30 seconds left";

            playButton.IsEnabled = false;
            ChangeStatusText(status.empty);

            daysPicker.SelectedIndex = 0;
            hoursPicker.SelectedIndex = 0;
            minutesPicker.SelectedIndex = 0;

            vibrateDevice();
        }

        private void addToastNotification(string fullsoundname, string soundfile, TimeSpan duration)
        {
            string alarmTime;

            DateTime dt;

            // In absolute mode, the chosen date and time are joined as short strings and parsed
            // back, so both steps use the current culture.
            if (atOption.IsChecked.Value)
            {
                alarmTime = startDatePicker.Value.Value.ToShortDateString() + " " + startTimePicker.Value.Value.ToShortTimeString();
                dt = DateTime.Parse(alarmTime);
            }
            else
            {
                DateTime baseTime = DateTime.Now;
                 
                // The offsets are added to the current time. For example, indexes 1, 2 and 30 at
                // 09:00 give 11:30 on the next day.
                dt = baseTime.AddDays(daysPicker.SelectedIndex).AddHours(hoursPicker.SelectedIndex).AddMinutes(minutesPicker.SelectedIndex);
                
            }

            Alarm alarm = new Alarm(soundfile);

            alarm.Content = "You have a voice reminder.";
            alarm.BeginTime = dt;
            // The alarm is one-time and stays valid for 20 minutes after its begin time.
            alarm.ExpirationTime = dt.AddMinutes(20);
            alarm.RecurrenceType = RecurrenceInterval.None;

            if (soundfile != "")
            {
                alarm.Sound = new Uri(fullsoundname, UriKind.RelativeOrAbsolute);
            }

            ScheduledActionService.Add(alarm);
            // The history record stores the sound file name, the alarm time and the recorded
            // duration.
            Reminder newReminder = new Reminder { SoundFileName = soundfile, ReminderTime = dt, Duration = duration };
            reminderList = storageHelper.GetHistory();
            reminderList.Add(newReminder);
            storageHelper.SaveHistory(reminderList);
        }

        private bool verifyInputs()
        {
            // The first failing check shows its message and returns false, so only one problem is
            // reported at a time.
            if (atOption.IsChecked.Value)
            {
                if (!startDatePicker.Value.HasValue)
                {
                    MessageBox.Show("Start Date can not be empty.");
                    return false;
                }
                if (!startTimePicker.Value.HasValue)
                {
                    MessageBox.Show("Start Time can not be empty.");
                    return false;
                }
                string alarmTime = startDatePicker.Value.Value.ToShortDateString() + " " + startTimePicker.Value.Value.ToShortTimeString();
                // Compare returns a positive value when now is later than the chosen time, so a
                // time exactly equal to now passes.
                if (DateTime.Compare(DateTime.Now, DateTime.Parse(alarmTime)) > 0)
                {
                    MessageBox.Show("Start Date and Time must be a future date time");
                    return false;
                }
            }
            else
            {
                // Rejects offsets whose indexes sum to zero, as with 0 days, 0 hours and 0
                // minutes.
                if (daysPicker.SelectedIndex + hoursPicker.SelectedIndex + minutesPicker.SelectedIndex == 0)
                {
                    MessageBox.Show("Days, Hours and Minutes can not be both 0");
                    return false;
                }
            }

            // Applies to both modes: a reminder needs a non-empty recording.
            if (recordBuffer == null || recordBuffer.Length == 0)
            {
                MessageBox.Show("Please record your voice first.");
                return false;
            }

            return true;
        }
                
        private void ApplicationBarIconButton_Click(object sender, EventArgs e) 
        {
    
            NavigationService.Navigate(new Uri("/ReminderListPage.xaml", UriKind.RelativeOrAbsolute));
            vibrateDevice();
        }

        private void vibrateDevice()
        {
            // A 20 ms pulse serves as tap feedback for most of the page's buttons.
            VibrateController.Default.Start(TimeSpan.FromMilliseconds(20));
        }
    }
}
