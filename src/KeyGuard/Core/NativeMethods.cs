/*
 * Declares the user32 and kernel32 entry points, message and hook structures, and constants used
 * by the keyboard hook thread, the foreground-window lookup and the package check. The structures
 * copy the Win32 layouts field by field, so their order and field sizes must stay as written for
 * marshalling. TryGetProcessImagePath is the one method with a body. It opens a process with
 * limited query rights, reads its image path and closes the handle in every case.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace KeyGuard.Core
{
    /// <summary>
    /// The user32 and kernel32 calls of the engine, the foreground lookup and the keyboard hook.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Low-level hook id. This hook type is called on the installing thread, so the process's
        /// own module handle and thread id 0 can be passed.
        /// </summary>
        public const int WH_KEYBOARD_LL = 13;
        /// <summary>
        /// Key messages arrive as the hook's wParam. The SYS variants come with Alt held or for
        /// F10, and the monitor treats them like the plain ones.
        /// </summary>
        public const int WM_KEYDOWN = 0x0100;
        public const int WM_KEYUP = 0x0101;
        public const int WM_SYSKEYDOWN = 0x0104;
        public const int WM_SYSKEYUP = 0x0105;
        /// <summary>
        /// Posted to the hook thread to end its GetMessage loop.
        /// </summary>
        public const uint WM_QUIT = 0x0012;
        /// <summary>
        /// Access right that QueryFullProcessImageName needs; it is granted for more processes than
        /// full query rights.
        /// </summary>
        private const uint ProcessQueryLimitedInformation = 0x1000;

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        /// <summary>
        /// Filled by GetMessage and PeekMessage; the hook thread only pumps messages and never
        /// reads these fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MSG
        {
            public IntPtr hwnd;
            public uint message;
            public IntPtr wParam;
            public IntPtr lParam;
            public uint time;
            public POINT pt;
        }

        /// <summary>
        /// Reached through the hook's lParam. The IntPtr-sized last field keeps the layout right in
        /// both 32- and 64-bit processes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct KBDLLHOOKSTRUCT
        {
            public uint vkCode;
            public uint scanCode;
            public uint flags;
            public uint time;
            public IntPtr dwExtraInfo;
        }

        /// <summary>
        /// Return true to continue the enumeration, false to stop it.
        /// </summary>
        public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        /// <summary>
        /// The delegate passed to SetWindowsHookEx must be kept alive by the caller, because
        /// Windows holds only a raw function pointer.
        /// </summary>
        public delegate IntPtr LowLevelKeyboardProc(int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Returns the window's thread id; the process id comes out through processId.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);

        /// <summary>
        /// Returns the number of characters copied, or 0 on failure; nMaxCount must not exceed the
        /// buffer's capacity.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetClassNameW", CharSet = CharSet.Unicode)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetCursorPos(out POINT lpPoint);

        /// <summary>
        /// The high bit of the result is set while the key is down.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern short GetAsyncKeyState(int vKey);

        /// <summary>
        /// SetLastError lets the caller read the failure code with Marshal.GetLastWin32Error right
        /// after a zero handle.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowsHookExW", SetLastError = true)]
        public static extern IntPtr SetWindowsHookEx(int idHook, LowLevelKeyboardProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        public static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Declared as int because it returns -1 on error, 0 on WM_QUIT and a positive value
        /// otherwise, so a loop must test &gt; 0.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetMessageW")]
        public static extern int GetMessage(out MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax);

        /// <summary>
        /// With wRemoveMsg 0 it only peeks, and the call also creates the calling thread's message
        /// queue.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "PeekMessageW")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PeekMessage(out MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax, uint wRemoveMsg);

        /// <summary>
        /// Fails when the target thread has no message queue yet.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "PostThreadMessageW")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostThreadMessage(uint idThread, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentThreadId();

        /// <summary>
        /// With null, it returns the handle of the process's executable module.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetModuleHandleW", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetModuleHandle(string lpModuleName);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr OpenProcess(uint dwDesiredAccess, bool bInheritHandle, int dwProcessId);

        [DllImport("kernel32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// lpdwSize is counted in characters: the buffer capacity on input, and the path length
        /// without the terminator on success.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "QueryFullProcessImageNameW", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool QueryFullProcessImageName(IntPtr hProcess, uint dwFlags, StringBuilder lpExeName, ref uint lpdwSize);

        /// <summary>
        /// Returns ERROR_INSUFFICIENT_BUFFER and sets the length when the process is packaged and
        /// the buffer is too small, or APPMODEL_ERROR_NO_PACKAGE when it is not packaged.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetCurrentPackageFullName(ref uint packageFullNameLength, StringBuilder packageFullName);

        /// <summary>
        /// Full image path of the process, or null when it cannot be opened or read.
        /// </summary>
        public static string TryGetProcessImagePath(int pid)
        {
            try
            {
                // Gives zero, and so null, when access is denied or no such process exists.
                IntPtr handle = OpenProcess(ProcessQueryLimitedInformation, false, pid);
                if (handle == IntPtr.Zero) return null;
                try
                {
                    // Room for 1024 characters; a longer path makes the query fail and the method
                    // returns null.
                    var builder = new StringBuilder(1024);
                    uint size = (uint)builder.Capacity;
                    // size now holds the written length, so only the path is taken and not the
                    // rest of the buffer.
                    return QueryFullProcessImageName(handle, 0, builder, ref size) ? builder.ToString(0, (int)size) : null;
                }
                finally
                {
                    // Runs on both the success and the failure path, so the handle is always
                    // closed.
                    CloseHandle(handle);
                }
            }
            catch
            {
                // Any exception from the native calls becomes null as well.
                return null;
            }
        }
    }
}
