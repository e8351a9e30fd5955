/*
 * Wraps one typed value so events can pass it to handlers, who can also reassign it.
 */
using System;

namespace Minonia.Utilities
{
    public class EventArgs<T> : EventArgs
    {
        public T Value { get; set; }

        public EventArgs(T value)
        {
            Value = value;
        }
    }
}
