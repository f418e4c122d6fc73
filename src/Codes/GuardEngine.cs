/*
 * Runs keyboard protection. A low-level keyboard hook feeds every key event to HandleKeyEvent,
 * which records key state and decides whether a key-down is swallowed. A 500 ms thread-pool timer
 * checks the licence, the emergency-release chord, the auto-release timeout, cursor idleness and
 * hook health. Activate resets the per-session state under m_gate and saves that protection is on;
 * Release clears that state and saves the opposite. ReloadConfig rebuilds the policy and key
 * filters and swaps them in as whole references. The timer only starts in StartHook, and Dispose
 * stops it before disposing the hook.
 */
using System;
using System.Threading;
using KeyGuard.Core;

namespace Codes
{
    public sealed class GuardEngine : IDisposable
    {
        /// <summary>
        /// Ctrl+Alt+Shift+F12 must stay held this long before the backstop releases protection.
        /// </summary>
        private const int EmergencyReleaseHoldMs = 3000;
        private const int IdleAlertSeconds = 180;
        private const int HookRefreshMinutes = 10;
        private const int BackstopTickMs = 500;

        private readonly KeyboardHookMonitor m_hook;
        private readonly Timer m_backstop;
        private readonly object m_gate = new object();
        /// <summary>
        /// Both are indexed by virtual-key code: m_keyState tracks which keys the hook has seen
        /// down, and m_blockedDown marks swallowed key-downs so that their key-ups can be swallowed
        /// too.
        /// </summary>
        private readonly bool[] m_keyState = new bool[256];
        private readonly bool[] m_blockedDown = new bool[256];
        private readonly ForegroundWindowResolver m_foreground = new ForegroundWindowResolver();
        private AccessGuard m_policy;
        /// <summary>
        /// Replaced as a whole by ReloadConfig; readers copy the reference once per decision.
        /// </summary>
        private volatile ComboSet m_passFilter = ComboSet.Empty;
        private volatile ComboSet m_blockFilter = ComboSet.Empty;
        private volatile bool m_globalPassEnabled;
        private volatile bool m_protectionActive;
        private DateTime m_protectionStart;
        /// <summary>
        /// Tick at which the emergency chord was first seen fully held, or 0 while it isn't held.
        /// </summary>
        private int m_emergencyKeySince;
        private int m_lastKeyEventTick;
        private long m_blockedCount;
        private long m_passedCount;
        private bool m_idleAlerted;
        private NativeMethods.POINT m_lastCursorPoint;
        private int m_lastCursorMoveTick;
        private bool m_licenseWarned;
        private int m_lastLicenseCheckTick;
        private KeyGuard.Core.AppConfig m_config;
        private EventHandler m_statusChanged;
        private EventHandler<string> m_releaseOccurred;
        private string m_lastReleaseReason;

        public GuardEngine(KeyGuard.Core.AppConfig config)
        {
            this.Config = KeyGuard.Core.AppConfig.Ensure(config);
            this.m_policy = new AccessGuard(this.Config);
            m_globalPassEnabled = this.Config.GlobalPassEnabled;
            m_passFilter = new ComboSet(this.Config.PassKeyList);
            m_blockFilter = new ComboSet(this.Config.BlockKeyList);
            m_hook = new KeyboardHookMonitor(this.HandleKeyEvent);
            // Created stopped; StartHook starts the 500 ms schedule.
            m_backstop = new Timer(this.BackstopTick, null, Timeout.Infinite, Timeout.Infinite);
            m_lastCursorMoveTick = Environment.TickCount;
        }

        public KeyGuard.Core.AppConfig Config
        {
            get { return m_config; }
            private set { m_config = value; }
        }

        /// <summary>
        /// Lock-free subscription: if another thread changes the delegate between the read and the
        /// compare-exchange, the loop retries with the newer value, so no concurrent add or remove
        /// is lost.
        /// </summary>
        public void AddStatusChangedHandler(EventHandler value)
        {
            EventHandler expected = m_statusChanged;
            while (true)
            {
                EventHandler desired = (EventHandler)Delegate.Combine(expected, value);
                EventHandler actual = Interlocked.CompareExchange(ref m_statusChanged, desired, expected);
                if (actual == expected) break;
                expected = actual;
            }
        }

        public void RemoveStatusChangedHandler(EventHandler value)
        {
            EventHandler expected = m_statusChanged;
            while (true)
            {
                EventHandler desired = (EventHandler)Delegate.Remove(expected, value);
                EventHandler actual = Interlocked.CompareExchange(ref m_statusChanged, desired, expected);
                if (actual == expected) break;
                expected = actual;
            }
        }

        /// <summary>
        /// Subscribers receive every user-facing message raised through RaiseReleaseOccurred, not
        /// only release notices.
        /// </summary>
        public void AddMessageHandler(EventHandler<string> value)
        {
            EventHandler<string> expected = m_releaseOccurred;
            while (true)
            {
                EventHandler<string> desired = (EventHandler<string>)Delegate.Combine(expected, value);
                EventHandler<string> actual = Interlocked.CompareExchange(ref m_releaseOccurred, desired, expected);
                if (actual == expected) break;
                expected = actual;
            }
        }

        public void RemoveMessageHandler(EventHandler<string> value)
        {
            EventHandler<string> expected = m_releaseOccurred;
            while (true)
            {
                EventHandler<string> desired = (EventHandler<string>)Delegate.Remove(expected, value);
                EventHandler<string> actual = Interlocked.CompareExchange(ref m_releaseOccurred, desired, expected);
                if (actual == expected) break;
                expected = actual;
            }
        }

        public bool IsActive
        {
            get { return m_protectionActive; }
        }

        public DateTime ActivatedAt
        {
            get { return m_protectionStart; }
        }

        public DateTime? AutoReleaseAt
        {
            get
            {
                if (!m_protectionActive || this.Config.AutoReleaseMinutes <= 0) return null;
                return m_protectionStart.AddMinutes(this.Config.AutoReleaseMinutes);
            }
        }

        public long BlockedCount
        {
            // Interlocked.Read keeps the 64-bit read atomic in 32-bit processes.
            get { return Interlocked.Read(ref m_blockedCount); }
        }

        public long PassedCount
        {
            get { return Interlocked.Read(ref m_passedCount); }
        }

        public bool IsHookRunning
        {
            get { return m_hook.IsRunning; }
        }

        public ForegroundWindowResolver ForegroundTracker
        {
            get { return m_foreground; }
        }

        public void StartHook()
        {
            bool installed = m_hook.Start();
            // The timer starts before the install result is checked, so it runs even when
            // installation failed.
            m_backstop.Change(BackstopTickMs, BackstopTickMs);
            if (!installed)
            {
                AppLogger.Error(Strings.ar() + (m_hook.LastError == null ? Strings.aS() : m_hook.LastError.Message));
                RaiseReleaseOccurred(KeyGuard.Localization.Lang.Get(Strings.@as()));
                return;
            }
            AppLogger.Info(Strings.aT());
        }

        public void Activate()
        {
            TryActivate();
        }

        /// <summary>
        /// A licence failure warns only once until ReloadConfig clears the flag; later attempts
        /// fail silently.
        /// </summary>
        private void TryActivate()
        {
            LicenseStatus status = LicenseService.GetStatus(this.Config);
            if (!LicenseService.A(status))
            {
                if (!m_licenseWarned)
                {
                    m_licenseWarned = true;
                    AppLogger.Warn(Strings.at() + status.State.ToString());
                    RaiseReleaseOccurred(KeyGuard.Localization.Lang.Get(status.State == Mode.Running ? Strings.au() : Strings.aU()));
                }
                return;
            }

            lock (m_gate)
            {
                // Re-checked under the lock so two concurrent activations can't both reset the
                // session.
                if (m_protectionActive) return;

                // Starts the hook here if StartHook didn't or the hook has stopped; a failed start
                // leaves protection off.
                if (!m_hook.IsRunning && !m_hook.Start())
                {
                    AppLogger.Error(Strings.aV());
                    RaiseReleaseOccurred(KeyGuard.Localization.Lang.Get(Strings.av()));
                    return;
                }

                m_protectionActive = true;
                m_protectionStart = DateTime.Now;
                m_idleAlerted = false;
                m_emergencyKeySince = 0;
                m_lastKeyEventTick = Environment.TickCount;
                NativeMethods.GetCursorPos(out m_lastCursorPoint);
                m_lastCursorMoveTick = Environment.TickCount;
                // Counters restart with each activation, so BlockedCount and PassedCount cover
                // only the current session.
                Interlocked.Exchange(ref m_blockedCount, 0);
                Interlocked.Exchange(ref m_passedCount, 0);
                m_hook.ResetStatistics();
                Array.Clear(m_keyState, 0, m_keyState.Length);
                Array.Clear(m_blockedDown, 0, m_blockedDown.Length);
                // Events are ignored while protection is off, so modifiers already held at
                // activation would otherwise read as up; their current state is read from the
                // system instead.
                SynchronizeModifiers();
            }

            AppLogger.Info(Strings.aW());
            WriteConfig(true);
            RaiseStatusChanged();
        }

        public void Release(string reason)
        {
            bool wasActive;
            lock (m_gate)
            {
                // Only a change from active to inactive logs, saves and notifies; repeated calls
                // just clear state.
                wasActive = m_protectionActive;
                m_protectionActive = false;
                m_emergencyKeySince = 0;
            }
            Array.Clear(m_keyState, 0, m_keyState.Length);
            Array.Clear(m_blockedDown, 0, m_blockedDown.Length);

            if (wasActive)
            {
                LastReleaseReason = reason;
                WriteConfig(false);
                AppLogger.Info(Strings.aw() + reason);
                RaiseStatusChanged();
            }
        }

        private void WriteConfig(bool isRunning)
        {
            // Skips the disk write when the stored flag already matches, so repeated activations
            // or releases don't rewrite the file.
            if (this.Config.GuardWasActive == isRunning) return;
            this.Config.GuardWasActive = isRunning;
            ConfigStorage.Save(this.Config);
        }

        public string LastReleaseReason
        {
            get { return m_lastReleaseReason; }
            private set { m_lastReleaseReason = value; }
        }

        public void ReloadConfig()
        {
            // Rebuilds from whatever the current Config object now holds, normalizing it in place
            // first, and then recreates the policy and both filters from it.
            this.Config = KeyGuard.Core.AppConfig.Ensure(this.Config);
            m_policy = new AccessGuard(this.Config);
            m_passFilter = new ComboSet(this.Config.PassKeyList);
            m_blockFilter = new ComboSet(this.Config.BlockKeyList);
            m_globalPassEnabled = this.Config.GlobalPassEnabled;
            // Lets the next failed licence check warn again.
            m_licenseWarned = false;
        }

        public MatchResult Evaluate(out WindowInfo foreground, out string message)
        {
            foreground = m_foreground.GetForeground();
            message = null;

            // Reserved or unnamed foreground processes get an Off verdict with an explanatory
            // message instead of a policy decision.
            if (KeyFilter.IsReservedName(foreground.ProcessName))
            {
                message = KeyGuard.Localization.Lang.Get(Strings.aX());
                MatchResult result = new MatchResult();
                result.Verdict = Toggle.Off;
                result.Message = message;
                return result;
            }

            return m_policy.Evaluate(foreground);
        }

        /// <summary>
        /// Hook callback: returns true to let the event through and false to swallow it.
        /// </summary>
        private bool HandleKeyEvent(int code, bool isDown)
        {
            // Codes outside the 256-entry tables, and every event while protection is off, pass
            // untouched.
            if (code < 0 || code >= 256) return true;
            if (!m_protectionActive) return true;

            // State is recorded before the modifier check, so presses and releases of modifiers
            // are tracked too.
            Volatile.Write(ref m_keyState[code], isDown);
            if (isDown) m_lastKeyEventTick = Environment.TickCount;

            // Modifiers themselves are never blocked; only the keys pressed with them are judged.
            if (IsModifier(code)) return true;

            if (!isDown)
            {
                // A key-up whose key-down was swallowed is swallowed as well and counted, so
                // applications don't see a lone release; other key-ups pass and clear the mark.
                if (Volatile.Read(ref m_blockedDown[code]))
                {
                    Volatile.Write(ref m_blockedDown[code], false);
                    Interlocked.Increment(ref m_blockedCount);
                    return false;
                }

                Volatile.Write(ref m_blockedDown[code], false);
                return true;
            }

            // PrintScreen and listed keys are checked even without a modifier.
            bool isRestricted = code == KeyTable.PrintScreenKey || m_blockFilter.Contains(code);
            // Unmodified keys that aren't restricted pass with no further checks, and Shift alone
            // doesn't count as a modifier here; for example, Shift+A passes, while Ctrl+A goes on
            // to ShouldBlockDown.
            if (!HasModifier() && !isRestricted) return true;

            bool blocked = ShouldBlockDown(code);
            // Remembered so the matching key-up gets the same treatment.
            Volatile.Write(ref m_blockedDown[code], blocked);
            return !blocked;
        }

        /// <summary>
        /// Checks run in a fixed order and the first match wins. System shortcuts and the global
        /// pass list let a key through even if the block list also names it. The block list then
        /// blocks in every application, and only after that does the foreground application's
        /// policy decide. Each path increments exactly one counter.
        /// </summary>
        private bool ShouldBlockDown(int code)
        {
            // Each judged key-down also refreshes the emergency chord timing, so a hold is noticed
            // between backstop ticks.
            CheckEmergencyRelease();

            if (KeyFilter.IsSystemShortcut(code, IsKeyDown))
            {
                Interlocked.Increment(ref m_passedCount);
                return false;
            }

            // Copied to a local so Count and Matches use the same set even if ReloadConfig swaps
            // it meanwhile.
            ComboSet passFilter = m_passFilter;
            if (m_globalPassEnabled && passFilter.Count > 0 && passFilter.Matches(code, m_keyState))
            {
                Interlocked.Increment(ref m_passedCount);
                return false;
            }

            ComboSet blockFilter = m_blockFilter;
            if (blockFilter.Count > 0 && blockFilter.Matches(code, m_keyState))
            {
                Interlocked.Increment(ref m_blockedCount);
                return true;
            }

            // Reached by a restricted key that the block list didn't match; without a modifier it
            // passes unless it is PrintScreen.
            if (!HasModifier() && code != KeyTable.PrintScreenKey)
            {
                Interlocked.Increment(ref m_passedCount);
                return false;
            }

            WindowInfo foreground = m_foreground.GetForeground();
            // Reserved or unnamed foreground processes are exempt here, the same as in Evaluate.
            if (KeyFilter.IsReservedName(foreground.ProcessName))
            {
                Interlocked.Increment(ref m_passedCount);
                return false;
            }

            if (m_policy.Evaluate(foreground).IsAllowed)
            {
                Interlocked.Increment(ref m_passedCount);
                return false;
            }

            Interlocked.Increment(ref m_blockedCount);
            return true;
        }

        private static bool IsModifier(int code)
        {
            // Virtual-key codes: 16–18 are Shift, Ctrl and Alt, 91–92 are the Windows keys, and
            // 160–165 are the left and right Shift, Ctrl and Alt.
            return (code >= 16 && code <= 18) || (code >= 91 && code <= 92) || (code >= 160 && code <= 165);
        }

        private bool HasModifier()
        {
            // Counts Ctrl, Alt and the Windows keys in generic and left/right forms; Shift is left
            // out.
            return Volatile.Read(ref m_keyState[17])
                || Volatile.Read(ref m_keyState[162])
                || Volatile.Read(ref m_keyState[163])
                || Volatile.Read(ref m_keyState[18])
                || Volatile.Read(ref m_keyState[164])
                || Volatile.Read(ref m_keyState[165])
                || Volatile.Read(ref m_keyState[91])
                || Volatile.Read(ref m_keyState[92]);
        }

        private void SynchronizeModifiers()
        {
            // GetAsyncKeyState sets the high bit, making the result negative, while the key is
            // down. Only the left/right and Windows codes are read; the generic codes keep their
            // tracked values.
            SetTrackedKey(162, NativeMethods.GetAsyncKeyState(162) < 0);
            SetTrackedKey(163, NativeMethods.GetAsyncKeyState(163) < 0);
            SetTrackedKey(164, NativeMethods.GetAsyncKeyState(164) < 0);
            SetTrackedKey(165, NativeMethods.GetAsyncKeyState(165) < 0);
            SetTrackedKey(160, NativeMethods.GetAsyncKeyState(160) < 0);
            SetTrackedKey(161, NativeMethods.GetAsyncKeyState(161) < 0);
            SetTrackedKey(91, NativeMethods.GetAsyncKeyState(91) < 0);
            SetTrackedKey(92, NativeMethods.GetAsyncKeyState(92) < 0);
        }

        private void SetTrackedKey(int code, bool value)
        {
            if (code >= 0 && code < 256) Volatile.Write(ref m_keyState[code], value);
        }

        private bool IsKeyDown(int code)
        {
            return code >= 0 && code < 256 && Volatile.Read(ref m_keyState[code]);
        }

        private bool AnyKeyDown(int a, int b, int c)
        {
            return IsKeyDown(a) || IsKeyDown(b) || IsKeyDown(c);
        }

        private void CheckEmergencyRelease()
        {
            // Each of Ctrl, Alt and Shift counts in its generic, left or right form; F12 is code
            // 123.
            bool ctrl = AnyKeyDown(17, 162, 163);
            bool alt = AnyKeyDown(18, 164, 165);
            bool shift = AnyKeyDown(16, 160, 161);
            bool f12 = IsKeyDown(123);

            if (ctrl && alt && shift && f12)
            {
                // Only the first tick of a continuous hold is kept; letting go of any of the four
                // keys resets it to 0.
                if (m_emergencyKeySince == 0)
                {
                    m_emergencyKeySince = Environment.TickCount;
                }
            }
            else
            {
                m_emergencyKeySince = 0;
            }
        }

        /// <summary>
        /// Timer callback. While protection is on, a licence failure, the emergency chord,
        /// auto-release or hook recovery ends the tick early, checked in that order.
        /// </summary>
        private void BackstopTick(object _)
        {
            try
            {
                int now = Environment.TickCount;
                LicenseService.A(this.Config, 24);
                if (!m_protectionActive) return;

                // Licence status is re-checked at most once every 60000 ms of ticks.
                if (now - m_lastLicenseCheckTick >= 60000)
                {
                    m_lastLicenseCheckTick = now;
                    if (!LicenseService.A(LicenseService.GetStatus(this.Config)))
                    {
                        Release(Strings.ax());
                        RaiseReleaseOccurred(KeyGuard.Localization.Lang.Get(Strings.aY()));
                        return;
                    }
                }

                CheckEmergencyRelease();
                // For example, a chord first held at tick 10000 releases on the first tick at or
                // after 13000, so the hold lasts between 3 and about 3.5 seconds.
                if (m_emergencyKeySince != 0 && now - m_emergencyKeySince >= EmergencyReleaseHoldMs)
                {
                    Release(Strings.ay());
                    RaiseReleaseOccurred(KeyGuard.Localization.Lang.Get(Strings.aZ()));
                    return;
                }

                if (this.Config.AutoReleaseMinutes > 0)
                {
                    // Measured in wall-clock time from m_protectionStart, so changes to the system
                    // clock shift the release time.
                    if ((DateTime.Now - m_protectionStart).TotalMinutes >= this.Config.AutoReleaseMinutes)
                    {
                        Release(Strings.az());
                        RaiseReleaseOccurred(KeyGuard.Localization.Lang.Translate(Strings.BA(), new object[] { ReleaseMinutes.DescribeMinutes(this.Config.AutoReleaseMinutes) }));
                        return;
                    }
                }

                NativeMethods.POINT currentPoint;
                if (NativeMethods.GetCursorPos(out currentPoint))
                {
                    // Any cursor movement restarts the idle count and re-arms the alert; after 180
                    // s without movement, one message is raised until the cursor moves again.
                    if (currentPoint.X != m_lastCursorPoint.X || currentPoint.Y != m_lastCursorPoint.Y)
                    {
                        m_lastCursorPoint = currentPoint;
                        m_lastCursorMoveTick = now;
                        m_idleAlerted = false;
                    }
                    else if (!m_idleAlerted && now - m_lastCursorMoveTick >= IdleAlertSeconds * 1000)
                    {
                        m_idleAlerted = true;
                        RaiseReleaseOccurred(KeyGuard.Localization.Lang.Get(Strings.Ba()));
                    }
                }

                if (!m_hook.IsRunning)
                {
                    // One restart is attempted; failure releases protection, and success resyncs
                    // modifiers whose key-ups may have been missed while the hook was down.
                    if (!m_hook.Restart())
                    {
                        AppLogger.Error(Strings.BB());
                        Release(Strings.Bb());
                        RaiseReleaseOccurred(KeyGuard.Localization.Lang.Get(Strings.BC()));
                        return;
                    }
                    AppLogger.Warn(Strings.Bc());
                    SynchronizeModifiers();
                    RaiseReleaseOccurred(KeyGuard.Localization.Lang.Get(Strings.BD()));
                    return;
                }

                // After more than 600000 ms (10 minutes) without a key-down, the hook is restarted
                // and the interval counts again from now.
                if (now - m_lastKeyEventTick > HookRefreshMinutes * 60 * 1000)
                {
                    m_hook.Restart();
                    m_lastKeyEventTick = Environment.TickCount;
                }

                // Resets the hook's statistics whenever its slowest callback has exceeded 150 ms.
                if (m_hook.MaxCallbackMilliseconds > 150.0)
                {
                    m_hook.ResetStatistics();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed; one escaping a thread-pool timer callback
                // would end the process.
                AppLogger.Error(Strings.Bd(), ex);
            }
        }

        private void RaiseStatusChanged()
        {
            // The delegate is read once so a concurrent unsubscribe can't null it between the
            // check and the call; subscriber exceptions are swallowed so they can't break
            // activation or the timer.
            EventHandler handler = m_statusChanged;
            if (handler != null)
            {
                try { handler(this, EventArgs.Empty); } catch { }
            }
        }

        private void RaiseReleaseOccurred(string message)
        {
            EventHandler<string> handler = m_releaseOccurred;
            if (handler != null)
            {
                try { handler(this, message); } catch { }
            }
        }

        public void Dispose()
        {
            // The timer is stopped, and a tick already running is waited for, before the hook is
            // disposed, so a tick cannot restart a disposed hook.
            try
            {
                m_backstop.Change(Timeout.Infinite, Timeout.Infinite);
                using (var ticksDone = new ManualResetEvent(false))
                {
                    if (m_backstop.Dispose(ticksDone)) ticksDone.WaitOne();
                }
            }
            catch { }
            // Cleared before the hook is disposed, so any late hook event passes untouched.
            m_protectionActive = false;
            m_hook.Dispose();
        }
    }
}
