/*
 * Finds another process's top-level window and acts on it through user32: it restores and focuses
 * the window, posts it a close request, or strips a window's minimize button. Both public calls
 * that take a Process go through FindMainWindow. That method first uses the window .NET reports
 * for the process. When there is none, it walks the top-level frame-host windows for one with a
 * child owned by that process. A zero handle means no window was found, and the callers then do
 * nothing.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace DRAVEVIO.Robotics.Tpu.Common
{
    /// <summary>
    /// Windows of other processes. An app's (UWP) window belongs to the frame host that shows it,
    /// so it is found through the app's window inside that frame. Windows only.
    /// </summary>
    public static class ProcessHelper
    {
        private const int _swRestore = 9;
        private const uint _wmClose = 0x0010;
        private const int _gwlStyle = -16;
        private const int _wsMinimizeBox = 0x00020000;

        public static void BringProcessToFront(Process process)
        {
            IntPtr window = FindMainWindow(process);
            if (window == IntPtr.Zero)
                return;

            // Restoring first brings back a minimized window, which focusing alone would leave
            // minimized.
            ShowWindow(window, _swRestore);
            SetForegroundWindow(window);
        }

        /// <summary>
        /// Asks the process's main window to close; false when it has none.
        /// </summary>
        public static bool CloseUwpMainWindow(Process process)
        {
            IntPtr window = FindMainWindow(process);
            // PostMessage queues the close and returns at once. True means the message was queued,
            // not that the window closed.
            return window != IntPtr.Zero && PostMessage(window, _wmClose, IntPtr.Zero, IntPtr.Zero);
        }

        public static void DisableMinimizeButton(IntPtr window)
        {
            // Reads the current style and clears only the minimize bit, so every other style flag
            // is kept.
            SetWindowLong(window, _gwlStyle, GetWindowLong(window, _gwlStyle) & ~_wsMinimizeBox);
        }

        private static IntPtr FindMainWindow(Process process)
        {
            // Refresh drops cached process data, so MainWindowHandle is read anew instead of
            // coming from an earlier query.
            process.Refresh();
            if (process.MainWindowHandle != IntPtr.Zero)
                return process.MainWindowHandle;

            IntPtr found = IntPtr.Zero;
            EnumWindows((frame, _) =>
            {
                var className = new StringBuilder(256);
                GetClassName(frame, className, className.Capacity);
                if (className.ToString() == "ApplicationFrameWindow")
                {
                    EnumChildWindows(frame, (child, __) =>
                    {
                        GetWindowThreadProcessId(child, out uint processId);
                        // The frame, not the child, is the window that callers restore or close.
                        if (processId == process.Id)
                            found = frame;
                        return found == IntPtr.Zero;
                    }, IntPtr.Zero);
                }
                // Returning false stops both enumerations as soon as a frame is found, so the
                // first matching frame wins.
                return found == IntPtr.Zero;
            }, IntPtr.Zero);
            return found;
        }

        private delegate bool EnumWindowsProc(IntPtr window, IntPtr parameter);

        [DllImport("user32.dll")]
        private static extern bool EnumWindows(EnumWindowsProc callback, IntPtr parameter);

        [DllImport("user32.dll")]
        private static extern bool EnumChildWindows(IntPtr parent, EnumWindowsProc callback, IntPtr parameter);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr window, StringBuilder className, int maxCount);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr window, out uint processId);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr window, int command);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr window);

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr window, uint message, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "GetWindowLongW")]
        private static extern int GetWindowLong(IntPtr window, int index);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongW")]
        private static extern int SetWindowLong(IntPtr window, int index, int newLong);
    }
}
