using System.Collections.Generic;
using System.Threading;

namespace SharedAddin.Util
{
    /// <summary>
    /// A bounded first-in first-out queue shared between producer and consumer threads. Enqueue
    /// waits while the queue is full and Dequeue while it is empty. End releases every waiting
    /// thread for good.
    /// </summary>
    internal sealed class ThreadSafeQueue<T>
    {
        private readonly Queue<T> _queue;
        private readonly int _capacity;
        private readonly object _padlock = new object();
        private bool _ended;

        public ThreadSafeQueue(int pCapacity)
        {
            _capacity = pCapacity;
            _queue = new Queue<T>(pCapacity);
        }

        /// <summary>
        /// Adds pItem at the end, waiting for room while the queue is full. After End the item is
        /// dropped.
        /// </summary>
        public void Enqueue(T pItem)
        {
            lock (_padlock)
            {
                while (_queue.Count >= _capacity && !_ended)
                {
                    Monitor.Wait(_padlock);
                }

                if (!_ended)
                {
                    _queue.Enqueue(pItem);
                    Monitor.PulseAll(_padlock);
                }
            }
        }

        /// <summary>
        /// Takes the oldest item, waiting while the queue is empty.
        /// </summary>
        /// <returns>True with an item; false once End has been called.</returns>
        public bool Dequeue(out T pItem)
        {
            lock (_padlock)
            {
                while (_queue.Count == 0 && !_ended)
                {
                    Monitor.Wait(_padlock);
                }

                if (_ended)
                {
                    pItem = default(T);
                    return false;
                }

                pItem = _queue.Dequeue();
                Monitor.PulseAll(_padlock);
                return true;
            }
        }

        /// <summary>
        /// Ends the queue: waiting and later Dequeue calls return false, Enqueue drops its item and
        /// WaitEmpty returns.
        /// </summary>
        public void End()
        {
            lock (_padlock)
            {
                _ended = true;
                Monitor.PulseAll(_padlock);
            }
        }

        /// <summary>
        /// Waits until consumers have taken every queued item, or until End.
        /// </summary>
        public void WaitEmpty()
        {
            lock (_padlock)
            {
                while (_queue.Count > 0 && !_ended)
                {
                    Monitor.Wait(_padlock);
                }
            }
        }
    }
}
