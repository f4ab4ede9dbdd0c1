/*
 * Calls the Win32 FlashWindowEx to flash a WPF window until the user brings it to the front.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Soldenix.Tools.SelleTra
{
    /// <summary>
    /// Flashes a window's taskbar button until the window comes to the foreground.
    /// </summary>
    public static class FlashWindow
    {
        private const uint FLASHW_ALL = 3;
        /// <summary>
        /// Keeps flashing until the window is in the foreground; combined with FLASHW_ALL, both the
        /// caption and the taskbar button flash.
        /// </summary>
        private const uint FLASHW_TIMERNOFG = 12;

        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        public static void Flash(Window window)
        {
            // The handle is zero until the window has been shown, so call Flash after Show.
            var info = new FLASHWINFO
            {
                hwnd = new WindowInteropHelper(window).Handle,
                dwFlags = FLASHW_ALL | FLASHW_TIMERNOFG,
                uCount = uint.MaxValue
            };
            // Set after the initializer because SizeOf needs the struct instance. FlashWindowEx
            // reads cbSize to tell which layout it was given.
            info.cbSize = (uint)Marshal.SizeOf(info);
            FlashWindowEx(ref info);
        }
    }
}
