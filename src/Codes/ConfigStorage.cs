/*
 * Persists the application's settings as a UTF-8 JSON file under the user's local application data
 * folder. Load returns a fresh default config when the file is missing or unreadable, and keeps a
 * timestamped copy of an unreadable file. Save normalizes the config through AppConfig.Ensure,
 * writes it to a side file and then swaps that file into place. One lock serializes concurrent
 * saves.
 */
using System;
using System.IO;
using System.Text;
using System.Web.Script.Serialization;
using KeyGuard.Core;

namespace Codes
{
    public static class ConfigStorage
    {
        public const string AppName = "WELVIZA KeyGuard";

        // 사용자 로컬 앱 데이터 폴더.
        public static string DataFolder
        {
            get
            {
                string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                return Path.Combine(localAppData, Strings.D());
            }
        }

        public static string ConfigFilePath
        {
            get { return Path.Combine(DataFolder, Strings.t()); }
        }

        private static readonly object s_gate = new object();

        public static AppConfig Load()
        {
            try
            {
                if (!File.Exists(ConfigFilePath)) return new AppConfig();
                string json = File.ReadAllText(ConfigFilePath, Encoding.UTF8);
                // 8388608 is 8 × 1024 × 1024, so JSON of up to that many characters deserializes;
                // Ensure then fills in any members the file lacked.
                var serializer = new JavaScriptSerializer { MaxJsonLength = 8388608 };
                return AppConfig.Ensure(serializer.Deserialize<AppConfig>(json));
            }
            catch (Exception ex)
            {
                AppLogger.Error(Strings.U(), ex);
                // The unreadable file is copied, not moved, so it stays in place until the next
                // successful Save replaces it.
                BackupCorruptFile();
                return new AppConfig();
            }
        }

        public static bool Save(AppConfig config)
        {
            bool success = false;
            // Serializes saves within this process so two writers can't interleave on the same
            // temporary file.
            lock (s_gate)
            {
                try
                {
                    Directory.CreateDirectory(DataFolder);
                    var serializer = new JavaScriptSerializer { MaxJsonLength = 8388608 };
                    string json = serializer.Serialize(AppConfig.Ensure(config));

                    string tmp = ConfigFilePath + Strings.u();
                    // Written without a byte-order mark.
                    File.WriteAllText(tmp, json, new UTF8Encoding(false));
                    if (File.Exists(ConfigFilePath))
                    {
                        // 부분 저장된 손상 파일을 보지 않도록 OS 원자적 교체 사용.
                        File.Replace(tmp, ConfigFilePath, null);
                    }
                    else
                    {
                        File.Move(tmp, ConfigFilePath);
                    }
                    success = true;
                }
                catch (Exception ex)
                {
                    AppLogger.Error(Strings.V(), ex);
                    success = false;
                }
            }
            return success;
        }

        private static void BackupCorruptFile()
        {
            try
            {
                // Any failure here is swallowed so Load can still fall back to defaults; overwrite
                // is allowed in case two failures share a timestamp.
                if (!File.Exists(ConfigFilePath)) return;
                // Invariant culture keeps the stamp's characters independent of the user's locale
                // settings.
                string stamp = DateTime.Now.ToString(Strings.v(), System.Globalization.CultureInfo.InvariantCulture);
                File.Copy(ConfigFilePath, Path.Combine(DataFolder, Strings.W() + stamp + Strings.w()), true);
            }
            catch { }
        }
    }
}
