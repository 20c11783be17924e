/*
 * Lets the user choose either a full scan of local drives or a custom scan of chosen folders, then
 * opens a Scanning page in the hosting frame. Folders come from a multi-select folder dialog or
 * from a file drop, and both routes go through ProcessInputPaths. That method drops files, network
 * locations, missing directories and duplicates, and caps the list at
 * ManualScanViewModel.MaxPathNumber. ManualScanPaths on the view model is the shared state:
 * handlers add to it, delete buttons remove from it, hover handlers toggle each row's visibility,
 * and StartScan copies it and then clears it. Status polling runs only between Loaded and
 * Unloaded.
 */
using log4net;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Windows.Input;
using Utility.Views.Windows;
using EvdeVia.L10N;
using EvdeVia.ViewModels.Pages;
using EvdeVia.Views.Windows;

namespace EvdeVia.Views.Pages
{
    /// <summary>
	/// Interaction logic for ManualScanPage.xaml
	/// </summary>
    public partial class ManualScanPage
    {
        public ManualScanViewModel ViewModel
        {
            get;
        }

        // Allow ManualScanFrame to change displayed page.
        public ManualScanFrame? Frame { get; set; }

        /// <summary>
        /// The view model gets this page's Dispatcher before InitializeComponent runs. DataContext
        /// is the page itself, so XAML bindings reach the view model through the ViewModel
        /// property.
        /// </summary>
        public ManualScanPage(ManualScanViewModel viewModel)
        {
            ViewModel = viewModel;
            ViewModel.UiDispatcher = Dispatcher;
            DataContext = this;

            InitializeComponent();
        }

        // This can be wrapped and called as a delegate.
        public void StartScan(Guid requestId)
        {
            CollapseLeftMenu();

            ViewModel.ScanButtonEnabled = false;
            ScanningViewModel vm;

            // A full scan re-reads the drives from DriveInfo on every call. A custom scan copies
            // the path strings into a new list with ToList, so clearing ManualScanPaths below does
            // not empty the scan's targets.
            if (ViewModel.Mode == ManualScanMode.FullScan)
            { 
                vm = new ScanningViewModel(ManualScanMode.FullScan, GetAllDrivesToBeScanned(), requestId);
            } 
            else if (ViewModel.Mode == ManualScanMode.CustomScan)
            {
                vm = new ScanningViewModel(ManualScanMode.CustomScan, ViewModel.ManualScanPaths.Select((manualScanPathViewModel) => manualScanPathViewModel.Path).ToList(), requestId);
            } 
            else
            {
                _logger.Error($"Unexpected scan mode selection.");
                return;
            }

            // The Scanning page gets this page's Frame, so it can drive the same host frame.
            var next = new Scanning(vm)
            { 
                Frame = Frame 
            };

            // When Frame is null, nothing navigates, but the button is still re-enabled and the
            // path list is still cleared below.
            Frame?.manualScanFrame.Navigate(next);

            ViewModel.ScanButtonEnabled = true;
            // The list is emptied once the scan has its own copy, so the page starts with no paths
            // the next time it is shown.
            ViewModel.ManualScanPaths.Clear();
            UpdateUI();
            return;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Both receivers start polling on every load and stop in Page_Unloaded, so polling
            // runs only while the page is displayed.
            Frame?.ClearFrameHistory();
           ViewModel.StatusReceiver.StartPolling();
           ViewModel.StatusReceiverForFeature.StartPolling();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.StatusReceiver.StopPolling();
            ViewModel.StatusReceiverForFeature.StopPolling();
        }

        // Handles "Add" buttons, too.
        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CollapseLeftMenu();

            // Clicking switches to custom mode even when no more paths may be added; the folder
            // dialog opens only while AllowPathAddition is true.
            ViewModel.Mode = ManualScanMode.CustomScan;
            if (!ViewModel.AllowPathAddition)
            {
                return;
            }

            OpenFolderDialog folderDialog = new()
            {
                Multiselect = true
            };
            // ShowDialog returns bool?. GetValueOrDefault treats null like cancel, so only a
            // confirmed selection reaches ProcessInputPaths.
            if (!folderDialog.ShowDialog().GetValueOrDefault())
            {
                return;
            }

            ProcessInputPaths(folderDialog.FolderNames);

            UpdateUI();
        }

        private void ScanButton_Click(object sender, RoutedEventArgs e)
        {
            StartScan(Guid.NewGuid());
        }

        // This is for when the user is doing the drag and drop into the screen.
        protected override void OnDrop(DragEventArgs e)
        {
            CollapseLeftMenu();

            // A drop while no more paths are allowed shows the too-many-paths dialog. It then
            // returns without calling base.OnDrop or marking the event handled.
            if (!ViewModel.AllowPathAddition)
            {
                ShowErrorDialog(L10N.Resources.ManualScanUnableToScan, L10N.Resources.ManualScanUnableToScanTooManyPaths);
                return;
            }

            base.OnDrop(e);

            // Only FileDrop data is used, and the mode changes only when the payload is a string
            // array. Other formats still fall through to UpdateUI and are marked handled.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                if (e.Data.GetData(DataFormats.FileDrop) is string[] items)
                {
                    ViewModel.Mode = ManualScanMode.CustomScan;
                    ProcessInputPaths(items);
                }
            }

            UpdateUI();
            e.Handled = true;
        }

        private void ScanTypeRadioButton_Clicked(object sender, RoutedEventArgs e)
        {
            CollapseLeftMenu();

            UpdateUI();
        }

        private void DeletePath_Click(object sender, RoutedEventArgs e)
        {
            CollapseLeftMenu();

            // The delete button's DataContext is its row's ManualScanPathViewModel. Any other
            // sender or context is ignored.
            if (sender is not System.Windows.Controls.Button btn || btn.DataContext is not ManualScanPathViewModel pathViewModel)
            {
                return;
            }

            // Remove returns false when the item is no longer in the collection, and that case is
            // only logged.
            if (!ViewModel.ManualScanPaths.Remove(pathViewModel))
            {
                _logger.Warn($"Failed to remove " + pathViewModel.Path +  " from path list");
            }

            UpdateUI();
        }

        private void DataGrid_ManualScanPage_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Clear the selected rows when clicking on anything (i.e. deselect)
            dataGridTargetPaths.SelectedItems.Clear();
        }

        // UI Events for Target Path DataGrid
        #region UI Events for Target Path DataGrid
        private void DataGridRow_TargetPaths_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is not System.Windows.Controls.DataGridRow gridRow) return;

            // IndexFromContainer returns -1 for a row that is not a generated container.
            int index = this.dataGridTargetPaths.ItemContainerGenerator.IndexFromContainer(gridRow);

            // Avoid the Index Out of Bounds exceptions
            if (this.ViewModel.ManualScanPaths.Count <= index || index == -1) return;

            // Display the "Delete" button for the row entered.
            this.ViewModel.ManualScanPaths[index].Visibility = System.Windows.Visibility.Visible;

        }

        private void DataGridRow_TargetPaths_MouseLeave(object sender, MouseEventArgs e)
        {
            // Uses the same lookup and bounds check as MouseEnter; the row index is applied to
            // ManualScanPaths by position.
            if (sender is not System.Windows.Controls.DataGridRow gridRow) return;

            int index = this.dataGridTargetPaths.ItemContainerGenerator.IndexFromContainer(gridRow);

            // Avoid the Index Out of Bounds exceptions
            if (this.ViewModel.ManualScanPaths.Count <= index || index == -1) return;

            // Hide the "Delete" button for the row left.
            this.ViewModel.ManualScanPaths[index].Visibility = System.Windows.Visibility.Collapsed;
        }
        #endregion


        /// <summary>
        /// Closes the navigation pane only when the page is hosted in a MainWindow; in any other
        /// window, or with no window, it does nothing.
        /// </summary>
        private void CollapseLeftMenu()
        {
            if (System.Windows.Window.GetWindow(this) is MainWindow main)
            {
                main.RootNavigation.IsPaneOpen = false;
            }
        }

        /// <summary>
        /// Returns root names such as "C:\" for the drives that IsScanTargetDrive keeps. If
        /// enumeration throws, the error is logged and whatever was collected before the exception
        /// is returned.
        /// </summary>
        private List<string> GetAllDrivesToBeScanned()
        {
            var retList = new List<string>();

            try
            {
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    if (IsScanTargetDrive(drive.DriveType))
                    {
                        retList.Add(drive.Name);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error("System.IO.DriveInfo.GetDrives() Failed: " + e.Message);
            }

            return retList;
        }

        private bool IsScanTargetDrive(DriveType type)
        {
            // Fixed, removable, CD-ROM and RAM drives pass; unknown, no-root-directory and network
            // drives are excluded.
            return type != DriveType.Unknown && type != DriveType.NoRootDirectory && type != DriveType.Network;
        }

        /// <summary>
        /// The two flags build up across the loop through ref parameters. Example: one slot is left
        /// and a drop holds a file, a UNC folder and two new folders. The file and the UNC folder
        /// set hasIgnored, the first folder is added, and the second sets tooManyPaths, which stops
        /// the loop. The ignored-items dialog then shows, followed by the too-many-paths dialog.
        /// </summary>
        private void ProcessInputPaths(string[] paths)
        {
            bool hasIgnored = false;
            bool tooManyPaths = false;

            foreach (var path in paths)
            {
                AddScanTarget(ViewModel.ManualScanPaths, path, ref tooManyPaths, ref hasIgnored);

                // If we have problems with too many paths, give up quickly.
                if (tooManyPaths)
                {
                    break;
                }
            }

            // ShowErrorDialog is modal, so the too-many-paths dialog below appears only after this
            // one is closed.
            if (hasIgnored)
            {
                ShowErrorDialog(
                    L10N.Resources.ManualScanAddFilesErrorMessage,
                    L10N.Resources.ManualScanAddFilesErrorMessageDetail,
                    true);
            }

            // This must override any other error dialog, to ignore the
            // drop completely.
            if (tooManyPaths)
            {
                ShowErrorDialog(L10N.Resources.ManualScanUnableToScan, L10N.Resources.ManualScanUnableToScanTooManyPaths);
            }
        }

        /// <summary>
        /// Checks run in this order. Files and network paths set hasIgnored. Missing paths are only
        /// logged. Duplicates are skipped silently and never count toward the limit. A new folder
        /// is added only while Count is below MaxPathNumber. Paths added before the limit was
        /// reached stay in the list.
        /// </summary>
        private void AddScanTarget(ObservableCollection<ManualScanPathViewModel> scanTargets, string path, ref bool tooManyPaths, ref bool hasIgnored)
        {
            if (File.Exists(path) || this.IsOnNetwork(path))
            {
                hasIgnored = true;
                return;
            }

            if (!Directory.Exists(path))
            {
                _logger.Warn(path + " doesn't exist. Just ignore.");
                return;
            }

            // The comparison is exact string equality, so "C:\Data" and "c:\data\" count as
            // different entries.
            var exists = scanTargets.Any(manualScanPath => manualScanPath.Path == path);

            if (!exists)
            {
                if (scanTargets.Count() < ManualScanViewModel.MaxPathNumber)
                {
                    scanTargets.Add(new ManualScanPathViewModel(path));
                }
                else
                {
                    tooManyPaths = true;
                }
            }
        }

        /// <summary>
        /// The two extra fields are filled only when additionalSection is true and are empty
        /// strings otherwise. Owner is the application's main window, and ShowDialog blocks until
        /// the dialog is closed.
        /// </summary>
        private void ShowErrorDialog(string errMessage, string errDetail, bool additionalSection = false)
        {
            var errorDialog = new SimpleErrorDialog
            {
                Owner = System.Windows.Application.Current.MainWindow,
                ErrorMessage = errMessage,
                ErrorMessageDetail = errDetail,
                CloseButtonText = L10N.Resources.Close,
                ShowAdditionalField = additionalSection,
                AdditionalField1 = (additionalSection) ? L10N.Resources.ManualScanAddFilesErrorMessageDetailFiles : "",
                AdditionalField2 = (additionalSection) ? L10N.Resources.ManualScanAddFilesErrorMessageDetailNetworkfolders : ""
            };
            errorDialog.ShowDialog();
        }

        // Wrap viewModel method to avoid a direct reference.
        private void UpdateUI()
        {
            ViewModel.UpdateUI();
        }

        /// <summary>
        /// A UNC path such as \\server\share gives a URI with IsUnc true. A local path is instead
        /// checked through the DriveType of its root, which catches mapped network drives. Any
        /// exception, for example a relative path that Uri cannot parse, returns false, so the path
        /// is treated as local.
        /// </summary>
        private bool IsOnNetwork(string path) {
            try
            {
                var uri = new Uri(path); 
                if (uri.IsUnc)
                {
                    _logger.Warn($"{uri} is on network (UNC). Ignore.");
                    return true;
                }
                var pathRoot = Path.GetPathRoot(uri.LocalPath);
                if (pathRoot == null) {
                    _logger.Warn($"Failed to GetPathRoot: {uri}");
                    return false;
                }
                var info = new DriveInfo(pathRoot);
                if (info.DriveType == DriveType.Network) {
                    _logger.Warn(uri.LocalPath + " is on network (Mapped Network Drive). Ignore.");
                    return true;
                }
                _logger.Debug("Not on network: manual scan target");
            }
            catch (Exception e)
            {
                _logger.Warn("An Exception occured: " + e.Message);
                return false;
            }
            return false;
        }

        /// <summary>
        /// The logger is named after the declaring type, which reflection finds during static
        /// initialisation.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);
    }
}
