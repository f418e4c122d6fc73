/*
 * Asks for confirmation before enabling, showing the configured auto-release time, and returns
 * DialogResult true only while the acknowledgement box is checked.
 */
using System.Windows;
using KeyGuard.Core;
using KeyGuard.Localization;

namespace KeyGuard.UI
{
    // Pre-enable confirmation (extra safety: confirm only after the acknowledgement box is checked).
    public partial class EnableConfirmWindow : Window
    {
        public EnableConfirmWindow()
        {
            InitializeComponent();
            AppConfig c = App.Config;
            // With no config, or a value that rounds to 0, the auto-release line shows the never
            // text instead of a duration.
            int mins = c != null ? Codes.ReleaseMinutes.RoundMinutes(c.AutoReleaseMinutes) : 0;
            TxtAutoRelease.Text = mins > 0
                ? Lang.Translate("Confirm_Item4Auto", new object[] { Codes.ReleaseMinutes.DescribeMinutes(mins) })
                : Lang.Get("Confirm_Item4Never");
        }

        private void ChkAcknowledge_Changed(object sender, RoutedEventArgs e)
        {
            // The Changed handler may run during InitializeComponent, before BtnConfirm exists.
            if (BtnConfirm != null)
                BtnConfirm.IsEnabled = ChkAcknowledge.IsChecked == true;
        }

        private void BtnConfirm_Click(object sender, RoutedEventArgs e)
        {
            if (ChkAcknowledge.IsChecked != true) return; // double guard
            DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
