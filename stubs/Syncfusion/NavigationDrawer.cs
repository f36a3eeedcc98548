// Stand-in for Syncfusion's SfNavigationDrawer (a paid WPF library, not served here): a pane of
// items beside the content view, built on WPF's own panels and buttons.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace Syncfusion.UI.Xaml.NavigationDrawer
{
    public enum DisplayMode { Default, Compact, Expanded }

    public class NavigationItemEventArgs : EventArgs
    {
        public NavigationItem Item { get; init; }
    }

    public class NavigationItemClickedEventArgs : NavigationItemEventArgs
    {
    }

    public class NavigationItem : Button
    {
        public object Header { get => Content; set => Content = value; }
    }

    [ContentProperty(nameof(Items))]
    public class SfNavigationDrawer : DockPanel
    {
        private readonly StackPanel itemsPanel = new();
        private readonly ToggleButton toggle = new() { Content = "☰" };
        private UIElement contentView;

        public SfNavigationDrawer()
        {
            var pane = new StackPanel();
            pane.Children.Add(toggle);
            pane.Children.Add(itemsPanel);
            SetDock(pane, Dock.Left);
            Children.Add(pane);
            toggle.Click += (s, e) =>
            {
                itemsPanel.Visibility = toggle.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
                (toggle.IsChecked == true ? Opened : Closed)?.Invoke(this, EventArgs.Empty);
            };
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) =>
            {
                if (e.OriginalSource is NavigationItem item)
                    ItemClicked?.Invoke(this, new NavigationItemClickedEventArgs { Item = item });
            }));
            DisplayMode = DisplayMode.Default;
        }

        public event EventHandler<NavigationItemClickedEventArgs> ItemClicked;
        public event EventHandler Opened;
        public event EventHandler Closed;

        public UIElementCollection Items => itemsPanel.Children;

        /// <summary>Fills the rest of the drawer, as its last child.</summary>
        public UIElement ContentView
        {
            get => contentView;
            set
            {
                if (contentView != null)
                    Children.Remove(contentView);
                contentView = value;
                Children.Add(value);
            }
        }

        /// <summary>Expanded shows the items at start; the toggle opens and closes them in every mode.</summary>
        public DisplayMode DisplayMode
        {
            get => toggle.IsChecked == true ? DisplayMode.Expanded : DisplayMode.Default;
            // This stub treats Compact as Default and hides the items, whereas
            // SfNavigationDrawer's compact mode keeps a narrow strip of item icons in view. This
            // stub also always docks the pane beside the content rather than over it.
            set
            {
                toggle.IsChecked = value == DisplayMode.Expanded;
                itemsPanel.Visibility = value == DisplayMode.Expanded ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
