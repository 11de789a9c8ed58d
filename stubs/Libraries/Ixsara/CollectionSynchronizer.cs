// Stand-in for the maker's helper library (namespace Ixsara.Collections), written from this
// program's calls.
// Covers: CollectionSynchronizer<TSource, TTarget>(source, ObservableCollection<TTarget>,
// Func<TSource, TTarget>, Action, Action) and Dispose, for sources that are an ICollectionView or
// a ReadOnlyObservableCollection<T>.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Ixsara.Collections
{
    /// <summary>
    /// Keeps a target collection holding the mapped items of a source, in the source's order.
    /// The target is filled from the source on construction, then follows each source change
    /// until Dispose. <c>beforeChange</c> and <c>afterChange</c> (either may be null) run around
    /// the initial fill and around every change applied.
    /// </summary>
    public sealed class CollectionSynchronizer<TSource, TTarget> : IDisposable
    {
        private readonly INotifyCollectionChanged source;
        private readonly ObservableCollection<TTarget> target;
        private readonly Func<TSource, TTarget> map;
        private readonly Action beforeChange;
        private readonly Action afterChange;
        private bool disposed;

        /// <summary>
        /// <paramref name="source"/> must also be enumerable, as collection views and observable
        /// collections are.
        /// </summary>
        public CollectionSynchronizer(INotifyCollectionChanged source, ObservableCollection<TTarget> target,
            Func<TSource, TTarget> map, Action beforeChange, Action afterChange)
        {
            this.source = source ?? throw new ArgumentNullException(nameof(source));
            this.target = target ?? throw new ArgumentNullException(nameof(target));
            this.map = map ?? throw new ArgumentNullException(nameof(map));
            this.beforeChange = beforeChange;
            this.afterChange = afterChange;

            beforeChange?.Invoke();
            Rebuild();
            afterChange?.Invoke();

            source.CollectionChanged += SourceCollectionChanged;
        }

        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                source.CollectionChanged -= SourceCollectionChanged;
            }
        }

        private void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            beforeChange?.Invoke();
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add when e.NewStartingIndex >= 0:
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        target.Insert(e.NewStartingIndex + i, map((TSource)e.NewItems[i]));
                    }
                    break;

                case NotifyCollectionChangedAction.Remove when e.OldStartingIndex >= 0:
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        target.RemoveAt(e.OldStartingIndex);
                    }
                    break;

                case NotifyCollectionChangedAction.Replace when e.NewStartingIndex >= 0 && e.OldItems.Count == e.NewItems.Count:
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        target[e.NewStartingIndex + i] = map((TSource)e.NewItems[i]);
                    }
                    break;

                case NotifyCollectionChangedAction.Move when e.OldStartingIndex >= 0 && e.NewStartingIndex >= 0 && e.NewItems.Count == 1:
                    target.Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;

                default:
                    // Reset, or a change without positions: the target is rebuilt.
                    Rebuild();
                    break;
            }
            afterChange?.Invoke();
        }

        private void Rebuild()
        {
            target.Clear();
            foreach (var item in (IEnumerable)source)
            {
                target.Add(map((TSource)item));
            }
        }
    }
}
