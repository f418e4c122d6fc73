/*
 * Turns launch at sign-in on or off and reports its status, using a StartupTask for a packaged app
 * and a value under the current user's Run registry key otherwise; Platform.IsPackagedWin picks
 * the path in each public method. Packaged calls go through WaitForAsync, which blocks with short
 * sleeps up to a fixed timeout instead of awaiting. State records why the last enable request
 * failed: ApplyAutostart resets it to Low, and SetWinTask raises it to Medium when the user
 * disabled the task or High when policy did. RepairRegistration rewrites an unpackaged Run entry
 * that no longer fits the expected command.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.Foundation;
namespace Codes
{
    public static class StartupManager
    {
        private const string RunKey = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";
        private const string LegacyValueName = "WELVIZA KeyGuard";
        internal const string LegacyArg = "--autostart";
        private const string GuardArg = "--guard";
        public const string StartupTaskId = "WELVIZAKeyGuardStartup";
        /// <summary>
        /// Upper bound for each polled async operation; at 20 ms per sleep that is about 150 polls.
        /// </summary>
        private const int PackagedOperationTimeoutMs = 3000;
        private static Priority startupTaskState;
        public static Priority State { get { return startupTaskState; } private set { startupTaskState = value; } }
        // 返回当前进程的完整可执行路径，用于写入开机启动注册表。
        public static string ExecutablePath
        {
            get
            {
                try
                {
                    using (Process p = Process.GetCurrentProcess()) return p.MainModule.FileName;
                }
                catch
                {
                    // Used when the main module cannot be read: Strings.cw() under the application
                    // base directory.
                    return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Strings.cw());
                }
            }
        }
        // 判断是否已配置开机自启（兼容打包版和非打包版）。
        public static bool IsEnabled()
        {
            if (!Platform.IsPackagedWin()) return IsLegacyEnabled();
            return IsWinTaskEnabled();
        }
        // 设置或取消开机自启，返回是否成功应用。
        public static bool ApplyAutostart(bool enabled)
        {
            // Reset before trying so a Medium or High value from an earlier attempt does not
            // linger after success.
            State = Priority.Low;
            if (!Platform.IsPackagedWin()) return SetLegacy(enabled);
            return SetWinTask(enabled);
        }
        public static void RepairRegistration()
        {
            if (Platform.IsPackagedWin()) return;
            string startupCommand = ReadRunCommand();
            if (startupCommand == null) return;
            // The entry is rewritten when it does not begin with the current ExecutablePath
            // wrapped in Strings.cX(), e.g. after the executable moved, or when it contains
            // Strings.b().
            bool looksLikeLegacyGuard = !startupCommand.StartsWith(Strings.cX() + ExecutablePath + Strings.cX(), StringComparison.OrdinalIgnoreCase);
            bool argumentFound = startupCommand.IndexOf(Strings.b(), StringComparison.OrdinalIgnoreCase) >= 0;
            if (!looksLikeLegacyGuard && !argumentFound) return;
            AppLogger.Info(looksLikeLegacyGuard ? "legacy autostart entry detected under packaged desktop identity" : "legacy autostart entry missing guard args under packaged desktop identity");
            // SetLegacy(true) replaces the whole value with the command built from the current
            // path.
            SetLegacy(true);
        }
        // 判断当前进程是否由 Windows 开机启动任务直接拉起。
        public static bool LaunchedFromActivation()
        {
            if (!Platform.IsPackagedWin()) return false;
            try
            {
                // Any exception here is logged and treated as not launched by the startup task.
                var args = AppInstance.GetActivatedEventArgs();
                if (args == null) return false;
                return args.Kind == ActivationKind.StartupTask;
            }
            catch (Exception ex)
            {
                AppLogger.Info("activation-check-failed message=" + ex.Message);
                return false;
            }
        }
        private static string ReadRunCommand()
        {
            try
            {
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(RunKey))
                {
                    if (k == null) return null;
                    object v = k.GetValue(LegacyValueName);
                    if (v == null) return null;
                    string s = v.ToString();
                    // Null covers a missing key, a missing value, a blank value and any read
                    // error, all of which IsLegacyEnabled reports as off.
                    return string.IsNullOrWhiteSpace(s) ? null : s;
                }
            }
            catch { return null; }
        }
        private static bool IsLegacyEnabled() { return ReadRunCommand() != null; }
        private static bool SetLegacy(bool enabled)
        {
            try
            {
                // CreateSubKey opens the key or creates it if absent.
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(RunKey))
                {
                    if (k == null) return false;
                    // Passing false lets deletion succeed when the value is already gone.
                    if (!enabled) { k.DeleteValue(LegacyValueName, false); return true; }
                    // The command is the executable path preceded by Strings.cX() and followed by
                    // Strings.cz(); RepairRegistration checks for the same leading form.
                    string cmd = Strings.cX() + ExecutablePath + Strings.cz();
                    k.SetValue(LegacyValueName, cmd, RegistryValueKind.String);
                }
                return true;
            }
            catch (Exception ex)
            {
                AppLogger.Error("AutoStart", ex);
                return false;
            }
        }
        private static bool IsWinTaskEnabled()
        {
            try
            {
                StartupTask t = GetWinTask();
                if (t == null) return false;
                // EnabledByPolicy also counts as enabled.
                return t.State == StartupTaskState.Enabled || t.State == StartupTaskState.EnabledByPolicy;
            }
            catch (Exception ex) { AppLogger.Info("winTaskEnabled-check-failed message=" + ex.Message); return false; }
        }
        private static bool SetWinTask(bool enabled)
        {
            try
            {
                StartupTask task = GetWinTask();
                if (task == null) { AppLogger.Warn("win-task-start-open-failed"); return false; }
                // Disabling is synchronous; enabling also waits on RequestEnableAsync, so one
                // enable call can block up to twice the timeout, once in GetWinTask and once here.
                if (!enabled) { task.Disable(); return true; }
                StartupTaskState result;
                if (!WaitForAsync(task.RequestEnableAsync(), out result)) return false;
                switch (result)
                {
                    // Success only when the task ends up enabled, by the user or by policy.
                    case StartupTaskState.Enabled:
                    case StartupTaskState.EnabledByPolicy:
                        return true;
                    case StartupTaskState.DisabledByUser:
                        State = Priority.Medium;
                        AppLogger.Info("win-task-disabled-by-user");
                        return false;
                    case StartupTaskState.DisabledByPolicy:
                        State = Priority.High;
                        AppLogger.Info("win-task-disabled-by-policy");
                        return false;
                    default:
                        AppLogger.Info("win-task-enable-unexpected-state=" + result.ToString());
                        return false;
                }
            }
            catch (Exception ex) { AppLogger.Error("AutoStart", ex); return false; }
        }
        private static StartupTask GetWinTask()
        {
            StartupTask task;
            if (!WaitForAsync(StartupTask.GetAsync(StartupTaskId), out task)) return null;
            return task;
        }
        private static bool WaitForAsync<TResult>(IAsyncOperation<TResult> operation, out TResult result)
        {
            result = default(TResult);
            if (operation == null) return false;
            // Polls every 20 ms while the operation is still Started and gives up after about 3000
            // ms, blocking the calling thread meanwhile.
            for (int waitedMs = 0; operation.Status == AsyncStatus.Started && waitedMs < PackagedOperationTimeoutMs; waitedMs += 20)
                System.Threading.Thread.Sleep(20);
            // A timeout leaves Status at Started, while errors or cancellation show as Error or
            // Canceled; each is logged and reported as failure with result left at its default.
            if (operation.Status != AsyncStatus.Completed)
            {
                AppLogger.Info("win-task-async-status=" + operation.Status.ToString());
                return false;
            }
            // GetResults is read only once the operation has Completed.
            result = operation.GetResults();
            return true;
        }
    }
}
