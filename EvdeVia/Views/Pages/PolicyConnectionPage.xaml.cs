/*
 * Backs a page bound to PolicyConnectionViewModel. The policy and feature status are cleared and
 * polling starts on every load; polling stops on unload, and Page_Unloaded is public so callers
 * outside the page can stop it as well.
 */
using log4net;
using Microsoft.Win32;
using Utility.Views.Windows;
using EvdeVia.L10N;
using EvdeVia.ViewModels.Pages;

namespace EvdeVia.Views.Pages
{
    /// <summary>
    /// Interaction logic for PolicyConnectionPage.xaml
    /// </summary>
    public partial class PolicyConnectionPage
    {
        public PolicyConnectionViewModel ViewModel
        {
            get;
        }

        public PolicyConnectionPage(PolicyConnectionViewModel viewModel)
        {
            ViewModel = viewModel;
            ViewModel.UiDispatcher = Dispatcher;
            DataContext = this;

            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The lists are cleared before StartPolling, so data from an earlier visit does not
            // remain on screen alongside the new status.
            ViewModel.ClearPolicy();
            ViewModel.ClearFeatureStatusList();
            ViewModel.StatusReceiver.StartPolling();
        }

        // to be called outside too
        public void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.StatusReceiver.StopPolling();
        }

        private void dataGridCapabilities_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Clear the selected rows when clicking on anything (i.e. deselect)
            dataGridCapabilities.SelectedItems.Clear();
        }
    }
}
