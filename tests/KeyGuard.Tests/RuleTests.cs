/*
 * Unit tests on plain values for the pieces the guard is built on. KeyTable parses and normalizes
 * combo text into a Size, with Width the virtual key and Height the modifier bits, and ComboSet
 * matches these against a 256-entry key-down table. RuleMatcher and AccessGuard judge a window by
 * its process name and path, KeyFilter recognizes reserved names and system shortcuts, and
 * ReservedHotkeys filters to its preset list. None of these tests install the hook.
 */
using System.Collections.Generic;
using System.Linq;
using Codes;
using KeyGuard.Core;
using Xunit;

namespace KeyGuard.Tests
{
    public class RuleTests
    {
        private static Size Parse(string token)
        {
            Size combo;
            // The token is the assertion message, so a failed parse names the failing input.
            Assert.True(KeyTable.TryParseCombo(token, out combo), token);
            return combo;
        }

        private static WindowInfo Window(string name, string path)
        {
            return new WindowInfo { ProcessName = name, ExePath = path };
        }

        [Fact]
        public void KeyTableParsesArrowAndPageKeysAsThemselves()
        {
            // Arrow and page keys map to their own virtual keys (Up 0x26, PageUp 0x21). Parsing
            // ignores case, spaces and modifier order: " shift + ctrl+a " gives Width 0x41 and
            // Height 1|2 = 3.
            Assert.Equal(new Size { Width = 0x26, Height = Desktop.Ctrl }, Parse("Ctrl+Up"));
            Assert.Equal(new Size { Width = 0x21, Height = 0 }, Parse("PageUp"));
            Assert.Equal(new Size { Width = 0x20, Height = KeyTable.ShiftFlag }, Parse("Shift+Space"));
            Assert.Equal(new Size { Width = 0x41, Height = Desktop.Ctrl | Desktop.Shift }, Parse(" shift + ctrl+a "));
            // What the pass-key window records is saved unchanged.
            List<string> saved = KeyTable.NormalizeCombos(new[] { KeyTable.FormatCombo(Parse("Ctrl+Up")) });
            // A combo formatted, normalized and parsed again must come back unchanged.
            Assert.Equal(Parse("Ctrl+Up"), Parse(saved.Single()));
        }

        [Fact]
        public void KeyTableRejectsBadTokensAndCombosWorthNothing()
        {
            Size combo;
            // These inputs fail to parse: an empty token, a trailing '+', an unknown modifier,
            // modifiers with no key, and an unknown key name.
            foreach (string bad in new[] { "", "Ctrl+", "Hyper+A", "Ctrl+Shift", "Ctrl+NoSuchKey" })
                Assert.False(KeyTable.TryParseCombo(bad, out combo), bad);
            // A combo can parse and still be invalid: a plain letter and Shift plus a letter are
            // just typing, while Shift+Space, a bare 0x2C and Win+D count.
            Assert.False(KeyTable.IsValidCombo(Parse("A")));
            Assert.False(KeyTable.IsValidCombo(Parse("Shift+A")));
            Assert.True(KeyTable.IsValidCombo(Parse("Shift+Space")));
            Assert.True(KeyTable.IsValidCombo(new Size { Width = 0x2C }));
            Assert.True(KeyTable.IsValidCombo(Parse("Win+D")));
        }

        [Fact]
        public void NormalizeCombosDropsInvalidAndDuplicatesKeepingOrder()
        {
            // "alt+f4" and "Alt+F4" are the same combo, so only the first is kept, in first place.
            // "A" and null are dropped, and Shift+Ctrl+Z equals Ctrl+Shift+Z, which leaves 3
            // entries; null input gives an empty list.
            List<string> result = KeyTable.NormalizeCombos(new[] { "alt+f4", "A", "Ctrl+V", "Alt+F4", null, "Shift+Ctrl+Z" });
            Assert.Equal(3, result.Count);
            Assert.Equal(Parse("Alt+F4"), Parse(result[0]));
            Assert.Equal(Parse("Ctrl+V"), Parse(result[1]));
            Assert.Equal(Parse("Ctrl+Shift+Z"), Parse(result[2]));
            Assert.Empty(KeyTable.NormalizeCombos(null));
        }

        [Fact]
        public void ComboSetMatchesExactModifiersOnEitherSide()
        {
            // "junk" is dropped, so Count is 2. Contains looks at the key alone, while Matches
            // needs exactly the listed modifiers.
            var set = new ComboSet(new[] { "Ctrl+C", "Alt+F4", "junk" });
            var down = new bool[256];
            Assert.Equal(2, set.Count);
            Assert.True(set.Contains(0x43));
            Assert.False(set.Matches(0x43, down));
            // Right Ctrl (0xA3) counts as Ctrl. Adding the generic Shift (0x10) makes the
            // modifiers Ctrl+Shift, so C no longer matches, and F4 (0x73) only matches with Alt.
            down[0xA3] = true;
            Assert.True(set.Matches(0x43, down));
            down[0x10] = true;
            Assert.False(set.Matches(0x43, down));
            Assert.False(set.Matches(0x73, down));
            Assert.False(ComboSet.Empty.Contains(0x43));
        }

        [Fact]
        public void RuleMatcherMatchesExeWildcardAndPathPrefix()
        {
            // The whitespace-only Exe rule is discarded, so Count is 3.
            var matcher = new RuleMatcher(new[]
            {
                Rule.Create(MatchKind.Exe, @"D:\Apps\Editor.exe", null),
                Rule.Create(MatchKind.Wildcard, "note*.ex?", null),
                Rule.Create(MatchKind.PathPrefix, @"C:\Tools", null),
                Rule.Create(MatchKind.Exe, "  ", null),
            });
            Rule hit;
            Assert.Equal(3, matcher.Count);
            // An Exe rule compares the file name of its path with the process name, ignoring case.
            Assert.True(matcher.TryMatch(Window("EDITOR.EXE", null), out hit));
            Assert.Equal(MatchKind.Exe, hit.Kind);
            Assert.True(matcher.TryMatch(Window("notepad.exe", null), out hit));
            // The wildcard must cover the whole name, so "mynotepad.exe" fails.
            Assert.False(matcher.TryMatch(Window("mynotepad.exe", null), out hit));
            Assert.True(matcher.TryMatch(Window("x.exe", @"C:\Tools\x.exe"), out hit));
            Assert.Equal(MatchKind.PathPrefix, hit.Kind);
            // A path prefix matches only at a folder boundary, so C:\Toolsmith fails, and a window
            // with a null name matches nothing even when its path fits.
            Assert.False(matcher.TryMatch(Window("x.exe", @"C:\Toolsmith\x.exe"), out hit));
            Assert.False(matcher.TryMatch(Window(null, @"C:\Tools\x.exe"), out hit));
        }

        [Fact]
        public void AccessGuardAllowsListedAppsOrBlocksListedAppsByMode()
        {
            var config = new AppConfig();
            config.Allow.Add(Rule.Create(MatchKind.Exe, "editor.exe", null));
            config.Deny.Add(Rule.Create(MatchKind.Exe, "browser.exe", null));
            var guard = new AccessGuard(config);
            // A new config evaluates in allow-list mode: only Allow entries pass, and both the
            // Deny entry and an unlisted app are refused.
            Assert.True(guard.Evaluate(Window("editor.exe", null)).IsAllowed);
            Assert.False(guard.Evaluate(Window("browser.exe", null)).IsAllowed);
            Assert.False(guard.Evaluate(Window("other.exe", null)).IsAllowed);

            config.BlacklistMode = true;
            guard.Reload(config);
            // After Reload in block-list mode only Deny entries are refused, and a window with no
            // name or path is allowed.
            Assert.False(guard.Evaluate(Window("browser.exe", null)).IsAllowed);
            Assert.True(guard.Evaluate(Window("other.exe", null)).IsAllowed);
            Assert.True(guard.Evaluate(Window(null, null)).IsAllowed);
        }

        [Fact]
        public void KeyFilterReservesUnnamedAndBuiltInProcessesAndPassesSystemShortcuts()
        {
            Assert.True(KeyFilter.IsReservedName(null));
            Assert.False(KeyFilter.IsReservedName("editor.exe"));
            // IsReservedName ignores case and also matches a longer name that contains a reserved
            // name.
            Assert.True(KeyFilter.IsReservedName("My" + Strings.aq().ToUpperInvariant() + ".exe"));
            Assert.All(KeyFilter.ReservedNames, name => Assert.True(KeyFilter.IsReservedName(name.ToUpperInvariant())));

            var down = new HashSet<int>();
            // The isDown callback reads the set. Left Win (0x5B) with L, left Ctrl with Space, and
            // Ctrl with right Shift (0xA1) and Esc count as system shortcuts; Ctrl with L does
            // not.
            System.Func<int, bool> isDown = down.Contains;
            down.Add(0x5B);
            Assert.True(KeyFilter.IsSystemShortcut(0x4C, isDown));
            down.Clear(); down.Add(0xA2);
            Assert.True(KeyFilter.IsSystemShortcut(0x20, isDown));
            Assert.False(KeyFilter.IsSystemShortcut(0x4C, isDown));
            down.Add(0xA1);
            Assert.True(KeyFilter.IsSystemShortcut(0x1B, isDown));
        }

        [Fact]
        public void ReservedHotkeysKeepOnlyPresetsOnceInCanonicalForm()
        {
            string preset = ReservedHotkeys.ListHotkeys[1];
            // Only combos from ListHotkeys are kept: the lower-cased copy and the exact copy of
            // the preset collapse into one formatted entry, Ctrl+P and "junk" are dropped, and
            // null gives an empty list.
            List<string> kept = ReservedHotkeys.FilterReserved(new[] { "Ctrl+P", preset.ToLowerInvariant(), preset, "junk" });
            Assert.Equal(new[] { KeyTable.FormatCombo(Parse(preset)) }, kept);
            Assert.Empty(ReservedHotkeys.FilterReserved(null));
        }
    }
}
