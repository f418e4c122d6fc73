/*
 * Holds a two-way table between virtual-key codes and key names and converts hotkey text to and
 * from a compact form whose Width is the key code and whose Height is a modifier bit mask. The
 * static constructor fills the tables through add; TryParseCombo reads text, IsValidCombo applies
 * the acceptance rules and FormatCombo writes canonical text, with NormalizeCombos chaining the
 * three to clean and deduplicate a list. Parsing accepts aliases in any case while formatting
 * emits only the primary name, so different spellings of one combo format the same.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Codes
{
    /// <summary>
    /// 统一的键 token 体系
    /// </summary>
    public static class KeyTable
    {
        /// <summary>
        /// The modifier values actually stored in a combo come from getModifierFlagFromName: bit 1 is
        /// Ctrl, 2 is Shift, 4 is Alt and 8 is Win.
        /// </summary>
        public const int ShiftFlag = 2;
        public const int CtrlFlag = 1;
        public const int AltFlag = 4;
        public const int WinFlag = 8;
        public const int PrintScreenKey = 0x2C;
        /// <summary>
        /// Reaches callers only as a copy through ListKeyNames.
        /// </summary>
        private static readonly string[] displayOrder =
        {
            Strings.Ca(),
            Strings.CB(),
            Strings.Cb(),
            Strings.CC(),
            Strings.Cc(),
            Strings.CD(),
            Strings.Cd(),
            Strings.CE(),
            Strings.Ce(),
            Strings.CF(),
            Strings.Cf(),
            Strings.CG(),
            Strings.Cg(),
            Strings.CH(),
            Strings.Ch(),
            Strings.CI(),
            Strings.Ci(),
            Strings.CJ()
        };
        /// <summary>
        /// Case-insensitive and holding primary names and aliases alike, so "a" or "pgup" resolve
        /// like "A" and "PgUp".
        /// </summary>
        private static readonly Dictionary<string, int> nameToVk = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Maps each code to its primary name only, the one FormatCombo prints.
        /// </summary>
        private static readonly Dictionary<int, string> vkToName = new Dictionary<int, string>(256);
        public static IList<string> ListKeyNames
        {
            // Cloning keeps callers from altering the shared array.
            get { return (string[])displayOrder.Clone(); }
        }
        public static bool TryParseCombo(string token, out Size combo)
        {
            combo = default(Size);
            if (string.IsNullOrWhiteSpace(token))
            {
                return false;
            }
            string text = token.Trim();
            // The last '+' splits the main key from the modifiers, so "Ctrl+Shift+F3" gives main
            // "F3" and modifiers "Ctrl+Shift"; a trailing '+' leaves the main part empty and
            // fails.
            int plus = text.LastIndexOf('+');
            string mainToken = plus < 0 ? text : text.Substring(plus + 1).Trim();
            string modPart = plus < 0 ? string.Empty : text.Substring(0, plus);
            if (mainToken.Length == 0)
            {
                return false;
            }
            int mainVk;
            if (!nameToVk.TryGetValue(mainToken, out mainVk))
            {
                return false;
            }
            // A modifier key cannot itself serve as the main key.
            if (IsModifier(mainVk))
            {
                return false;
            }
            int mods = 0;
            if (modPart.Length > 0)
            {
                string[] parts = modPart.Split('+');
                for (int i = 0; i < parts.Length; i++)
                {
                    string part = parts[i].Trim();
                    // Empty pieces from doubled or leading '+' are skipped, so "Ctrl++A" parses
                    // like "Ctrl+A".
                    if (part.Length == 0)
                    {
                        continue;
                    }
                    int modFlag = getModifierFlagFromName(part);
                    // One unknown modifier word rejects the whole token.
                    if (modFlag == 0)
                    {
                        return false;
                    }
                    // Repeated modifiers OR the same bit, so "Ctrl+Ctrl+A" equals "Ctrl+A".
                    mods |= modFlag;
                }
            }
            // E.g. "shift+ctrl+a" ends with Width 0x41 and Height 3 (Ctrl 1 plus Shift 2).
            combo.Width = mainVk;
            combo.Height = mods;
            return true;
        }
        /// <summary>
        /// Accepts a known key with any mix that includes Ctrl, Alt or Win, PrintScreen with any or
        /// no modifiers, or Shift alone with Space (0x20) or F3 (0x72); a bare "A" or "Shift+A"
        /// returns false.
        /// </summary>
        public static bool IsValidCombo(Size combo)
        {
            string tokenName;
            if (!vkToName.TryGetValue(combo.Width, out tokenName))
            {
                return false;
            }
            // Ctrl, Alt or Win
            if ((combo.Height & (CtrlFlag | AltFlag | WinFlag)) != 0)
            {
                return true;
            }
            if (combo.Width == PrintScreenKey)
            {
                return true;
            }
            // Shift alone only together with Space or F3
            if (combo.Height == ShiftFlag)
            {
                if (combo.Width == 0x20 || combo.Width == 0x72)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Writes modifier prefixes in the fixed order Ctrl, Shift, Alt, Win, then the key's
        /// primary name; an unknown key code returns null.
        /// </summary>
        public static string FormatCombo(Size combo)
        {
            string tokenName;
            if (!vkToName.TryGetValue(combo.Width, out tokenName))
            {
                return null;
            }
            var builder = new StringBuilder(16);
            if ((combo.Height & CtrlFlag) != 0)
            {
                builder.Append(Strings.ch());
            }
            if ((combo.Height & ShiftFlag) != 0)
            {
                builder.Append(Strings.cI());
            }
            if ((combo.Height & AltFlag) != 0)
            {
                builder.Append(Strings.ci());
            }
            if ((combo.Height & WinFlag) != 0)
            {
                builder.Append(Strings.cJ());
            }
            builder.Append(tokenName);
            return builder.ToString();
        }
        /// <summary>
        /// Returns valid combos in canonical form in first-seen order, dropping unparsable, invalid
        /// and duplicate entries; duplicates are judged on the formatted text ignoring case, so
        /// "ctrl+a" and "Ctrl + A" collapse into one.
        /// </summary>
        public static List<string> NormalizeCombos(IEnumerable<string> values)
        {
            var results = new List<string>();
            if (values == null)
            {
                return results;
            }
            var uniqueCheck = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string value in values)
            {
                Size combo;
                if (!TryParseCombo(value, out combo) || !IsValidCombo(combo))
                {
                    continue;
                }
                string normalized = FormatCombo(combo);
                if (normalized == null || !uniqueCheck.Add(normalized))
                {
                    continue;
                }
                results.Add(normalized);
            }
            return results;
        }
        private static bool IsModifier(int vk)
        {
            // Covers the generic Shift, Ctrl and Alt codes, their left and right variants, and
            // both Win keys.
            return (vk >= 0x10 && vk <= 0x12) || (vk >= 0xA0 && vk <= 0xA5) || vk == 0x5B || vk == 0x5C;
        }
        private static int getModifierFlagFromName(string name)
        {
            // Lower-casing first lets the fixed English names match in any case; returning 0 marks
            // an unknown word and makes TryParseCombo fail.
            string lower = name.ToLowerInvariant();
            switch (lower)
            {
                case "ctrl": return CtrlFlag;
                case "alt": return AltFlag;
                case "shift": return ShiftFlag;
                case "win": return WinFlag;
            }
            if (lower == Strings.cL()) return CtrlFlag;
            if (lower == Strings.cK()) return AltFlag;
            if (lower == Strings.ck() || lower == Strings.cl() || lower == Strings.cm()) return WinFlag;
            return 0;
        }
        /// <summary>
        /// Runs after the static field initializers, so both dictionaries exist before add is
        /// called; F-keys use 0x6F plus n, so F1 is 0x70 and F3 is 0x72.
        /// </summary>
        static KeyTable()
        {
            // Letters A-Z
            for (int i = 0; i < 26; i++) add((65 + i), ((char)(65 + i)).ToString());
            // Digits 0-9
            for (int i = 0; i < 10; i++) add((48 + i), ((char)(48 + i)).ToString());
            // F1-F24
            for (int i = 1; i <= 24; i++) add((0x6F + i), "F" + i);
            // Other keys
            add(0x20, "Space", "SPC");
            add(0x21, "PageUp", "PgUp");
            add(0x22, "PageDown", "PgDn");
            add(0x23, "End");
            add(0x24, "Home");
            add(0x25, "Left", Strings.Co());
            add(0x26, "Up", Strings.Cp());
            add(0x27, "Right", Strings.Cq());
            add(0x28, "Down", Strings.Cr());
            add(0x2D, "Insert", "Ins");
            add(0x2E, "Delete", "Del");
            add(0x09, "Tab");
            add(0x0D, "Enter", "Return");
            add(0x08, "Backspace", "Back");
            add(0x1B, "Esc", "Escape");
            add(0x14, "CapsLock");
            add(PrintScreenKey, Strings.CY(), Strings.Cy(), Strings.CZ());
            add(0x13, "Pause");
            add(0x90, "NumLock");
            add(0x91, "ScrollLock");
            // OEM keys
            add(0xBA, "Semicolon");
            add(0xBB, "Equals", "=");
            add(0xBC, "Comma");
            add(0xBD, "Minus");
            add(0xBE, "Period");
            add(0xBF, "Slash");
            add(0xC0, "Grave");
            add(0xDB, "LeftBracket");
            add(0xDC, "Backslash");
            add(0xDD, "RightBracket");
            add(0xDE, "Quote");
        }
        /// <summary>
        /// Later calls overwrite earlier entries for the same code or name, and the first name
        /// given becomes the one FormatCombo prints.
        /// </summary>
        private static void add(int vk, string name, params string[] aliases)
        {
            vkToName[vk] = name;
            nameToVk[name] = vk;
            for (int i = 0; i < aliases.Length; i++)
            {
                nameToVk[aliases[i]] = vk;
            }
        }
    }
}
