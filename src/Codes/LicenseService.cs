/*
 * Decides whether protection may run from licence state kept in AppConfig, and keeps that state in
 * step with a licence server. With no key stored, GetStatus counts trial days. With a key, it
 * judges the stored expiry, last good check and invalid mark without any network call. Activate,
 * Release and Validate POST to the server through Post and write the outcome back into the config
 * and save it. Status reads and the writes that follow a server answer run under s_gate. The
 * background check runs at most once at a time, with at most one attempt per RetryMinutes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
using KeyGuard.Core;
using KeyGuard.Localization;
using Microsoft.Win32;

namespace Codes
{
    /// <summary>
    /// Idle = trial running, Running = trial ended, Paused = paid and valid, Stopped = needs an
    /// online check, Failed = invalid. LicenseeEmail is the licence line shown to the user.
    /// </summary>
    public sealed class LicenseStatus
    {
        internal LicenseStatus(Mode state, bool isTrial, string text)
        {
            State = state;
            IsTrial = isTrial;
            LicenseeEmail = text;
        }

        /// <summary>
        /// One of the Mode values listed above; A and the App read it to decide whether protection
        /// may start.
        /// </summary>
        public Mode State { get; }

        /// <summary>
        /// True for both trial results and false for every key result built here.
        /// </summary>
        public bool IsTrial { get; }

        /// <summary>
        /// Translated text from Lang built by TrialStatus or KeyStatus, such as the days left or an
        /// expiry date.
        /// </summary>
        public string LicenseeEmail { get; }
    }

    public static class LicenseService
    {
        /// <summary>
        /// Used when LicenseServerUrl is blank; Post appends the action name after a slash.
        /// </summary>
        private const string DefaultServerUrl = "https://software.example/api/license";
        /// <summary>
        /// Trial length; TrialStatus switches from Idle to Running once the counted days reach it.
        /// </summary>
        private const int TrialDays = 7;
        /// <summary>
        /// Days a key keeps running after its last good check, or after its expiry when that came
        /// earlier.
        /// </summary>
        private const int GraceDays = 7;
        /// <summary>
        /// Minimum gap between background attempts, counted from the start of the last attempt
        /// whether it succeeded or not.
        /// </summary>
        private const int RetryMinutes = 60;
        /// <summary>
        /// Used both as the request timeout and as the stream read/write timeout.
        /// </summary>
        private const int RequestTimeoutMilliseconds = 8000;

        /// <summary>
        /// Five groups of four upper-case letters or digits joined by hyphens, 24 characters.
        /// Activate upper-cases the input first, so a lower-case entry still matches.
        /// </summary>
        private static readonly Regex s_keyPattern = new Regex("^[A-Z0-9]{4}(-[A-Z0-9]{4}){4}$", RegexOptions.CultureInvariant);
        private static readonly object s_gate = new object();
        /// <summary>
        /// True while a background check queued by A(config, hours) runs; its finally block clears
        /// it.
        /// </summary>
        private static bool s_checking;
        /// <summary>
        /// Start time of the last background attempt; MinValue lets the first call through.
        /// </summary>
        private static DateTime s_lastAttemptUtc = DateTime.MinValue;

        public static LicenseStatus GetStatus(AppConfig config)
        {
            DateTime now = DateTime.UtcNow;
            // Held because TrialStatus and KeyStatus read the shared config, and TrialStatus may
            // rewrite and save it.
            lock (s_gate)
            {
                // A blank key means trial mode; any stored key is judged by KeyStatus, even one
                // that was never validated.
                return string.IsNullOrWhiteSpace(config.LicenseKey) ? TrialStatus(config, now) : KeyStatus(config, now);
            }
        }

        /// <summary>
        /// May protection run: trial running, or paid and valid.
        /// </summary>
        public static bool A(LicenseStatus status)
        {
            // Null counts as not allowed; Running (trial over), Stopped and Failed all refuse.
            return status != null && (status.State == Mode.Idle || status.State == Mode.Paused);
        }

        /// <summary>
        /// Starts one background validation when a key is stored and its last good check is at
        /// least the given hours old; after an attempt the next waits RetryMinutes.
        /// </summary>
        public static void A(AppConfig config, int hours)
        {
            if (config == null || string.IsNullOrWhiteSpace(config.LicenseKey)) return;
            DateTime now = DateTime.UtcNow;
            // Example with hours = 24: a good check 30 hours ago is due, while one 5 hours ago
            // returns here.
            DateTime? checkedAt = ParseUtc(config.LicenseLastCheckUtc);
            // A check dated in the future counts as due, so a moved clock cannot postpone it.
            if (checkedAt.HasValue && checkedAt.Value <= now && now - checkedAt.Value < TimeSpan.FromHours(hours)) return;

            lock (s_gate)
            {
                // Only one background check at a time.
                if (s_checking) return;
                // An attempt less than 60 minutes old blocks a new one; a last attempt dated in
                // the future does not.
                if (s_lastAttemptUtc <= now && now - s_lastAttemptUtc < TimeSpan.FromMinutes(RetryMinutes)) return;
                // Both fields are set inside the lock, so two callers cannot each pass the checks
                // and queue a request.
                s_checking = true;
                s_lastAttemptUtc = now;
            }

            // Runs on a pool thread, so the caller does not wait for the request. The message from
            // Validate is discarded, so the result shows only through the saved config.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    string message;
                    Validate(config, out message);
                }
                catch (Exception ex)
                {
                    AppLogger.Error("licence-check-failed", ex);
                }
                finally
                {
                    // Cleared even after a failure; otherwise no later background check could
                    // start.
                    lock (s_gate) s_checking = false;
                }
            });
        }

        public static bool Activate(AppConfig config, string code, out string message)
        {
            // Trimmed and upper-cased before both checks below, so surrounding spaces and letter
            // case do not matter.
            string key = (code ?? string.Empty).Trim().ToUpperInvariant();
            if (key.Length == 0)
            {
                message = Lang.Get("Lic_Empty");
                return false;
            }
            if (!s_keyPattern.IsMatch(key))
            {
                message = Lang.Get("Lic_BadFormat");
                return false;
            }

            // Nothing is stored before the server accepts, so a refusal or no answer leaves the
            // current key and trial state unchanged.
            Answer answer = Post(config, "activate", key);
            if (!Accepted(answer, "activate", "Lic_ActivateFail", out message)) return false;

            // Replaces any previous key and clears an invalid mark. The lock ensures a concurrent
            // Validate sees either the old key or the new one.
            lock (s_gate) StoreSuccess(config, key, answer);
            AppLogger.Info("licence-activated");
            message = Lang.Get("Lic_Ok");
            return true;
        }

        public static bool Release(AppConfig config, out string message)
        {
            // Captured once, so the check after the request can tell whether the key changed
            // meanwhile.
            string key = config.LicenseKey;
            if (string.IsNullOrWhiteSpace(key))
            {
                message = Lang.Get("Lic_NoOnlineKey");
                return false;
            }

            // On no answer or a refusal, the key stays stored locally.
            Answer answer = Post(config, "release", key);
            if (!Accepted(answer, "release", "Lic_ReleaseFail", out message)) return false;

            lock (s_gate)
            {
                // Cleared only when no activation replaced the key during the request. The trial
                // fields stay as they are, so GetStatus falls back to the stored trial count.
                if (config.LicenseKey == key)
                {
                    config.LicenseKey = null;
                    config.LicenseExpireUtc = null;
                    config.LicensePlanKey = null;
                    config.LicenseLastCheckUtc = null;
                    config.LicenseInvalidUtc = null;
                    ConfigStorage.Save(config);
                }
            }
            AppLogger.Info("licence-released");
            message = Lang.Get("Lic_Released");
            return true;
        }

        public static bool VerifyOnline(AppConfig config, out string message)
        {
            // Same work as the background check, but it runs on the caller's thread and returns
            // the message to show.
            return Validate(config, out message);
        }

        /// <summary>
        /// Hash of the Windows machine GUID, or of the computer name where that cannot be read;
        /// throws only when neither can.
        /// </summary>
        public static string ComputeMachineId()
        {
            string source = null;
            try
            {
                // The 64-bit view makes a 32-bit process read the same value as a 64-bit one.
                using (RegistryKey hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (RegistryKey key = hive.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                {
                    // A missing key or a non-string value leaves source null, so the computer name
                    // is used.
                    if (key != null) source = key.GetValue("MachineGuid") as string;
                }
            }
            catch (Exception)
            {
            }
            if (string.IsNullOrWhiteSpace(source)) source = Environment.MachineName;
            if (string.IsNullOrWhiteSpace(source)) throw new InvalidOperationException("No machine identity could be read.");

            byte[] hash;
            using (SHA256 sha = SHA256.Create())
            {
                // Trimmed and upper-cased first, so the same value in a different letter case
                // gives the same id.
                hash = sha.ComputeHash(Encoding.UTF8.GetBytes(source.Trim().ToUpperInvariant()));
            }
            StringBuilder text = new StringBuilder();
            // Only the first 8 of the 32 hash bytes are used. They give 16 hex digits, with a
            // hyphen before bytes 2, 4 and 6, as four groups of four.
            for (int i = 0; i < 8; i++)
            {
                if (i > 0 && i % 2 == 0) text.Append('-');
                text.Append(hash[i].ToString("X2", CultureInfo.InvariantCulture));
            }
            return text.ToString();
        }

        /// <summary>
        /// A missing, unreadable or future start is set back by the days already used, so
        /// clearing or moving it does not restart the trial.
        /// </summary>
        private static LicenseStatus TrialStatus(AppConfig config, DateTime now)
        {
            // A negative stored count is treated as zero.
            int used = Math.Max(0, config.TrialDaysUsed);
            DateTime? start = ParseUtc(config.TrialStartUtc);
            bool changed = false;
            if (!start.HasValue || start.Value > now)
            {
                // Example: with 3 days used and no start, the start becomes 3 days ago. With 10
                // used, it is capped at 7 days ago, and the count below still stays at 10.
                start = now.AddDays(-Math.Min(used, TrialDays));
                config.TrialStartUtc = ToText(start.Value);
                changed = true;
            }

            // Takes the larger of the stored count and the whole days since start, so moving the
            // clock back never lowers it. Example: a start 2.9 days ago gives 2, but with 3
            // already used, days stays 3.
            int days = Math.Max(used, (int)Math.Floor((now - start.Value).TotalDays));
            if (days != config.TrialDaysUsed)
            {
                config.TrialDaysUsed = days;
                changed = true;
            }
            // Saved only on a change, so a plain status read does not write the config each time.
            if (changed) ConfigStorage.Save(config);

            // Example: 7 or more days shows the expired text; 3 days shows 4 days left.
            if (days >= TrialDays) return new LicenseStatus(Mode.Running, true, Lang.Get("Lic_Expired"));
            return new LicenseStatus(Mode.Idle, true, Lang.Translate("Lic_TrialLeft", TrialDays - days));
        }

        /// <summary>
        /// The key runs until GraceDays after its last good check (or after its expiry, if that
        /// came first); a missing, unreadable or future check date needs a new check.
        /// </summary>
        private static LicenseStatus KeyStatus(AppConfig config, DateTime now)
        {
            // A refused validation's invalid mark wins over every date until StoreSuccess or
            // Release clears it.
            if (!string.IsNullOrWhiteSpace(config.LicenseInvalidUtc)) return new LicenseStatus(Mode.Failed, false, Lang.Get("Lic_Invalid"));

            DateTime? checkedAt = ParseUtc(config.LicenseLastCheckUtc);
            DateTime? expires = ParseUtc(config.LicenseExpireUtc);
            // An expiry that is present but unreadable is handled like a missing check, not like a
            // key without an expiry.
            bool unreadableExpiry = !expires.HasValue && !string.IsNullOrWhiteSpace(config.LicenseExpireUtc);
            if (!checkedAt.HasValue || checkedAt.Value > now || unreadableExpiry)
            {
                return new LicenseStatus(Mode.Stopped, false, Lang.Translate("Lic_Unverified", GraceDays));
            }

            // Grace counts from the earlier of expiry and last check. Example: an expiry 3 days
            // ago and a check 1 day ago give a deadline 4 days ahead.
            DateTime from = expires.HasValue && expires.Value < checkedAt.Value ? expires.Value : checkedAt.Value;
            DateTime deadline = from.AddDays(GraceDays);
            // A key without a stored expiry never counts as expired here.
            bool expired = expires.HasValue && expires.Value <= now;
            // Past the deadline, the text names the expiry date if it has passed; otherwise it
            // asks for a new check.
            if (now >= deadline)
            {
                return expired
                    ? new LicenseStatus(Mode.Stopped, false, Lang.Translate("Lic_ExpiredOn", FormatDate(expires.Value)))
                    : new LicenseStatus(Mode.Stopped, false, Lang.Translate("Lic_Unverified", GraceDays));
            }
            // Expired but still inside grace, so still allowed; in the example above this reports
            // 4 days left.
            if (expired) return new LicenseStatus(Mode.Paused, false, Lang.Translate("Lic_GraceLeft", DaysLeft(deadline, now)));
            // With no expiry stored, the key runs as long as the recurring checks succeed.
            if (!expires.HasValue) return new LicenseStatus(Mode.Paused, false, Lang.Get("Lic_Activated"));
            // Example: an expiry 29.2 days ahead shows 30 days left, because DaysLeft rounds up.
            return new LicenseStatus(Mode.Paused, false, Lang.Translate("Lic_ActiveUntil", FormatDate(expires.Value), DaysLeft(expires.Value, now)));
        }

        /// <summary>
        /// Busy or no answer leaves the state alone; any other refusal marks the key invalid.
        /// </summary>
        private static bool Validate(AppConfig config, out string message)
        {
            string key = config.LicenseKey;
            if (string.IsNullOrWhiteSpace(key))
            {
                message = Lang.Get("Lic_NoOnlineKey");
                return false;
            }

            Answer answer = Post(config, "validate", key);
            // No readable answer, including a timeout, leaves the stored state alone, so the grace
            // deadline in KeyStatus keeps running.
            if (answer == null)
            {
                message = Lang.Get("Lic_NetFail");
                return false;
            }
            // A busy refusal is handled like no answer rather than as an invalid key.
            if (!answer.Ok && answer.Reason == "busy")
            {
                message = Lang.Get("Lic_Busy");
                return false;
            }

            lock (s_gate)
            {
                // A release or new activation during the request wins over this answer.
                if (config.LicenseKey != key)
                {
                    message = null;
                    return false;
                }
                if (answer.Ok)
                {
                    StoreSuccess(config, key, answer);
                    message = Lang.Get("Lic_VerifiedAgain");
                    return true;
                }
                // Any other refusal marks the key invalid with the current time, and KeyStatus
                // then reports Failed.
                config.LicenseInvalidUtc = ToText(DateTime.UtcNow);
                ConfigStorage.Save(config);
            }
            // Logging and translation happen outside the lock, since they touch no shared state.
            AppLogger.Warn("licence-validate-refused: " + answer.Reason);
            message = Lang.Get(ReasonKey(answer.Reason, "Lic_Invalid"));
            return false;
        }

        /// <summary>
        /// Both callers here hold s_gate. It writes the whole key state in one step and saves it.
        /// </summary>
        private static void StoreSuccess(AppConfig config, string key, Answer answer)
        {
            config.LicenseKey = key;
            // A reply without an expiry clears any earlier one, so the key then has no end date.
            config.LicenseExpireUtc = answer.Expires.HasValue ? ToText(answer.Expires.Value) : null;
            config.LicensePlanKey = answer.Plan;
            // The time comes from this machine's clock, and it restarts the grace period in
            // KeyStatus.
            config.LicenseLastCheckUtc = ToText(DateTime.UtcNow);
            config.LicenseInvalidUtc = null;
            ConfigStorage.Save(config);
        }

        /// <summary>
        /// True when the server accepted; otherwise message says why: no answer, or the reason the
        /// server gave, else the fallback text.
        /// </summary>
        private static bool Accepted(Answer answer, string action, string fallback, out string message)
        {
            message = null;
            if (answer == null)
            {
                message = Lang.Get("Lic_NetFail");
                return false;
            }
            if (answer.Ok) return true;
            // The action is in the log text, so refusals of different requests can be told apart.
            AppLogger.Warn("licence-" + action + "-refused: " + answer.Reason);
            message = Lang.Get(ReasonKey(answer.Reason, fallback));
            return false;
        }

        private static string ReasonKey(string reason, string fallback)
        {
            // Unknown or null reasons reach default and use the caller's fallback key.
            switch (reason)
            {
                case "not_found": return "Lic_KeyNotFound";
                case "expired": return "Lic_KeyExpired";
                case "refunded": return "Lic_KeyRefunded";
                case "revoked": return "Lic_KeyRevoked";
                case "limit": return "Lic_Limit";
                case "not_included": return "Lic_NotIncluded";
                case "email_mismatch": return "Lic_EmailMismatch";
                case "busy": return "Lic_Busy";
                default: return fallback;
            }
        }

        /// <summary>
        /// POSTs {key, machine, email} to base/action. Returns null when there is no readable
        /// answer; a refusal sent with an error status is still read.
        /// </summary>
        private static Answer Post(AppConfig config, string action, string key)
        {
            // Because of the TrimEnd below, "base" and "base/" both lead to "base/action".
            string baseUrl = string.IsNullOrWhiteSpace(config.LicenseServerUrl) ? DefaultServerUrl : config.LicenseServerUrl.Trim();
            try
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                Dictionary<string, object> body = new Dictionary<string, object>();
                body["key"] = key;
                // Throws when no machine identity can be read; the outer catch then reports no
                // answer.
                body["machine"] = ComputeMachineId();
                // A null e-mail is serialized as JSON null.
                body["email"] = config.LicenseEmail;
                byte[] bytes = Encoding.UTF8.GetBytes(serializer.Serialize(body));

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(baseUrl.TrimEnd('/') + "/" + action);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                // Set from the byte count, not the character count, since the body is UTF-8.
                request.ContentLength = bytes.Length;
                request.Timeout = RequestTimeoutMilliseconds;
                request.ReadWriteTimeout = RequestTimeoutMilliseconds;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }

                string json;
                try
                {
                    // Only WebExceptions that carry a response are caught here; timeouts and
                    // connection failures go to the outer catch and give null.
                    using (WebResponse response = request.GetResponse()) json = ReadBody(response);
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    using (WebResponse response = ex.Response) json = ReadBody(response);
                }

                // Malformed JSON throws and is reported as no answer.
                Dictionary<string, object> root = serializer.Deserialize<Dictionary<string, object>>(json);
                object ok;
                // An answer counts only when "ok" is a JSON boolean; a string "true" or a missing
                // field gives null.
                if (root == null || !root.TryGetValue("ok", out ok) || !(ok is bool)) return null;
                Answer answer = new Answer();
                answer.Ok = (bool)ok;
                answer.Reason = ReadString(root, "reason");
                answer.Plan = ReadString(root, "plan");
                string expires = ReadString(root, "expires");
                if (!string.IsNullOrWhiteSpace(expires))
                {
                    // An expiry that cannot be parsed makes the whole answer unreadable, so it is
                    // never stored as a key without an expiry.
                    answer.Expires = ParseUtc(expires);
                    if (!answer.Expires.HasValue) return null;
                }
                return answer;
            }
            catch (Exception ex)
            {
                // Only the message is logged; callers see just the null answer.
                AppLogger.Warn("licence-" + action + "-no-answer: " + ex.Message);
                return null;
            }
        }

        private static string ReadBody(WebResponse response)
        {
            // Decoded as UTF-8; the charset the response declares is not consulted.
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private static string ReadString(Dictionary<string, object> values, string key)
        {
            object value;
            // A missing key or JSON null gives null; numbers and booleans become invariant text.
            return values.TryGetValue(key, out value) && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : null;
        }

        private static DateTime? ParseUtc(string text)
        {
            DateTime value;
            // RoundtripKind keeps the kind the text states: "Z" gives Utc, and an offset gives
            // Local, which is converted to UTC. Text without a zone is taken as UTC.
            if (string.IsNullOrWhiteSpace(text)
                || !DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out value))
            {
                return null;
            }
            return value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : DateTime.SpecifyKind(value, DateTimeKind.Utc);
        }

        private static string ToText(DateTime utc)
        {
            // The round-trip format writes a Utc value with a trailing Z, which ParseUtc reads
            // back unchanged.
            return utc.ToString("o", CultureInfo.InvariantCulture);
        }

        private static string FormatDate(DateTime utc)
        {
            // Shown as the local calendar date in the user's short date format.
            return utc.ToLocalTime().ToString("d", CultureInfo.CurrentCulture);
        }

        private static int DaysLeft(DateTime until, DateTime now)
        {
            // Rounded up, so any part of a day counts: 0.1 days gives 1 and 4.2 gives 5.
            return (int)Math.Ceiling((until - now).TotalDays);
        }

        /// <summary>
        /// Parsed server reply; Post returns null instead when "ok" is missing or the expiry is
        /// unreadable.
        /// </summary>
        private sealed class Answer
        {
            public bool Ok;
            public string Reason;
            public string Plan;
            public DateTime? Expires;
        }
    }
}
