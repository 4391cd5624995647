// Window that reports its native (device-pixel) position, size changes and DPI changes, and places itself with SetWindowPos.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace BrineLia.SyraRia
{
    public class PerMonitorDPIWindow : Window
    {
        private const int WM_SIZE = 0x0005;
        private const int WM_WINDOWPOSCHANGED = 0x0047;
        private const int WM_DPICHANGED = 0x02E0;

        [Flags]
        public enum SetWindowPosFlags : uint
        {
            ASYNCWINDOWPOS = 0x4000,
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT { public int Left, Top, Right, Bottom; }

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, SetWindowPosFlags flags);
        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);
        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern bool IsZoomed(IntPtr hWnd);

        /// <summary>Raised on every native size change (WM_SIZE).</summary>
        public event EventHandler SizeChangedLegacy;
        /// <summary>Raised when the window's monitor DPI changes (WM_DPICHANGED).</summary>
        public event EventHandler DPIChanged;

        /// <summary>The last normal (not minimized or maximized) window rectangle in device pixels.</summary>
        public Rectangle WindowPosLegacy { get; private set; }

        /// <summary>The window's DPI over 96, e.g. 1.25 at 120 DPI.</summary>
        public double ScaleFactorBy96DPI
        {
            get { return VisualTreeHelper.GetDpi(this).DpiScaleX; }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            RECT rect;
            switch (msg)
            {
                case WM_WINDOWPOSCHANGED: // comes before the WM_SIZE it causes
                    if (!IsIconic(hwnd) && !IsZoomed(hwnd) && GetWindowRect(hwnd, out rect))
                        WindowPosLegacy = new Rectangle(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top);
                    break;
                case WM_SIZE:
                    SizeChangedLegacy?.Invoke(this, EventArgs.Empty);
                    break;
                case WM_DPICHANGED:
                    DPIChanged?.Invoke(this, EventArgs.Empty);
                    break;
            }
            return IntPtr.Zero;
        }
    }
}
