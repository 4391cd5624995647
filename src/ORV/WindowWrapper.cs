/*
 * Wraps a raw window handle as a Windows Forms IWin32Window, so the handle can be passed wherever
 * that interface is expected.
 */
using System;

namespace ORV
{
    public class WindowWrapper :  System.Windows.Forms.IWin32Window
    {
        private IntPtr _hwnd;

        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle
        {
            get
            {
                return _hwnd;
            }
        }
    }
}
