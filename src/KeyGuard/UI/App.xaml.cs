using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Codes;
using KeyGuard.Core;
using KeyGuard.Localization;

namespace KeyGuard.UI
{
    /// 程序入口：创建配置、防护引擎、托盘和主窗口。
    /// 程序常驻托盘，关主窗口不退出；只由托盘「退出」或重启结束。
    public partial class App : Application
    {
        /// Delay before protection that was on at the last exit comes back (Settings_StartupNote: 8 s).
        private const int ResumeDelaySeconds = 8;

        private static DispatcherTimer _resumeTimer;

        public static AppConfig Config { get; private set; }
        public static GuardEngine Guard { get; private set; }
        /// The open main window, or null while the program sits only in the tray.
        public static MainWindow MainWin { get; private set; }
        internal static TrayHost Tray { get; private set; }
        /// Set by the settings window after a language change; the main window then calls RebuildUi.
        public static bool UiRebuildPending { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            Config = ConfigStorage.Load();
            Lang.Initialize(Config.Language);
            StartupManager.RepairRegistration();

            Guard = new GuardEngine(Config);
            // Joined before StartHook, so a hook that fails to install is reported in the tray too.
            Guard.AddStatusChangedHandler(Guard_StatusChanged);
            Guard.AddMessageHandler(Guard_Message);
            Guard.StartHook();

            Tray = new TrayHost(Guard)
            {
                ShowMainWindowRequested = ShowMainWindow,
                RequestEnable = () =>
                {
                    // 和主窗口的开关一样：用户亲自开启，就不再等待恢复倒计时
                    CancelPendingResume();
                    ConfirmAndActivate(null);
                },
                RestartRequested = RestartApplication,
                ExitRequested = ExitApplication,
            };

            // Started at boot (Run entry with --autostart, or the packaged startup task): tray only.
            bool atBoot = e.Args.Contains(StartupManager.LegacyArg, StringComparer.OrdinalIgnoreCase)
                || StartupManager.LaunchedFromActivation();
            if (!atBoot) ShowMainWindow();

            if (Config.GuardWasActive)
            {
                Tray.ShowBalloon(Lang.Translate("Notice_ResumePending", ResumeDelaySeconds));
                _resumeTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(ResumeDelaySeconds) };
                _resumeTimer.Tick += ResumeTimer_Tick;
                _resumeTimer.Start();
            }
        }

        // ------------------------------------------------------------------ 防护

        /// Stops the resume countdown started at launch; does nothing when none is pending.
        public static void CancelPendingResume()
        {
            if (_resumeTimer == null) return;
            _resumeTimer.Stop();
            _resumeTimer = null;
        }

        private static void ResumeTimer_Tick(object sender, EventArgs e)
        {
            CancelPendingResume();
            // The engine checks the licence itself and reports a refusal through Guard_Message.
            Guard.Activate();
        }

        /// <summary>
        /// Licence check, empty-list warning and the confirmation dialog, then activation.
        /// Returns whether protection is on afterwards. owner is null when called from the tray.
        /// </summary>
        public static bool ConfirmAndActivate(Window owner)
        {
            // From the tray the open main window serves as owner; a minimized one would hide the
            // dialog, so then the dialogs stand alone.
            if (owner == null && MainWin != null && MainWin.WindowState != WindowState.Minimized)
                owner = MainWin;

            LicenseStatus license = LicenseService.GetStatus(Config);
            if (!LicenseService.A(license))
            {
                string key = license.State == Mode.Running ? "Dlg_TrialExpired" : "Dlg_LicenseLimited";
                ShowMessage(owner, Lang.Get(key), MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            if (!Config.ActiveList.Any())
            {
                MessageBoxResult answer = ShowMessage(owner, Lang.Get("Dlg_EmptyList"),
                    MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (answer != MessageBoxResult.Yes) return false;
            }

            var confirm = new EnableConfirmWindow();
            if (owner != null) confirm.Owner = owner;
            else confirm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            if (confirm.ShowDialog() == true) Guard.Activate();
            return Guard.IsActive;
        }

        /// MessageBox.Show(Window, ...) throws on a null owner, so the owner-less overload is used then.
        private static MessageBoxResult ShowMessage(Window owner, string text,
            MessageBoxButton buttons, MessageBoxImage image)
        {
            return owner == null
                ? MessageBox.Show(text, Lang.Get("App_Name"), buttons, image)
                : MessageBox.Show(owner, text, Lang.Get("App_Name"), buttons, image);
        }

        /// Raised on the hook or timer thread; tray and main window are refreshed on the UI thread.
        private static void Guard_StatusChanged(object sender, EventArgs e)
        {
            Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (Tray != null) Tray.RefreshState();
                if (MainWin != null) MainWin.RefreshFromGuard();
            }));
        }

        /// Release and notice messages (auto-release, emergency hotkey, hook, licence) go to a tray
        /// balloon, also shown from the UI thread.
        private static void Guard_Message(object sender, string message)
        {
            Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (Tray != null) Tray.ShowBalloon(message);
            }));
        }

        // ------------------------------------------------------------------ 窗口

        private static void ShowMainWindow()
        {
            if (MainWin == null)
            {
                MainWin = new MainWindow();
                MainWin.Closed += MainWin_Closed;
            }
            MainWin.Show();
            if (MainWin.WindowState == WindowState.Minimized) MainWin.WindowState = WindowState.Normal;
            MainWin.Activate();
        }

        private static void MainWin_Closed(object sender, EventArgs e)
        {
            // A window replaced by RebuildUi closes after its successor is set, so only the current
            // main window clears MainWin.
            if (sender == MainWin) MainWin = null;
        }

        /// After a language change: the main window is replaced by a new one, the tray retranslated.
        public static void RebuildUi()
        {
            MainWindow old = MainWin;
            MainWin = null;
            ShowMainWindow();
            if (old != null) old.Close();
            Tray.ApplyLanguage();
        }

        // ------------------------------------------------------------------ 重启 / 退出

        /// Releases protection (GuardWasActive becomes false), starts the same executable again and
        /// exits.
        public static void RestartApplication()
        {
            CancelPendingResume();
            Guard.Release("重启程序");
            Process.Start(StartupManager.ExecutablePath);
            ExitApplication();
        }

        /// Tray exit: no Release, so GuardWasActive keeps its value and the next start resumes.
        private static void ExitApplication()
        {
            CancelPendingResume();
            Tray.Dispose();
            Guard.Dispose();
            Current.Shutdown();
        }

        // ------------------------------------------------------------------ 异常

        private static void App_DispatcherUnhandledException(object sender,
            DispatcherUnhandledExceptionEventArgs e)
        {
            // Handled, so the program stays in the tray after the error dialog.
            e.Handled = true;
            ReportError(e.Exception);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ReportError(e.ExceptionObject as Exception ?? new Exception(Convert.ToString(e.ExceptionObject)));
        }

        /// The keyboard is given back first, then the error is logged and shown (Dlg_Error says
        /// protection is off).
        private static void ReportError(Exception ex)
        {
            if (Guard != null) Guard.Release("未处理异常");
            AppLogger.Error("未处理异常", ex);
            MessageBox.Show(Lang.Translate("Dlg_Error", ex.Message), Lang.Get("App_Name"),
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
