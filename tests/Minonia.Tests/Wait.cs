/*
 * Gives tests a thread-safe inbox for values raised on other threads, and turns off parallel test
 * execution for the whole assembly.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Minonia.Tests
{
    /// <summary>
    /// Collects values raised on other threads and waits for the first one that matches.
    /// </summary>
    public class Inbox<T>
    {
        private readonly BlockingCollection<T> items = new BlockingCollection<T>();

        public void Add(T item) => items.Add(item);

        public T Next(Func<T, bool> match = null, int timeoutMs = 5000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (true)
            {
                // The remaining time is recomputed on each pass, so skipped items never stretch
                // the total wait beyond timeoutMs.
                int left = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                if (left <= 0 || !items.TryTake(out T item, left))
                    throw new TimeoutException("nothing matching arrived in " + timeoutMs + " ms");
                // Non-matching items are taken and dropped, not put back.
                if (match == null || match(item)) return item;
            }
        }

        public bool None(Func<T, bool> match, int waitMs)
        {
            // Returns true only when nothing matching arrives within waitMs, and any items taken
            // meanwhile are consumed.
            try { Next(match, waitMs); return false; }
            catch (TimeoutException) { return true; }
        }
    }
}
