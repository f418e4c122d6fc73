/*
 * Shows a notification-area icon whose context menu reflects and toggles a guard's active state,
 * and passes user requests (show window, restart, exit, enable) to callbacks the owner assigns.
 * The constructor builds the menu, wires each click to a private handler, then calls
 * ApplyLanguage, which sets the fixed texts and hands the state-dependent ones to RefreshState.
 * Nothing here watches the guard, so state texts change only when RefreshState or ApplyLanguage is
 * called. Disabling goes straight to the guard, while enabling is passed up through RequestEnable.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using KeyGuard.Localization;
using Codes;

namespace KeyGuard.UI
{
    /// <summary>
    /// 系统托盘：左键双击托盘图标显示主窗口；右键菜单「开启/解除防打键」、打开、重启、退出。
    /// </summary>
    internal sealed class TrayHost : IDisposable
    {
        // 托盘右键菜单字体
        private const string TrayFontName = "Microsoft YaHei";

        /// <summary>
        /// May be null; every use checks for it, so the tray then shows the paused texts and the
        /// toggle item does nothing.
        /// </summary>
        private readonly GuardEngine _guard;
        private readonly NotifyIcon _icon;
        private readonly ToolStripMenuItem _toggleItem;
        private readonly ToolStripMenuItem _statusItem;
        private readonly ToolStripMenuItem _openItem;
        private readonly ToolStripMenuItem _restartItem;
        private readonly ToolStripMenuItem _exitItem;

        public TrayHost(GuardEngine guard)
        {
            _guard = guard;

            _toggleItem = new ToolStripMenuItem();
            _toggleItem.Click += (a, b) => ToggleGuard();

            // Disabled so the line only displays the current state and cannot be clicked.
            _statusItem = new ToolStripMenuItem { Enabled = false };

            _openItem = new ToolStripMenuItem();
            _openItem.Click += (a, b) => RaiseShowWindow();

            _restartItem = new ToolStripMenuItem();
            _restartItem.Click += (a, b) => RaiseRestart();

            _exitItem = new ToolStripMenuItem();
            _exitItem.Click += (a, b) => RaiseExit();

            var menu = new ContextMenuStrip();
            menu.Font = new Font(TrayFontName, 9f);
            // The bold font is a separate object built from the menu font, which is why Dispose
            // frees both.
            _toggleItem.Font = new Font(menu.Font, FontStyle.Bold);
            menu.Items.Add(_toggleItem);
            menu.Items.Add(_statusItem);
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(_openItem);
            menu.Items.Add(_restartItem);
            menu.Items.Add(_exitItem);

            _icon = new NotifyIcon
            {
                Icon = LoadIcon(),
                Text = Lang.Get("App_Name"),
                Visible = true,
                ContextMenuStrip = menu
            };
            // 左键双击仅显示主窗口；右键保留为菜单弹出
            _icon.MouseDoubleClick += (a, b) => RaiseShowWindow();

            // Must come after _icon is created, because RefreshState writes the icon's tooltip
            // text.
            ApplyLanguage();
        }

        /// <summary>
        /// Set by the owner after construction; if one is left null, the matching click or
        /// double-click does nothing.
        /// </summary>
        public Action ShowMainWindowRequested { get; set; }
        public Action ExitRequested { get; set; }
        public Action RestartRequested { get; set; }
        /// <summary>请求激活防打键（需要密码时由上层处理）。</summary>
        public Action RequestEnable { get; set; }

        public void ApplyLanguage()
        {
            _openItem.Text = Lang.Get("Tray_Open");
            _restartItem.Text = Lang.Get("Tray_Restart");
            _exitItem.Text = Lang.Get("Tray_Exit");
            RefreshState();
        }

        /// <summary>根据 _guard 激活状态刷新托盘菜单与提示文案。</summary>
        public void RefreshState()
        {
            var active = _guard != null && _guard.IsActive;
            _toggleItem.Text = active ? Lang.Get("Tray_Disable") : Lang.Get("Tray_Enable");
            _statusItem.Text = active ? Lang.Get("Tray_StatusActive") : Lang.Get("Tray_StatusPaused");
            // The translated tooltip must stay within the NotifyIcon text length limit, or this
            // setter throws.
            _icon.Text = active ? Lang.Get("Tray_TipActive") : Lang.Get("Tray_TipPaused");
        }

        public void ShowBalloon(string message)
        {
            // The 4000 ms timeout is only a request to the shell; any failure is swallowed so a
            // notification never breaks the caller.
            try { _icon.ShowBalloonTip(4000, Lang.Get("App_Name"), message, ToolTipIcon.Info); }
            catch { }
        }

        private void ToggleGuard()
        {
            if (_guard == null) return;
            // Releases at once with a fixed reason string, with no confirmation step.
            if (_guard.IsActive) _guard.Release("托盘手动解除");
            else RequestEnable?.Invoke();
        }

        private void RaiseShowWindow()
        {
            ShowMainWindowRequested?.Invoke();
        }

        private void RaiseRestart()
        {
            RestartRequested?.Invoke();
        }

        private void RaiseExit()
        {
            ExitRequested?.Invoke();
        }

        private static Icon LoadIcon()
        {
            // 复用程序自身 exe 的图标
            try
            {
                // If extraction throws or returns null, the stock shield icon is used instead.
                var icon = Icon.ExtractAssociatedIcon(StartupManager.ExecutablePath);
                if (icon != null) return icon;
            }
            catch { }
            return System.Drawing.SystemIcons.Shield;
        }

        public void Dispose()
        {
            // Hiding before Dispose removes the icon from the tray at once instead of leaving a
            // stale icon until the mouse passes over it. The menu, its two fonts and an icon taken
            // from the exe go with it; the shared system icon stays.
            try
            {
                _icon.Visible = false;
                // References are taken first so each object can still be freed after the
                // NotifyIcon itself is disposed.
                ContextMenuStrip menu = _icon.ContextMenuStrip;
                Font menuFont = menu.Font, toggleFont = _toggleItem.Font;
                Icon icon = _icon.Icon;
                _icon.Dispose();
                menu.Dispose();
                toggleFont.Dispose();
                menuFont.Dispose();
                if (icon != SystemIcons.Shield) icon.Dispose();
            }
            catch { }
        }
    }
}
