using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using Microsoft.Phone.Controls;
using System.Xml.Linq;
using System.Linq;

namespace VoiceReminder
{
    /// <summary>
    /// Reads and writes the reminder history, the recordings and the sound-file counter, all in the
    /// application's isolated storage.
    /// </summary>
    public class StorageHelper
    {
        const string HISTORY_NAME = @"ReminderHistory.xml";
        const string SOUND_FILE_INDEX = "SoundIndex";
        /// <summary>
        /// 16-bit mono at this rate is 32000 bytes per second. Playback in ReminderListPage uses
        /// the same rate, so the two must agree.
        /// </summary>
        public const int SAMPLE_RATE = 16000; // samples per second

        ///////////////////////////////////////////////////////////////////
        // History file management.

        // Gets and restores the saved reminder history.
        public List<Reminder> GetHistory()
        {
            return GetHistoryFromFile(HISTORY_NAME);
        }


        /// <summary>
        /// Returns an empty list when the file is missing or does not deserialize. Entries are
        /// added only after the whole file parses, so a partial list never comes back.
        /// </summary>
        public List<Reminder> GetHistoryFromFile(string filename)
        {
            List<Reminder> history = new List<Reminder>();
            TextReader tr = null;
            try
            {
                IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();
                IsolatedStorageFileStream fileStream = storage.OpenFile(filename, System.IO.FileMode.Open);
                tr = new StreamReader(fileStream);

                XmlSerializer xml = new XmlSerializer(typeof(List<Reminder>));
                history.AddRange((List<Reminder>)xml.Deserialize(tr));
                tr.Close();
            }
            catch
            {
                // If we fail to read, then we ignore it and return an empty history.
            }
            finally
            {
                if (tr != null)
                    tr.Dispose();
            }
            return history;
        }

        /// <summary>
        /// The counter starts at 1 when nothing has been saved yet.
        /// </summary>
        public int GetSoundFileIndex()
        {
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            if (settings.Contains(SOUND_FILE_INDEX))
            {
                return (int)settings[SOUND_FILE_INDEX];
            }
            return 1;
        }

        public void SaveSoundFileIndex(int fileindex)
        {

            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

            settings[SOUND_FILE_INDEX] = fileindex;
            settings.Save();
        }

        /// <summary>
        /// The counter is advanced and persisted before the name is returned, so each call gives a
        /// new name. For example, index 1 yields "soundfile1.wav" and stores 2.
        /// </summary>
        public string GetAvailableFileName()
        {
            int fileindex = GetSoundFileIndex();
            String filename = string.Format("soundfile{0}.wav", fileindex);
            SaveSoundFileIndex(++fileindex);
            return filename;
        }

        /// <summary>
        /// Writes the header, then the samples, then patches the sizes; UpdateWavHeader needs the
        /// final stream length, so it must come last. Returns a device path built from the product
        /// ID, not the bare name passed in.
        /// </summary>
        public string SaveSoundFile(byte[] soundbuffer, String filename)
        {
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (var stream = storage.CreateFile(filename))
                {
                    //  Write out a valid WAV file to our storage.
                    WriteWavHeader(stream, SAMPLE_RATE);

                    stream.Write(soundbuffer, 0, soundbuffer.Length);

                    UpdateWavHeader(stream);

                    filename = "\\Applications\\Data\\" + GetProductId () +
                        "\\Data\\IsolatedStore\\" + filename;
                }

                return filename;
            }
        }

        public void RemoveSoundFile(String filename)
        {
            using (IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                isolatedStorageFile.DeleteFile(filename);
            }
        }

        /// <summary>
        /// Reads the whole file into one buffer sized to its length.
        /// </summary>
        public byte[] GetSavedSoundBuffer(String filename)
        {
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (var stream = storage.OpenFile(filename, FileMode.Open, FileAccess.Read))
                {
                    var soundBuffer = new byte[stream.Length];
                    stream.Read(soundBuffer, 0, soundBuffer.Length);
                    return soundBuffer;
                }
            }
        }

        

        /// <summary>
        /// Takes the ProductID of the first App element in the manifest, with its braces stripped.
        /// Returns an empty string when there is no App element.
        /// </summary>
        public static string GetProductId()
        {
            var doc = XElement.Load("WMAppManifest.xml");
            var appDescendants = doc.Descendants("App").ToList();
            foreach (var app in appDescendants)
            {
                return app.Attribute("ProductID").Value.Replace("{", "").Replace("}", "");
            }

            return string.Empty;
        }


        ///////////////////////////////////////////////////////////////////
        // Saving wav from the microphone is pretty simple, but the WAV header
        // isn't as simple as that, so here are a few convenient functions for
        // managing that.

        // Write out a temperamental header
        public void WriteWavHeader(Stream stream, int sampleRate)
        {
            // Writes a 44-byte PCM header whose RIFF and data size fields are left as 0 for
            // UpdateWavHeader to fill in.
            const int bitsPerSample = 16;
            const int bytesPerSample = bitsPerSample / 8;
            // The four-letter tags are ASCII, so UTF-8 writes exactly one byte per letter.
            var encoding = System.Text.Encoding.UTF8;

            // ChunkID Contains the letters "RIFF" in ASCII form
            // (0x52494646 big-endian form).
            stream.Write(encoding.GetBytes("RIFF"), 0, 4);

            var blockAlign = 1 * bytesPerSample;
            // Mono 16-bit gives a blockAlign of 2, so 16000 Hz makes 32000 bytes per second.
            var averageBytesPerSecond = sampleRate * blockAlign; // uncompressed

            // ChunkSize - Size of the RIFF chunk
            stream.Write(BitConverter.GetBytes(0), 0, 4);

            // RIFFType Contains the letters "WAVE" (0x57415645 big-endian form).
            stream.Write(encoding.GetBytes("WAVE"), 0, 4);

            // fmt_ChunkID, Contains the letters "fmt " (0x666d7420 big-endian form).
            stream.Write(encoding.GetBytes("fmt "), 0, 4);

            // fmt_ChunkSize 16 for PCM.
            stream.Write(BitConverter.GetBytes(16), 0, 4);

            var wFormatTag = 1; // PCM
            stream.Write(BitConverter.GetBytes((short)wFormatTag), 0, 2);

            var nChannels = 1; //Mono
            stream.Write(BitConverter.GetBytes((short)nChannels), 0, 2);


            // dwSamplesPerSec
            stream.Write(BitConverter.GetBytes(sampleRate), 0, 4);


            // dwAvgBytesPerSec
            stream.Write(BitConverter.GetBytes(averageBytesPerSecond), 0, 4);



            // wBlockAlign
            stream.Write(BitConverter.GetBytes((short)blockAlign), 0, 2);

            // wBitsPerSample
            stream.Write(BitConverter.GetBytes((short)bitsPerSample), 0, 2);

            // data_ChunkID
            stream.Write(encoding.GetBytes("data"), 0, 4);

            // dataByteCount
            stream.Write(BitConverter.GetBytes(0), 0, 4);
        }

        // Do this after writing all the sound buffer data into the file, and
        // you'll have a valid WAV file.
        public void UpdateWavHeader(Stream stream)
        {
            // The sizes go at fixed offsets, so the stream must be seekable and must start with
            // the 44-byte header from WriteWavHeader.
            if (!stream.CanSeek)
                throw new Exception("Can't seek stream to update wav header");

            var oldPos = stream.Position;

            // ChunkSize  36 + SubChunk2Size
            stream.Seek(4, SeekOrigin.Begin);
            // The RIFF size excludes the 4-byte "RIFF" tag and this 4-byte field. One second of
            // audio makes a 32044-byte file, giving 32044 - 8 = 32036.
            stream.Write(BitConverter.GetBytes((int)stream.Length - 8), 0, 4);

            // Subchunk2Size == NumSamples * NumChannels * BitsPerSample/8
            stream.Seek(40, SeekOrigin.Begin);
            // The data size is everything after the 44-byte header, e.g. 32044 - 44 = 32000.
            stream.Write(BitConverter.GetBytes((int)stream.Length - 44), 0, 4);


            // Restores the position so the caller can keep writing after the patch.
            stream.Seek(oldPos, SeekOrigin.Begin);
        }

        ///////////////////////////////////////////////////////////////////
        // Save history

        public void SaveHistory(List<Reminder> history)
        {          
            TextWriter tw = null;
            try
            {
                IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();
                // Create truncates any previous history, so the file holds only the list passed
                // in.
                IsolatedStorageFileStream fileStream = storage.OpenFile(HISTORY_NAME, System.IO.FileMode.Create);
                tw = new StreamWriter(fileStream);

                XmlSerializer xml = new XmlSerializer(typeof(List<Reminder>));
                xml.Serialize(tw, history);
                tw.Close();
            }
            catch
            {
                // If the serialization fails, then there's not much we can do - but we avoid crashing.
            }
            finally
            {
                if (tw != null)
                    tw.Dispose();
            }
        }
    }
}
