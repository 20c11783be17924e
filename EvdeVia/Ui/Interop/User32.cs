namespace EvdeVia.Ui.Interop
{
    /// <summary>
    /// The window messages the title bar handles.
    /// </summary>
    internal static class User32
    {
        public enum WM
        {
            NCHITTEST = 0x0084,
            NCMOUSELEAVE = 0x02A2,
        }
    }
}
