/*
 * Shows saved reminders newest first and lets the user play one recording at a time or delete the
 * selected reminder. The history is loaded through StorageHelper. Playback goes through one mono
 * DynamicSoundEffectInstance at StorageHelper's sample rate, and the list's IsPlaying flags are
 * kept in step with that single player. Deleting is a two-step button: the first click swaps in
 * confirm content, and confirming removes the scheduled action, the sound file and the history
 * entry, then rewrites the history.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;

namespace VoiceReminder
{
    public partial class ReminderListPage : PhoneApplicationPage
    {
        /// <summary>
        /// One player for the whole page; starting a reminder stops whatever it was playing first.
        /// </summary>
        DynamicSoundEffectInstance playback;
        List<Reminder> reminderList = new List<Reminder>();

        StorageHelper storageHelper;

        public ReminderListPage()
        {
            InitializeComponent();

            storageHelper = new StorageHelper();

            reminderList = storageHelper.GetHistory();
            // The sorted copy replaces the loaded list, so later removals and saves work on this
            // ordered list.
            reminderList = reminderList.OrderByDescending(r => r.ReminderTime).ToList();
            reminderListBox.ItemsSource = reminderList;
            playback = new DynamicSoundEffectInstance(StorageHelper.SAMPLE_RATE, AudioChannels.Mono);
            // BufferNeeded is used to notice when playback has run out and clear the playing
            // flags.
            playback.BufferNeeded += OnPlaybackBufferNeeded;
        }

        void OnPlayButtonClick(object sender, RoutedEventArgs e)
        {
            
            var playButton = sender as Button;
            // Each row's play button carries its reminder in Tag.
            var reminder = playButton.Tag as Reminder;

            // Select item.
            reminderListBox.SelectedItem = reminder;

            // Stop playback if that reminder is already being played.
            if (reminder.IsPlaying)
            {
                playback.Stop();
                reminder.IsPlaying = false;
            }
            else
            {
                playback.Stop();

                // Read in wav and play.
                var soundBuffer = storageHelper.GetSavedSoundBuffer(reminder.SoundFileName);
                // The whole recording goes in as one buffer, so once it has played out no buffers
                // remain pending.
                playback.SubmitBuffer(soundBuffer);
                playback.Play();

                foreach (var r in reminderList)
                {
                    // Marks exactly the chosen reminder as playing and clears the flag on every
                    // other one.
                    r.IsPlaying = r == reminder;
                }
            }
        }

        void OnReminderListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex -1 means no row is selected, so delete stays disabled until one is.
            deleteButton.IsEnabled = !(reminderListBox.SelectedIndex == -1);
        }

        void OnDeleteButtonCancelClick(object sender, RoutedEventArgs e)
        {
            this.deleteButtonContent1.Visibility = Visibility.Visible;
            this.deleteButtonContent2.Visibility = Visibility.Collapsed;
        }

        void OnDeleteButtonOkClick(object sender, RoutedEventArgs e)
        {
            // Delete selected group
            var reminder = reminderListBox.SelectedItem as Reminder;

            // Stop playback if we're playing back the selected reminder
            if (reminder.IsPlaying)
            {
                playback.Stop();
            }

            // Remove reminder task from scheduler.
            var task = ScheduledActionService.Find(reminder.SoundFileName);
            // The scheduled action is named by the sound file name, so that name is the lookup
            // key; Remove is called only when Find returns a task.
            if (task != null)
            {
                ScheduledActionService.Remove(reminder.SoundFileName);
            }

            // Remove sound file from storage.
            storageHelper.RemoveSoundFile(reminder.SoundFileName);

            // Need to reset itemssource here else the listbox doesn't update until you click cancel.
            reminderListBox.ItemsSource = null;

            // The reminder is removed by reference from the bound list, and the whole list is then
            // rewritten to the history file.
            reminderList.Remove(reminder);
            reminderListBox.ItemsSource = reminderList;
            storageHelper.SaveHistory(reminderList);

            // Reuses the cancel handler to bring back the plain delete button content.
            OnDeleteButtonCancelClick(sender, e);
        }

        void OnDeleteButtonClick(object sender, RoutedEventArgs e)
        {
            // First step of delete: hides the plain content and shows the confirm content.
            this.deleteButtonContent1.Visibility = Visibility.Collapsed;
            this.deleteButtonContent2.Visibility = Visibility.Visible;
        }

        void OnPlaybackBufferNeeded(object sender, EventArgs args)
        {
            // Only when no buffers are queued has the recording finished, and then every row's
            // flag is cleared.
            if (playback.PendingBufferCount == 0)
            {
                // This will introduce a full buffer's latency of silence, but
                // this is fine.
                foreach (Reminder reminder in reminderListBox.Items)
                {
                    reminder.IsPlaying = false;
                }
            }
        }
    }
}
