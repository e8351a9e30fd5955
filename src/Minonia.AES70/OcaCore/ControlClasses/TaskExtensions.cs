using System;
using System.Threading.Tasks;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Runs the task without awaiting it at the call site; an exception it ends with goes to
        /// onException instead of being lost or crashing the process.
        /// </summary>
        public static async void SafeFireAndForget(this Task task, Action<Exception> onException, bool continueOnCapturedContext = false)
        {
            try
            {
                await task.ConfigureAwait(continueOnCapturedContext);
            }
            catch (Exception ex)
            {
                onException?.Invoke(ex);
            }
        }

        /// <summary>
        /// As above, but hands on only exceptions of type TException; others are dropped.
        /// </summary>
        public static async void SafeFireAndForget<TException>(this Task task, Action<TException> onException, bool continueOnCapturedContext = false)
            where TException : Exception
        {
            try
            {
                await task.ConfigureAwait(continueOnCapturedContext);
            }
            catch (TException ex)
            {
                onException?.Invoke(ex);
            }
            catch (Exception)
            {
            }
        }
    }
}
