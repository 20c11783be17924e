/*
 * Starting page of the update flow, showing component information and agent status from its view
 * model. When the page loads, it clears the frame's back history, resets the component info, and
 * starts both pollers. Unloading stops both pollers. The Update button creates a ComponentUpdating
 * page with a new request Guid and navigates the shared frame to it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Abstractions.Controls;
using Wpf.Ui.Controls;
using EvdeVia.ViewModels.Pages;


namespace EvdeVia.Views.Pages
{
    public partial class ComponentUpdateOptInPage : Page, INavigableView<ComponentUpdateOptInViewModel>
    {

        public ComponentUpdateOptInViewModel ViewModel { get; }

        #region Private Properties
        private ComponentUpdateFrame Frame { get; }
        #endregion Private Properties


        #region Constructors
        public ComponentUpdateOptInPage(ComponentUpdateOptInViewModel viewModel, ComponentUpdateFrame frame)
        {
            ViewModel = viewModel;
            Frame = frame;
            // Gives the view model this page's UI-thread Dispatcher.
            ViewModel.UiDispatcher = this.Dispatcher;
            // Bindings resolve against the page itself, so view-model members are reached through
            // the ViewModel property path.
            DataContext = this;

            InitializeComponent();
        }
        #endregion Constructors


        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on every load, including a return from the result or updating pages, so older
            // pages drop out of the journal.
            Frame?.ClearFrameHistory();
            // Clears previous info before polling fills it again.
            ViewModel.ClearComponentUpdateInfo();
            ViewModel.ComponentInfoReceiver.StartPolling();
            ViewModel.AgentStatusReceiver.StartPolling();

        }

        public void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.ComponentInfoReceiver.StopPolling();
            ViewModel.AgentStatusReceiver.StopPolling();
        }

        private void DataGridComponents_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every selection is removed at once, so grid rows never stay selected.
            dataGridComponents.SelectedItems.Clear();
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            // Each click makes a new Guid, so each update attempt gets its own request id.
            ComponentUpdating view = new(new(Guid.NewGuid()), Frame);
            Frame.Navigate(view);
        }
    }
}
