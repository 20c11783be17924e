// Stand-in for the WPF-UI package (not served by the registry here): the controls the programs
// use, on plain WPF.
using System.Windows;

namespace Wpf.Ui.Controls
{
    public class FluentWindow : Window
    {
    }

    public class Button : System.Windows.Controls.Button
    {
    }

    public class DataGrid : System.Windows.Controls.DataGrid
    {
    }

    public class TextBlock : System.Windows.Controls.TextBlock
    {
    }

    public class MenuItem : System.Windows.Controls.MenuItem
    {
    }

    /// <summary>Shows the window's title; WPF draws the rest of the frame.</summary>
    public class TitleBar : System.Windows.Controls.ContentControl
    {
        public TitleBar()
        {
            Loaded += (_, _) => Content ??= Window.GetWindow(this)?.Title;
        }
    }

    /// <summary>WPF's PasswordBox is sealed, so this one wraps it.</summary>
    public class PasswordBox : System.Windows.Controls.UserControl
    {
        private readonly System.Windows.Controls.PasswordBox _box = new();

        public PasswordBox()
        {
            Content = _box;
            Focusable = true;
            GotFocus += (_, e) => { if (e.OriginalSource == this) _box.Focus(); };
        }

        public string Password => _box.Password;
    }

    public class ImageIcon : System.Windows.Controls.Image
    {
    }

    public class NavigationViewItem : System.Windows.Controls.ContentControl
    {
        public object? Icon { get; set; }

        public Type? TargetPageType { get; set; }
    }
}
