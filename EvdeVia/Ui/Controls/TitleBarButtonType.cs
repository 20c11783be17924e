using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace EvdeVia.Ui.Controls;

/// <summary>
/// Type of <see cref="TitleBarButton"/>.
/// </summary>
public enum TitleBarButtonType
{
    /// <summary>
    /// Zero is the default value of the enum, so an unset button type reads as Unknown rather than
    /// as a real button.
    /// </summary>
    Unknown = 0,

    /// <summary>
    /// Minimize window.
    /// </summary>
    Minimize = 1,

    /// <summary>
    /// Close window.
    /// </summary>
    Close = 2,

    /// <summary>
    /// Maximize window.
    /// </summary>
    Maximize = 3,

    /// <summary>
    /// Restore window.
    /// </summary>
    Restore = 4,

    /// <summary>
    /// Display Help.
    /// </summary>
    Help = 5,
}
