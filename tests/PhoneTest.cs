using System.IO.IsolatedStorage;
using PhoneShell;
using Xunit;

// The phone's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VoiceReminder.Tests
{
    // Each test starts from an empty isolated store with the app launched; the microphone hears Speech
    // and the speaker writes to Speaker.
    public abstract class PhoneTest
    {
        protected static readonly byte[] Speech = new byte[40 * 32000];
        static readonly string Microphone = Path.Combine(Path.GetTempPath(), "voicereminder-microphone.raw");
        protected static readonly string Speaker = Path.Combine(Path.GetTempPath(), "voicereminder-speaker.raw");
        protected readonly Shell Phone;

        static PhoneTest()
        {
            new Random(1).NextBytes(Speech);
            File.WriteAllBytes(Microphone, Speech);
        }

        protected PhoneTest()
        {
            IsolatedStorageFile.GetUserStoreForApplication().Remove();
            File.Delete(Speaker);
            Environment.SetEnvironmentVariable("PHONE_MICROPHONE", Microphone);
            Environment.SetEnvironmentVariable("PHONE_SPEAKER", Speaker);
            Phone = new Shell();
        }

        protected static IsolatedStorageFile Store => IsolatedStorageFile.GetUserStoreForApplication();

        // Runs the commands, each of which must leave the app running, and returns the lines printed.
        protected static string[] Run(Shell shell, params string[] commands)
        {
            var output = new StringWriter();
            Console.SetOut(output);
            foreach (var command in commands)
                Assert.True(shell.Run(command), output.ToString());
            return output.ToString().Split('\n').Select(line => line.Trim()).ToArray();
        }

        protected static void Record(Shell shell, double seconds) =>
            Run(shell, "tap record", "wait " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture), "tap stop");
    }
}
