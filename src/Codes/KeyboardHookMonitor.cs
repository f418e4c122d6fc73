using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using KeyGuard.Core;

namespace Codes
{
    /// <summary>
    /// Owns the low-level keyboard hook. Windows calls a low-level hook on the thread that
    /// installed it, and only while that thread waits for messages, so the hook lives on its own
    /// thread with a message loop.
    /// </summary>
    public sealed class KeyboardHookMonitor : IDisposable
    {
        private readonly Func<int, bool, bool> m_handler;
        // Kept in a field so the delegate handed to Windows is never collected.
        private readonly NativeMethods.LowLevelKeyboardProc m_proc;
        private readonly object m_gate = new object();
        private Thread m_thread;
        private uint m_threadId;
        private volatile bool m_installed;
        private volatile Exception m_lastError;
        private long m_maxCallbackTicks;

        /// <summary>
        /// The handler gets the virtual-key code and whether the key went down, and returns true to
        /// let the key through or false to swallow it.
        /// </summary>
        public KeyboardHookMonitor(Func<int, bool, bool> handler)
        {
            m_handler = handler;
            m_proc = this.HookCallback;
        }

        public bool IsRunning
        {
            get { return m_installed; }
        }

        public Exception LastError
        {
            get { return m_lastError; }
        }

        public double MaxCallbackMilliseconds
        {
            get { return Interlocked.Read(ref m_maxCallbackTicks) * 1000.0 / Stopwatch.Frequency; }
        }

        public void ResetStatistics()
        {
            Interlocked.Exchange(ref m_maxCallbackTicks, 0);
        }

        /// <summary>
        /// Returns once the hook thread has tried to install the hook: true when it is installed.
        /// </summary>
        public bool Start()
        {
            lock (m_gate)
            {
                if (m_installed) return true;
                using (var ready = new ManualResetEvent(false))
                {
                    var thread = new Thread(() => this.Run(ready)) { IsBackground = true, Name = "KeyboardHook" };
                    thread.Start();
                    ready.WaitOne();
                    if (m_installed) m_thread = thread;
                }
                return m_installed;
            }
        }

        public bool Restart()
        {
            lock (m_gate)
            {
                Stop();
                return Start();
            }
        }

        private void Run(ManualResetEvent ready)
        {
            NativeMethods.MSG msg;
            try
            {
                m_threadId = NativeMethods.GetCurrentThreadId();
                // Creates the thread's message queue, so a quit posted right after start arrives.
                NativeMethods.PeekMessage(out msg, IntPtr.Zero, 0, 0, 0);
                IntPtr hook = NativeMethods.SetWindowsHookEx(NativeMethods.WH_KEYBOARD_LL, m_proc, NativeMethods.GetModuleHandle(null), 0);
                if (hook == IntPtr.Zero)
                {
                    m_lastError = new Win32Exception(Marshal.GetLastWin32Error());
                    ready.Set();
                    return;
                }
                m_installed = true;
                ready.Set();
                while (NativeMethods.GetMessage(out msg, IntPtr.Zero, 0, 0) > 0)
                {
                }
                m_installed = false;
                NativeMethods.UnhookWindowsHookEx(hook);
            }
            catch (Exception ex)
            {
                m_installed = false;
                m_lastError = ex;
                ready.Set();
            }
        }

        private void Stop()
        {
            Thread thread = m_thread;
            m_thread = null;
            if (thread == null) return;
            NativeMethods.PostThreadMessage(m_threadId, NativeMethods.WM_QUIT, IntPtr.Zero, IntPtr.Zero);
            thread.Join(1000);
            m_installed = false;
        }

        private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            int message = wParam.ToInt32();
            bool isDown = message == NativeMethods.WM_KEYDOWN || message == NativeMethods.WM_SYSKEYDOWN;
            bool isUp = message == NativeMethods.WM_KEYUP || message == NativeMethods.WM_SYSKEYUP;
            if (nCode >= 0 && (isDown || isUp))
            {
                long started = Stopwatch.GetTimestamp();
                bool pass = true;
                try
                {
                    var data = (NativeMethods.KBDLLHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(NativeMethods.KBDLLHOOKSTRUCT));
                    pass = m_handler((int)data.vkCode, isDown);
                }
                catch (Exception ex)
                {
                    AppLogger.Error("keyboard hook callback failed", ex);
                }
                long elapsed = Stopwatch.GetTimestamp() - started;
                if (elapsed > Interlocked.Read(ref m_maxCallbackTicks)) Interlocked.Exchange(ref m_maxCallbackTicks, elapsed);
                // A non-zero answer keeps the key from every later hook and the application.
                if (!pass) return new IntPtr(1);
            }
            return NativeMethods.CallNextHookEx(IntPtr.Zero, nCode, wParam, lParam);
        }

        public void Dispose()
        {
            lock (m_gate)
            {
                Stop();
            }
        }
    }
}
