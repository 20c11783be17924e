using System.Windows;

namespace EvdeVia.Ui.Extensions
{
    internal static class UiElementExtensions
    {
        /// <summary>
        /// Whether the screen point packed in a mouse message's lParam lies inside the element.
        /// </summary>
        public static bool IsMouseOverElement(this UIElement element, nint lParam)
        {
            if (!element.IsVisible || PresentationSource.FromVisual(element) == null)
            {
                return false;
            }
            // The low and high words are signed: on a monitor left of or above the primary one
            // they are negative.
            var screenPoint = new Point((short)(lParam & 0xFFFF), (short)((lParam >> 16) & 0xFFFF));
            var point = element.PointFromScreen(screenPoint);
            return point.X >= 0 && point.Y >= 0 && point.X < element.RenderSize.Width && point.Y < element.RenderSize.Height;
        }
    }
}
