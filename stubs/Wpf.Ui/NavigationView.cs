// Stand-in for the WPF-UI package (not served by the registry here): its NavigationView, on plain
// WPF. A pane lists the NavigationViewItems of MenuItemsSource; choosing one, or Navigate(Type),
// builds the item's page through PageProvider and shows it in the content frame.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Wpf.Ui.Controls
{
    public class NavigationView : ContentControl
    {
        public static readonly DependencyProperty MenuItemsSourceProperty = DependencyProperty.Register(
            nameof(MenuItemsSource), typeof(IEnumerable), typeof(NavigationView),
            new PropertyMetadata(null, (d, e) => ((NavigationView)d)._menu.ItemsSource = (IEnumerable?)e.NewValue));

        public static readonly DependencyProperty IsPaneOpenProperty = DependencyProperty.Register(
            nameof(IsPaneOpen), typeof(bool), typeof(NavigationView),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private readonly ListBox _menu = new() { BorderThickness = new Thickness(0) };
        private readonly Frame _frame = new() { NavigationUIVisibility = System.Windows.Navigation.NavigationUIVisibility.Hidden };
        private bool _selecting;

        public IEnumerable? MenuItemsSource
        {
            get => (IEnumerable?)GetValue(MenuItemsSourceProperty);
            set => SetValue(MenuItemsSourceProperty, value);
        }

        /// <summary>
        /// A closed pane shows the items' icons only; the toggle above them opens it again.
        /// </summary>
        public bool IsPaneOpen
        {
            get => (bool)GetValue(IsPaneOpenProperty);
            set => SetValue(IsPaneOpenProperty, value);
        }

        /// <summary>
        /// Builds the page of a TargetPageType, e.g. the app's IServiceProvider.GetService.
        /// </summary>
        public Func<Type, object?>? PageProvider { get; set; }

        public NavigationView()
        {
            Resources.Add(typeof(NavigationViewItem), new Style(typeof(NavigationViewItem)) { Setters = { new Setter(TemplateProperty, CreateItemTemplate()) } });

            var toggle = new ToggleButton { Content = "\u2630", HorizontalAlignment = HorizontalAlignment.Left, Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(4) };
            toggle.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(IsPaneOpen)) { Source = this, Mode = BindingMode.TwoWay });
            _menu.SelectionChanged += OnMenuSelectionChanged;

            var pane = new DockPanel { LastChildFill = true };
            DockPanel.SetDock(toggle, Dock.Top);
            pane.Children.Add(toggle);
            pane.Children.Add(_menu);

            var root = new DockPanel();
            DockPanel.SetDock(pane, Dock.Left);
            root.Children.Add(pane);
            root.Children.Add(_frame);
            Content = root;

            // The menu is the only way back, so the frame's journal keeps no page alive.
            _frame.Navigated += (_, _) =>
            {
                while (_frame.RemoveBackEntry() != null)
                {
                }
            };
        }

        /// <summary>
        /// Shows the page of pageType and selects its menu item. False when no page could be built.
        /// </summary>
        public bool Navigate(Type pageType)
        {
            var page = PageProvider?.Invoke(pageType);
            if (page == null)
            {
                return false;
            }
            _frame.Navigate(page);

            _selecting = true;
            _menu.SelectedItem = _menu.Items.OfType<NavigationViewItem>().FirstOrDefault(item => item.TargetPageType == pageType);
            _selecting = false;
            return true;
        }

        private void OnMenuSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_selecting && _menu.SelectedItem is NavigationViewItem { TargetPageType: { } pageType })
            {
                Navigate(pageType);
            }
        }

        /// <summary>
        /// Icon, then the title; the title is hidden while the pane is closed.
        /// </summary>
        private static ControlTemplate CreateItemTemplate()
        {
            var icon = new FrameworkElementFactory(typeof(ContentPresenter));
            icon.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(NavigationViewItem.Icon)) { RelativeSource = RelativeSource.TemplatedParent });
            icon.SetValue(MarginProperty, new Thickness(4, 6, 8, 6));
            icon.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

            var title = new FrameworkElementFactory(typeof(ContentPresenter));
            title.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ContentProperty));
            title.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            title.SetBinding(VisibilityProperty, new Binding(nameof(IsPaneOpen))
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(NavigationView), 1),
                Converter = new BooleanToVisibilityConverter(),
            });

            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            panel.AppendChild(icon);
            panel.AppendChild(title);
            return new ControlTemplate(typeof(NavigationViewItem)) { VisualTree = panel };
        }
    }
}
