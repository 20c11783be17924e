using System.Windows;
using System.Windows.Controls;
using EvdeVia.Ui.Interop;

namespace EvdeVia.Ui.Controls
{
    /// <summary>
    /// A button of the title bar. The title bar passes it the window's messages, so it can take a
    /// non-client hit test over itself; IsHovered then drives its hover look.
    /// </summary>
    public class TitleBarButton : Button
    {
        public static readonly DependencyProperty ButtonTypeProperty = DependencyProperty.Register(
            nameof(ButtonType), typeof(TitleBarButtonType), typeof(TitleBarButton), new PropertyMetadata(TitleBarButtonType.Unknown));

        public static readonly DependencyProperty IsHoveredProperty = DependencyProperty.Register(
            nameof(IsHovered), typeof(bool), typeof(TitleBarButton), new PropertyMetadata(false));

        public TitleBarButtonType ButtonType
        {
            get => (TitleBarButtonType)GetValue(ButtonTypeProperty);
            set => SetValue(ButtonTypeProperty, value);
        }

        public bool IsHovered
        {
            get => (bool)GetValue(IsHoveredProperty);
            private set => SetValue(IsHoveredProperty, value);
        }

        protected void Hover() => IsHovered = true;

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            IsHovered = false;
        }

        /// <summary>
        /// Returns true when the message is handled here; the plain button leaves every message to
        /// the window.
        /// </summary>
        internal virtual bool ReactToHwndHook(User32.WM msg, nint lParam, out nint returnIntPtr)
        {
            if (msg == User32.WM.NCMOUSELEAVE)
            {
                IsHovered = false;
            }
            returnIntPtr = 0;
            return false;
        }
    }
}
