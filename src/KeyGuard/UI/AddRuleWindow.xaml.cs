/*
 * Lets the user build one block or allow rule and returns it through Result with DialogResult
 * true. On load, a pool thread lists running processes by resolved image path, removes duplicates
 * by file name and sorts them. The UI thread then stores them in _all, shows them through
 * ApplyFilter and starts a second pool thread that extracts icons and sends each one back through
 * the dispatcher. Add uses the typed pattern with the chosen match kind when the manual box is
 * non-empty, and the selected process otherwise. Commit rejects a rule whose pattern and kind are
 * already in the configured list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using KeyGuard.Core;
using KeyGuard.Localization;

namespace KeyGuard.UI
{
    // Add rule (blacklist or whitelist).
    // Pick a running process (matched by process name, case-insensitive), or type a pattern.
    public partial class AddRuleWindow : Window
    {
        // Process item; Icon is loaded lazily and pushed via PropertyChanged.
        public sealed class ProcessItem : INotifyPropertyChanged
        {
            public string Name { get; set; }
            public string Path { get; set; }

            private ImageSource _icon;
            public ImageSource Icon
            {
                get { return _icon; }
                // Raising PropertyChanged lets a bound row pick up an icon that arrives after the
                // items are already shown; copying the handler to a local first means it cannot
                // become null between the check and the call.
                set { _icon = value; var h = PropertyChanged; if (h != null) h(this, new PropertyChangedEventArgs("Icon")); }
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }

        // Result rule
        public Rule Result { get; private set; }

        public AddRuleWindow(bool blacklist)
        {
            InitializeComponent();

            // The flag only picks the title and subtitle texts; the rule list that Commit checks
            // for duplicates comes from App.Config instead.
            if (blacklist)
            {
                Title = Lang.Get("Add_TitleDeny");
                TxtTitle.Text = Lang.Get("Add_TitleDeny");
                TxtSubtitle.Text = Lang.Get("Add_SubDeny");
            }
            else
            {
                Title = Lang.Get("Add_TitleAllow");
                TxtTitle.Text = Lang.Get("Add_TitleAllow");
                TxtSubtitle.Text = Lang.Get("Add_SubAllow");
            }

            // The process list is loaded once the window is shown, and again on each refresh
            // click.
            Loaded += (s, e) => LoadProcesses();
        }

        private List<ProcessItem> _all = new List<ProcessItem>();

        // Only processes with a resolvable image path; skip inaccessible ones (e.g. System Idle).
        private void LoadProcesses()
        {
            TxtError.Text = string.Empty;
            ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                var list = new List<ProcessItem>();
                var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                Process[] procs;
                // If enumeration fails the work item ends quietly, so the previous list and filter
                // stay as they are.
                try { procs = Process.GetProcesses(); }
                catch { return; }

                foreach (Process p in procs)
                {
                    try
                    {
                        // Processes whose image path cannot be read are skipped, as is any
                        // per-process exception; each Process object is disposed either way.
                        string path = KeyGuard.Core.NativeMethods.TryGetProcessImagePath(p.Id);
                        if (string.IsNullOrEmpty(path)) continue;
                        string name = System.IO.Path.GetFileName(path);
                        if (string.IsNullOrEmpty(name)) continue;
                        // Names compare case-insensitively, so NOTEPAD.EXE and notepad.exe running
                        // together give one row holding the first path seen.
                        if (!seen.Add(name)) continue;     // dedup by name
                        list.Add(new ProcessItem { Name = name, Path = path });
                    }
                    catch { }
                    finally { p.Dispose(); }
                }
                list.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));

                // The list is handed to the UI thread because _all and the list control are only
                // touched there.
                Dispatcher.BeginInvoke((Action)(delegate
                {
                    _all = list;
                    ApplyFilter();
                    LoadIcons(_all);    // lazily extract icons in the background
                }));
            });
        }

        // Extract icons in the background, capped at 250 to avoid CPU spike.
        private void LoadIcons(List<ProcessItem> items)
        {
            if (items == null || items.Count == 0) return;
            ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                int budget = 0;
                foreach (var it in items)
                {
                    // The check runs before the increment, so budgets 0 through 250 pass and at
                    // most the first 251 sorted items get an icon.
                    if (budget++ > 250) break;
                    ImageSource src = ExtractIcon(it.Path);
                    if (src == null) continue;
                    // Each icon is assigned on the UI thread, where setting Icon raises the change
                    // notification the binding listens to.
                    Dispatcher.BeginInvoke((Action)(delegate { it.Icon = src; }));
                }
            });
        }

        private static ImageSource ExtractIcon(string exePath)
        {
            try
            {
                // A missing file or any extraction failure gives null, which LoadIcons treats as
                // no icon for that row.
                if (string.IsNullOrEmpty(exePath) || !File.Exists(exePath)) return null;
                using (System.Drawing.Icon ico = System.Drawing.Icon.ExtractAssociatedIcon(exePath))
                {
                    if (ico == null) return null;
                    var src = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                        ico.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    // Freezing lets a bitmap built on a pool thread be used by the UI thread.
                    src.Freeze();   // shared across UI/background threads
                    return src;
                }
            }
            catch { return null; }
        }

        // Search filter
        private void ApplyFilter()
        {
            // An empty or whitespace query shows every item; otherwise a row matches when the text
            // appears anywhere in its name or path, ignoring case, so "note" matches notepad.exe.
            string q = (TxtSearch.Text ?? string.Empty).Trim();
            List<ProcessItem> view = _all;
            if (q.Length > 0)
            {
                view = _all.Where(p =>
                    (p.Name ?? string.Empty).IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0 ||
                    (p.Path ?? string.Empty).IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            }
            ProcessList.ItemsSource = view;
            // Preselecting the first match lets Add use it without a click.
            if (view.Count > 0) ProcessList.SelectedIndex = 0;
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            SearchPlaceholder.Visibility = string.IsNullOrEmpty(TxtSearch.Text)
                ? Visibility.Visible : Visibility.Collapsed;
            ApplyFilter();
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e) { LoadProcesses(); }

        private void ProcessList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TxtError.Text = string.Empty;
        }
        private void ProcessList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            AddSelectedProcess();
        }

        private void Kind_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can fire while InitializeComponent is still building the radio buttons,
            // before TxtManualHint is assigned.
            if (TxtManualHint == null) return;
            if (RadWildcard.IsChecked == true)
                TxtManualHint.Text = Lang.Get("Add_HintWildcard");
            else if (RadPath.IsChecked == true)
                TxtManualHint.Text = Lang.Get("Add_HintPath");
            else
                TxtManualHint.Text = Lang.Get("Add_HintExe");
        }

        private MatchKind SelectedKind()
        {
            if (RadWildcard.IsChecked == true) return MatchKind.Wildcard;
            if (RadPath.IsChecked == true) return MatchKind.PathPrefix;
            return MatchKind.Exe;
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Manual box takes priority so users can force a non-running process.
            string manual = (TxtManual.Text ?? string.Empty).Trim();
            if (manual.Length > 0)
            {
                AddManual(manual);
                return;
            }
            AddSelectedProcess();
        }

        private void AddSelectedProcess()
        {
            var item = ProcessList.SelectedItem as ProcessItem;
            if (item == null)
            {
                TxtError.Text = Lang.Get("Add_ErrSelect");
                return;
            }
            // A picked process always becomes an Exe rule on its file name, whatever match kind is
            // checked.
            Commit(Rule.Create(MatchKind.Exe, item.Name, (TxtNote.Text ?? string.Empty).Trim()));
        }

        private void AddManual(string pattern)
        {
            MatchKind kind = SelectedKind();
            // A path-prefix pattern must contain a backslash: C:\Tools passes, while tools.exe
            // shows an error and the window stays open.
            if (kind == MatchKind.PathPrefix && pattern.IndexOf('\\') < 0)
            {
                TxtError.Text = Lang.Get("Add_ErrPath");
                return;
            }
            Commit(Rule.Create(kind, pattern, (TxtNote.Text ?? string.Empty).Trim()));
        }

        // Duplicate (same pattern + kind) is rejected with an error.
        private void Commit(Rule rule)
        {
            AppConfig c = App.Config;
            // Duplicates are looked for in Deny when the config is in blacklist mode and in Allow
            // otherwise; with no config nothing is checked.
            var listToCheck = c != null && c.BlacklistMode ? c.Deny : (c == null ? null : c.Allow);
            if (listToCheck != null && listToCheck.Any(r =>
                    r != null && string.Equals(r.Pattern, rule.Pattern, StringComparison.OrdinalIgnoreCase) &&
                    r.Kind == rule.Kind))
            {
                TxtError.Text = Lang.Get("Add_ErrDuplicate");
                return;
            }
            Result = rule;
            // Result is set first so the caller can read it once setting DialogResult closes the
            // window and ShowDialog returns true.
            DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog with false; Result stays null.
            DialogResult = false;
        }
    }
}
