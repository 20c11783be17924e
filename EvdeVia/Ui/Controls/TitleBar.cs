/*
 * Draws the window's title bar and takes the PART_ buttons from its template. While the control is
 * loaded it hooks the window's message loop and offers each message to those buttons in turn; the
 * first button that handles a message supplies the return value. OnApplyTemplate collects the
 * buttons again whenever the template is applied. A click sets the window's state by button type,
 * or raises CloseClicked and then closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using EvdeVia.Ui.Interop;

namespace EvdeVia.Ui.Controls
{
    /// <summary>
    /// The window's title bar. Its template holds the PART_ buttons; their clicks minimize,
    /// maximize, restore or close the window, and the window's messages are passed to them.
    /// </summary>
    public class TitleBar : Control
    {
        /// <summary>
        /// The order here is the order in which the hook offers messages to the buttons, so an
        /// earlier button wins a message that two buttons would both handle. A missing part, or a
        /// part that is not a TitleBarButton, is skipped.
        /// </summary>
        private static readonly string[] ButtonPartNames = { "PART_HelpButton", "PART_MinimizeButton", "PART_MaximizeButton", "PART_RestoreButton", "PART_CloseButton" };

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(TitleBar), new PropertyMetadata(null));

        public static readonly RoutedEvent CloseClickedEvent = EventManager.RegisterRoutedEvent(
            nameof(CloseClicked), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TitleBar));

        private readonly List<TitleBarButton> _buttons = new();
        private HwndSource? _hwndSource;

        public string? Title
        {
            get => (string?)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>
        /// Raised when the close button is clicked, before the window closes.
        /// </summary>
        public event RoutedEventHandler CloseClicked
        {
            add => AddHandler(CloseClickedEvent, value);
            remove => RemoveHandler(CloseClickedEvent, value);
        }

        public TitleBar()
        {
            Loaded += (_, _) =>
            {
                var window = Window.GetWindow(this);
                // Loaded can fire more than once, so the existing-source check keeps the hook from
                // being added twice; a null window means there is nothing to hook.
                if (window == null || _hwndSource != null) return;
                _hwndSource = HwndSource.FromHwnd(new WindowInteropHelper(window).Handle);
                // FromHwnd can return null, and then no hook is added.
                _hwndSource?.AddHook(HwndSourceHook);
            };
            Unloaded += (_, _) =>
            {
                // Clearing the source lets a later Loaded add the hook again.
                _hwndSource?.RemoveHook(HwndSourceHook);
                _hwndSource = null;
            };
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template can be applied more than once, so handlers are removed from the old
            // buttons first; otherwise a replaced button would keep reacting to clicks.
            foreach (var button in _buttons)
            {
                button.Click -= OnButtonClick;
            }
            _buttons.Clear();
            foreach (var name in ButtonPartNames)
            {
                if (GetTemplateChild(name) is TitleBarButton button)
                {
                    button.Click += OnButtonClick;
                    _buttons.Add(button);
                }
            }
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            if (window == null) return;

            // Unknown and Help types match no case, so their clicks do nothing here.
            switch (((TitleBarButton)sender).ButtonType)
            {
                case TitleBarButtonType.Minimize:
                    window.WindowState = WindowState.Minimized;
                    break;
                case TitleBarButtonType.Maximize:
                    window.WindowState = WindowState.Maximized;
                    break;
                case TitleBarButtonType.Restore:
                    window.WindowState = WindowState.Normal;
                    break;
                case TitleBarButtonType.Close:
                    // Raised while the window is still open, bubbling up from the title bar. The
                    // close follows whatever the handlers do, so they cannot cancel it.
                    RaiseEvent(new RoutedEventArgs(CloseClickedEvent, this));
                    window.Close();
                    break;
            }
        }

        /// <summary>
        /// Leaves handled false and returns zero when no button claims the message, so the window's
        /// default processing still runs.
        /// </summary>
        private IntPtr HwndSourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            foreach (var button in _buttons)
            {
                if (button.ReactToHwndHook((User32.WM)msg, lParam, out var returnIntPtr))
                {
                    handled = true;
                    return returnIntPtr;
                }
            }
            return IntPtr.Zero;
        }
    }
}
