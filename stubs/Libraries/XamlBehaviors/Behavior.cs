// Stand-in for the Microsoft.Xaml.Behaviors library, written from this program's calls.
// Covers: Behavior and Behavior<T> (AssociatedObject, OnAttached, OnDetaching, Attach, Detach).
using System;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Reusable logic attached to one element through <see cref="Interaction"/>. A Freezable, so
    /// bindings on a behaviour's own properties find the element's data context.
    /// </summary>
    public abstract class Behavior : Freezable
    {
        private readonly Type associatedType;
        private DependencyObject associatedObject;

        internal Behavior(Type associatedType)
        {
            this.associatedType = associatedType;
        }

        /// <summary>
        /// The element this behaviour is attached to, or null.
        /// </summary>
        protected DependencyObject AssociatedObject => associatedObject;

        /// <summary>
        /// A behaviour serves one element at a time, of its declared type.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, associatedObject))
            {
                return;
            }
            if (associatedObject != null)
            {
                throw new InvalidOperationException("The behaviour is already attached to another element.");
            }
            if (dependencyObject != null && !associatedType.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException($"{GetType().Name} attaches to {associatedType.Name}, not {dependencyObject.GetType().Name}.");
            }

            associatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            if (associatedObject == null)
            {
                return;
            }
            OnDetaching();
            associatedObject = null;
        }

        /// <summary>
        /// Called after <see cref="AssociatedObject"/> is set.
        /// </summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>
        /// Called while <see cref="AssociatedObject"/> is still set.
        /// </summary>
        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    /// <summary>
    /// A behaviour for elements of type <typeparamref name="T"/>.
    /// </summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T))
        {
        }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
