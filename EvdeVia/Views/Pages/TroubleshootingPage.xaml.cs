/*
 * Code-behind for the troubleshooting page, which holds the injected view model to satisfy
 * INavigableView.
 */
using System.Windows;
using System.Windows.Controls;
using EvdeVia.ViewModels.Pages;
using Wpf.Ui.Abstractions.Controls;

namespace EvdeVia.Views.Pages;

/// <summary>
/// Interaction logic for TroubleshootingPage.xaml
/// </summary>
public partial class TroubleshootingPage: Page, INavigableView<TroubleshootingViewModel>
{
    public TroubleshootingViewModel ViewModel { get; }

    public TroubleshootingPage(TroubleshootingViewModel viewModel)
    {
        ViewModel = viewModel;
        // DataContext is the page itself, so XAML bindings reach the view model through the
        // ViewModel property path.
        DataContext = this;
        InitializeComponent();
    }
}
