// Stand-in for the phone platform: Microsoft.Phone (frame, page, app bar, shell service, scheduler),
// the toolkit's pickers, Microsoft.Devices and IsolatedStorageSettings.
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Audio;

namespace Microsoft.Phone
{
    // What the phone holds for one run: a new run starts with none of it.
    internal static class PhoneState
    {
        internal static void Reset()
        {
            DispatcherTimer.Running.Clear();
            ScheduledActionService.Actions.Clear();
            IsolatedStorageSettings.Reset();
            Microphone.Default = new Microphone();
            DynamicSoundEffectInstance.All.Clear();
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
        public ApplicationBar ApplicationBar { get; set; }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();

        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public bool Navigate(Uri source)
        {
            // The page is shown, and Navigated and Loaded are raised, before Navigate returns. On
            // the phone, navigation finishes later and the page also gets an OnNavigatedTo call,
            // which this page type lacks.
            var page = XamlLoader.CreatePage(source);
            if (Content != null)
                backStack.Push((PhoneApplicationPage)Content);
            Show(page);
            return true;
        }

        // The back key: the previous page again, or false on the first page, which closes the app.
        internal bool GoBack()
        {
            if (backStack.Count == 0)
                return false;
            Show(backStack.Pop());
            return true;
        }

        void Show(PhoneApplicationPage page)
        {
            Content = page;
            page.NavigationService = new NavigationService(this);
            Navigated?.Invoke(this, new NavigationEventArgs());
            page.OnLoaded();
        }
    }

    public class DateTimePickerBase : Control
    {
        public DateTime? Value { get; set; } = DateTime.Now;
    }

    public class DatePicker : DateTimePickerBase { }

    public class TimePicker : DateTimePickerBase { }

    public class ListPicker : Selector
    {
        // Unlike a list box, a picker always shows one of its items.
        public ListPicker()
        {
            Items.CollectionChanged += (sender, e) => SelectedIndex = Items.Count > 0 ? Math.Max(SelectedIndex, 0) : -1;
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled, Disabled }

    public class LaunchingEventArgs : EventArgs { }

    public class ClosingEventArgs : EventArgs { }

    public class ActivatedEventArgs : EventArgs { }

    public class DeactivatedEventArgs : EventArgs { }

    // Raises Launching when the phone starts it and Closing when it stops it; an app here is never
    // deactivated.
    public class PhoneApplicationService : IApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        public void StartService(ApplicationServiceContext context) => Launching?.Invoke(this, new LaunchingEventArgs());

        public void StopService() => Closing?.Invoke(this, new ClosingEventArgs());
    }

    public class ApplicationBar
    {
        public List<ApplicationBarIconButton> Buttons { get; } = new List<ApplicationBarIconButton>();
    }

    public class ApplicationBarIconButton
    {
        public string Text { get; set; }
        public Uri IconUri { get; set; }
        public event EventHandler Click;

        internal void OnClick() => Click?.Invoke(this, EventArgs.Empty);
    }
}

namespace Microsoft.Phone.Scheduler
{
    public enum RecurrenceInterval { None }

    public class ScheduledAction
    {
        public string Name { get; protected set; }
        public DateTime BeginTime { get; set; }
        public DateTime ExpirationTime { get; set; }
    }

    public class Alarm : ScheduledAction
    {
        public Alarm(string name)
        {
            Name = name;
        }

        public string Content { get; set; }
        public Uri Sound { get; set; }
        public RecurrenceInterval RecurrenceType { get; set; }
    }

    public static class ScheduledActionService
    {
        /// <summary>
        /// Alarms are only kept here for listing; none goes off at its BeginTime as a scheduled
        /// alarm does on the phone.
        /// </summary>
        internal static readonly List<ScheduledAction> Actions = new List<ScheduledAction>();

        public static void Add(ScheduledAction action)
        {
            if (Find(action.Name) != null)
                throw new InvalidOperationException("An action named " + action.Name + " is already scheduled.");
            Actions.Add(action);
        }

        public static ScheduledAction Find(string name) => Actions.Find(a => a.Name == name);

        public static void Remove(string name) => Actions.Remove(Find(name));
    }
}

namespace Microsoft.Devices
{
    // There is no device here: vibrating does nothing.
    public class VibrateController
    {
        public static VibrateController Default { get; } = new VibrateController();

        public void Start(TimeSpan duration) { }
    }
}

namespace System.IO.IsolatedStorage
{
    // Kept in a file of the app's isolated store.
    public sealed class IsolatedStorageSettings
    {
        const string FileName = "__ApplicationSettings";
        static readonly DataContractSerializer serializer = new DataContractSerializer(typeof(Dictionary<string, object>));
        static IsolatedStorageSettings applicationSettings;
        Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings => applicationSettings ??= Load();

        public object this[string key]
        {
            get => values[key];
            set => values[key] = value;
        }

        public bool Contains(string key) => values.ContainsKey(key);

        public void Save()
        {
            using var store = IsolatedStorageFile.GetUserStoreForApplication();
            using var stream = store.CreateFile(FileName);
            serializer.WriteObject(stream, values);
        }

        internal static void Reset() => applicationSettings = null;

        static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();
            using var store = IsolatedStorageFile.GetUserStoreForApplication();
            if (store.FileExists(FileName))
            {
                using var stream = store.OpenFile(FileName, FileMode.Open);
                settings.values = (Dictionary<string, object>)serializer.ReadObject(stream);
            }
            return settings;
        }
    }
}
