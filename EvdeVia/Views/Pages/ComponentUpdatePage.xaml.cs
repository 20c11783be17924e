using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Abstractions.Controls;
using EvdeVia.ViewModels.Pages;


namespace EvdeVia.Views.Pages
{
    /// <summary>
    /// The "Agent and components" page of the menu outside CBMode: the component info without the
    /// update flow of ComponentUpdateFrame.
    /// </summary>
    public partial class ComponentUpdatePage : Page, INavigableView<ComponentUpdateViewModel>
    {
        public ComponentUpdateViewModel ViewModel { get; }

        #region Constructors
        /// <summary>
        /// The view model gets this page's dispatcher so its background updates can be marshalled
        /// onto the UI thread.
        /// </summary>
        public ComponentUpdatePage(ComponentUpdateViewModel viewModel)
        {
            ViewModel = viewModel;
            ViewModel.UiDispatcher = this.Dispatcher;
            DataContext = this;

            InitializeComponent();
        }
        #endregion Constructors

        /// <summary>
        /// Each visit starts from a clean state, then polling begins.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.ClearComponentUpdateInfo();
            ViewModel.ComponentInfoReceiver.StartPolling();
        }

        /// <summary>
        /// Polling runs only while this page is on screen; Loaded restarts it on every return.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.ComponentInfoReceiver.StopPolling();
        }
    }
}
