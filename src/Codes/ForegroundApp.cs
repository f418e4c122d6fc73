/*
 * Describes the foreground window: its owning process id, file name and image path, and whether
 * that process can be opened for querying. GetForeground returns the cached result while the same
 * window stays in the foreground for under 200 ms; otherwise it resolves the window again through
 * Get. When the owner's file name equals Strings.ac(), Get looks for a child window of class
 * Strings.Dk() and reports that child's process instead. If no file name is found, Get falls back
 * to the Process class.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using KeyGuard.Core;

namespace Codes
{
    public struct WindowInfo
    {
        public IntPtr Handle;
        public int ProcessId;
        public string ProcessName;
        public string ExePath;
        /// <summary>
        /// False only when no window is in the foreground; the other fields are then left at their
        /// defaults.
        /// </summary>
        public bool IsValidWindow;
        /// <summary>
        /// True when the owning process could not be opened for query information.
        /// </summary>
        public bool IsProtected;
        public bool HasNoProcessName { get { return string.IsNullOrEmpty(ProcessName); } }
    }

    // 포그라운드 감지: 윈도우가 바뀔 때만 재조회, 짧은 캐시 유지.
    public sealed class ForegroundWindowResolver
    {
        private const int CacheMs = 200;
        private const uint ProcessQueryInformation = 0x0400;
        /// <summary>
        /// Volatile reference to an immutable entry, so callers on different threads always see a
        /// matching window and timestamp.
        /// </summary>
        private volatile CacheEntry m_cache;

        public WindowInfo GetForeground()
        {
            IntPtr hwnd = NativeMethods.GetForegroundWindow();
            int now = Environment.TickCount;
            CacheEntry cache = m_cache;
            // The TickCount difference stays correct across wraparound; for example, an entry made
            // at 100 is reused at 250 for the same handle but not at 300.
            if (cache != null && cache.Window.Handle == hwnd && now - cache.CachedAt < CacheMs)
            {
                return cache.Window;
            }

            WindowInfo info = Get(hwnd);
            m_cache = new CacheEntry(info, now);
            return info;
        }

        private sealed class CacheEntry
        {
            public readonly WindowInfo Window;
            public readonly int CachedAt;
            public CacheEntry(WindowInfo window, int cachedAt)
            {
                this.Window = window;
                this.CachedAt = cachedAt;
            }
        }

        private static WindowInfo Get(IntPtr hwnd)
        {
            var info = new WindowInfo();
            info.Handle = hwnd;
            info.IsValidWindow = hwnd != IntPtr.Zero;
            if (hwnd == IntPtr.Zero) return info;

            uint pid;
            NativeMethods.GetWindowThreadProcessId(hwnd, out pid);
            // A zero pid leaves the name and path null, and KeyFilter.IsReservedName treats a null
            // name as reserved.
            if (pid == 0) return info;

            string imagePath = NativeMethods.TryGetProcessImagePath((int)pid);
            string processName = Name(imagePath);
            int resolvedProcessId = (int)pid;

            if (string.Equals(processName, Strings.ac(), StringComparison.OrdinalIgnoreCase))
            {
                int childPid = GetBestChildProcessId(hwnd);
                if (childPid > 0)
                {
                    string childImagePath = NativeMethods.TryGetProcessImagePath(childPid);
                    string childProcessName = Name(childImagePath);
                    // The child is adopted only if its name resolves; otherwise the host's own
                    // name and pid stay.
                    if (!string.IsNullOrEmpty(childProcessName))
                    {
                        resolvedProcessId = childPid;
                        imagePath = childImagePath;
                        processName = childProcessName;
                    }
                }
            }

            // The fallback uses the window's original pid, and MainModule can throw when access is
            // refused, so only the name is reliably filled here.
            if (string.IsNullOrEmpty(processName))
            {
                try
                {
                    using (Process process = Process.GetProcessById((int)pid))
                    {
                        processName = process.ProcessName + Strings.aR();
                        try { imagePath = process.MainModule.FileName; }
                        catch { }
                    }
                }
                catch { }
            }

            info.ProcessId = resolvedProcessId;
            info.ProcessName = processName;
            info.ExePath = imagePath;
            // Tested for the resolved pid, so for a substituted child it is the child's process
            // that is checked.
            info.IsProtected = IsProtectedProcess(resolvedProcessId);
            return info;
        }

        private static int GetBestChildProcessId(IntPtr parent)
        {
            var state = new ChildWindowSearch();
            state.FoundProcessId = 0;
            try
            {
                NativeMethods.EnumChildWindows(parent, new NativeMethods.EnumWindowsProc(state.OnChildWindow), IntPtr.Zero);
            }
            catch { }
            return state.FoundProcessId;
        }

        private sealed class ChildWindowSearch
        {
            public int FoundProcessId;
            internal bool OnChildWindow(IntPtr child, IntPtr lp)
            {
                var builder = new StringBuilder(128);
                // Class names longer than 127 characters are cut off at the buffer size.
                NativeMethods.GetClassName(child, builder, builder.Capacity);
                if (builder.ToString() == Strings.Dk())
                {
                    uint childPid;
                    NativeMethods.GetWindowThreadProcessId(child, out childPid);
                    if (childPid != 0)
                    {
                        FoundProcessId = (int)childPid;
                        // Returning false stops EnumChildWindows at the first matching child.
                        return false;
                    }
                }
                return true;
            }
        }

        private static bool IsProtectedProcess(int ownerProcessId)
        {
            IntPtr handle = NativeMethods.OpenProcess(ProcessQueryInformation,
                false, ownerProcessId);
            if (handle == IntPtr.Zero)
            {
                // A process that can't be opened with PROCESS_QUERY_INFORMATION (0x0400) counts as
                // protected; a handle that does open is closed at once.
                return true;
            }
            NativeMethods.CloseHandle(handle);
            return false;
        }

        private static string Name(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            try
            {
                // Path.GetFileName throws for paths with invalid characters; null is returned
                // instead.
                return Path.GetFileName(path);
            }
            catch
            {
                return null;
            }
        }
    }
}
