/*
 * Keeps a fixed list of reserved hotkey strings and filters input down to entries in that list.
 * FilterReserved parses each value with KeyTable, rewrites it in canonical form and keeps it only
 * when it equals a preset ignoring case, so a preset matches only if written in the form
 * FormatCombo produces.
 */
using System.Collections.Generic;

namespace Codes
{
    public static class ReservedHotkeys
    {
        public const string ShiftSpace = "Shift+Space";
        public const string CtrlEnter = "Ctrl+Enter";
        public const string AltSpace = "Alt+Space";
        public const string ShiftF3 = "Shift+F3";
        public static IList<string> ListHotkeys
        {
            get { return (string[])presets.Clone(); }
        }
        public static List<string> DefaultHotkeys
        {
            // Builds a fresh list on every call, holding the first preset.
            get { return new List<string> { Strings.T() }; }
        }
        public static List<string> FilterReserved(IEnumerable<string> values)
        {
            var results = new List<string>();
            if (values == null) return results;
            foreach (var value in values)
            {
                Size combo;
                if (!KeyTable.TryParseCombo(value, out combo)) continue;
                string normalized = KeyTable.FormatCombo(combo);
                if (normalized == null) continue;
                // Canonical text from FormatCombo has consistent casing, so a plain Contains
                // catches repeats; no IsValidCombo check is applied here.
                if (results.Contains(normalized)) continue;
                // 验证是否在预设列表中
                foreach (var defined in presets)
                {
                    if (string.Equals(defined, normalized, System.StringComparison.OrdinalIgnoreCase))
                    {
                        results.Add(normalized);
                        break;
                    }
                }
            }
            return results;
        }
        private static readonly string[] presets = new string[]
        {
            Strings.T(),
            Strings.cO(),
            Strings.co(),
            Strings.cP()
        };
    }
}
