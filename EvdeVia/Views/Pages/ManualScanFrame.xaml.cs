/*
 * Hosts ManualScanPage in an inner frame. The constructor resolves the page from the app's
 * services, gives the page a back-reference to this frame and navigates to it, or logs an error if
 * resolution fails. ClearFrameHistory lets callers empty the frame's back history.
 */
using System.Windows.Controls;
using System.Windows.Navigation;
using log4net;

namespace EvdeVia.Views.Pages
{
    /// <summary>
    /// Interaction logic for ManualScanFrame.xaml
    /// </summary>
    public partial class ManualScanFrame : Page
    {
        private static readonly ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public ViewModels.Pages.ManualScanFrameViewModel ViewModel { get; }

        public ManualScanFrame(ViewModels.Pages.ManualScanFrameViewModel viewModel)
        {
            ViewModel = viewModel;
            InitializeComponent();

            ManualScanPage? page = App.GetService<ManualScanPage>();
            if(page != null)
            {
                page.Frame = this;
                manualScanFrame.Navigate(page);
            }
            else
            {
                _logger.Error("Could not get instance of ManualScanPage.");
            }
        }

        public void ClearFrameHistory()
        {
            // Returns early when there is no history; otherwise it removes back entries one at a
            // time until RemoveBackEntry returns null.
            if (!manualScanFrame.CanGoBack && !manualScanFrame.CanGoForward)
                return;

            JournalEntry? entry = manualScanFrame.RemoveBackEntry();
            while (entry != null)
            {
                entry = manualScanFrame.RemoveBackEntry();
            }
        }
    }
}
