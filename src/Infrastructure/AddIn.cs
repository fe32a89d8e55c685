using System;
using System.Diagnostics;

namespace Teldetix
{
    /// <summary>
    /// Guarded execution for UI handlers: a failure is written to the trace instead of being
    /// thrown.
    /// </summary>
    public static class AddIn
    {
        public static class App
        {
            /// <summary>
            /// Set by the host; false unless set.
            /// </summary>
            public static bool IsOffice1316
            {
                get; set;
            }
        }

        public static void ExecIfPossibleSafeNoMessages(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Trace.TraceError(e.ToString());
            }
        }

        /// <summary>
        /// Returns the default of T when the function throws.
        /// </summary>
        public static T ExecSafe<T>(Func<T> func)
        {
            try
            {
                return func();
            }
            catch (Exception e)
            {
                Trace.TraceError(e.ToString());
                return default(T);
            }
        }
    }
}
