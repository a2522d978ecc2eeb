using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace BravaVex.Windows
{
    /// <summary>
    /// Gives a borderless window the drop shadow that DWM draws around framed windows.
    /// </summary>
    static class DwmDropShadow
    {
        private const int DWMWA_NCRENDERING_POLICY = 2;
        private const int DWMNCRP_ENABLED = 2;

        [StructLayout(LayoutKind.Sequential)]
        private struct Margins
        {
            public int leftWidth, rightWidth, topHeight, bottomHeight;
        }

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);

        [DllImport("dwmapi.dll")]
        private static extern int DwmExtendFrameIntoClientArea(IntPtr hwnd, ref Margins margins);

        /// <summary>
        /// Works on a window that has no handle yet, such as one in its constructor, once the
        /// handle is made.
        /// </summary>
        public static void DropShadowToWindow(Window window)
        {
            if (new WindowInteropHelper(window).Handle == IntPtr.Zero)
                window.SourceInitialized += (s, e) => dropShadow(window);
            else
                dropShadow(window);
        }

        private static void dropShadow(Window window)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            int policy = DWMNCRP_ENABLED;
            if (DwmSetWindowAttribute(hwnd, DWMWA_NCRENDERING_POLICY, ref policy, sizeof(int)) == 0)
            {
                // A one-pixel frame in the client area is enough for DWM to draw the shadow.
                Margins margins = new Margins { leftWidth = 1, rightWidth = 1, topHeight = 1, bottomHeight = 1 };
                DwmExtendFrameIntoClientArea(hwnd, ref margins);
            }
        }
    }
}
