using System.Diagnostics;

namespace Teldetix.Utils
{
    public static class DebugOrTrace
    {
        /// <summary>
        /// Reports a failed assertion to the trace; never throws, so the caller goes on.
        /// </summary>
        public static void Fail(string message)
        {
            Trace.TraceError("Assertion failed: " + message);
        }
    }
}
