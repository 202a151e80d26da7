using System.Collections;
using System.Collections.Generic;

namespace LORREDOR.Command
{
    /// <summary>
    /// A last-in first-out stack holding at most Capacity items: pushing onto a full stack drops the oldest item.
    /// Enumerates (and copies) from the top (newest) to the bottom (oldest), like System.Collections.Generic.Stack.
    /// </summary>
    public class LimitedStack<T> : IEnumerable<T>
    {
        /// <summary>
        /// First node is the top (newest), Last node is the bottom (oldest).
        /// </summary>
        private readonly LinkedList<T> m_items = new LinkedList<T>();
        private int m_capacity;

        public LimitedStack(int capacity)
        {
            m_capacity = capacity;
        }

        /// <summary>
        /// Copy of another stack (same items, same order, same capacity).
        /// </summary>
        public LimitedStack(LimitedStack<T> other)
        {
            // Same capacity and order. Reference-type items are shared with the other stack, not
            // cloned.
            m_capacity = other.m_capacity;
            foreach (T item in other.m_items)
            {
                m_items.AddLast(item);
            }
        }

        public int Count
        {
            get { return m_items.Count; }
        }

        public int Capacity
        {
            get { return m_capacity; }
        }

        public bool IsFull
        {
            // >= makes a stack with capacity 0 or less always full, even when empty.
            get { return m_items.Count >= m_capacity; }
        }

        /// <summary>
        /// Pushes an item on top. If the stack is full, the oldest item is dropped.
        /// </summary>
        public void Push(T item)
        {
            // With no capacity the item is dropped and the stack stays empty.
            if (m_capacity <= 0)
            {
                return;
            }
            // Items removed here get no notification. Callers that need one call PopBottom first,
            // as Invoker does.
            while (m_items.Count >= m_capacity)
            {
                m_items.RemoveLast();
            }
            m_items.AddFirst(item);
        }

        public T Pop()
        {
            if (m_items.Count == 0)
            {
                throw new System.InvalidOperationException("Stack empty.");
            }
            T item = m_items.First.Value;
            m_items.RemoveFirst();
            return item;
        }

        public T Peek()
        {
            if (m_items.Count == 0)
            {
                throw new System.InvalidOperationException("Stack empty.");
            }
            return m_items.First.Value;
        }

        /// <summary>
        /// Removes and returns the oldest item.
        /// </summary>
        public T PopBottom()
        {
            if (m_items.Count == 0)
            {
                throw new System.InvalidOperationException("Stack empty.");
            }
            T item = m_items.Last.Value;
            m_items.RemoveLast();
            return item;
        }

        public void Clear()
        {
            m_items.Clear();
        }

        public bool Contains(T item)
        {
            return m_items.Contains(item);
        }

        /// <summary>
        /// Copies the items, top first, into the array from the given index.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex = 0)
        {
            // Same order as enumeration, top first. The array must have room for Count items from
            // arrayIndex.
            m_items.CopyTo(array, arrayIndex);
        }

        public T[] ToArray()
        {
            T[] array = new T[m_items.Count];
            m_items.CopyTo(array, 0);
            return array;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
