// Stand-in for C5's IntervalHeap<T> (C5 generic collections), which this program gets from no served package.
// Only the members the diagnostics processor calls: a binary min-heap ordered by IComparable<T>.
using System;
using System.Collections.Generic;

namespace C5
{
    public class IntervalHeap<T> where T : IComparable<T>
    {
        private readonly List<T> m_items = new List<T>();

        public bool Add(T item)
        {
            m_items.Add(item);
            var i = m_items.Count - 1;
            while (i > 0)
            {
                var parent = (i - 1) / 2;
                if (m_items[parent].CompareTo(m_items[i]) <= 0)
                {
                    break;
                }
                Swap(i, parent);
                i = parent;
            }
            return true;
        }

        public void AddAll(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }

        /// <summary>
        /// An empty heap throws InvalidOperationException here, from FindMin and DeleteMin alike,
        /// where C5's IntervalHeap throws its own NoSuchItemException.
        /// </summary>
        public T FindMin()
        {
            if (m_items.Count == 0)
            {
                throw new InvalidOperationException("Heap is empty.");
            }
            return m_items[0];
        }

        public T DeleteMin()
        {
            var min = FindMin();
            var last = m_items.Count - 1;
            m_items[0] = m_items[last];
            m_items.RemoveAt(last);
            var i = 0;
            while (true)
            {
                var smallest = i;
                foreach (var child in new[] { 2 * i + 1, 2 * i + 2 })
                {
                    if (child < m_items.Count && m_items[child].CompareTo(m_items[smallest]) < 0)
                    {
                        smallest = child;
                    }
                }
                if (smallest == i)
                {
                    return min;
                }
                Swap(i, smallest);
                i = smallest;
            }
        }

        private void Swap(int a, int b)
        {
            var tmp = m_items[a];
            m_items[a] = m_items[b];
            m_items[b] = tmp;
        }
    }
}
