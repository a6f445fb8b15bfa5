// Stand-in for the phone itself: launches App as the phone does, then takes the user's taps as typed
// commands (see the README) and prints what the page shows.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using VoiceReminder;

namespace PhoneShell
{
    public class Shell
    {
        App app;

        public Shell()
        {
            foreach (var setting in new[] { "PHONE_MICROPHONE", "PHONE_SPEAKER" })
                if (Environment.GetEnvironmentVariable(setting) is string path && path != "")
                    Environment.SetEnvironmentVariable(setting, Path.GetFullPath(path));
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            PhoneState.Reset();
            Guard(() =>
            {
                app = new App();
                foreach (var service in Services)
                    service.StartService(new ApplicationServiceContext());
                var task = XElement.Load("WMAppManifest.xml").Descendants("DefaultTask").First();
                app.RootFrame.Navigate(new Uri("/" + task.Attribute("NavigationPage").Value, UriKind.Relative));
            });
        }

        public int ExitCode { get; private set; }
        public bool Closed { get; private set; }

        public PhoneApplicationPage Page => (PhoneApplicationPage)((ContentControl)app.RootVisual).Content;

        IEnumerable<IApplicationService> Services => app.ApplicationLifetimeObjects.OfType<IApplicationService>();

        public static int Main()
        {
            var shell = new Shell();
            while (!shell.Closed)
            {
                var line = Task.Run(Console.ReadLine);
                // On the phone the dispatcher ticks timers by itself. Here they tick only inside
                // DispatcherTimer.RunUntil, so while a line is awaited a "wait 0" runs every 20 ms
                // to fire those that have fallen due.
                while (!line.Wait(20) && shell.Run("wait 0")) { }
                if (shell.Closed)
                    break;
                if (line.Result == null)
                    shell.Close();
                else
                {
                    if (Console.IsInputRedirected)
                        Console.WriteLine("> " + line.Result);
                    shell.Run(line.Result);
                }
            }
            return shell.ExitCode;
        }

        // Runs one command; false once the app has closed.
        public bool Run(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            Action action;
            try
            {
                action = words.Length == 0 || Closed ? () => { } : Command(words);
            }
            catch (Exception e)
            {
                Console.WriteLine("Cannot " + line + ": " + e.Message);
                return !Closed;
            }
            Guard(action);
            return !Closed;
        }

        // End of input: Closing, and the app's services stopped.
        public void Close()
        {
            if (Closed)
                return;
            Guard(() =>
            {
                foreach (var service in Services)
                    service.StopService();
            });
            Closed = true;
        }

        Action Command(string[] words)
        {
            string name = words.Length > 1 || words[0] is "show" or "alarms" or "back" ? words.ElementAtOrDefault(1) : throw new ArgumentException("a name is missing");
            switch (words[0])
            {
                case "show":
                    return Show;
                case "alarms":
                    return Alarms;
                case "back":
                    return () =>
                    {
                        if (!app.RootFrame.GoBack())
                            Close();
                    };
                case "wait":
                    var until = DateTime.UtcNow + TimeSpan.FromSeconds(double.Parse(name, CultureInfo.InvariantCulture));
                    return () => DispatcherTimer.RunUntil(until);
                case "tap":
                    var target = Buttons(name).ElementAtOrDefault(words.Length > 2 ? int.Parse(words[2]) : 0)
                        ?? throw new ArgumentException("no button " + name + " shows");
                    return () =>
                    {
                        if (target is ApplicationBarIconButton icon)
                            icon.OnClick();
                        else if (((ButtonBase)target).IsEnabled)
                            ((ButtonBase)target).OnClick();
                    };
                case "pick":
                case "select":
                    var selector = Find<Selector>(name);
                    int index = int.Parse(words[2]);
                    return () => selector.SelectedIndex = index;
                case "set":
                    var picker = Find<DateTimePickerBase>(name);
                    DateTime? value = words.Length > 2 ? DateTime.Parse(string.Join(" ", words.Skip(2))) : null;
                    return () => picker.Value = value;
                default:
                    throw new ArgumentException("no such command");
            }
        }

        // An unhandled exception ends the app, as on the phone.
        void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                if (Application.Current.OnUnhandledException(e))
                    return;
                Console.WriteLine("Unhandled exception, the app ends: " + e);
                ExitCode = 1;
                Closed = true;
            }
        }

        T Find<T>(string name) where T : class =>
            Page.FindName(name) as T ?? throw new ArgumentException("no " + typeof(T).Name + " named " + name);

        // The shown buttons, radio buttons and app bar buttons with that x:Name or label.
        IEnumerable<object> Buttons(string name) =>
            All(Page).OfType<ButtonBase>().Where(b => b.Name == name || Label(b.Content) == name)
                .Concat<object>(Page.ApplicationBar?.Buttons.Where(b => b.Text == name) ?? Enumerable.Empty<object>());

        void Show()
        {
            Console.WriteLine("[" + Page.GetType().Name + "]");
            foreach (var line in Lines(Page.Content, 1))
                Console.WriteLine(line);
            foreach (var button in Page.ApplicationBar?.Buttons ?? new List<ApplicationBarIconButton>())
                Console.WriteLine("  [" + button.Text + "]");
        }

        void Alarms()
        {
            foreach (var alarm in ScheduledActionService.Actions.OfType<Alarm>())
                Console.WriteLine(alarm.Name + "  " + alarm.BeginTime + "  " + alarm.ExpirationTime + "  " + alarm.Sound);
        }

        static IEnumerable<string> Lines(object e, int depth)
        {
            if (!Shown(e))
                yield break;
            string text = e switch
            {
                TextBlock t => t.Text,
                RadioButton r => (r.IsChecked == true ? "(x) " : "( ) ") + Label(r.Content),
                ButtonBase b when Label(b.Content) != "" => "[" + Label(b.Content) + "]" + (b.IsEnabled ? "" : " (disabled)"),
                DatePicker p => p.Name + ": " + p.Value?.ToShortDateString(),
                TimePicker p => p.Name + ": " + p.Value?.ToShortTimeString(),
                ListPicker p => p.Name + ": " + p.SelectedItem,
                _ => null,
            };
            if (!string.IsNullOrEmpty(text))
                yield return new string(' ', 2 * depth) + text;
            if (e is ListBox list)
            {
                for (int i = 0; i < list.Rows.Count; i++)
                    yield return new string(' ', 2 * depth + 2) + (list.SelectedIndex == i ? "> " : "  ")
                        + string.Join("  ", Lines(list.Rows[i], 0).Select(l => l.Trim()));
                yield break;
            }
            // A button shows its label, and the buttons inside it.
            var kids = e is ButtonBase ? Kids(e).SelectMany(All).OfType<ButtonBase>() : Kids(e);
            foreach (var line in kids.SelectMany(k => Lines(k, depth + 1)))
                yield return line;
        }

        static bool Shown(object e) => e != null && (e as UIElement)?.Visibility != Visibility.Collapsed;

        static IEnumerable<object> Kids(object e) => e switch
        {
            Panel p => p.Children,
            ItemsControl i => i.Rows,
            ContentControl c => new[] { c.Content },
            UserControl u => new[] { u.Content },
            _ => Enumerable.Empty<object>(),
        };

        // e and what it holds that shows.
        static IEnumerable<object> All(object e) => Shown(e) ? Kids(e).SelectMany(All).Prepend(e) : Enumerable.Empty<object>();

        // The texts that show in a button's content, outside buttons within it.
        static string Label(object e) =>
            !Shown(e) || e is ButtonBase ? "" : e as string ?? (e as TextBlock)?.Text ?? string.Join(" ", Kids(e).Select(Label).Where(s => s != ""));
    }
}
