/*
 * Code-behind for the zero trust secure access page, which keeps its injected view model for
 * INavigableView.
 */
using System.Windows.Controls;
using EvdeVia.ViewModels.Pages;
using Wpf.Ui.Abstractions.Controls;

namespace EvdeVia.Views.Pages;

/// <summary>
/// Logic only; layout lives in ZeroTrustSecureAccessPage.xaml.
/// </summary>
public partial class ZeroTrustSecureAccessPage : Page, INavigableView<ZeroTrustSecureAccessViewModel>
{
    public ZeroTrustSecureAccessViewModel ViewModel { get; }

    public ZeroTrustSecureAccessPage(ZeroTrustSecureAccessViewModel viewModel)
    {
        ViewModel = viewModel;
        // The page binds to itself before InitializeComponent, so XAML bindings resolve through
        // the ViewModel property.
        DataContext = this;
        InitializeComponent();
    }
}
