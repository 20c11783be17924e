/*
 * An attached "Visibility" property whose changes are broadcast through one static event. Setting
 * a new value on a UIElement raises VisibilityChanged with that element as sender, so every
 * subscriber hears changes from all elements.
 */
using System;
using System.Windows;

namespace EvdeVia.Views.Pages
{
    public class VisibilityChangeNotifier : DependencyObject
    {
        /// <summary>
        /// The default is Visible, so setting Visible on an element that never had a value raises
        /// no change.
        /// </summary>
        public static readonly DependencyProperty VisibilityProperty =
            DependencyProperty.RegisterAttached("Visibility", typeof(Visibility), typeof(VisibilityChangeNotifier),
                new PropertyMetadata(Visibility.Visible, OnVisibilityChanged));

        public static Visibility GetVisibility(DependencyObject obj)
        {
            return (Visibility)obj.GetValue(VisibilityProperty);
        }

        public static void SetVisibility(DependencyObject obj, Visibility value)
        {
            obj.SetValue(VisibilityProperty, value);
        }

        private static void OnVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Changes on objects that are not UIElements raise nothing.
            if (d is UIElement element)
            {
                VisibilityChanged?.Invoke(element, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Because the event is static, it keeps subscribers referenced until they unsubscribe.
        /// </summary>
        public static event EventHandler VisibilityChanged;
    }

}
