/*
 * Empty observable view model; it adds nothing beyond inherited change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace EvdeVia.ViewModels.Pages;

public class ManualScanFrameViewModel : ObservableObject
{
}
