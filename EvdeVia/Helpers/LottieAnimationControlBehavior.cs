/*
 * Attaches to a LottieSharp animation view and starts or stops its animation whenever the bindable
 * Trigger flag changes, letting a bound bool drive playback.
 */
using LottieSharp.WPF;
using Microsoft.Xaml.Behaviors;
using System.Windows;

namespace EvdeVia.Helpers
{
    public class LottieAnimationControlBehavior : Behavior<LottieAnimationView>
    {
        /// <summary>
        /// Trigger defaults to true. WPF calls OnTriggerChanged only when the value actually
        /// changes, so a binding that keeps it true never calls PlayAnimation from here.
        /// </summary>
        public static readonly DependencyProperty TriggerProperty = DependencyProperty.Register(
            nameof(Trigger),
            typeof(bool),
            typeof(LottieAnimationControlBehavior),
            new PropertyMetadata(true, OnTriggerChanged)
        );
        public bool Trigger
        {
            get => (bool)GetValue(TriggerProperty);
            set => SetValue(TriggerProperty, value);
        }
        private static void OnTriggerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = (LottieAnimationControlBehavior)d;
            var lottieView = behavior.AssociatedObject;

            // AssociatedObject is null while the behavior is not attached, and changes arriving
            // then are dropped rather than replayed.
            if (lottieView == null) return;
            if ((bool)e.NewValue)
            {
                lottieView.PlayAnimation();
            }
            else
            {
                lottieView.StopAnimation();
            }
        }
    }
}
