/*
 * Keeps a List<T> behind one lock object. Each change is made under the lock and then reported
 * outside it: CollectionChanged first, then PropertyChanged for Count and "Item[]". Add, AddRange
 * and ResetItems place items by Comparer when it is set, while Insert and the indexer setter use
 * the given index. Enumeration walks a copy. ConcurrentObservableSubsetList rebuilds itself from
 * its source with one Reset on every source change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace SharedCore.Model
{
    /// <summary>
    /// A list that many threads may change at once and that tells bound views about each change.
    /// With a Comparer set, added items are kept in the comparer's order. Enumerating walks a
    /// snapshot, so the list may change while it is being enumerated.
    /// </summary>
    public class ConcurrentObservableList<T> : IList<T>, IList, IReadOnlyList<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        /// <summary>
        /// Protected so derived lists can lock the same object; ICollection.SyncRoot also hands it
        /// out.
        /// </summary>
        protected readonly object syncRoot = new object();
        private readonly List<T> items = new List<T>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public ConcurrentObservableList()
        {
        }

        public ConcurrentObservableList(IComparer<T> comparer)
        {
            this.Comparer = comparer;
        }

        /// <summary>
        /// Copies the items in their given order and raises no event; no Comparer is set here, so
        /// they are not sorted.
        /// </summary>
        public ConcurrentObservableList(IEnumerable<T> collection)
        {
            items.AddRange(collection);
        }

        /// <summary>
        /// A display name of the list, for example a section header.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// When set, Add and AddRange place items in this order.
        /// </summary>
        public IComparer<T> Comparer { get; set; }

        public int Count
        {
            get { lock (syncRoot) { return items.Count; } }
        }

        public bool IsReadOnly => false;

        public T this[int index]
        {
            get { lock (syncRoot) { return items[index]; } }
            // Replaces in place without looking at Comparer, so with a Comparer set the order can
            // break until the next Sort or reset.
            set
            {
                T oldItem;
                lock (syncRoot)
                {
                    oldItem = items[index];
                    items[index] = value;
                }
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, oldItem, index));
            }
        }

        public void Add(T item)
        {
            int index;
            lock (syncRoot)
            {
                index = InsertIndexFor(item);
                items.Insert(index, item);
            }
            // The event is raised after the lock is released, so handlers never run while the lock
            // is held.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        /// <summary>
        /// Adds all items and then reports one reset, so bound views redraw once.
        /// </summary>
        public void AddRange(IEnumerable<T> collection)
        {
            if (collection == null)
            {
                return;
            }

            // The input is copied first, so a lazy sequence is enumerated outside the lock, and
            // passing this list itself works on its snapshot. An empty input raises no event.
            List<T> newItems = new List<T>(collection);
            if (newItems.Count == 0)
            {
                return;
            }

            lock (syncRoot)
            {
                foreach (T item in newItems)
                {
                    // Each item is placed by the same linear scan as Add, so with a Comparer the
                    // cost grows with both list sizes.
                    items.Insert(InsertIndexFor(item), item);
                }
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void Insert(int index, T item)
        {
            lock (syncRoot)
            {
                // Uses the caller's index even when a Comparer is set.
                items.Insert(index, item);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public bool Remove(T item)
        {
            int index;
            lock (syncRoot)
            {
                // Only the first equal item is removed; when none is found, nothing changes and no
                // event is raised.
                index = items.IndexOf(item);
                if (index < 0)
                {
                    return false;
                }
                items.RemoveAt(index);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            return true;
        }

        public void RemoveAt(int index)
        {
            T item;
            lock (syncRoot)
            {
                item = items[index];
                items.RemoveAt(index);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        /// <summary>
        /// Removes every item that matches and returns how many were removed.
        /// </summary>
        public int RemoveAll(Predicate<T> match)
        {
            int removed;
            lock (syncRoot)
            {
                removed = items.RemoveAll(match);
            }
            // Nothing removed means no event; any removal is reported as one Reset.
            if (removed > 0)
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
            return removed;
        }

        public void Clear()
        {
            lock (syncRoot)
            {
                items.Clear();
            }
            // Raises Reset even when the list was already empty.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool Contains(T item)
        {
            lock (syncRoot) { return items.Contains(item); }
        }

        public int IndexOf(T item)
        {
            lock (syncRoot) { return items.IndexOf(item); }
        }

        public bool Exists(Predicate<T> match)
        {
            lock (syncRoot) { return items.Exists(match); }
        }

        public T Find(Predicate<T> match)
        {
            lock (syncRoot) { return items.Find(match); }
        }

        public List<T> FindAll(Predicate<T> match)
        {
            // Returns a separate list; later changes here do not show in it.
            lock (syncRoot) { return items.FindAll(match); }
        }

        public int FindIndex(Predicate<T> match)
        {
            lock (syncRoot) { return items.FindIndex(match); }
        }

        public void Sort(Comparison<T> comparison)
        {
            lock (syncRoot)
            {
                // Comparer stays as it is, so later Adds insert by Comparer into the order this
                // sort produced.
                items.Sort(comparison);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (syncRoot) { items.CopyTo(array, arrayIndex); }
        }

        /// <summary>
        /// A copy of the current items.
        /// </summary>
        public List<T> ToList()
        {
            lock (syncRoot) { return new List<T>(items); }
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Each enumeration copies the whole list under the lock, so changes during the loop
            // are not seen and do not throw.
            return ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
            // "Item[]" is the indexer's property name, so bindings to items by index refresh too.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        }

        /// <summary>
        /// Replaces all items by the given ones in one step.
        /// </summary>
        protected void ResetItems(IEnumerable<T> newItems)
        {
            // Clearing and refilling happen inside one lock, so other threads never see a
            // half-filled list, and only one Reset is raised.
            lock (syncRoot)
            {
                items.Clear();
                foreach (T item in newItems)
                {
                    items.Insert(InsertIndexFor(item), item);
                }
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Appends when Comparer is null. With ints in ascending order [1, 3, 3, 5], adding 3 moves
        /// past every item that compares &lt;= 3 and stops at index 3, so equal items keep the
        /// order they were added in.
        /// </summary>
        private int InsertIndexFor(T item)
        {
            if (Comparer == null)
            {
                return items.Count;
            }

            int index = 0;
            while (index < items.Count && Comparer.Compare(items[index], item) <= 0)
            {
                index++;
            }
            return index;
        }

        #region IList
        bool IList.IsFixedSize => false;
        /// <summary>
        /// True because every member locks syncRoot.
        /// </summary>
        bool ICollection.IsSynchronized => true;
        object ICollection.SyncRoot => syncRoot;

        object IList.this[int index]
        {
            get => this[index];
            set => this[index] = (T)value;
        }

        /// <summary>
        /// Returns the index of the first equal item found by a second lookup after the insertion.
        /// A value of another type makes the cast throw InvalidCastException.
        /// </summary>
        int IList.Add(object value)
        {
            Add((T)value);
            return IndexOf((T)value);
        }

        /// <summary>
        /// Values that are not T (null included) give false or -1 here, and Remove below ignores
        /// them, while the casting members throw.
        /// </summary>
        bool IList.Contains(object value) => value is T item && Contains(item);
        int IList.IndexOf(object value) => value is T item ? IndexOf(item) : -1;
        void IList.Insert(int index, object value) => Insert(index, (T)value);

        void IList.Remove(object value)
        {
            if (value is T item)
            {
                Remove(item);
            }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            lock (syncRoot) { ((ICollection)items).CopyTo(array, index); }
        }
        #endregion
    }

    /// <summary>
    /// A live view of the items of another list that pass a filter; it follows every change of
    /// the source list.
    /// </summary>
    public class ConcurrentObservableSubsetList<T> : ConcurrentObservableList<T>
    {
        private readonly ConcurrentObservableList<T> source;
        private readonly Func<T, bool> filter;

        public ConcurrentObservableSubsetList(ConcurrentObservableList<T> source, Func<T, bool> filter)
        {
            this.source = source;
            this.filter = filter;
            // Fills the subset once before subscribing.
            Refresh();
            // The source keeps this handler as long as it lives, and every source change of any
            // kind rebuilds the whole subset.
            this.source.CollectionChanged += (sender, e) => Refresh();
        }

        /// <summary>
        /// Takes the source's current items through the filter again.
        /// </summary>
        public void Refresh()
        {
            List<T> filtered = new List<T>();
            // Walks the source's snapshot, so source changes during a refresh do not throw.
            foreach (T item in source)
            {
                // A null filter keeps every item.
                if (filter == null || filter(item))
                {
                    filtered.Add(item);
                }
            }
            // The constructor sets no Comparer, so items follow the source's order unless one is
            // set.
            ResetItems(filtered);
        }
    }
}
