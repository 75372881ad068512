/*
 * Interop pieces for handing a string to another window: the WM_COPYDATA message number (74, that
 * is 0x4A), the COPYDATASTRUCT layout and a SendMessage overload that passes that struct by
 * reference.
 */
using System;
using System.Runtime.InteropServices;

namespace CaltaLor.Utils
{
    /// <summary>
    /// Windows API
    /// </summary>
    public static class ApiUtil
    {
        public const int WM_COPYDATA = 74;

        /// <summary>
        /// WM_COPYDATA消息携带的数据
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            /// <summary>
            /// Sequential layout keeps the native field order: dwData, cbData, then the pointer to
            /// which lpData is marshalled as an ANSI string.
            /// </summary>
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int msg, int wParam, ref COPYDATASTRUCT lParam);
    }
}
