/*
 * Main window that shows the rule list for the current mode (Deny when Config.BlacklistMode is
 * set, otherwise Allow), the guard's on/off state, a live decision for the foreground window and
 * the license badge. It reads the shared App.Guard and App.Config on every access. A 600 ms timer
 * keeps the live line current. Rule edits change the config list in place, save it, reload the
 * guard and rebuild the list. After the settings or activation dialogs close, a pending
 * App.UiRebuildPending flag triggers a full App.RebuildUi; otherwise the affected sections refresh
 * in place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Codes;
using KeyGuard.Core;
using KeyGuard.Localization;

namespace KeyGuard.UI
{
    /// 主窗口：白名单(允许) / 黑名单(屏蔽)，由设置切换。
    public partial class MainWindow : Window
    {
        /// ItemsControl 每行的显示模型
        private sealed class RuleRow
        {
            /// <summary>
            /// Carries Rule.Id so a row can be matched back to its rule; BtnDelete_Click compares a
            /// button's Tag string against Rule.Id.
            /// </summary>
            public string Id { get; set; }
            public string Pattern { get; set; }
            public string Subtitle { get; set; }
            public string KindText { get; set; }
            /// <summary>
            /// First character of the pattern's file-name part, upper-cased, or "?" when there is
            /// none; computed in RefreshRules.
            /// </summary>
            public string Badge { get; set; }
        }

        // ---- 状态轮询：窗口关闭时停掉 ----
        private readonly DispatcherTimer _tick;
        /// 许可提示框的自动消失计时器，每次开始新计时都重置
        private readonly DispatcherTimer _hintTimer;

        /// <summary>
        /// Unsubscribes itself first, so a later Loaded event cannot run the check again.
        /// CheckForUpdate runs on the thread pool, and the await resumes on the UI thread, so the
        /// MessageBox has an owner thread. Nothing is shown unless the info loaded and reports a
        /// newer version.
        /// </summary>
        private async void MainWindow_UpdateCheck(object sender, RoutedEventArgs e)
        {
            Loaded -= MainWindow_UpdateCheck;  // 只查一次
            UpdateService.UpdateInfo r = await System.Threading.Tasks.Task.Run(() => UpdateService.CheckForUpdate());
            // 没新版直接静默；有新版问一次
            if (!r.IsLoaded || !r.IsNewerVersion) return;
            if (MessageBox.Show(
                    Lang.Translate("Upd_Body", r.CurrentVersion, r.LatestVersion),
                    Lang.Get("Upd_Title"), MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                // Any exception from launching the download link is swallowed and the window stays
                // as it is.
                try { Process.Start(new ProcessStartInfo(r.DownloadUrl) { UseShellExecute = true }); }
                catch { }
            }
        }

        public MainWindow()
        {
            InitializeComponent();
            var v = typeof(App).Assembly.GetName().Version;
            // Only Major.Minor.Build are shown; with no assembly version the title carries no
            // version at all.
            Title = v == null ? "WELVIZA KeyGuard" : $"WELVIZA KeyGuard v{v.Major}.{v.Minor}.{v.Build}";

            // Polls RefreshLiveStatus so the foreground-window line follows focus changes;
            // OnClosed stops it.
            _tick = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(600) };
            _tick.Tick += (_, __) => RefreshLiveStatus();
            _tick.Start();

            // Single-shot in effect: each tick stops the timer and collapses TxtHint, 9 s after
            // the last ShowHint call.
            _hintTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(9) };
            _hintTimer.Tick += (_, __) => { _hintTimer.Stop(); TxtHint.Visibility = Visibility.Collapsed; };

            // Fills rules, guard state (which also runs one live refresh) and license before the
            // window is shown; the update prompt waits for Loaded.
            RefreshRules();
            RefreshFromGuard();
            RefreshLicense();
            Loaded += MainWindow_UpdateCheck;
        }

        protected override void OnClosed(EventArgs e)
        {
            // Both timers are stopped so their ticks no longer touch the controls of a closed
            // window.
            _tick.Stop();
            _hintTimer.Stop();
            base.OnClosed(e);
        }

        /// <summary>
        /// Read through App on each access and may be null, hence the null guards at the top of the
        /// refresh methods and handlers.
        /// </summary>
        private GuardEngine Guard { get { return App.Guard; } }
        private AppConfig Config { get { return App.Config; } }

        // ------------------------------------------------------------------ 列表

        internal void RefreshRules()
        {
            // Rebuilds the rows from scratch on each call. Badge example: pattern
            // "C:\Apps\notepad.exe" has its last slash before "notepad.exe", so the badge is "N".
            // For "C:\Apps\" the slash is the last character, the substring is skipped and the
            // badge becomes "C".
            if (Config == null) return;
            bool blacklist = Config.BlacklistMode;
            List<Rule> source = blacklist ? Config.Deny : Config.Allow;

            var rows = new List<RuleRow>();
            foreach (Rule r in source)
            {
                // Null or blank patterns are left out, so they count neither in TxtListCount nor
                // toward the empty state.
                if (r == null || string.IsNullOrWhiteSpace(r.Pattern)) continue;
                string file = r.Pattern.Trim();
                int slash = file.LastIndexOfAny(new[] { '\\', '/' });
                if (slash >= 0 && slash < file.Length - 1) file = file.Substring(slash + 1);
                rows.Add(new RuleRow
                {
                    Id = r.Id,
                    Pattern = r.Pattern,
                    Subtitle = r.Subtitle,
                    KindText = r.KindText,
                    Badge = file.Length > 0 ? file.Substring(0, 1).ToUpperInvariant() : "?",
                });
            }

            // A new list is assigned each time, which makes the ItemsControl rebind instead of
            // tracking changes.
            RulesList.ItemsSource = rows;
            TxtListCount.Text = rows.Count.ToString();
            TxtListTitle.Text = Lang.Get(blacklist ? "Main_ListBlocked" : "Main_ListAllowed");
            EmptyState.Visibility = rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Switches status text, brush resource keys and button style between active and paused,
        /// then runs RefreshLiveStatus so the decision line matches at once instead of at the next
        /// tick.
        /// </summary>
        internal void RefreshFromGuard()
        {
            if (Guard == null) return;
            if (Guard.IsActive)
            {
                TxtStatus.Text = Lang.Get("Main_StatusActive");
                // SetResourceReference keeps the brush bound to the resource key, so a theme swap
                // that replaces the brush updates this text too.
                TxtStatus.SetResourceReference(TextBlock.ForegroundProperty, "OnDarkDangerBrush");
                TxtStatusSub.Text = DescribeActiveRelease();
                BtnToggle.Content = Lang.Get("Main_Disable");
                BtnToggle.Style = (Style)FindResource("DangerButton");
            }
            else
            {
                TxtStatus.Text = Lang.Get("Main_StatusPaused");
                TxtStatus.SetResourceReference(TextBlock.ForegroundProperty, "OnDarkBrush");
                TxtStatusSub.Text = Lang.Get("Main_SubPaused");
                BtnToggle.Content = Lang.Get("Main_Enable");
                BtnToggle.Style = (Style)FindResource("PrimaryButton");
            }
            RefreshLiveStatus();
        }

        /// <summary>
        /// Example: AutoReleaseAt at 14:05 gives "14:05" (24-hour "HH:mm") inserted into
        /// Main_SubActive; null gives the no-auto-release text.
        /// </summary>
        private string DescribeActiveRelease()
        {
            DateTime? until = Guard.AutoReleaseAt;
            if (until == null) return Lang.Get("Main_SubActiveNoAuto");
            return Lang.Translate("Main_SubActive", until.Value.ToString("HH:mm"));
        }

        /// <summary>
        /// Runs on every timer tick. The foreground process is shown even while paused, but the
        /// decision shows "—" unless the guard is active. For an active guard the reason is the
        /// match message plus optional parts joined with " · ". Example: message M, an elevated
        /// window and BlockedCount 3 give "M · &lt;elevated text&gt; · &lt;count text for 3&gt;".
        /// </summary>
        private void RefreshLiveStatus()
        {
            if (Guard == null) return;

            MatchResult cr = Guard.Evaluate(out WindowInfo win, out string _);
            if (win.HasNoProcessName)
            {
                TxtForeground.Text = Lang.Get("Main_NoForeground");
                TxtForeground.ToolTip = null;
            }
            else
            {
                TxtForeground.Text = win.ProcessName;
                TxtForeground.ToolTip = win.ExePath;
            }

            if (!Guard.IsActive)
            {
                TxtDecision.Text = "—";
                TxtDecision.SetResourceReference(TextBlock.ForegroundProperty, "OnDarkSubBrush");
                TxtDecisionReason.Text = string.Empty;
                return;
            }

            if (cr.IsAllowed)
            {
                TxtDecision.Text = Lang.Get("Main_Allow");
                TxtDecision.SetResourceReference(TextBlock.ForegroundProperty, "OnDarkAccentBrush");
            }
            else
            {
                TxtDecision.Text = Lang.Get("Main_Block");
                TxtDecision.SetResourceReference(TextBlock.ForegroundProperty, "OnDarkDangerBrush");
            }
            string reason = cr.Message;
            // A null message becomes empty, so the reason then starts with the " · " separator.
            if (win.IsProtected) reason = (reason ?? string.Empty) + " · " + Lang.Get("Main_Elevated");
            long n = Guard.BlockedCount;
            if (n > 0) reason = (reason ?? string.Empty) + " · " + Lang.Translate("Main_BlockedCount", n);
            TxtDecisionReason.Text = reason;
        }

        // ------------------------------------------------------------------ 许可

        internal void RefreshLicense()
        {
            if (Config == null) return;
            // Shows the licensee e-mail. In the Paused state the colour is WarnBrush for a trial
            // and SubBrush otherwise; every other state gets DangerBrush.
            LicenseStatus ls = LicenseService.GetStatus(Config);
            TxtLicense.Text = ls.LicenseeEmail;

            Mode status = ls.State;
            TxtLicense.SetResourceReference(TextBlock.ForegroundProperty,
                status == Mode.Paused
                    ? (ls.IsTrial ? "WarnBrush" : "SubBrush")
                    : "DangerBrush"); // 试用期剩很多天别标绿——「可用」不等于「已付费」

            RefreshBadge(status);

            // Paused hides the activate button. Stopped labels it "verify now", which
            // BtnActivate_Click treats as an online retry; all other states open the settings
            // page.
            if (status == Mode.Paused)
            {
                BtnActivate.Visibility = Visibility.Collapsed;
            }
            else
            {
                BtnActivate.Visibility = Visibility.Visible;
                BtnActivate.Content = Lang.Get(status == Mode.Stopped
                    ? "Main_VerifyNow" : "Main_Activate");
            }
        }

        /// <summary>
        /// Maps each state to a localization key plus background, border and text colours. Idle and
        /// Stopped share one colour set, and Running shares the default set; any unlisted value
        /// falls to Badge_Invalid.
        /// </summary>
        private void RefreshBadge(Mode status)
        {
            string text, bg, border, fg;
            switch (status)
            {
                case Mode.Paused:
                    text = "Badge_Paid"; bg = "#ECFDF3"; border = "#A6F4C5"; fg = "#067647"; break;
                case Mode.Idle:
                    text = "Badge_Trial"; bg = "#FFF7E6"; border = "#FEDF89"; fg = "#B54708"; break;
                case Mode.Running:
                    text = "Badge_TrialEnded"; bg = "#FEF3F2"; border = "#FECDCA"; fg = "#D92D20"; break;
                case Mode.Stopped:
                    text = "Badge_Unverified"; bg = "#FFF7E6"; border = "#FEDF89"; fg = "#B54708"; break;
                default:
                    text = "Badge_Invalid"; bg = "#FEF3F2"; border = "#FECDCA"; fg = "#D92D20"; break;
            }

            LicenseBadgeText.Text = Lang.Get(text);
            LicenseBadge.Background = FromHex(bg);
            LicenseBadge.BorderBrush = FromHex(border);
            LicenseBadgeText.Foreground = FromHex(fg);
        }

        /// <summary>
        /// A new BrushConverter is built per call; ConvertFromString throws on text it cannot
        /// parse.
        /// </summary>
        private static Brush FromHex(string hex) { return (Brush)new BrushConverter().ConvertFromString(hex); }

        /// <summary>
        /// Blank messages are ignored and the current hint stays. Stop followed by Start restarts
        /// the 9 s countdown, so every new hint gets its full time on screen.
        /// </summary>
        internal void ShowHint(string message)
        {
            if (string.IsNullOrWhiteSpace(message)) return;
            TxtHint.Text = message;
            TxtHint.Visibility = Visibility.Visible;
            _hintTimer.Stop();
            _hintTimer.Start();
        }

        // ------------------------------------------------------------------ 事件

        private void BtnToggle_Click(object sender, RoutedEventArgs e)
        {
            // Active leads to an immediate Release with a fixed reason string. Inactive goes
            // through App.ConfirmAndActivate with this window as owner, and the view refreshes
            // only when that returns true.
            if (Guard == null) return;
            // 用户亲自按一下，就不能让之前最小化时排的倒计时回来撤销这次解除
            App.CancelPendingResume();
            if (Guard.IsActive)
            {
                Guard.Release("界面手动解除");
                RefreshFromGuard();
            }
            else if (App.ConfirmAndActivate(this))
            {
                RefreshFromGuard();
            }
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is told the mode, and the result is appended to the list of that same
            // mode. Saving comes before reloading the guard and rebuilding rows, the same sequence
            // used on delete.
            if (Config == null) return;
            var win = new AddRuleWindow(Config.BlacklistMode) { Owner = this };
            // Cancelling, or a dialog without a Result, leaves the config untouched.
            if (win.ShowDialog() != true || win.Result == null) return;

            if (Config.BlacklistMode) Config.Deny.Add(win.Result);
            else Config.Allow.Add(win.Result);

            ConfigStorage.Save(Config);
            Guard.ReloadConfig();
            RefreshRules();
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag holds a rule Id; the first rule in the current mode's list with
            // that Id is removed. A missing Tag or an unknown Id does nothing.
            var btn = sender as Button;
            if (btn == null || Config == null) return;
            string id = btn.Tag as string;
            if (string.IsNullOrEmpty(id)) return;

            List<Rule> list = Config.BlacklistMode ? Config.Deny : Config.Allow;
            Rule target = list.FirstOrDefault(r => r.Id == id);
            if (target == null) return;

            list.Remove(target);
            ConfigStorage.Save(Config);
            Guard.ReloadConfig();
            RefreshRules();
            // Removing a rule can change the current decision, so the live line refreshes now
            // rather than at the next tick.
            RefreshLiveStatus();
        }

        private void BtnSite_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the update prompt, a failed launch here is reported in a warning box.
            try { Process.Start(new ProcessStartInfo("https://tools.example/keyguard") { UseShellExecute = true }); }
            catch (Exception ex) { MessageBox.Show(ex.Message, "KeyGuard", MessageBoxButton.OK, MessageBoxImage.Warning); }
        }

        private void BtnSettings_Click(object sender, RoutedEventArgs e)
        {
            // Modal. The rebuild flag is cleared before App.RebuildUi so it is consumed once;
            // without it, rules, guard state and license refresh in place.
            var win = new SettingsWindow { Owner = this };
            win.ShowDialog();
            if (App.UiRebuildPending)
            {
                App.UiRebuildPending = false;
                App.RebuildUi();
            }
            else { RefreshRules(); RefreshFromGuard(); RefreshLicense(); }
        }

        /// 许可未在线验证 → 直接重试一次；否则打开设置页
        private async void BtnActivate_Click(object sender, RoutedEventArgs e)
        {
            // Stopped retries online verification in place. The button is disabled and relabelled
            // while VerifyOnline runs on the thread pool. Its message goes to ShowHint, which
            // drops null or blank text, and the tray refreshes only when verification succeeds.
            if (LicenseService.GetStatus(Config).State == Mode.Stopped)
            {
                BtnActivate.IsEnabled = false;
                BtnActivate.Content = Lang.Get("Settings_Connecting");
                try
                {
                    string msg = null;
                    // msg is written by the worker through the captured variable and read only
                    // after the await, back on the UI thread.
                    bool ok = await System.Threading.Tasks.Task.Run(() =>
                        LicenseService.VerifyOnline(Config, out msg));   // HTTP 别卡住界面
                    ShowHint(msg);
                    RefreshLicense();
                    RefreshFromGuard();
                    if (ok) App.Tray.RefreshState();
                }
                finally { BtnActivate.IsEnabled = true; }
                return;
            }
            // Other states open settings with FocusActivation set. Rebuild handling matches
            // BtnSettings_Click, but the rule list is not refreshed here.
            var win = new SettingsWindow { Owner = this, FocusActivation = true };
            win.ShowDialog();
            if (App.UiRebuildPending)
            {
                App.UiRebuildPending = false;
                App.RebuildUi();
            }
            else { RefreshLicense(); RefreshFromGuard(); }
        }
    }
}
