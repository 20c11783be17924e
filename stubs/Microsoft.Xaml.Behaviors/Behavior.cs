// Stand-in for the Microsoft.Xaml.Behaviors.Wpf package (not served by the registry here).
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// A Freezable, so that bindings on the behavior take the DataContext of the element that
    /// holds it.
    /// </summary>
    public abstract class Behavior : Animatable
    {
        internal abstract void Attach(DependencyObject associatedObject);
    }

    /// <summary>
    /// AssociatedObject is the element it is attached to, null before that.
    /// </summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T? AssociatedObject { get; private set; }

        internal override void Attach(DependencyObject associatedObject) => AssociatedObject = (T)associatedObject;

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType())!;
    }

    /// <summary>
    /// The behaviors of one element: each is attached to it when added.
    /// </summary>
    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        private readonly DependencyObject _associatedObject;

        internal BehaviorCollection(DependencyObject associatedObject)
        {
            _associatedObject = associatedObject;
            ((INotifyCollectionChanged)this).CollectionChanged += (_, e) =>
            {
                foreach (Behavior behavior in e.NewItems ?? Array.Empty<Behavior>())
                {
                    behavior.Attach(_associatedObject);
                }
            };
        }

        protected override Freezable CreateInstanceCore() => new BehaviorCollection(_associatedObject);
    }

    /// <summary>
    /// The attached property that XAML fills as &lt;b:Interaction.Behaviors&gt;.
    /// </summary>
    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            if (obj.GetValue(BehaviorsProperty) is not BehaviorCollection behaviors)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}
