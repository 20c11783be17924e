namespace EvdeVia.Services
{
    /// <summary>
    /// The manual scan's state, shared by the scanning page and the main window. Setting either
    /// flag raises ScanStatusChanged with both, on the setting thread.
    /// </summary>
    public class ScanStatusService
    {
        private bool _isScanning;
        private bool _isScanPaused;

        public Guid RequestId { get; set; }

        public bool IsScanning
        {
            get => _isScanning;
            set
            {
                _isScanning = value;
                ScanStatusChanged?.Invoke(this, new ScanStatusChangedEventArgs(_isScanning, _isScanPaused));
            }
        }

        public bool IsScanPaused
        {
            get => _isScanPaused;
            set
            {
                _isScanPaused = value;
                ScanStatusChanged?.Invoke(this, new ScanStatusChangedEventArgs(_isScanning, _isScanPaused));
            }
        }

        public event EventHandler<ScanStatusChangedEventArgs>? ScanStatusChanged;

        public class ScanStatusChangedEventArgs : EventArgs
        {
            public bool IsScanning { get; }

            public bool IsScanPaused { get; }

            public ScanStatusChangedEventArgs(bool isScanning, bool isScanPaused)
            {
                IsScanning = isScanning;
                IsScanPaused = isScanPaused;
            }
        }
    }
}
