// Stand-in for the WPF-UI package (not served by the registry here): the theme and navigation
// types the programs name. No theme is switched: WPF's default look stays.
namespace Wpf.Ui
{
    public interface IThemeService
    {
    }

    public class ThemeService : IThemeService
    {
    }
}

namespace Wpf.Ui.Appearance
{
    public enum ApplicationTheme
    {
        Unknown,
        Dark,
        Light,
        HighContrast,
    }
}

namespace Wpf.Ui.Abstractions.Controls
{
    public interface INavigableView<out T>
    {
        T ViewModel { get; }
    }
}
