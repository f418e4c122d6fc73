/*
 * Holds every persisted setting as a settable property so JavaScriptSerializer can fill it, and
 * the constructor supplies defaults for members a file lacks. Ensure upgrades older files step by
 * step through Version up to 9. It then normalizes the language, both key lists, the auto-release
 * minutes and the trial days, and it runs on both load and save.
 */
using System;
using System.Collections.Generic;
using Codes;

namespace KeyGuard.Core
{
    public sealed class AppConfig
    {
        public int Version { get; set; }
        public bool BlacklistMode { get; set; }             // false(기본) = 화이트리스트, true = 블랙리스트.
        public List<Rule> Allow { get; set; }
        public List<Rule> Deny { get; set; }
        /// <summary>
        /// Minutes until protection releases itself; 0 means never. Ensure rounds the value through
        /// ReleaseMinutes.
        /// </summary>
        public int AutoReleaseMinutes { get; set; }
        public bool StartWithWindows { get; set; }
        public string Language { get; set; }

        // v8: 키제한 목록.
        public List<string> BlockKeyList { get; set; }

        /// <summary>
        /// Set by the guard engine when protection starts or stops, so it records whether
        /// protection was on at the last save.
        /// </summary>
        public bool GuardWasActive { get; set; }
        public bool BlockFullWidthToggle { get; set; }
        public bool BlockImeSwitch { get; set; }
        public bool GlobalPassEnabled { get; set; }

        // 전체 패스키정책.
        public List<string> PassKeyList { get; set; }

        // ===== 라이선스 =====
        public string TrialStartUtc { get; set; }
        public int TrialDaysUsed { get; set; }
        public string LicenseKey { get; set; }
        public string LicenseExpireUtc { get; set; }
        public string LicenseLastCheckUtc { get; set; }
        public string LicenseInvalidUtc { get; set; }
        public string LicensePlanKey { get; set; }
        public string LicenseEmail { get; set; }
        public string LicenseServerUrl { get; set; }

        public AppConfig()
        {
            Version = 9;
            Allow = new List<Rule>();
            Deny = new List<Rule>();
            AutoReleaseMinutes = 0;
            StartWithWindows = false;
            Language = Strings.s();
            // Left null, so Ensure can tell a file from before v8, which has no key list; Ensure
            // fills in the default hotkeys.
            BlockKeyList = null;
            GuardWasActive = false;
            GlobalPassEnabled = true;
            PassKeyList = KeyTable.NormalizeCombos(KeyTable.ListKeyNames);
            TrialStartUtc = null;
            TrialDaysUsed = 0;
            LicenseKey = null;
            LicenseExpireUtc = null;
            LicenseLastCheckUtc = null;
            LicenseInvalidUtc = null;
            LicensePlanKey = null;
            LicenseEmail = null;
            LicenseServerUrl = null;
        }

        /// <summary>
        /// The rule list in force: Deny in blacklist mode, otherwise Allow.
        /// </summary>
        public IEnumerable<Rule> ActiveList => BlacklistMode ? Deny : Allow;

        /// <summary>
        /// 설정을 현재 스키마로 보정(장기 버전 확장에도 영속화된 기존 값 유지).
        /// </summary>
        public static AppConfig Ensure(AppConfig config)
        {
            // Mutates and returns the given instance; only a null argument produces a new object.
            if (config == null) config = new AppConfig();
            if (config.Allow == null) config.Allow = new List<Rule>();
            if (config.Deny == null) config.Deny = new List<Rule>();
            if (string.IsNullOrWhiteSpace(config.Language)) config.Language = Strings.s();
            config.Language = Localization.Lang.Normalize(config.Language);

            /* v3: 전체 패스키허용은 기본 허용입니다. */
            if (config.Version < 3)
            {
                config.GlobalPassEnabled = true;
                config.Version = 3;
            }
            // A missing pass list gets the default key names, and an existing one is normalized on
            // every call.
            if (config.PassKeyList == null) config.PassKeyList = KeyTable.NormalizeCombos(KeyTable.ListKeyNames);
            else config.PassKeyList = KeyTable.NormalizeCombos(config.PassKeyList);

            // Versions 4 to 7 need no data changes; only the number advances.
            if (config.Version < 4)
            {
                config.Version = 4;
            }
            if (config.Version < 5)
            {
                config.Version = 5;
            }
            if (config.Version < 6)
            {
                config.Version = 6;
            }
            if (config.Version < 7)
            {
                config.Version = 7;
            }

            /* v7 → v8: 키제한 목록 도입(구버전 전각 토글 차단 설정 이전). */
            if (config.Version < 8)
            {
                // An older file's full-width toggle setting becomes the first block-list entry;
                // otherwise the list starts empty.
                if (config.BlockKeyList == null)
                {
                    config.BlockKeyList = config.BlockFullWidthToggle
                        ? new List<string> { Strings.T() }
                        : new List<string>();
                }
                config.Version = 8;
            }
            // Applies at any version: a still-missing list becomes the default hotkeys, and a
            // present one is passed through ReservedHotkeys.FilterReserved.
            config.BlockKeyList = config.BlockKeyList == null ? ReservedHotkeys.DefaultHotkeys : ReservedHotkeys.FilterReserved(config.BlockKeyList);

            /* v8 → v9: 자동 해제 60분을 사용 안 함으로 변경. */
            if (config.Version < 9)
            {
                // A stored 60 becomes 0 only when upgrading from before v9; a v9 file keeps 60.
                if (config.AutoReleaseMinutes == 60)
                {
                    config.AutoReleaseMinutes = 0;
                }
                config.Version = 9;
            }
            config.AutoReleaseMinutes = ReleaseMinutes.RoundMinutes(config.AutoReleaseMinutes);

            if (config.TrialDaysUsed < 0) config.TrialDaysUsed = 0;
            return config;
        }
    }
}
