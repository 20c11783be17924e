/*
 * Final page of an update run, showing the result passed into its view model. Retry starts a fresh
 * ComponentUpdating page with a new request Guid. Close goes back to a new opt-in page, whose load
 * clears the frame history.
 */
using System.Windows;
using System.Windows.Controls;
using EvdeVia.ViewModels.Pages;


namespace EvdeVia.Views.Pages
{
    public partial class ComponentUpdateResult : Page
    {
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public ComponentUpdateResultViewModel ViewModel { get; }

        #region Private Properties
        private ComponentUpdateFrame Frame { get; }
        #endregion Private Properties


        #region Constructors
        public ComponentUpdateResult(ComponentUpdateResultViewModel viewModel, ComponentUpdateFrame frame)
        {
            ViewModel = viewModel;
            Frame = frame;
            this.DataContext = this;

            InitializeComponent();
        }
        #endregion Constructors

        private void btnRetry_Click(object sender, RoutedEventArgs e)
        {
            // A new Guid, so a retry counts as a separate request from the failed one.
            ComponentUpdating view = new(new ComponentUpdatingViewModel(System.Guid.NewGuid()), Frame);
            Frame.Navigate(view);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // A new opt-in page and view model are built rather than an earlier one being reused.
            ComponentUpdateOptInPage view = new(new(), Frame);
            Frame.Navigate(view);
        }
    }
}
