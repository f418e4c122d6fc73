/*
 * Exercises the settings layer through its public calls: AppConfig.Ensure migration and clamping,
 * ConfigStorage save and load, ReleaseMinutes rounding and text, Lang culture mapping and
 * fallbacks, and StartupManager's autostart value in the current user's Run key. Lang is static
 * state, so its test restores English in a finally block. The storage and startup tests write to
 * ConfigStorage's file paths and the HKCU registry, and the startup test ends by turning autostart
 * off again.
 */
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;
using Codes;
using KeyGuard.Core;
using KeyGuard.Localization;
using Microsoft.Win32;
using Xunit;

namespace KeyGuard.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void EnsureMigratesOldFiles()
        {
            // A version 2 file with nulls and out-of-range values: Ensure is expected to raise it
            // to version 9, force the global pass on, fill both key lists from their defaults (the
            // block list with reserved hotkeys filtered out, since the full-width toggle is set),
            // and zero both the release time and the negative trial count.
            var old = new AppConfig { Version = 2, GlobalPassEnabled = false, BlockKeyList = null, BlockFullWidthToggle = true, AutoReleaseMinutes = 60, TrialDaysUsed = -3, PassKeyList = null };
            AppConfig.Ensure(old);
            Assert.Equal(9, old.Version);
            Assert.True(old.GlobalPassEnabled);
            Assert.Equal(ReservedHotkeys.FilterReserved(ReservedHotkeys.DefaultHotkeys), old.BlockKeyList);
            Assert.Equal(0, old.AutoReleaseMinutes);
            Assert.Equal(0, old.TrialDaysUsed);
            Assert.Equal(KeyTable.NormalizeCombos(KeyTable.ListKeyNames), old.PassKeyList);

            // At version 7 a null block list becomes empty rather than defaulted, both when the
            // toggle is false and when the field is simply absent from the JSON.
            var v7 = new AppConfig { Version = 7, BlockKeyList = null, BlockFullWidthToggle = false };
            Assert.Empty(AppConfig.Ensure(v7).BlockKeyList);
            Assert.Empty(AppConfig.Ensure(new JavaScriptSerializer().Deserialize<AppConfig>("{\"Version\":7}")).BlockKeyList);

            // A config at the default version keeps its 60-minute release time and disabled pass,
            // so those resets apply only to old versions; its Ctrl+P block entry is still expected
            // to come back empty.
            var current = new AppConfig { AutoReleaseMinutes = 60, GlobalPassEnabled = false, BlockKeyList = new List<string> { "Ctrl+P" } };
            AppConfig.Ensure(current);
            Assert.Equal(60, current.AutoReleaseMinutes);
            Assert.False(current.GlobalPassEnabled);
            Assert.Empty(current.BlockKeyList);
            // 100 minutes snaps to 90, the nearest half hour, and Ensure(null) must return a
            // config whose Allow list exists.
            Assert.Equal(90, AppConfig.Ensure(new AppConfig { AutoReleaseMinutes = 100 }).AutoReleaseMinutes);
            Assert.NotNull(AppConfig.Ensure(null).Allow);
        }

        [Fact]
        public void ConfigStorageRoundTripsAndReplacesACorruptFile()
        {
            var config = new AppConfig { BlacklistMode = true, AutoReleaseMinutes = 90 };
            config.Deny.Add(Rule.Create(MatchKind.Wildcard, "game*", "note"));
            // Saving twice checks that writing over an existing file also succeeds.
            Assert.True(ConfigStorage.Save(config));
            Assert.True(ConfigStorage.Save(config));
            AppConfig loaded = ConfigStorage.Load();
            Assert.True(loaded.BlacklistMode);
            Assert.Equal(90, loaded.AutoReleaseMinutes);
            // Rule Id and Kind must survive the round trip, not just the top-level flags.
            Assert.Equal(config.Deny[0].Id, loaded.Deny[0].Id);
            Assert.Equal(MatchKind.Wildcard, loaded.Deny[0].Kind);

            // Corrupt JSON must make Load fall back to a default config and add exactly one file
            // to the data folder, so the count is taken before the load.
            File.WriteAllText(ConfigStorage.ConfigFilePath, "{ not json");
            int filesBefore = Directory.GetFiles(ConfigStorage.DataFolder).Length;
            AppConfig fallback = ConfigStorage.Load();
            Assert.False(fallback.BlacklistMode);
            Assert.Empty(fallback.Deny);
            Assert.Equal(filesBefore + 1, Directory.GetFiles(ConfigStorage.DataFolder).Length);
        }

        [Fact]
        public void ReleaseMinutesSnapToHalfHoursBetweenHalfAnHourAndEightHours()
        {
            // Values clamp to 0 below and 480 above, and any positive value under a half hour
            // becomes 30. 74 and 75 show the midpoint: 74 is 14 past the hour and rounds down to
            // 60, while 75 is 15 past and rounds up to 90.
            Assert.Equal(0, ReleaseMinutes.RoundMinutes(-5));
            Assert.Equal(30, ReleaseMinutes.RoundMinutes(1));
            Assert.Equal(60, ReleaseMinutes.RoundMinutes(74));
            Assert.Equal(90, ReleaseMinutes.RoundMinutes(75));
            Assert.Equal(480, ReleaseMinutes.RoundMinutes(1000));
            // 0 maps to its own text, and 90 is passed to Translate as 1 and 30, the whole hours
            // and the leftover minutes.
            Assert.Equal(Lang.Get(Strings.X()), ReleaseMinutes.DescribeMinutes(0));
            Assert.Equal(Lang.Translate(Strings.Y(), 1, 30), ReleaseMinutes.DescribeMinutes(90));
        }

        [Fact]
        public void LangMapsRegionsAndFallsBackToTheKeyOrTheSystem()
        {
            try
            {
                // Regional tags map to a supported language (zh-HK to Traditional Chinese), and
                // surrounding spaces are trimmed before matching.
                Lang.Initialize("zh-HK");
                Assert.Equal(Lang.TraditionalChinese, Lang.Current);
                Lang.Initialize(" fr-CA ");
                Assert.Equal(Lang.French, Lang.Current);
                // An unsupported culture sets the preference to Auto and the current language to
                // whatever Detect returns.
                Lang.Initialize("pt-BR");
                Assert.Equal(Lang.Auto, Lang.Preference);
                Assert.Equal(Lang.Detect(), Lang.Current);
                // A missing key comes back as itself, but a key present with empty text returns
                // empty, and a format with more placeholders than arguments is returned unchanged
                // instead of throwing.
                Assert.Equal("No_Such_Key", Lang.Get("No_Such_Key"));
                Assert.Equal(string.Empty, Lang.Get("Main_LicenseUnknown"));
                Assert.Equal("{0} {1}", Lang.Translate("{0} {1}", 1));
            }
            finally
            {
                // English is restored even if an assertion fails, so later tests do not inherit
                // this test's language.
                Lang.Initialize(Lang.English);
            }
        }

        [Fact]
        public void StartWithWindowsWritesAndRemovesTheRunEntry()
        {
            const string runKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
            // The Run value named AppName must start with the quoted executable path and carry
            // LegacyArg.
            Assert.True(StartupManager.ApplyAutostart(true));
            Assert.True(StartupManager.IsEnabled());
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(runKey))
            {
                string command = (string)key.GetValue(ConfigStorage.AppName);
                Assert.StartsWith("\"" + StartupManager.ExecutablePath + "\"", command);
                Assert.Contains(StartupManager.LegacyArg, command);
                // An entry left by a copy that moved is pointed at this one.
                key.SetValue(ConfigStorage.AppName, "\"C:\\Old\\KeyGuard.exe\" " + StartupManager.LegacyArg);
            }
            // RepairRegistration must rewrite the moved entry so it starts with this executable's
            // path again.
            StartupManager.RepairRegistration();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(runKey))
            {
                Assert.StartsWith("\"" + StartupManager.ExecutablePath + "\"", (string)key.GetValue(ConfigStorage.AppName));
            }
            // Turning autostart off must make IsEnabled false, undoing the entry this test
            // created.
            Assert.True(StartupManager.ApplyAutostart(false));
            Assert.False(StartupManager.IsEnabled());
        }
    }
}
