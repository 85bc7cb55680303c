// Stand-in for the Microsoft.Xaml.Behaviors.Wpf package (not served on this machine): only what
// AlneZa's PasswordBoxBehavior and a view that attaches it need. Own code, written from its callers.
using System.Collections.Specialized;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// A behaviour attached to one element. A Freezable, so that it inherits the element's
    /// DataContext and its bindings resolve.
    /// </summary>
    public abstract class Behavior : Freezable
    {
        public DependencyObject? AssociatedObject { get; private set; }

        public void Attach(DependencyObject associatedObject)
        {
            AssociatedObject = associatedObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType())!;
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        public new T AssociatedObject => (T)base.AssociatedObject!;
    }

    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        private DependencyObject? _owner;

        public BehaviorCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        internal void Attach(DependencyObject owner)
        {
            _owner = owner;
            foreach (var behavior in this) behavior.Attach(owner);
        }

        private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (_owner == null) return;
            foreach (Behavior behavior in e.OldItems ?? Array.Empty<Behavior>()) behavior.Detach();
            foreach (Behavior behavior in e.NewItems ?? Array.Empty<Behavior>()) behavior.Attach(_owner);
        }

        protected override Freezable CreateInstanceCore() => new BehaviorCollection();
    }

    public static class Interaction
    {
        // The attached name differs from "Behaviors" so that XAML goes through GetBehaviors, which
        // creates the collection on first use, as the real package does.
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction));

        public static BehaviorCollection GetBehaviors(DependencyObject element)
        {
            if (element.GetValue(BehaviorsProperty) is not BehaviorCollection behaviors)
            {
                behaviors = new BehaviorCollection();
                element.SetValue(BehaviorsProperty, behaviors);
                behaviors.Attach(element);
            }
            return behaviors;
        }
    }
}
