// Stand-in for the Microsoft.Xaml.Behaviors library, written from this program's calls.
// Covers: the Interaction.Behaviors attached collection that XAML fills
// (<i:Interaction.Behaviors>), BehaviorCollection, and the XAML namespace
// http://schemas.microsoft.com/xaml/behaviors.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// The behaviours of one element. Behaviours added or removed while the collection is
    /// attached are attached or detached at once.
    /// </summary>
    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        private readonly List<Behavior> attached = new List<Behavior>();

        public BehaviorCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += (sender, e) => Synchronize();
        }

        /// <summary>
        /// The element the collection is attached to, or null.
        /// </summary>
        public DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, AssociatedObject))
            {
                return;
            }
            Detach();
            AssociatedObject = dependencyObject;
            Synchronize();
        }

        public void Detach()
        {
            foreach (var behavior in attached)
            {
                behavior.Detach();
            }
            attached.Clear();
            AssociatedObject = null;
        }

        /// <summary>
        /// Detaches behaviours no longer in the collection and attaches the new ones.
        /// </summary>
        private void Synchronize()
        {
            if (AssociatedObject == null)
            {
                return;
            }

            foreach (var removed in attached.Where(behavior => !Contains(behavior)).ToList())
            {
                removed.Detach();
                attached.Remove(removed);
            }
            foreach (var added in this.Where(behavior => !attached.Contains(behavior)).ToList())
            {
                added.Attach(AssociatedObject);
                attached.Add(added);
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new BehaviorCollection();
        }
    }

    /// <summary>
    /// Holds the attached behaviour collection. XAML reads it through GetBehaviors and adds the
    /// behaviours written inside &lt;i:Interaction.Behaviors&gt;.
    /// </summary>
    public static class Interaction
    {
        public static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "Behaviors", typeof(BehaviorCollection), typeof(Interaction),
            new FrameworkPropertyMetadata(null, OnBehaviorsChanged));

        /// <summary>
        /// The element's collection, created and attached on first use.
        /// </summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }

        private static void OnBehaviorsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            (e.OldValue as BehaviorCollection)?.Detach();
            (e.NewValue as BehaviorCollection)?.Attach(obj);
        }
    }
}
