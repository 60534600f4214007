using System;
using System.Windows.Threading;

namespace FennoRo
{
    /// <summary>
    /// Pulls out useful information from Dispatcher.UnhandledExceptionEventArgs
    /// </summary>
    public static class UnhandledExceptionParser
    {
        /// <summary>
        /// Builds a printable message from an unhandled dispatcher exception, including all inner exceptions
        /// </summary>
        /// <param name="unhandledException">Dispatcher exception args</param>
        /// <returns>The printable exception message</returns>
        /// <exception cref="ArgumentNullException" />
        public static string GetUnhandledExceptionMessage(DispatcherUnhandledExceptionEventArgs unhandledException)
        {
            // Throws here for null args. Otherwise reading .Exception below would fail with a less
            // clear error.
            if (unhandledException is null)
            {
                throw new ArgumentNullException(nameof(unhandledException), "Null param");
            }

            Exception exception = unhandledException.Exception;
            string message = $"Unhandled exception: {exception}";

            // Walks the InnerException chain from outer to inner, adding one block per level. It
            // stops at the first null.
            for (Exception currErr = exception.InnerException; currErr != null; currErr = currErr.InnerException)
            {
                message += $"\n\nInner exception: {currErr}";
            }

            return message;
        }
    }
}
