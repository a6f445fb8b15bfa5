// Stand-in for the phone platform: the Silverlight controls that the app and its XAML use.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class UserControl : Control
    {
        public UIElement Content { get; set; }
    }

    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        internal virtual void OnClick() => Click?.Invoke(this, new RoutedEventArgs());
    }

    public class Button : ButtonBase { }

    public class RadioButton : ButtonBase
    {
        /// <summary>
        /// Every radio button ever made stays in this list. Groups therefore span pages, and all
        /// buttons with no GroupName form one group, whereas Silverlight groups those only with
        /// others in the same parent.
        /// </summary>
        static readonly List<RadioButton> all = new List<RadioButton>();
        bool? isChecked = false;

        public RadioButton()
        {
            all.Add(this);
        }

        public string GroupName { get; set; }
        public event RoutedEventHandler Checked;

        // Checking one unchecks the others of its group.
        public bool? IsChecked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                if (value != true)
                    return;
                foreach (var other in all.Where(r => r != this && r.GroupName == GroupName))
                    other.IsChecked = false;
                Checked?.Invoke(this, new RoutedEventArgs());
            }
        }

        internal override void OnClick()
        {
            IsChecked = true;
            base.OnClick();
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class Grid : Panel { }

    public class StackPanel : Panel { }

    public class ItemsControl : Control
    {
        IEnumerable itemsSource;

        // One row a item, built from ItemTemplate.
        internal List<UIElement> Rows = new List<UIElement>();

        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();
        public DataTemplate ItemTemplate { get; set; }

        public IEnumerable ItemsSource
        {
            get => itemsSource;
            set
            {
                itemsSource = value;
                Items.Clear();
                foreach (var item in value ?? Array.Empty<object>())
                    Items.Add(item);
                // Rows are built once from a copy of the items. Later changes to an observable
                // source never show, as they would in Silverlight.
                Rows = Items.Select(item => ItemTemplate.Build(item)).ToList();
            }
        }
    }

    public class Selector : ItemsControl
    {
        int selectedIndex = -1;

        public Selector()
        {
            Items.CollectionChanged += (sender, e) => SelectedIndex = Math.Min(SelectedIndex, Items.Count - 1);
        }

        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                if (value == selectedIndex)
                    return;
                selectedIndex = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
            }
        }

        public object SelectedItem
        {
            get => selectedIndex < 0 ? null : Items[selectedIndex];
            set => SelectedIndex = Items.IndexOf(value);
        }
    }

    public class ListBox : Selector { }

    public class SelectionChangedEventArgs : RoutedEventArgs { }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
}
