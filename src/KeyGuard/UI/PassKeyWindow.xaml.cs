/*
 * Dialog that records one pass-key combination, either by pressing it in CaptureBox or by typing
 * it into TxtManual. Both paths go through KeyTable for validation and formatting and store the
 * formatted text in _combo. A key press clears the manual box under the _syncing flag. OK gives
 * priority to non-empty manual text and requires a combination; callers read ComboText after
 * DialogResult is true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Codes;
using KeyGuard.Localization;

namespace KeyGuard.UI
{
    /// 捕获一组「通行组合键」：点击输入框录制，或直接打字写成 Ctrl+Shift+L 之类的形式。
    public partial class PassKeyWindow : Window
    {
        /// 捕获框失焦时的固定描边色：不读主题资源，用 new Color 构造，
        /// 并立即 Freeze 成不可变单例。
        private static readonly Brush IdleBorder = CreateIdleBorder();
        private static Brush CreateIdleBorder()
        {
            var brush = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromRgb(0xD0, 0xD5, 0xDD)); // RGB(208,213,221) #D0D5DD
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Formatted combination text, or null until a valid key press or a valid manual entry;
        /// invalid manual text resets it to null.
        /// </summary>
        private string _combo;
        /// <summary>
        /// Set while ApplyCombo clears TxtManual, so TxtManual_TextChanged returns at once for that
        /// change.
        /// </summary>
        private bool _syncing;

        public PassKeyWindow()
        {
            InitializeComponent();
            // 窗口打开后让录制框拿到焦点，才能直接录入
            Loaded += (_, __) => CaptureBox.Focus();
        }

        /// 捕获到的组合键文本（规范化后的）
        public string ComboText { get { return _combo; } }

        /// 点录制框就把键盘抢过来
        private void CaptureBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CaptureBox.Focus();
            Keyboard.Focus(CaptureBox);
            // Marking the event handled stops the box's default mouse handling after focus is
            // taken.
            e.Handled = true;
        }

        /// 获得焦点时边框高亮
        private void CaptureBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            CaptureBox.BorderBrush = (Brush)FindResource("AccentBrush");
        }

        private void CaptureBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            CaptureBox.BorderBrush = IdleBorder;
        }

        private void CaptureBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Key key = (e.Key == Key.System) ? e.SystemKey : e.Key;   // 带 Alt 的组合会走 SystemKey
            // With an IME active, the real key comes from ImeProcessedKey, so combinations still
            // record.
            if (key == Key.ImeProcessed) key = e.ImeProcessedKey;
            int vk = KeyInterop.VirtualKeyFromKey(key);

            // 空敲 Esc 不当组合键录制，留给对话框取消
            if (vk == 0x1B && Keyboard.Modifiers == ModifierKeys.None) return;

            // Every other key, including Esc with modifiers, is consumed here and never reaches
            // the box or the dialog.
            e.Handled = true;

            if (IsModifierKey(vk))
            {
                // 只按了修饰键半截：给个提示，不落库
                string held = DescribeModifiers(Keyboard.Modifiers);
                // No modifier held gives the default prompt. Holding Ctrl and Shift gives "Ctrl +
                // Shift…"; nothing is stored.
                TxtCapture.Text = string.IsNullOrEmpty(held)
                    ? Lang.Get("Pass_Capture")
                    : (held + "…");
                return;
            }

            // Width carries the virtual-key code and Height the KeyTable modifier mask built by
            // MaskFrom.
            var combo = new Codes.Size { Width = vk, Height = MaskFrom(Keyboard.Modifiers) };
            if (!KeyTable.IsValidCombo(combo))
            {
                ShowError(Lang.Get("Pass_ErrInvalid"));
                return;
            }

            string text = KeyTable.FormatCombo(combo);
            // A combination that validates but formats to empty is also rejected.
            if (string.IsNullOrEmpty(text)) { ShowError(Lang.Get("Pass_ErrInvalid")); return; }
            ApplyCombo(text);
        }

        /// 手填框：输入合法的组合键时即时同步到捕获结果，非法时清掉已捕获的结果
        private void TxtManual_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Empty text returns without touching _combo, so clearing the box keeps a key-press
            // capture. Invalid text resets the capture silently; errors appear only from
            // BtnOk_Click.
            if (_syncing) return;
            string text = (TxtManual.Text ?? string.Empty).Trim();
            if (text.Length == 0) return;
            if (KeyTable.TryParseCombo(text, out var key) && KeyTable.IsValidCombo(key))
            {
                string normalized = KeyTable.FormatCombo(key);
                // A valid parse that formats to empty leaves the earlier state unchanged.
                if (!string.IsNullOrEmpty(normalized))
                {
                    _combo = normalized;
                    TxtCapture.Text = normalized;
                    SetCaptureColor(captured: true);
                    ClearError();
                }
                return;
            }
            _combo = null;
            TxtCapture.Text = Lang.Get("Pass_Capture");
            SetCaptureColor(captured: false);
        }

        private void ApplyCombo(string text)
        {
            _combo = text;
            TxtCapture.Text = text;
            SetCaptureColor(captured: true);

            _syncing = true;
            TxtManual.Text = string.Empty;
            _syncing = false;
            ClearError();
        }

        private void SetCaptureColor(bool captured)
        {
            if (captured) TxtCapture.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            else TxtCapture.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
        }

        /// <summary>
        /// Non-empty manual text must parse and validate, or the dialog stays open with an error. A
        /// valid parse that formats to empty keeps the earlier _combo. Finally, a missing
        /// combination gives the empty error.
        /// </summary>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // 手填框里有输入 → 以输入框为准
            string manual = (TxtManual.Text ?? string.Empty).Trim();
            if (manual.Length > 0)
            {
                if (!KeyTable.TryParseCombo(manual, out var key) || !KeyTable.IsValidCombo(key))
                {
                    ShowError(Lang.Get("Pass_ErrInvalid"));
                    return;
                }
                string normalized = KeyTable.FormatCombo(key);
                if (!string.IsNullOrEmpty(normalized)) _combo = normalized;
            }

            if (string.IsNullOrEmpty(_combo)) { ShowError(Lang.Get("Pass_ErrEmpty")); return; }
            DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e) { DialogResult = false; }

        private void ShowError(string message)
        {
            TxtError.Text = message;
            TxtError.Visibility = Visibility.Visible;
        }

        private void ClearError()
        {
            TxtError.Text = string.Empty;
            TxtError.Visibility = Visibility.Collapsed;
        }

        private static bool IsModifierKey(int vk)
        {
            return vk == 0x10 || vk == 0x11 || vk == 0x12       // Shift / Ctrl / Alt（泛码）
                || vk == 0x5B || vk == 0x5C                     // 左右 Win
                || (vk >= 0xA0 && vk <= 0xA5);                  // 左右区分码
        }

        /// <summary>
        /// Example: Ctrl and Alt held gives CtrlFlag | AltFlag; no modifiers gives 0.
        /// </summary>
        private static int MaskFrom(ModifierKeys modifiers)
        {
            int mask = 0;
            if ((modifiers & ModifierKeys.Control) != 0) mask |= KeyTable.CtrlFlag;
            if ((modifiers & ModifierKeys.Shift) != 0) mask |= KeyTable.ShiftFlag;
            if ((modifiers & ModifierKeys.Alt) != 0) mask |= KeyTable.AltFlag;
            if ((modifiers & ModifierKeys.Windows) != 0) mask |= KeyTable.WinFlag;
            return mask;
        }

        /// 按着修饰键但还没落主键时行内显示已按下的部分（"Ctrl + Shift"），
        /// 避免用户以为录制失效
        private static string DescribeModifiers(ModifierKeys modifiers)
        {
            // Order is always Ctrl, Shift, Alt, Win, whatever the order of pressing.
            var parts = new List<string>(4);
            if ((modifiers & ModifierKeys.Control) != 0) parts.Add("Ctrl");
            if ((modifiers & ModifierKeys.Shift) != 0) parts.Add("Shift");
            if ((modifiers & ModifierKeys.Alt) != 0) parts.Add("Alt");
            if ((modifiers & ModifierKeys.Windows) != 0) parts.Add("Win");
            return string.Join(" + ", parts);
        }
    }
}
