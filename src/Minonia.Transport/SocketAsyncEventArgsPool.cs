using System;

namespace Minonia.Transport
{
    /// <summary>
    /// A private pool of SocketAsyncEventArgs objects using a concurrent stack as the underlying data store.
    /// </summary>
    internal class SocketAsyncEventArgsPool
    {
        /// <summary>
        /// Stack of SocketAsyncEventArgs objects.
        /// </summary>
        private System.Collections.Concurrent.ConcurrentStack<System.Net.Sockets.SocketAsyncEventArgs> pool;

        /// <summary>
        /// The class constructor.
        /// </summary>
        internal SocketAsyncEventArgsPool()
        {
            pool = new System.Collections.Concurrent.ConcurrentStack<System.Net.Sockets.SocketAsyncEventArgs>();
        }

        /// <summary>
        /// Gets number of items
        /// </summary>
        internal Int32 Count
        {
            // The count is a snapshot; another thread may push or pop before the caller acts on
            // it.
            get { return pool.Count; }
        }

        /// <summary>
        /// Removes an object from the SocketAsyncEventArgsPool.
        /// </summary>
        internal System.Net.Sockets.SocketAsyncEventArgs Pop()
        {
            System.Net.Sockets.SocketAsyncEventArgs item = null;
            
            // TryPop leaves item null when the stack is empty, so callers must handle a null
            // return rather than an exception.
            pool.TryPop(out item);
            
            return item;
        }

        /// <summary>
        /// Pushes a SocketAsyncEventArgs item onto the pool.
        /// </summary>
        internal void Push(System.Net.Sockets.SocketAsyncEventArgs item)
        {
            // Rejecting null here keeps the rule that every pooled item is usable, so a null from
            // Pop always means an empty pool.
            if (item == null) { throw new ArgumentNullException("Items added to the SocketAsyncEventArgsPool cannot be null"); }

            pool.Push(item);
        }

        /// <summary>
        /// Clears the items
        /// </summary>
        internal void Clear()
        {
            pool.Clear();
        }

        /// <summary>
        /// Gets an enumerator for a pool.
        /// </summary>
        public System.Collections.Generic.IEnumerator<System.Net.Sockets.SocketAsyncEventArgs> GetEnumerator()
        {
            // The concurrent stack enumerates a moment-in-time copy, so items pushed or popped
            // during iteration are not reflected.
            return pool.GetEnumerator();
        }
    }
}
