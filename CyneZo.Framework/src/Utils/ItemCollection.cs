/*
 * Wraps a list and raises CollectionChanged for Add, Remove and Clear, so a bound view can follow
 * changes. Any and ForEach read the list without raising anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;

namespace CyneZo.Framework.Utils
{
    public class ItemCollection<T> : INotifyCollectionChanged
    {
        List<T> list = new List<T>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public void Add(T item)
        {
            this.list.Add(item);
            FireEvent(NotifyCollectionChangedAction.Add, item);
        }

        public bool Any(Func<T, bool> exp)
        {
            return list.Any(exp);
        }

        public void Clear()
        {
            list.Clear();
            // Clear reports a Reset with no items or index.
            FireEvent(NotifyCollectionChangedAction.Reset);
        }

        public void ForEach(Action<T> action)
        {
            list.ForEach(action);
        }

        public void Remove(T item)
        {
            // Nothing is raised when the item was not present; the index is taken before removing.
            int idx = list.IndexOf(item);
            if (list.Remove(item) && CollectionChanged != null)
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, idx));
        }

        void FireEvent(NotifyCollectionChangedAction action)
        {
            if (CollectionChanged != null)
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(action));
        }

        void FireEvent(NotifyCollectionChangedAction action, T item)
        {
            if (CollectionChanged != null)
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(action, item, list.LastIndexOf(item)));
        }
    }
}
