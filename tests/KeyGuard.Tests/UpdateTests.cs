/*
 * Runs UpdateService.CheckForUpdate against manifests served by a local UpdateSiteStub. Check
 * writes a one-product manifest into a fresh temp folder, serves it, and hands the URL to CheckAt.
 * CheckAt exposes that URL through the KEYGUARD_UPDATE_URL environment variable only for the
 * duration of the call. The tests cover a newer version, an equal version, a manifest lacking this
 * product, and a port with no site behind it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;
using Codes;
using Stubs;
using Xunit;

namespace KeyGuard.Tests
{
    public class UpdateTests
    {
        private const string ManifestFile = "updates.json";

        /// <summary>
        /// Publishes a manifest on the stand-in update site and runs the check against it. The
        /// keys are the ones UpdateService reads.
        /// </summary>
        private static UpdateService.UpdateInfo Check(string product, string version)
        {
            // A GUID folder name keeps each call's manifest apart from every other call.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The entry pairs the version with a download link built from it; the entry is nested
            // under the product name, which sits under one root key.
            var entry = new Dictionary<string, object> { { Strings.DI(), version }, { Strings.Di(), "http://127.0.0.1/KeyGuard-" + version + ".exe" } };
            var section = new Dictionary<string, object> { { product, entry } };
            var root = new Dictionary<string, object> { { Strings.Dh(), section } };
            File.WriteAllText(Path.Combine(folder, ManifestFile), new JavaScriptSerializer().Serialize(root));
            using (var site = new UpdateSiteStub(folder))
            {
                // The check finishes before the using block disposes the site, because the return
                // value is computed first.
                return CheckAt(site.Url + ManifestFile + "?t=");
            }
        }

        private static UpdateService.UpdateInfo CheckAt(string url)
        {
            Environment.SetEnvironmentVariable("KEYGUARD_UPDATE_URL", url);
            try
            {
                return UpdateService.CheckForUpdate();
            }
            finally
            {
                // Cleared in finally so that a failing check cannot leave the override set for
                // later tests.
                Environment.SetEnvironmentVariable("KEYGUARD_UPDATE_URL", null);
            }
        }

        [Fact]
        public void NewerPublishedVersionIsOffered()
        {
            Version current = Version.Parse(UpdateService.FormatAppVersion);
            // One major version above the running one, so 1.4.2 gives "2.0.0".
            string newer = (current.Major + 1) + ".0.0";
            UpdateService.UpdateInfo info = Check(Strings.aq(), newer);
            Assert.True(info.IsLoaded);
            Assert.True(info.IsNewerVersion);
            Assert.Equal(newer, info.LatestVersion);
            Assert.Equal("http://127.0.0.1/KeyGuard-" + newer + ".exe", info.DownloadUrl);
        }

        [Fact]
        public void SameVersionIsNotNewer()
        {
            UpdateService.UpdateInfo info = Check(Strings.aq(), UpdateService.FormatAppVersion);
            Assert.True(info.IsLoaded);
            Assert.False(info.IsNewerVersion);
            Assert.False(info.HasError);
        }

        [Fact]
        public void ManifestWithoutThisProductIsUpToDate()
        {
            // A manifest listing only another product counts as up to date with no error, even
            // though nothing was loaded.
            UpdateService.UpdateInfo info = Check("another-product", "99.0.0");
            Assert.False(info.IsLoaded);
            Assert.False(info.HasError);
            Assert.True(info.IsUpToDate);
        }

        [Fact]
        public void NoSiteListeningIsAnError()
        {
            // The URL uses a port from LoopbackServer.FreePort that no site serves in this test,
            // so the check must report an error and load nothing.
            UpdateService.UpdateInfo info = CheckAt("http://127.0.0.1:" + LoopbackServer.FreePort() + "/" + ManifestFile + "?t=");
            Assert.True(info.HasError);
            Assert.False(info.IsLoaded);
        }
    }
}
