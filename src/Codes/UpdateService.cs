/*
 * Fetches a JSON update manifest over HTTP, walks two nested objects to reach one entry, and
 * reports the outcome in an UpdateInfo. CheckForUpdate first fills the result with the running
 * assembly's version and fallback URLs. It replaces those URLs only when the manifest supplies
 * non-blank ones. Versions are compared as System.Version values, with short strings padded by
 * NormalizeVersion before parsing. Exceptions thrown while requesting or parsing are caught and
 * turned into an error result through Finish, so the caller receives an object instead of an
 * exception. Each call builds a fresh UpdateInfo, and no state is kept between calls.
 */
namespace Codes
{
    public static class UpdateService
    {
        public const string ProductName = "keyguard";
        public const string HomePageUrl = "https://software.example/keyguard";
        public const string PurchaseUrl = "https://software.example/checkout?plan=keyguard_lifetime";
        public const string RestoreUrl = "https://software.example/restore";
        public const string InstallerUrl = "https://software.example/downloads/KeyGuard.exe";
        public const string ManifestUrl = "https://software.example/updates.json";
        /// <summary>
        /// The limit is applied to both the response wait and stream reads, so each phase may take
        /// up to 8000 ms (8 seconds).
        /// </summary>
        private const int RequestTimeoutMilliseconds = 8000;

        /// <summary>
        /// Only Major, Minor and Build are formatted, so the revision number is dropped. A null
        /// version or any exception yields Strings.De() instead.
        /// </summary>
        public static string FormatAppVersion
        {
            get
            {
                try
                {
                    System.Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                    if (version == null)
                    {
                        return Strings.De();
                    }

                    return string.Format(Strings.DF(), version.Major, version.Minor, version.Build);
                }
                catch
                {
                }

                return Strings.De();
            }
        }

        /// <summary>
        /// A missing section, a wrong JSON shape or a blank version goes through Finish(info,
        /// false), giving IsLoaded false, HasError false and IsUpToDate true. Only a thrown
        /// exception sets HasError.
        /// </summary>
        public static UpdateInfo CheckForUpdate()
        {
            UpdateInfo info = new UpdateInfo();
            info.CurrentVersion = FormatAppVersion;
            info.DownloadUrl = Strings.Df();
            info.ReleaseNotesUrl = Strings.DG();
            try
            {
                // Current UTC ticks are appended, so every request URL differs. Together with the
                // no-cache policy, this keeps an intermediate cache from serving an old manifest.
                // KEYGUARD_UPDATE_URL, when set, replaces the address the ticks are appended to.
                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create((System.Environment.GetEnvironmentVariable("KEYGUARD_UPDATE_URL") ?? Strings.Dg()) + System.DateTime.UtcNow.Ticks.ToString());
                request.Timeout = RequestTimeoutMilliseconds;
                request.ReadWriteTimeout = RequestTimeoutMilliseconds;
                // The user agent ends with the current formatted version, so the server can see
                // which build is asking.
                request.UserAgent = Strings.DH() + info.CurrentVersion;
                request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);

                string json;
                // Both the response and the reader are disposed before parsing, and the body is
                // decoded as UTF-8.
                using (System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse())
                using (System.IO.StreamReader reader = new System.IO.StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
                {
                    json = reader.ReadToEnd();
                }

                // JavaScriptSerializer returns nested JSON objects as Dictionary<string, object>,
                // which is what the type tests below depend on.
                System.Collections.Generic.Dictionary<string, object> root = new System.Web.Script.Serialization.JavaScriptSerializer().Deserialize<System.Collections.Generic.Dictionary<string, object>>(json);
                if (root == null || !root.TryGetValue(Strings.Dh(), out object sectionValue))
                {
                    return Finish(info, false);
                }

                if (!(sectionValue is System.Collections.Generic.Dictionary<string, object> section))
                {
                    return Finish(info, false);
                }

                if (!section.TryGetValue(Strings.aq(), out object entryValue))
                {
                    return Finish(info, false);
                }

                if (!(entryValue is System.Collections.Generic.Dictionary<string, object> entry))
                {
                    return Finish(info, false);
                }

                // ReadString goes through Convert.ToString, so a JSON number is accepted as text
                // too.
                info.LatestVersion = ReadString(entry, Strings.DI());
                string downloadUrl = ReadString(entry, Strings.Di());
                string releaseNotesUrl = ReadString(entry, Strings.DJ());
                if (!string.IsNullOrWhiteSpace(downloadUrl))
                {
                    info.DownloadUrl = downloadUrl;
                }

                if (!string.IsNullOrWhiteSpace(releaseNotesUrl))
                {
                    info.ReleaseNotesUrl = releaseNotesUrl;
                }

                // The URLs copied above stay in the result even when this early return is taken.
                if (string.IsNullOrWhiteSpace(info.LatestVersion))
                {
                    return Finish(info, false);
                }

                info.IsLoaded = true;
                info.IsNewerVersion = IsNewer(info.LatestVersion, info.CurrentVersion);
                return info;
            }
            catch
            {
                return Finish(info, true);
            }
        }

        /// <summary>
        /// This returns false if either string fails to parse, so an unreadable version never
        /// reports an update. Components compare numerically: 1.10.0 is newer than 1.9.3, although
        /// it sorts lower as text.
        /// </summary>
        private static bool IsNewer(string latest, string current)
        {
            if (!System.Version.TryParse(NormalizeVersion(latest), out System.Version latestVersion))
            {
                return false;
            }

            if (!System.Version.TryParse(NormalizeVersion(current), out System.Version currentVersion))
            {
                return false;
            }

            return latestVersion > currentVersion;
        }

        /// <summary>
        /// System.Version needs at least two components, so one- and two-part strings get suffixes
        /// appended. Three or more parts are returned trimmed and unchanged, and a blank input
        /// gives Strings.De().
        /// </summary>
        private static string NormalizeVersion(string version)
        {
            if (string.IsNullOrWhiteSpace(version))
            {
                return Strings.De();
            }

            string[] parts = version.Trim().Split(new char[] { '.' });
            if (parts.Length == 1)
            {
                return parts[0] + Strings.Dj();
            }

            if (parts.Length == 2)
            {
                return parts[0] + Strings.cd() + parts[1] + Strings.DK();
            }

            return version.Trim();
        }

        /// <summary>
        /// A missing key and a JSON null both give null, which the caller treats the same as a
        /// blank value.
        /// </summary>
        private static string ReadString(System.Collections.Generic.Dictionary<string, object> values, string key)
        {
            if (!values.TryGetValue(key, out object value) || value == null)
            {
                return null;
            }

            return System.Convert.ToString(value);
        }

        /// <summary>
        /// IsLoaded is always forced to false here. IsUpToDate is set to the opposite of hasError.
        /// </summary>
        private static UpdateInfo Finish(UpdateInfo info, bool hasError = true)
        {
            info.IsLoaded = false;
            info.HasError = hasError;
            info.IsUpToDate = !hasError;
            return info;
        }

        /// <summary>
        /// This is a mutable result holder that CheckForUpdate fills step by step and returns to
        /// the caller.
        /// </summary>
        public sealed class UpdateInfo
        {
            public bool IsLoaded { get; set; }

            public bool HasError { get; set; }

            public bool IsUpToDate { get; set; }

            public bool IsNewerVersion { get; set; }

            public string CurrentVersion { get; set; }

            public string LatestVersion { get; set; }

            public string DownloadUrl { get; set; }

            public string ReleaseNotesUrl { get; set; }
        }
    }
}
