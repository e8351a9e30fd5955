using System;
using System.Runtime.ExceptionServices;
using System.Reflection;

namespace Minonia.Utilities
{
    public static class EventMarshaller
    {
        /// <summary>
        /// Raises the handler on the calling thread with the given arguments (sender, event args),
        /// one subscriber after the other.
        /// </summary>
        public static void Marshall(this Delegate handler, params object[] args)
        {
            if (handler == null) return;
            foreach (Delegate subscriber in handler.GetInvocationList())
            {
                try
                {
                    subscriber.DynamicInvoke(args);
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
            }
        }
    }
}
