// Stand-in for the phone platform: Silverlight's System.Windows types that the app and its XAML use.
using System.Collections;
using System.Globalization;
using System.Reflection;
using Microsoft.Phone.Controls;

namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }
        public UIElement RootVisual { get; set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public Interop.SilverlightHost Host { get; } = new Interop.SilverlightHost();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        // "/Assembly;component/File.xaml": the XAML embedded in that assembly under its file name.
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string[] parts = resourceLocator.OriginalString.TrimStart('/').Split(";component/");
            XamlLoader.Load(component, Assembly.Load(parts[0]), parts[1]);
        }

        internal bool OnUnhandledException(Exception exception)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(exception, false);
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public interface IApplicationService
    {
        void StartService(ApplicationServiceContext context);
        void StopService();
    }

    public class ApplicationServiceContext { }

    public enum Visibility { Visible, Collapsed }

    public class RoutedEventArgs : EventArgs { }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class UIElement
    {
        public Visibility Visibility { get; set; }
    }

    public class FrameworkElement : UIElement
    {
        // The name scope of a XAML root: its x:Name'd elements and resources.
        internal Dictionary<string, object> names = new Dictionary<string, object>();

        public string Name { get; set; }
        public object Tag { get; set; }
        public Style Style { get; set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public event RoutedEventHandler Loaded;

        /// <summary>
        /// Names are kept only on the XAML root, so this gives null on any other element, whereas
        /// Silverlight searches the name scope the element belongs to.
        /// </summary>
        public object FindName(string name) => names.GetValueOrDefault(name);

        internal void OnLoaded() => Loaded?.Invoke(this, new RoutedEventArgs());
    }

    public class ResourceDictionary : Dictionary<object, object> { }

    public class Style
    {
        public List<Setter> Setters { get; } = new List<Setter>();
    }

    // Looks only: there is no renderer to apply them.
    public class Setter
    {
        public string Property { get; set; }
        public object Value { get; set; }
    }

    // Keeps its XAML; the loader gives it the way to build one row for an item.
    public class DataTemplate
    {
        internal Func<object, UIElement> Build;
    }

    public enum MessageBoxResult { OK = 1 }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            // The text is only printed and OK comes back at once, whereas the phone's
            // MessageBox.Show blocks until the user closes the box.
            Console.WriteLine("MessageBox: " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}

namespace System.Windows.Threading
{
    public class DispatcherTimer
    {
        internal static readonly List<DispatcherTimer> Running = new List<DispatcherTimer>();
        DateTime due;

        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        public void Start()
        {
            due = DateTime.UtcNow + Interval;
            if (!Running.Contains(this))
                Running.Add(this);
        }

        public void Stop() => Running.Remove(this);

        // The phone's thread: ticks each started timer as it falls due until the given time.
        internal static void RunUntil(DateTime end)
        {
            for (var now = DateTime.UtcNow; ; now = DateTime.UtcNow)
            {
                foreach (var timer in Running.Where(t => t.due <= now).ToList())
                {
                    timer.due = now + timer.Interval;
                    timer.Tick?.Invoke(timer, EventArgs.Empty);
                }
                if (now >= end)
                    return;
                var next = Running.Select(t => t.due).Append(end).Min();
                Thread.Sleep(next > now ? next - now : TimeSpan.Zero);
            }
        }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationService
    {
        readonly PhoneApplicationFrame frame;

        internal NavigationService(PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool Navigate(Uri source) => frame.Navigate(source);
    }

    public class NavigationEventArgs : EventArgs { }

    public class NavigationFailedEventArgs : EventArgs { }
}

namespace System.Windows.Media
{
    public class ImageSource { }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        public Uri UriSource { get; set; }
    }
}
