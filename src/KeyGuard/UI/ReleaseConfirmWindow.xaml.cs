/*
 * Confirmation dialog before a temporary release. It shows the masked pass key ("—" for null), and
 * confirming is enabled only while the acknowledgement box is checked.
 */
using System.Windows;
using KeyGuard.Localization;

namespace KeyGuard.UI
{
    /// 显式临时解除前的确认：醒目二次确认 + 遮蔽的通行组合键。
    public partial class ReleaseConfirmWindow : Window
    {
        public ReleaseConfirmWindow()
        {
            InitializeComponent();
        }

        /// 遮蔽后的通行组合键，调用方在 ShowDialog 前设置
        public string MaskedKey { set { TxtKey.Text = Lang.Translate("Release_KeyLine", value ?? "—"); } }

        private void ChkAcknowledge_Changed(object sender, RoutedEventArgs e)
        {
            // An indeterminate (null) IsChecked counts as unchecked.
            BtnConfirm.IsEnabled = ChkAcknowledge.IsChecked == true;
        }

        private void BtnConfirm_Click(object sender, RoutedEventArgs e) { DialogResult = true; }

        private void BtnCancel_Click(object sender, RoutedEventArgs e) { DialogResult = false; }
    }
}
