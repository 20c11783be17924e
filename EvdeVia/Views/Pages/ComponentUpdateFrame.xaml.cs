/*
 * Hosts the component-update flow inside one WPF Frame. The constructor shows the opt-in page
 * first. Every page in the flow receives this host and calls its Navigate to move to the next
 * page, which also records that page in CurrentPageOnFrame.
 */
using log4net;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using EvdeVia.ViewModels.Pages;

namespace EvdeVia.Views.Pages
{
    /// <summary>
    /// Interaction logic for ComponentUpdateFrame.xaml
    /// </summary>
    public partial class ComponentUpdateFrame : Page
    {
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public ComponentUpdateFrameViewModel ViewModel { get; }

        /// <summary>
        /// Set only by Navigate, before the Frame is asked to navigate, so it holds the most
        /// recently requested page.
        /// </summary>
        public object CurrentPageOnFrame { get; private set; }

        public ComponentUpdateFrame(ComponentUpdateFrameViewModel viewModel)
        {
            ViewModel = viewModel;
            InitializeComponent();

            // Add ComponentUpdateOptIn page to frame
            ComponentUpdateOptInPage optInPage = new(new(), this);
            Navigate(optInPage);
        }

        public void Navigate(object component)
        {
            CurrentPageOnFrame = component;
            componentUpdateFrame.Navigate(component);
        }

        /// <summary>
        /// Empties the Frame's back journal so that Back cannot return to earlier steps of the
        /// flow.
        /// </summary>
        public void ClearFrameHistory()
        {
            System.Windows.Navigation.JournalEntry entry;

            // Returns early when the journal has no entries in either direction.
            if (!componentUpdateFrame.CanGoBack && !componentUpdateFrame.CanGoForward)
            {
                return;
            }

            // RemoveBackEntry returns null once no back entries remain, which ends the loop.
            entry = componentUpdateFrame.RemoveBackEntry();
            while (entry != null)
            {
                entry = componentUpdateFrame.RemoveBackEntry();
            }
        }
    }
}
