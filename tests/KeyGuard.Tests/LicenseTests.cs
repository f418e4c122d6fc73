/*
 * Checks LicenseService's trial and key states, and how it talks to LicenseServerStub, which
 * refuses every key as not found. Each test builds a fresh AppConfig, pointed at a stub's Url when
 * a server is involved. The stub's RequestCount shows whether a request went out at all. Expected
 * messages come from Lang, so the tests hold in any language, and a status's text is read from
 * LicenseeEmail.
 */
using System;
using System.Globalization;
using System.Threading;
using Codes;
using KeyGuard.Core;
using KeyGuard.Localization;
using Stubs;
using Xunit;

namespace KeyGuard.Tests
{
    public class LicenseTests
    {
        private const string WellFormedKey = "ABCD-EFGH-JKLM-NPQR-2345";

        private static string DaysAgo(int days)
        {
            // The round-trip "o" format in invariant culture gives the timestamp strings the
            // config fields are set to here.
            return DateTime.UtcNow.AddDays(-days).ToString("o", CultureInfo.InvariantCulture);
        }

        [Fact]
        public void NewTrialIsIdleWithDaysLeftAndEngineActivates()
        {
            AppConfig config = new AppConfig();

            // A new config reports a running trial with all seven days left.
            LicenseStatus status = LicenseService.GetStatus(config);

            Assert.Equal(Mode.Idle, status.State);
            Assert.Equal(Lang.Translate("Lic_TrialLeft", 7), status.LicenseeEmail);
            // The trial start left in the config must equal what ConfigStorage.Load reads back, so
            // the status check has persisted it.
            Assert.Equal(config.TrialStartUtc, ConfigStorage.Load().TrialStartUtc);
            using (GuardEngine engine = new GuardEngine(config))
            {
                engine.StartHook();
                engine.Activate();
                Assert.True(engine.IsActive);
            }
        }

        [Fact]
        public void TrialStartedEightDaysAgoHasEndedAndEngineStaysInactive()
        {
            AppConfig config = new AppConfig { TrialStartUtc = DaysAgo(8) };

            LicenseStatus status = LicenseService.GetStatus(config);

            Assert.Equal(Mode.Running, status.State);
            Assert.Equal(Lang.Get("Lic_Expired"), status.LicenseeEmail);
            using (GuardEngine engine = new GuardEngine(config))
            {
                engine.StartHook();
                engine.Activate();
                Assert.False(engine.IsActive);
            }
        }

        [Theory]
        [InlineData("", "Lic_Empty")]
        [InlineData("ABCD-EFGH-JKLM-NPQR", "Lic_BadFormat")]
        public void ActivateRejectsEmptyOrMalformedKeyWithoutAskingServer(string code, string expected)
        {
            using (LicenseServerStub server = new LicenseServerStub())
            {
                AppConfig config = new AppConfig { LicenseServerUrl = server.Url };
                string message;

                // Both keys are refused locally; RequestCount of 0 proves no request was sent.
                Assert.False(LicenseService.Activate(config, code, out message));
                Assert.Equal(Lang.Get(expected), message);
                Assert.Equal(0, server.RequestCount);
            }
        }

        [Fact]
        public void ActivateWithKeyUnknownToServerStoresNothing()
        {
            using (LicenseServerStub server = new LicenseServerStub())
            {
                AppConfig config = new AppConfig { LicenseServerUrl = server.Url };
                string message;

                // The stub's 404 not_found reply becomes Lic_KeyNotFound after exactly one
                // request, and none of the licence fields are written.
                Assert.False(LicenseService.Activate(config, WellFormedKey, out message));
                Assert.Equal(Lang.Get("Lic_KeyNotFound"), message);
                Assert.Equal(1, server.RequestCount);
                Assert.Null(config.LicenseKey);
                Assert.Null(config.LicenseExpireUtc);
                Assert.Null(config.LicenseLastCheckUtc);
                Assert.Null(config.LicensePlanKey);
            }
        }

        [Fact]
        public void ActivateWithServerNotListeningReportsNetworkFailure()
        {
            string url;
            // Disposing the stub closes its listener, so the URL points at a port with nothing
            // listening; the failure to connect gives Lic_NetFail rather than Lic_KeyNotFound.
            using (LicenseServerStub server = new LicenseServerStub()) url = server.Url;
            AppConfig config = new AppConfig { LicenseServerUrl = url };
            string message;

            Assert.False(LicenseService.Activate(config, WellFormedKey, out message));
            Assert.Equal(Lang.Get("Lic_NetFail"), message);
            Assert.Null(config.LicenseKey);
        }

        [Fact]
        public void ReleaseWithoutKeyHasNothingToRelease()
        {
            using (LicenseServerStub server = new LicenseServerStub())
            {
                AppConfig config = new AppConfig { LicenseServerUrl = server.Url };
                string message;

                // With no LicenseKey, Release refuses before contacting the server.
                Assert.False(LicenseService.Release(config, out message));
                Assert.Equal(Lang.Get("Lic_NoOnlineKey"), message);
                Assert.Equal(0, server.RequestCount);
            }
        }

        [Fact]
        public void BackgroundCheckDoesNotRunWithoutKey()
        {
            using (LicenseServerStub server = new LicenseServerStub())
            {
                AppConfig config = new AppConfig { LicenseServerUrl = server.Url };

                LicenseService.A(config, 24);
                // The pause gives background work time to reach the stub before the count and
                // timestamp are read.
                Thread.Sleep(500);

                Assert.Null(config.LicenseLastCheckUtc);
                Assert.Equal(0, server.RequestCount);
            }
        }

        [Fact]
        public void KeyUncheckedPastGraceIsStoppedAndRefusalMakesItInvalid()
        {
            using (LicenseServerStub server = new LicenseServerStub())
            {
                // A key last checked 30 days ago reads as Stopped without any request; after the
                // server refuses it, the status turns to Failed with Lic_Invalid.
                AppConfig config = new AppConfig { LicenseServerUrl = server.Url, LicenseKey = WellFormedKey, LicenseLastCheckUtc = DaysAgo(30) };
                Assert.Equal(Mode.Stopped, LicenseService.GetStatus(config).State);
                string message;

                Assert.False(LicenseService.VerifyOnline(config, out message));
                Assert.Equal(Lang.Get("Lic_KeyNotFound"), message);
                LicenseStatus status = LicenseService.GetStatus(config);
                Assert.Equal(Mode.Failed, status.State);
                Assert.Equal(Lang.Get("Lic_Invalid"), status.LicenseeEmail);
                Assert.False(LicenseService.A(status));
            }
        }
    }
}
