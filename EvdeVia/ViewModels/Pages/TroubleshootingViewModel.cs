using CommunityToolkit.Mvvm.ComponentModel;

namespace EvdeVia.ViewModels.Pages;

/// <summary>
/// Page view model with no state of its own.
/// </summary>
public class TroubleshootingViewModel : ObservableObject
{
}
