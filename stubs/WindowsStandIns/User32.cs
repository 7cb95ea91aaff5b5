// Stand-in for Windows' user32 (DLL_Import.User32): a P/Invoke of user32 throws EntryPointNotFoundException under Mono.
using System;

namespace DLL_Import
{
    /// <summary>
    /// The two calls the login window makes to be dragged by its client area. ReleaseCapture
    /// reports success; SendMessage (WM_NCLBUTTONDOWN 161 with HTCAPTION 2) does nothing else
    /// here and returns IntPtr.Zero.
    /// </summary>
    public static class User32
    {
        public static bool ReleaseCapture()
        {
            return true;
        }

        public static IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam)
        {
            return IntPtr.Zero;
        }
    }
}
