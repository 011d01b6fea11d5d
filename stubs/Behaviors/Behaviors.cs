// Stand-in for Microsoft.Xaml.Behaviors.Wpf, which NuGet doesn't serve here: a behavior attached to
// one element, and the attached collection of an element's behaviors. Only the members that the
// parts call are here.
using System;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// A behavior attached to one element of type T.
    /// </summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        /// <summary>
        /// The element this behavior is attached to, or null.
        /// </summary>
        protected T AssociatedObject => (T)AttachedObject;

        internal override Type AssociatedType => typeof(T);
    }

    /// <summary>
    /// What every behavior has, whatever its element's type.
    /// </summary>
    public abstract class Behavior : Freezable
    {
        internal DependencyObject AttachedObject { get; private set; }

        internal abstract Type AssociatedType { get; }

        internal void Attach(DependencyObject dependencyObject)
        {
            if (!AssociatedType.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException($"{GetType().Name} can't be attached to {dependencyObject.GetType().Name}.");
            }

            AttachedObject = dependencyObject;
            OnAttached();
        }

        internal void Detach()
        {
            OnDetaching();
            AttachedObject = null;
        }

        /// <summary>
        /// Called once the behavior is attached.
        /// </summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>
        /// Called before the behavior is detached.
        /// </summary>
        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    /// <summary>
    /// The behaviors of one element: adding one attaches it to the element, removing it detaches it.
    /// </summary>
    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        private readonly DependencyObject _owner;

        internal BehaviorCollection(DependencyObject owner)
        {
            _owner = owner;
            ((System.Collections.Specialized.INotifyCollectionChanged)this).CollectionChanged += (_, e) =>
            {
                foreach (Behavior behavior in e.OldItems ?? Array.Empty<Behavior>())
                {
                    behavior.Detach();
                }

                foreach (Behavior behavior in e.NewItems ?? Array.Empty<Behavior>())
                {
                    behavior.Attach(_owner);
                }
            };
        }

        protected override Freezable CreateInstanceCore() => new BehaviorCollection(_owner);
    }

    /// <summary>
    /// Holds the behaviors of an element; in XAML, i:Interaction.Behaviors.
    /// </summary>
    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

        /// <summary>
        /// The element's behaviors, created on first use.
        /// </summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(BehaviorsProperty, behaviors);
            }

            return behaviors;
        }
    }
}
