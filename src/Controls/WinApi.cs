using System;
using System.Runtime.InteropServices;

namespace Teldetix.Utils
{
    /// <summary>
    /// Foreground window calls of user32. Off Windows they do nothing and return IntPtr.Zero or
    /// false.
    /// </summary>
    public static class WinApi
    {
        public static IntPtr GetForegroundWindow()
        {
            return OperatingSystem.IsWindows() ? NativeMethods.GetForegroundWindow() : IntPtr.Zero;
        }

        public static bool SetForegroundWindow(IntPtr hWnd)
        {
            return OperatingSystem.IsWindows() && NativeMethods.SetForegroundWindow(hWnd);
        }

        public static IntPtr GetDesktopWindow()
        {
            return OperatingSystem.IsWindows() ? NativeMethods.GetDesktopWindow() : IntPtr.Zero;
        }

        private static class NativeMethods
        {
            [DllImport("user32.dll")]
            public static extern IntPtr GetForegroundWindow();

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool SetForegroundWindow(IntPtr hWnd);

            [DllImport("user32.dll")]
            public static extern IntPtr GetDesktopWindow();
        }
    }
}
