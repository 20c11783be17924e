// Stand-in for the Microsoft.Xaml.Behaviors.Wpf package (not served by the registry here).
using System.Windows;
using System.Windows.Media.Animation;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// A Freezable, so that bindings on the behavior take the DataContext of the element that
    /// holds it. AssociatedObject is the element it is attached to, null before that.
    /// </summary>
    public abstract class Behavior<T> : Animatable where T : DependencyObject
    {
        protected T? AssociatedObject { get; private set; }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType())!;
    }
}
