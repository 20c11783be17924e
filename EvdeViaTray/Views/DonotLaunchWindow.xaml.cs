/*
 * Shows a window that closes itself five seconds after it is activated and repositions itself on
 * each activation.
 */
using System.Windows;

namespace EvdeViaTray.Views
{
    public partial class DonotLaunchWindow : Window
    {
        private System.Windows.Threading.DispatcherTimer timer;
        public DonotLaunchWindow()
        {
            InitializeComponent();

            // Set to automatically close after 5 seconds
            timer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(5)
            };
            timer.Tick += (s, e) => this.Close();
            // Stopping the timer on Closed keeps Tick from firing again after the window has
            // closed.
            Closed += (s, e) => timer.Stop();
        }

        protected override void OnActivated(EventArgs e)
        {
            Utility.WindowManipulation.AdjustNotificationPosition(this);
            base.OnActivated(e);
            timer.Start();
        }
    }
}
