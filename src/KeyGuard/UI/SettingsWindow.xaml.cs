/*
 * Shows the settings window over the shared App.Config. It copies the configuration into the
 * controls once, at construction, and then writes each user change back through
 * ConfigStorage.Save, usually followed by ReloadGuard so the GuardEngine picks up the new values.
 * The _loading flag stays true while code fills the controls, so the Checked, Click and
 * ValueChanged handlers that fire during that filling return before saving. Handlers that roll
 * back a failed save set the flag again around the rollback. Moves of the auto-release slider are
 * debounced by a 400 ms DispatcherTimer and flushed when the window closes, while licence, release
 * and update calls run through Task.Run and resume on the UI thread to update controls and the
 * main window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Codes;
using KeyGuard.Core;
using KeyGuard.Localization;
using Diag = System.Diagnostics;
using IO = System.IO;
using Math = System.Math;
using WpfApp = System.Windows.Application;

namespace KeyGuard.UI
{
    /// <summary>
    /// 设置窗口：防护模式、拦截组合键、密匙库、自动解除、开机启动、界面语言、授权与更新
    /// </summary>
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Starts true so that handlers raised while the constructor and LoadState fill the
        /// controls skip saving; the constructor clears it after LoadState.
        /// </summary>
        private bool _loading = true;

        /// <summary>
        /// True only while TxtCode holds a masked copy of the stored key that UpdateLicenseUi
        /// inserted, not text the user typed; it lets UpdateLicenseUi clear just that masked text
        /// when the licence is no longer active.
        /// </summary>
        private bool _maskedCode;

        /// <summary>
        /// Download address from the last update check that reported a newer version;
        /// CheckUpdate_Click sets it to null at the start of each check, and GetUpdate_Click falls
        /// back to the product page when it is blank.
        /// </summary>
        private string _updateUrl;

        /// <summary>
        /// Debounce timer for the auto-release slider: every value change restarts it, and its Tick
        /// commits only once 400 ms have passed without a further change.
        /// </summary>
        private readonly DispatcherTimer _autoReleaseTimer =
            new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(400) };

        /// <summary>
        /// 输出界面文本并响应控件变化
        /// 使用前提：需在窗口控件初始化后调用
        /// 处理逻辑：构造窗口并装载界面文案
        /// </summary>
        public SettingsWindow()
        {
            // Must run first because every later step touches named controls.
            InitializeComponent();

            _autoReleaseTimer.Tick += AutoReleaseTimer_Tick;

            // Runs before LoadState because ApplyLanguageRadios, called from LoadState, checks the
            // radio whose Tag matches the configured language, so the radios must already exist.
            BuildLanguageOptions();
            LoadState();
            // Cleared only after LoadState, so that the IsChecked and Value assignments made there
            // do not trigger saves or guard reloads.
            _loading = false;
            AboutVersionText.Text = Lang.Translate("About_Version", UpdateService.FormatAppVersion);
            // ShortUrl strips the scheme, so the link text shows only host and path.
            SiteLinkRun.Text = ShortUrl("https://tools.softvendor.example/keyguard");
            // Work that needs the window on screen, namely the machine id and activation focus, is
            // deferred to the Loaded event.
            Loaded += OnLoaded;
        }

        /// <summary>
        /// 设置或读取 FocusActivation
        /// 使用前提：调用前需保证输入状态已完成
        /// 输入输出：输入参数并返回对应结果
        /// </summary>
        public bool FocusActivation { get; set; }

        /// <summary>
        /// 读取当前配置
        /// 使用前提：需先加载程序配置
        /// 输入输出：返回或写入当前配置
        /// </summary>
        private AppConfig Config => App.Config;

        /// <summary>
        /// 获取当前防护状态引擎
        /// 使用前提：需先创建或挂接防护状态对象
        /// 输入输出：返回防护状态操作对象
        /// </summary>
        private GuardEngine Guard => App.Guard;

        /// <summary>
        /// 重新加载防护状态
        /// 使用前提：需先创建防护状态对象
        /// 处理逻辑：从程序配置同步内存状态
        /// </summary>
        private void ReloadGuard()
        {
            // When no engine exists the reload is skipped; each save path calls this so the engine
            // re-reads the configuration that was just written.
            if (App.Guard != null)
                App.Guard.ReloadConfig();
        }

        /// <summary>
        /// 设置界面选项加载完成后的状态
        /// 使用前提：需在界面刷新前加载语言和配置
        /// 输出：界面选项状态
        /// </summary>

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Placeholder shown while the id is computed; BtnCopy_Click refuses to copy this text
            // or the failure text.
            TxtMachine.Text = Lang.Get("Settings_Calculating");
            // Computes the machine id on a thread-pool thread so the window stays responsive; any
            // exception is turned into the localized failure text instead of escaping the worker.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                string code;
                try { code = LicenseService.ComputeMachineId(); }
                catch { code = Lang.Get("Settings_CalcFailed"); }
                // The result is posted back with Dispatcher.BeginInvoke because TxtMachine may
                // only be touched on the UI thread.
                Dispatcher.BeginInvoke(new Action(() => TxtMachine.Text = code));
            });
            // When the caller set FocusActivation before showing the window, the activation card
            // is scrolled into view and the caret is placed in the code box.
            if (FocusActivation)
            {
                ActivationCard.BringIntoView();
                TxtCode.Focus();
            }
        }

        /// <summary>
        /// 加载本地状态、设置和授权信息
        /// 使用前提：需先完成运行期初始化
        /// 处理逻辑：从配置和服务加载状态
        /// </summary>
        private void LoadState()
        {
            // Without a loaded configuration every control keeps its XAML default.
            if (Config == null) return;

            // 守卫模式
            if (Config.BlacklistMode) RadBlacklist.IsChecked = true;
            else                      RadWhitelist.IsChecked = true;

            // 自动解除（0 = 永不）
            int auto = ReleaseMinutes.RoundMinutes(Config.AutoReleaseMinutes);
            // A rounded value of 0 means never. When auto-release is off, the slider is parked at
            // 60 so that re-enabling it starts there; a stored value that rounds to 0 gives an
            // unchecked box with the slider at 60, while one that rounds to 30 gives a checked box
            // with the slider at 30.
            bool autoOn = auto > 0;
            ChkAutoRelease.IsChecked = autoOn;
            SldAutoRelease.Value = autoOn ? auto : 60;
            ApplyAutoReleaseVisual(autoOn);
            UpdateAutoReleaseText();

            // 开机启动（以系统实际状态为准）
            Config.StartWithWindows = StartupManager.IsEnabled();
            // The flag was just overwritten with the system's actual autostart state, so the
            // checkbox follows the system rather than a stale saved value; this overwrite is not
            // saved here.
            ChkStartWithWindows.IsChecked = Config.StartWithWindows;
            ApplyLanguageRadios();

            // 密匙库
            ChkPassLib.IsChecked            = Config.GlobalPassEnabled;

            // A null list is read as empty, leaving all four boxes unchecked. The same four combo
            // strings appear in Block_Changed and ApplyBlockChecks, and all three places must
            // match for a saved list to round-trip into the boxes.
            var block = Config.BlockKeyList ?? new List<string>();
            ChkBlockFullWidth.IsChecked  = block.Contains("Shift+Space");   // Shift+Space     全角空格切换
            ChkBlockHardReturn.IsChecked = block.Contains("Ctrl+Enter");    // Ctrl+Enter      硬回车
            ChkBlockWindowMenu.IsChecked = block.Contains("Alt+Space");     // Alt+Space       呼出窗口菜单
            ChkBlockCaseSwitch.IsChecked = block.Contains("Shift+F3");      // Shift+F3        大小写切换

            RefreshPassKeys();

            // Lists KeyFilter.ReservedNames sorted without regard to case, joined with the Chinese
            // enumeration comma when the UI is Chinese and with ", " otherwise.
            TxtBuiltIn.Text = string.Join(
                Lang.IsChinese ? "、" : ", ",
                KeyFilter.ReservedNames.OrderBy(n => n, StringComparer.OrdinalIgnoreCase));

            TxtEmail.Text = Config.LicenseEmail ?? string.Empty;
            // Runs last so the licence state sets the read-only and enabled states of the email
            // box, the code box and the licence buttons.
            UpdateLicenseUi();
        }

        /// <summary>
        /// Adds one radio button per Lang.Options entry, with element 0 as the Tag and element 1 as
        /// the label. The "auto" entry's label gets the display name of the language Lang.Detect
        /// picks appended. All the radios share GroupName "lang", so checking one unchecks the
        /// others, and each Checked event goes to Language_Changed.
        /// </summary>
        private void BuildLanguageOptions()
        {
            // Clearing first keeps a repeated build from duplicating radios.
            LangPanel.Children.Clear();
            foreach (var option in Lang.Options)
            {
                string tag = option[0];
                string label = option[1];
                if (string.Equals(tag, "auto", StringComparison.OrdinalIgnoreCase))
                    label = Lang.Get("Settings_LangAuto") + " · "
                            + Lang.DisplayName(Lang.Detect());

                var radio = new RadioButton
                {
                    GroupName = "lang",
                    Content = label,
                    Tag = tag,
                    Margin = new Thickness(0, 0, 22, 6),
                    VerticalContentAlignment = System.Windows.VerticalAlignment.Center
                };
                radio.Checked += Language_Changed;
                LangPanel.Children.Add(radio);
            }
        }

        private void ApplyLanguageRadios()
        {
            // A null Config counts as "auto". The tag match ignores case, so exactly the matching
            // radio ends up checked and the rest unchecked.
            string cur = Lang.Normalize(Config == null ? "auto" : Config.Language);
            foreach (var child in LangPanel.Children)
                if (child is RadioButton radio)
                    radio.IsChecked = string.Equals(radio.Tag as string, cur, StringComparison.OrdinalIgnoreCase);
        }

        private static string ShortUrl(string url)
        {
            return (url ?? string.Empty).Replace("https://", string.Empty)
                .Replace("http://", string.Empty);
        }


        // ------------------------------------------------------------------
        // 授权
        // ------------------------------------------------------------------

        private void BtnBuy_Click(object sender, System.Windows.RoutedEventArgs e)
            => OpenUrl("https://tools.softvendor.example/checkout?plan=keyguard_lifetime");

        /// <summary>
        /// These handlers open fixed pages through OpenUrl, which logs failures instead of
        /// throwing.
        /// </summary>
        private void BtnFindKey_Click(object sender, System.Windows.RoutedEventArgs e)
            => OpenUrl("https://tools.softvendor.example/restore");

        private void SiteLink_Click(object sender, System.Windows.RoutedEventArgs e)
            => OpenUrl("https://tools.softvendor.example/keyguard");

        /// <summary>
        /// 更新或刷新界面
        /// 使用前提：需在授权或配置加载后调用
        /// 处理逻辑：根据状态刷新界面文本和可用性
        /// </summary>
        private void UpdateLicenseUi()
        {
            // Status is recomputed from the current Config on every call, so this method can be
            // rerun after activation or release to bring every licence control up to date.
            var license = LicenseService.GetStatus(Config);
            // The state line shows license.LicenseeEmail exactly as the status returns it.
            TxtLicenseState.Text = license.LicenseeEmail;

            // active is true only when the status State equals Mode.Paused. While active, the code
            // box and activate button are disabled, the email is locked and the buy card is
            // hidden.
            bool active = license.State == Mode.Paused;
            BtnActivate.IsEnabled = !active;
            TxtCode.IsEnabled = !active;
            ApplyEmailLock(active);

            if (active)
            {
                // The masked key is filled in only when none is shown yet, the box is empty and a
                // key is stored, so text the user typed is never overwritten.
                if (!_maskedCode && string.IsNullOrWhiteSpace(TxtCode.Text)
                    && Config != null && !string.IsNullOrWhiteSpace(Config.LicenseKey))
                {
                    TxtCode.Text = MaskLicenseKey(Config.LicenseKey);
                    _maskedCode = true;
                }
            }
            else if (_maskedCode)
            {
                // When not active, only a masked key that this method inserted is cleared;
                // anything the user typed stays in the box.
                TxtCode.Text = string.Empty;
                _maskedCode = false;
            }

            BuyCard.Visibility = active ? Visibility.Collapsed : Visibility.Visible;

            // The release button depends on a stored key, not on active, so a stored key can be
            // released whatever the status state is.
            bool bound = Config != null && !string.IsNullOrWhiteSpace(Config.LicenseKey);
            BtnRelease.Visibility = bound ? Visibility.Visible : Visibility.Collapsed;
            BtnRelease.IsEnabled = bound;
        }

        private void ApplyEmailLock(bool locked)
        {
            // Locked makes the email read-only and swaps the label. The locked note then says
            // whether a contact email is stored in Config.
            TxtEmail.IsReadOnly = locked;

            if (!locked)
            {
                TxtEmailLabel.Text = Lang.Get("Settings_Email");
                TxtEmailNote.Text = Lang.Get("Settings_EmailNote");
                return;
            }

            TxtEmailLabel.Text = Lang.Get("Settings_EmailLocked");
            TxtEmailNote.Text = string.IsNullOrWhiteSpace(Config?.LicenseEmail)
                ? Lang.Get("Settings_EmailMissing")
                : Lang.Get("Settings_EmailNoteLocked");
        }

        /// <summary>
        /// 返回 MaskLicenseKey 的计算结果
        /// 使用前提：需先传入有效输入
        /// 输入输出：输入参数并返回处理结果
        /// </summary>
        private static string MaskLicenseKey(string key)
        {
            // Keeps the first and last dash-separated groups and replaces each character of every
            // middle group with '*', so group lengths stay visible: "ABCD-EFGH-IJKL" becomes
            // "ABCD-****-IJKL". A key with fewer than three groups is returned unchanged, and both
            // callers pass only non-blank keys.
            var parts = key.Split('-');
            if (parts.Length < 3) return key;
            for (int i = 1; i < parts.Length - 1; i++)
                parts[i] = new string('*', parts[i].Length);
            return string.Join("-", parts);
        }

        // ------------------------------------------------------------------
        // 事件
        // ------------------------------------------------------------------

        private void Mode_Changed(object sender, System.Windows.RoutedEventArgs e)
        {
            // The equality check below turns repeated events for a mode already stored into a
            // no-op, so nothing is released or saved.
            if (_loading || Config == null) return;
            bool black = RadBlacklist.IsChecked == true;
            if (Config.BlacklistMode == black) return;

            // 切换模式前先停止防护
            if (Guard != null && Guard.IsActive) Guard.Release("切换模式");

            // Saved and reloaded before the main window refreshes, so RefreshRules and
            // RefreshFromGuard read the new mode.
            Config.BlacklistMode = black;
            ConfigStorage.Save(Config);
            ReloadGuard();
            if (App.MainWin != null)
            {
                App.MainWin.RefreshRules();
                App.MainWin.RefreshFromGuard();
            }
        }

        private void ChkPassLib_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_loading || Config == null) return;
            // Saves the pass-library toggle, reloads the guard and then dims or restores the chips
            // to match the checkbox.
            Config.GlobalPassEnabled = ChkPassLib.IsChecked == true;
            ConfigStorage.Save(Config);
            ReloadGuard();
            ApplyPassLibVisual();
        }

        private void Block_Changed(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_loading || Config == null) return;

            // Kept for rollback if the save fails.
            var oldList = Config.BlockKeyList ?? new List<string>();
            // Rebuilt from the four checkboxes in fixed order, then passed through
            // ReservedHotkeys.FilterReserved before being stored, so the stored list can hold
            // fewer entries than there are ticked boxes.
            var list = new List<string>();
            if (ChkBlockFullWidth.IsChecked == true)  list.Add("Shift+Space");
            if (ChkBlockHardReturn.IsChecked == true) list.Add("Ctrl+Enter");
            if (ChkBlockWindowMenu.IsChecked == true) list.Add("Alt+Space");
            if (ChkBlockCaseSwitch.IsChecked == true) list.Add("Shift+F3");

            Config.BlockKeyList = ReservedHotkeys.FilterReserved(list);
            // On a failed save, the previous list is restored in Config and in the boxes. _loading
            // is set around ApplyBlockChecks so the Checked and Unchecked events it raises do not
            // re-enter this handler and save again.
            if (!ConfigStorage.Save(Config))
            {
                Config.BlockKeyList = oldList;
                _loading = true;
                ApplyBlockChecks(oldList);
                _loading = false;
                System.Windows.MessageBox.Show(this, Lang.Get("Settings_SaveFail"),
                    Lang.Get("App_Name"), System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Exclamation);
                return;
            }
            // The guard reloads only after a successful save, and the resulting list is logged.
            ReloadGuard();
            AppLogger.Info("拦截库: " + string.Join(", ", Config.BlockKeyList));
        }

        private void ApplyBlockChecks(List<string> list)
        {
            // Same combo-to-checkbox mapping as LoadState.
            ChkBlockFullWidth.IsChecked  = list.Contains("Shift+Space");
            ChkBlockHardReturn.IsChecked = list.Contains("Ctrl+Enter");
            ChkBlockWindowMenu.IsChecked = list.Contains("Alt+Space");
            ChkBlockCaseSwitch.IsChecked = list.Contains("Shift+F3");
        }

        // ------------------------------------------------------------------
        // 密匙库
        // ------------------------------------------------------------------

        private void RefreshPassKeys()
        {
            if (Config == null) return;
            var list = Config.PassKeyList ?? new List<string>();
            // Binds a fresh copy so ItemsSource receives a new collection instance on every
            // refresh, because a plain List raises no change notifications that would redraw the
            // chips.
            PassLibChips.ItemsSource = new List<string>(list);
            // The empty hint appears only at zero entries; the count text is formatted by
            // Lang.Translate with the entry count.
            TxtPassLibEmpty.Visibility = list.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            TxtPassKeyCount.Text = Lang.Translate("Settings_PassLibCount", list.Count);
            ApplyPassLibVisual();
        }

        private void BtnAddPassKey_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Config == null) return;
            var dlg = new PassKeyWindow { Owner = this };
            // Returns on cancel or empty combo text. The duplicate test ignores case, so "ctrl+a"
            // is rejected when "Ctrl+A" is stored, and the user gets an info message instead.
            if (dlg.ShowDialog() != true || string.IsNullOrEmpty(dlg.ComboText)) return;

            string combo = dlg.ComboText;
            for (int i = 0; i < Config.PassKeyList.Count; i++)
            {
                if (string.Equals(Config.PassKeyList[i], combo, StringComparison.OrdinalIgnoreCase))
                {
                    System.Windows.MessageBox.Show(this,
                        Lang.Get("Settings_PassLibDup"), Lang.Get("App_Name"),
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    return;
                }
            }
            Config.PassKeyList.Add(combo);
            // PersistPassKeys normalizes the list, so the added text may be stored in a different
            // form than the dialog returned.
            PersistPassKeys();
        }

        private void BtnRemovePassKey_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var btn = sender as Button;
            // The combo to remove comes from the clicked button's Tag; a missing Tag or a sender
            // that is not a Button does nothing.
            string tag = btn == null ? null : btn.Tag as string;
            if (Config == null || string.IsNullOrEmpty(tag)) return;

            // Walks backwards so RemoveAt does not shift entries that are still to be visited,
            // which removes every case-insensitive match, duplicates included.
            for (int i = Config.PassKeyList.Count - 1; i >= 0; i--)
            {
                if (string.Equals(Config.PassKeyList[i], tag, StringComparison.OrdinalIgnoreCase))
                    Config.PassKeyList.RemoveAt(i);
            }
            PersistPassKeys();
        }

        private void BtnResetPassKeys_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Config == null) return;
            // No is the default button, so pressing Enter keeps the current list.
            var res = System.Windows.MessageBox.Show(this,
                Lang.Get("Settings_PassLibResetConfirm"),
                Lang.Get("App_Name"),
                System.Windows.MessageBoxButton.YesNo,
                System.Windows.MessageBoxImage.Question,
                System.Windows.MessageBoxResult.No);
            if (res != System.Windows.MessageBoxResult.Yes) return;

            // Replaces the whole list with the normalized KeyTable.ListKeyNames; user-added
            // entries are discarded.
            Config.PassKeyList = KeyTable.NormalizeCombos(KeyTable.ListKeyNames);
            PersistPassKeys();
        }

        /// <summary>
        /// 保存本地状态
        /// 使用前提：需保证文件访问权限和配置路径可用
        /// 输入输出：写入配置或结果文件
        /// </summary>
        private void PersistPassKeys()
        {
            if (Config == null) return;
            // Normalizing before the save keeps the stored form normalized; the guard reloads next
            // and the chips refresh last, so they show what was saved.
            Config.PassKeyList = KeyTable.NormalizeCombos(Config.PassKeyList);
            ConfigStorage.Save(Config);
            ReloadGuard();
            RefreshPassKeys();
        }

        private void ApplyPassLibVisual()
        {
            // Reads the checkbox rather than Config, so it reflects the toggle even before a save;
            // when off, the chips drop to 0.4 opacity and the hint is shown.
            bool on = ChkPassLib.IsChecked == true;
            PassLibChips.Opacity = on ? 1.0 : 0.4;
            TxtPassLibHint.Visibility = on ? Visibility.Collapsed : Visibility.Visible;
        }

        private void SldAutoRelease_ValueChanged(object sender,
            System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // The label follows every drag step, even while loading; saving requires loading
            // finished, a Config and the box checked.
            UpdateAutoReleaseText();
            if (_loading || Config == null) return;
            if (ChkAutoRelease.IsChecked != true) return;
            // 拖动过程中只更新文字；停止变化 400ms 后保存
            _autoReleaseTimer.Stop();
            _autoReleaseTimer.Start();
        }

        private void AutoRelease_Toggled(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_loading || Config == null) return;
            bool on = ChkAutoRelease.IsChecked == true;
            // Toggling commits at once with no debounce; CommitAutoRelease also stops any pending
            // timer.
            ApplyAutoReleaseVisual(on);
            UpdateAutoReleaseText();
            CommitAutoRelease();
        }

        private void AutoReleaseTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes each countdown fire once.
            _autoReleaseTimer.Stop();
            CommitAutoRelease();
        }

        private void UpdateAutoReleaseText()
        {
            // The null checks cover calls from ValueChanged raised while XAML sets the slider's
            // Value, before later named controls are assigned. The slider value is rounded to
            // whole minutes before DescribeMinutes, so 29.6 is described as 30.
            if (TxtAutoReleaseValue == null) return;
            TxtAutoReleaseValue.Text = ChkAutoRelease == null || ChkAutoRelease.IsChecked != true
                ? Lang.Get("Settings_Never")
                : ReleaseMinutes.DescribeMinutes((int)Math.Round(SldAutoRelease.Value));
        }

        private void ApplyAutoReleaseVisual(bool on)
        {
            // Null-guarded for the same early ValueChanged call; when off, the panel drops to 0.45
            // opacity and the slider is disabled.
            if (AutoReleasePanel != null) AutoReleasePanel.Opacity = on ? 1.0 : 0.45;
            if (SldAutoRelease != null) SldAutoRelease.IsEnabled = on;
        }

        private void CommitAutoRelease()
        {
            if (_loading || Config == null) return;
            _autoReleaseTimer.Stop();
            // 0 when the box is unchecked; otherwise the slider is rounded to an integer and
            // snapped by ReleaseMinutes.RoundMinutes. Nothing is saved when the result equals the
            // stored value.
            int value = ChkAutoRelease.IsChecked == true
                ? ReleaseMinutes.RoundMinutes((int)Math.Round(SldAutoRelease.Value))
                : 0;
            if (Config.AutoReleaseMinutes == value) return;
            Config.AutoReleaseMinutes = value;
            ConfigStorage.Save(Config);
            ReloadGuard();

            // The main window reads the new release setting back from the guard after the reload.
            if (App.MainWin != null) App.MainWin.RefreshFromGuard();
        }

        protected override void OnClosed(EventArgs e)
        {
            // 关闭窗口前把未提交的滑块改动落盘
            if (_autoReleaseTimer != null && _autoReleaseTimer.IsEnabled)
            {
                _autoReleaseTimer.Stop();
                CommitAutoRelease();
            }
            base.OnClosed(e);
        }

        private void Startup_Changed(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_loading || Config == null) return;
            bool on = ChkStartWithWindows.IsChecked == true;
            // Skips work only when both the config and the system already equal the requested
            // state, so a mismatch between them is still re-applied.
            if (Config.StartWithWindows == on && StartupManager.IsEnabled() == on) return;

            if (!StartupManager.ApplyAutostart(on))
            {
                // 设置失败：把复选框和配置都还原，避免二者脱节
                System.Windows.MessageBox.Show(this, DescribeStartupFailure(),
                    Lang.Get("App_Name"),
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                // After a failure, the checkbox and Config both take the system's real state,
                // under _loading so the checkbox change does not re-enter; nothing is saved on
                // this path.
                _loading = true;
                ChkStartWithWindows.IsChecked = StartupManager.IsEnabled();
                Config.StartWithWindows = ChkStartWithWindows.IsChecked.Value;
                _loading = false;
                return;
            }
            // Config is saved only after the system change succeeded.
            Config.StartWithWindows = on;
            ConfigStorage.Save(Config);
            AppLogger.Info("开机启动: " + (on ? "开" : "关"));
        }

        private static string DescribeStartupFailure()
        {
            // Picks the message by StartupManager.State: Medium gives the by-user text, High the
            // by-policy text, and any other value the generic failure text.
            switch (StartupManager.State)
            {
                case Priority.Medium:
                    return Lang.Get("Settings_StartupByUser");
                case Priority.High:
                    return Lang.Get("Settings_StartupByPolicy");
                default:
                    return Lang.Get("Settings_StartupFail");
            }
        }

        private void Language_Changed(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_loading || Config == null) return;
            var radio = sender as RadioButton;
            // Only radios that become checked raise this; a sender that is not a RadioButton
            // counts as "auto", and the tag is normalized before comparing case-insensitively with
            // the stored language.
            string tag = radio == null ? "auto" : Lang.Normalize(radio.Tag as string);
            if (string.Equals(Config.Language, tag, StringComparison.OrdinalIgnoreCase)) return;

            string previous = Config.Language;
            Config.Language = tag;
            if (!ConfigStorage.Save(Config))
            {
                // A failed save restores the previous language in Config and re-checks the
                // matching radio under _loading, so no second save is attempted.
                Config.Language = previous;
                System.Windows.MessageBox.Show(this, Lang.Get("Settings_SaveFail"),
                    Lang.Get("App_Name"), System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Exclamation);
                _loading = true;
                ApplyLanguageRadios();
                _loading = false;
                return;
            }

            // Switches the strings, sets App.UiRebuildPending and closes this window, whose texts
            // were built in the old language.
            Lang.Initialize(tag);
            AppLogger.Info("界面语言切换为 " + Lang.Current);
            App.UiRebuildPending = true;
            Close();
        }

        private void BtnRestart_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // No is the default answer; the button is disabled before the restart call so it
            // cannot be pressed twice.
            var res = System.Windows.MessageBox.Show(this, Lang.Get("Dlg_RestartConfirm"),
                Lang.Get("App_Name"),
                System.Windows.MessageBoxButton.YesNo,
                System.Windows.MessageBoxImage.Question,
                System.Windows.MessageBoxResult.No);
            if (res != System.Windows.MessageBoxResult.Yes) return;

            BtnRestart.IsEnabled = false;
            App.RestartApplication();
        }

        private void BtnLogs_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Creates the folder first so Explorer always has a folder to open; the path is
                // quoted to survive spaces, and any failure is logged only.
                IO.Directory.CreateDirectory(AppLogger.LogFolder());
                Diag.Process.Start("explorer.exe", "\"" + AppLogger.LogFolder() + "\"");
            }
            catch (Exception ex) { AppLogger.Error("", ex); }
        }

        private void BtnCopy_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var text = TxtMachine.Text;
            // Copies nothing while the placeholder or the failure text is shown; any exception
            // from the clipboard is ignored.
            if (string.IsNullOrWhiteSpace(text) || text == Lang.Get("Settings_Calculating")
                || text == Lang.Get("Settings_CalcFailed"))
                return;
            try { System.Windows.Clipboard.SetText(text); } catch { }
        }

        private async void BtnActivate_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Config == null) return;
            // A changed email is saved before activation, with blank stored as null, so it stays
            // saved even if activation fails.
            string email = (TxtEmail.Text ?? string.Empty).Trim();
            string localEmail = (Config.LicenseEmail ?? string.Empty).Trim();
            // 只在本地联系邮箱变化时写入
            if (!string.Equals(email, localEmail, StringComparison.Ordinal))
            {
                Config.LicenseEmail = email.Length == 0 ? null : email;
                ConfigStorage.Save(Config);
            }

            BtnActivate.IsEnabled = false;
            TxtActivateMessage.Text = Lang.Get("Settings_Connecting");

            string message = null;
            bool ok;
            try
            {
                // The code is read into a local on the UI thread, because the TextBox cannot be
                // touched from the Task.Run thread.
                string code = TxtCode.Text;
                ok = await Task.Run(() => LicenseService.Activate(Config, code, out message));
            }
            catch (Exception ex)
            {
                AppLogger.Error("", ex);
                ok = false;
                message = Lang.Get("Lic_ActivateFail");
            }

            if (!ok)
            {
                TxtActivateMessage.SetResourceReference(TextBlock.ForegroundProperty, "DangerBrush");
                TxtActivateMessage.Text = message;
                BtnActivate.IsEnabled = true;
                return;
            }

            TxtActivateMessage.SetResourceReference(TextBlock.ForegroundProperty, "OkBrush");
            TxtActivateMessage.Text = Lang.Get("Settings_ActivatedOk");
            UpdateLicenseUi();

            if (App.MainWin != null)
            {
                App.MainWin.RefreshLicense();
                App.MainWin.RefreshFromGuard();
            }
        }

        private async void BtnRelease_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Config == null) return;
            var confirm = new ReleaseConfirmWindow
            {
                Owner = this,
                MaskedKey = string.IsNullOrWhiteSpace(Config.LicenseKey)
                    ? "—" : MaskLicenseKey(Config.LicenseKey)
            };
            if (confirm.ShowDialog() != true) return;

            BtnRelease.IsEnabled = false;
            TxtActivateMessage.Text = Lang.Get("Settings_Connecting");

            string message = null;
            bool ok;
            try
            {
                ok = await Task.Run(() => LicenseService.Release(Config, out message));
            }
            catch (Exception ex)
            {
                AppLogger.Error("", ex);
                ok = false;
                message = Lang.Get("Lic_ReleaseFail");
            }

            // The service message is shown either way, green on success and red on failure;
            // UpdateLicenseUi then re-enables the release button only while a key is still stored.
            TxtActivateMessage.SetResourceReference(TextBlock.ForegroundProperty,
                ok ? "OkBrush" : "DangerBrush");
            TxtActivateMessage.Text = message;
            UpdateLicenseUi();

            if (App.MainWin != null)
            {
                App.MainWin.RefreshLicense();
                App.MainWin.RefreshFromGuard();
            }
        }

        private void BtnClose_Click(object sender, System.Windows.RoutedEventArgs e) => Close();

        private void OpenWebsite_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            OpenUrl("https://tools.softvendor.example/keyguard");
        }

        // ------------------------------------------------------------------
        // 关于 / 更新
        // ------------------------------------------------------------------

        private void Download_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            OpenUrl("https://tools.softvendor.example/downloads/KeyGuard.exe");
        }

        private async void CheckUpdate_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Disables the check button, hides any earlier update offer and clears _updateUrl
            // before the background check starts.
            CheckUpdateButton.IsEnabled = false;
            GetUpdateButton.Visibility = Visibility.Collapsed;
            _updateUrl = null;
            ShowStatus(Lang.Get("About_Checking"), "SubBrush");

            UpdateService.UpdateInfo info = await Task.Run(() => UpdateService.CheckForUpdate());

            CheckUpdateButton.IsEnabled = true;

            // HasError is tested before IsLoaded, so a failed request shows the check-failed text
            // rather than the bad-reply text.
            if (info.HasError)
            {
                ShowStatus(Lang.Get("About_CheckFail"), "DangerBrush");
                return;
            }
            if (!info.IsLoaded)
            {
                ShowStatus(Lang.Get("About_CheckBadReply"), "DangerBrush");
                return;
            }

            if (info.IsNewerVersion)
            {
                // A newer version without a download address falls back to the product page.
                _updateUrl = string.IsNullOrWhiteSpace(info.DownloadUrl)
                    ? "https://tools.softvendor.example/keyguard" : info.DownloadUrl;
                GetUpdateButton.Content = Lang.Translate("About_GetUpdate", info.LatestVersion);
                GetUpdateButton.Visibility = Visibility.Visible;
                ShowStatus(Lang.Translate("About_HasUpdate", info.LatestVersion), "AccentBrush");
            }
            else
            {
                ShowStatus(Lang.Translate("About_UpToDate", info.CurrentVersion), "SubBrush");
            }
        }

        private void GetUpdate_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            OpenUrl(string.IsNullOrWhiteSpace(_updateUrl) ? "https://tools.softvendor.example/keyguard" : _updateUrl);
        }

        /// <summary>
        /// 显示更新检查状态
        /// 处理逻辑：设置状态文本和颜色并显示
        /// </summary>
        private void ShowStatus(string text, string brushKey)
        {
            UpdateStatusText.Text = text;
            // Binding the colour by resource key lets it follow later changes to that brush
            // resource.
            UpdateStatusText.SetResourceReference(TextBlock.ForegroundProperty, brushKey);
            UpdateStatusText.Visibility = Visibility.Visible;
        }

        private static void OpenUrl(string url)
        {
            try
            {
                // UseShellExecute is set so the shell opens the URL in the default handler instead
                // of treating it as an executable; failures are logged with the URL and never
                // thrown.
                Diag.Process.Start(new Diag.ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex) { AppLogger.Error("打开链接失败: " + url, ex); }
        }
    }
}
