/*
 * Backs a page bound to PolicyConnectionOptInViewModel. Each time the page loads, it clears the
 * policy and feature-status data before polling, and polling stops again on unload. Page_Unloaded
 * is public so code outside the page can stop polling too.
 */
using System.Windows.Controls;

namespace EvdeVia.Views.Pages
{
    /// <summary>
    /// Interaction logic for PolicyConnectionOptInPage.xaml
    /// </summary>
    public partial class PolicyConnectionOptInPage
    {
        public ViewModels.Pages.PolicyConnectionOptInViewModel ViewModel
        {
            get;
        }

        public PolicyConnectionOptInPage(ViewModels.Pages.PolicyConnectionOptInViewModel viewModel)
        {
            ViewModel = viewModel;
            ViewModel.UiDispatcher = Dispatcher;
            DataContext = this;

            InitializeComponent();
        }

        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Both lists are emptied before polling resumes, so values from an earlier visit don't
            // carry over into this one.
            ViewModel.ClearPolicy();
            ViewModel.ClearFeatureStatusList();
            ViewModel.StatusReceiver.StartPolling();
        }

        // to be called outside too
        public void Page_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            ViewModel.StatusReceiver.StopPolling();
        }

        private void dataGridCapabilities_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clear the selected rows when clicking on anything (i.e. deselect)
            dataGridCapabilities.SelectedItems.Clear();
        }
    }
}
