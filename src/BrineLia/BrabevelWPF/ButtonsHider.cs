/*
 * Removes the caption buttons and the icon from a WPF window once its native handle exists.
 * CreateHider hooks the window's SourceInitialized event. When that event fires, the handler
 * clears the maximize and minimize style bits and greys the matching system-menu items, and it
 * greys Size for non-resizable windows. For the icon case it sets the modal-frame extended style
 * and clears both icons. A final SetWindowPos with SWP_FRAMECHANGED makes the frame redraw with
 * the new styles.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace BrineLia.BrabevelWPF
{
    public class ButtonsHider
    {
        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        const int GWL_STYLE = -16;
        const int GWL_EXSTYLE = -20;
        const int WS_MAXIMIZEBOX = 0x10000;
        const int WS_MINIMIZEBOX = 0x00020000;
        const int WS_THICKFRAME = 0x00040000;
        const int WS_EX_DLGMODALFRAME = 0x00000001;
        const int SWP_NOSIZE = 0x0001;
        const int SWP_NOMOVE = 0x0002;
        const int SWP_NOZORDER = 0x0004;
        const int SWP_FRAMECHANGED = 0x0020;
        const int WS_CAPTION = 0x00C00000;
        const int WS_VISIBLE = 0x10000000;
        const int WS_CLIPSIBLINGS = 0x04000000;
        const int WS_CLIPCHILDREN = 0x02000000;
        const int WS_SYSMENU = 0x00080000;
        const int WS_OVERLAPPED = 0x00000000;
        const int WM_SETICON = 0x80;
        const int ICON_SMALL = 0;
        const int ICON_BIG = 1;
        const int SC_MAXIMIZE = 0xF030;
        const int SC_MINIMIZE = 0xF020;
        const int SC_RESTORE = 0xF120;
        const int SC_SIZE = 0xF000;
        const uint MF_ENABLED = 0;
        const uint MF_GRAYED = 1;

        private Window owner;
        private bool HideDialogIcon = false;
        private bool HideButtons = false;

        private ButtonsHider() { }
        /// <summary>
        /// The event subscription keeps this object alive as long as the window, so callers need
        /// not hold the returned instance.
        /// </summary>
        private ButtonsHider(Window _owner) { owner = _owner; owner.SourceInitialized += new EventHandler(Owner_SourceInitialized); }
        public static ButtonsHider CreateHider(Window owner)
        {
            return CreateHider(owner, true, true);
        }

        /// <summary>
        /// Must be called before the window's native handle is created; a handler added after
        /// SourceInitialized has fired never runs.
        /// </summary>
        public static ButtonsHider CreateHider(Window owner, bool bHideDialogIcon, bool bHideButtons)
        {
            return new ButtonsHider(owner) { HideDialogIcon = bHideDialogIcon, HideButtons = bHideButtons };
        }

        void Owner_SourceInitialized(object sender, EventArgs e)
        {
            // Does nothing when neither option is set or when no handle exists yet.
            if (!HideButtons && !HideDialogIcon) return;
            IntPtr handle = (new WindowInteropHelper(owner)).Handle;
            if (handle == IntPtr.Zero) return;

            IntPtr sysMenu = GetSystemMenu(handle, false);
            if (HideButtons)
            {
                int oldStyle = GetWindowLong(handle, GWL_STYLE);
                SetWindowLong(handle, GWL_STYLE, oldStyle & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX);

                EnableMenuItem(sysMenu, SC_MAXIMIZE, MF_GRAYED);
                EnableMenuItem(sysMenu, SC_MINIMIZE, MF_GRAYED);
                EnableMenuItem(sysMenu, SC_RESTORE, MF_GRAYED);
            }
            // Runs whether or not the buttons are hidden, as long as a handle exists and one
            // option is set.
            if (owner.ResizeMode == ResizeMode.NoResize) EnableMenuItem(sysMenu, SC_SIZE, MF_GRAYED);

            int oldExStyle = -1;
            if (HideDialogIcon)
            {
                oldExStyle = GetWindowLong(handle, GWL_EXSTYLE);
                // Adding the modal-frame extended style and clearing the small and big icons
                // together is what hides the title-bar icon.
                SetWindowLong(handle, GWL_EXSTYLE, oldExStyle | WS_EX_DLGMODALFRAME);

                SendMessage(handle, WM_SETICON, (IntPtr)ICON_SMALL, IntPtr.Zero);
                SendMessage(handle, WM_SETICON, (IntPtr)ICON_BIG, IntPtr.Zero);
            }

            // Style changes made through SetWindowLong are not drawn until the frame is
            // recalculated; this call forces that without moving, resizing or reordering the
            // window.
            SetWindowPos(handle, IntPtr.Zero, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOZORDER | SWP_FRAMECHANGED);
        }
    }
    
}
