/*
 * A queue holding at most limit items: with limit 3, a fourth Enqueue first removes the oldest
 * item.
 */
using System.Collections.Generic;

namespace BPPDFImporter83
{
    internal class ThreadUnsafeLimitedQueue<T> : Queue<T>
    {
        private int limit;
        public ThreadUnsafeLimitedQueue(int limit) : base(limit)
        {
            this.limit = limit;
        }
        /// <summary>
        /// Hides Queue&lt;T&gt;.Enqueue, so the limit is kept only for calls made through this
        /// type.
        /// </summary>
        public new void Enqueue(T item)
        {
            if (Count >= limit)
            {
                Dequeue();
            }

            base.Enqueue(item);
        }
    }
}
