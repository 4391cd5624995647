using System.Runtime.InteropServices;
using System.Windows;
using System.Diagnostics;
using System.Windows.Interop;
using System.ComponentModel;
using System;

namespace BrineLia.BrabevelWPF
{
    public static class WindowMessages
    {
        const int WM_QUIT = 0x0012;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern sbyte GetMessage(out MSG lpMsg, IntPtr hwnd, uint wMsgFilterMin, uint wMsgFilterMax);
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool TranslateMessage(ref MSG lpMsg);
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int DispatchMessage(ref MSG lpMsg);

        /// <summary>
        /// Runs a blocking message loop on the calling thread until the window starts closing,
        /// closes, or WM_QUIT arrives; a null window returns at once. Both event handlers share the
        /// captured flag, so either event ends the loop.
        /// </summary>
        public static void DoWhileExit(Window window)
        {
            
            if (window != null)
            {
                bool isJob = true;
                window.Closing += new CancelEventHandler((object e, CancelEventArgs a) => {
                    Trace.TraceInformation("Window closing"); 
                    isJob = false; 
                });
                window.Closed += new EventHandler((object e, EventArgs a) => {
                    Trace.TraceInformation("Window closed"); 
                    isJob = false; 
                });

                Trace.TraceInformation("Start Translate Message");
                MSG message;
                // A zero window handle with zero filters takes every message for this thread.
                // GetMessage returns -1 on error, which ends the loop here; for WM_QUIT it returns
                // 0, so the flag below stops the loop instead.
                while (GetMessage(out message, IntPtr.Zero, 0, 0) != -1)
                {
                    if (message.message == WM_QUIT) isJob = false;
                    // (we can filter some messages...)
                    TranslateMessage(ref message);
                    DispatchMessage(ref message);
                    // Checked after dispatch, so the message that cleared the flag is still
                    // translated and dispatched.
                    if (!isJob) break;// Break the while loop when from Exit method
                }
                Trace.TraceInformation("Exit Translate Message");
            }
           
        }
    }
}
