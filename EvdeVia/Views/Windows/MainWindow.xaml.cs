using System.ComponentModel;
using System.Reflection;
using log4net;
using EvdeVia.ViewModels.Windows;

namespace EvdeVia.Views.Windows
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public MainWindowViewModel ViewModel { get; }

        /// <summary>
        /// The request that the close button started; the window closes when it has ended.
        /// </summary>
        private Task _closeRequest = Task.CompletedTask;

        public MainWindow(MainWindowViewModel viewModel, IServiceProvider serviceProvider)
        {
            ViewModel = viewModel;
            DataContext = this;

            InitializeComponent();

            // Pages come from the app's container, so the single instances stay single.
            RootNavigation.PageProvider = serviceProvider.GetService;
        }

        public bool Navigate(Type pageType)
        {
            _logger.Debug($"Navigate: {pageType.Name}");
            return RootNavigation.Navigate(pageType);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The mode's first menu entry is the start page.
            if (ViewModel.MenuItems.FirstOrDefault() is Wpf.Ui.Controls.NavigationViewItem { TargetPageType: { } pageType })
            {
                Navigate(pageType);
            }
        }

        private void CustomTitleBar_CloseClicked(object sender, RoutedEventArgs e)
        {
            _closeRequest = ViewModel.OnCloseBtnClicked();
        }

        protected override async void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Closing ends the program and its dispatcher, which would drop the request halfway;
            // the window closes once it has been answered or has timed out.
            if (!_closeRequest.IsCompleted)
            {
                e.Cancel = true;
                await _closeRequest;
                Close();
            }
        }
    }
}
