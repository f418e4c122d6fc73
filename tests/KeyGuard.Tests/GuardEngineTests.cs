using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Codes;
using KeyGuard.Core;
using Xunit;

namespace KeyGuard.Tests
{
    public class GuardEngineTests
    {
        /// <summary>
        /// Virtual-key codes for P, C and F12, used with the modifier bits in Desktop.
        /// </summary>
        private const int P = 0x50, C = 0x43, F12 = 0x7B;

        /// <summary>
        /// The hook is installed before Activate, and IsActive is asserted so that a refused
        /// activation fails here, not as a puzzling key result later.
        /// </summary>
        private static GuardEngine StartActive(AppConfig config)
        {
            var engine = new GuardEngine(config);
            engine.StartHook();
            engine.Activate();
            Assert.True(engine.IsActive);
            return engine;
        }

        /// <summary>
        /// With blockList true the rule goes to Deny and BlacklistMode is on; with false it goes to
        /// Allow in allow-list mode.
        /// </summary>
        private static AppConfig WithRule(bool blockList, string exe)
        {
            var config = new AppConfig { BlacklistMode = blockList };
            (blockList ? config.Deny : config.Allow).Add(Rule.Create(MatchKind.Exe, exe, null));
            return config;
        }

        [Fact]
        public void AllowListBlocksShortcutsOutsideListedAppsButNotTyping()
        {
            AppConfig config = WithRule(false, "editor.exe");
            config.PassKeyList = new List<string> { "Ctrl+C" };
            Size alwaysBlocked;
            Assert.True(KeyTable.TryParseCombo(AppConfig.Ensure(config).BlockKeyList[0], out alwaysBlocked));
            using (GuardEngine engine = StartActive(config))
            {
                Desktop.Foreground(4100, "C:/Apps/browser.exe");
                // browser.exe is not on the allow list: Ctrl+P is swallowed, plain P passes as
                // typing, and the pass key Ctrl+C passes.
                Assert.False(Desktop.Press(Desktop.Ctrl, P));
                Assert.True(Desktop.Press(0, P));
                Assert.True(Desktop.Press(Desktop.Ctrl, C));

                Desktop.Foreground(4200, "C:/Apps/editor.exe");
                // editor.exe is allowed, so Ctrl+P passes, but the always-blocked combo is still
                // swallowed and counted.
                Assert.True(Desktop.Press(Desktop.Ctrl, P));
                Assert.False(Desktop.Press(alwaysBlocked.Height, alwaysBlocked.Width));
                Assert.True(engine.BlockedCount > 0);
            }
        }

        [Fact]
        public void BlockListRestrictsOnlyListedApps()
        {
            using (GuardEngine engine = StartActive(WithRule(true, "browser.exe")))
            {
                Desktop.Foreground(4300, "C:/Apps/browser.exe");
                Assert.False(Desktop.Press(Desktop.Ctrl, P));
                Desktop.Foreground(4400, "C:/Apps/editor.exe");
                Assert.True(Desktop.Press(Desktop.Ctrl, P));
            }
        }

        [Fact]
        public void KeyUpOfABlockedKeyIsSwallowedAndReleaseLetsEverythingThrough()
        {
            using (GuardEngine engine = StartActive(WithRule(false, "editor.exe")))
            {
                Desktop.Foreground(4500, "C:/Apps/browser.exe");
                // Left Ctrl (0xA2) is held so that P counts as a shortcut; both its down and its
                // up are swallowed, so the app never sees a lone key-up.
                Desktop.KeyDown(0xA2);
                Assert.False(Desktop.KeyDown(P));
                Assert.False(Desktop.KeyUp(P));
                // After Release the same key passes, and Release also clears GuardWasActive in the
                // config.
                engine.Release("test");
                Assert.True(Desktop.KeyDown(P));
                Desktop.KeyUp(P);
                Desktop.KeyUp(0xA2);
                Assert.False(engine.Config.GuardWasActive);
            }
        }

        [Fact]
        public void HoldingCtrlAltShiftF12ReleasesProtectionAfterThreeSeconds()
        {
            using (GuardEngine engine = StartActive(new AppConfig()))
            {
                Desktop.Foreground(4600, "C:/Apps/browser.exe");
                var released = new ManualResetEventSlim();
                // The first message the engine raises sets the event, so the IsActive check after
                // the wait confirms that this message was the release.
                engine.AddMessageHandler((object sender, string message) => released.Set());
                // Left Ctrl, left Alt, left Shift and F12 are held down together and not released
                // until the wait ends.
                int[] keys = { 0xA2, 0xA4, 0xA0, F12 };
                foreach (int key in keys) Desktop.KeyDown(key);
                Stopwatch watch = Stopwatch.StartNew();
                Assert.True(released.Wait(6000));
                long held = watch.ElapsedMilliseconds;
                foreach (int key in keys) Desktop.KeyUp(key);
                Assert.False(engine.IsActive);
                // The 2400 ms lower bound leaves slack below three seconds for timer coarseness;
                // 6000 ms matches the wait timeout.
                Assert.InRange(held, 2400, 6000);
            }
        }
    }
}
