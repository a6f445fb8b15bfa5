// Stand-in for the phone platform: XNA's dispatcher and audio. The microphone records from the file
// that the setting PHONE_MICROPHONE names, and what plays is appended to the file that PHONE_SPEAKER
// names; both at real-time pace, 16-bit PCM.
using System.Diagnostics;
using System.Text;

namespace Microsoft.Xna.Framework
{
    public static class FrameworkDispatcher
    {
        // Delivers the audio events that are due.
        public static void Update()
        {
            Audio.Microphone.Default.Update();
            foreach (var instance in Audio.DynamicSoundEffectInstance.All.ToList())
                instance.Update();
        }
    }

    public class GameTimer { }
}

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager { }
}

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioChannels { Mono = 1 }

    public enum MicrophoneState { Started, Stopped }

    public sealed class Microphone
    {
        readonly Stopwatch clock = new Stopwatch();
        byte[] samples = Array.Empty<byte>();
        long read, buffersReady;

        public static Microphone Default { get; internal set; } = new Microphone();
        public int SampleRate => 16000;
        /// <summary>
        /// Any duration is accepted here, while XNA throws for values outside 100–1000 ms.
        /// </summary>
        public TimeSpan BufferDuration { get; set; } = TimeSpan.FromSeconds(1);
        public MicrophoneState State { get; private set; } = MicrophoneState.Stopped;
        public event EventHandler<EventArgs> BufferReady;

        long Recorded => GetSampleSizeInBytes(clock.Elapsed);

        public void Start()
        {
            samples = ReadPcm(Environment.GetEnvironmentVariable("PHONE_MICROPHONE"));
            read = buffersReady = 0;
            clock.Restart();
            State = MicrophoneState.Started;
        }

        public void Stop()
        {
            clock.Stop();
            State = MicrophoneState.Stopped;
        }

        // The bytes recorded since the last read, up to the buffer's length: the file's samples,
        // then silence.
        public int GetData(byte[] buffer)
        {
            if (State == MicrophoneState.Stopped)
                return 0;
            int count = (int)Math.Min(buffer.Length, Recorded - read);
            Array.Clear(buffer, 0, count);
            if (read < samples.Length)
                Array.Copy(samples, read, buffer, 0, Math.Min(count, samples.Length - read));
            read += count;
            return count;
        }

        public int GetSampleSizeInBytes(TimeSpan duration) => (int)(duration.Ticks * SampleRate / TimeSpan.TicksPerSecond) * 2;

        public TimeSpan GetSampleDuration(int sizeInBytes) => TimeSpan.FromTicks(sizeInBytes / 2 * TimeSpan.TicksPerSecond / SampleRate);

        internal void Update()
        {
            int size = GetSampleSizeInBytes(BufferDuration);
            while (State == MicrophoneState.Started && Recorded >= (buffersReady + 1) * size)
            {
                buffersReady++;
                BufferReady?.Invoke(this, EventArgs.Empty);
            }
        }

        // Raw 16-bit PCM, or the data chunk of a WAV file.
        static byte[] ReadPcm(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return Array.Empty<byte>();
            var bytes = File.ReadAllBytes(path);
            if (bytes.Length < 12 || Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF")
                return bytes;
            for (int at = 12; at + 8 <= bytes.Length; at += 8 + BitConverter.ToInt32(bytes, at + 4))
            {
                if (Encoding.ASCII.GetString(bytes, at, 4) == "data")
                    return bytes[(at + 8)..Math.Min(bytes.Length, at + 8 + BitConverter.ToInt32(bytes, at + 4))];
            }
            return Array.Empty<byte>();
        }
    }

    public sealed class DynamicSoundEffectInstance
    {
        internal static readonly List<DynamicSoundEffectInstance> All = new List<DynamicSoundEffectInstance>();
        readonly Queue<byte[]> queue = new Queue<byte[]>();
        readonly Stopwatch clock = new Stopwatch();
        readonly int bytesPerSecond;
        long done; // bytes of the clock's time that earlier buffers or silence took

        public DynamicSoundEffectInstance(int sampleRate, AudioChannels channels)
        {
            bytesPerSecond = sampleRate * (int)channels * 2;
            All.Add(this);
        }

        public event EventHandler<EventArgs> BufferNeeded;
        public int PendingBufferCount => queue.Count;

        long Played => clock.Elapsed.Ticks * bytesPerSecond / TimeSpan.TicksPerSecond / 2 * 2 - done;

        /// <summary>
        /// Any buffer is queued here, even an empty one, while XNA throws for an empty buffer or
        /// one not aligned to whole samples.
        /// </summary>
        public void SubmitBuffer(byte[] buffer) => queue.Enqueue(buffer);

        public void Play() => clock.Start();

        public void Pause() => clock.Stop();

        public void Resume() => clock.Start();

        // Drops the queue; the part of the current buffer that has played is heard.
        public void Stop()
        {
            if (queue.Count > 0)
                Speak(queue.Peek(), (int)Math.Min(Played, queue.Peek().Length));
            queue.Clear();
            clock.Reset();
            done = 0;
        }

        internal void Update()
        {
            while (queue.Count > 0 && Played >= queue.Peek().Length)
            {
                var buffer = queue.Dequeue();
                done += buffer.Length;
                Speak(buffer, buffer.Length);
                // The event is raised once per finished buffer whatever remains queued, while XNA
                // raises it when two or fewer buffers are pending.
                BufferNeeded?.Invoke(this, EventArgs.Empty);
            }
            if (queue.Count == 0)
                done += Played;
        }

        static void Speak(byte[] buffer, int count)
        {
            var path = Environment.GetEnvironmentVariable("PHONE_SPEAKER");
            if (string.IsNullOrEmpty(path))
                return;
            using var file = new FileStream(path, FileMode.Append);
            file.Write(buffer, 0, count);
        }
    }
}
