/*
 * Provides every piece of interface text in seven concrete languages, plus an automatic setting
 * that follows the system language. On first use, a static constructor reads the UI culture once.
 * It then fills the Simplified Chinese and English tables through Add, and the Japanese, German,
 * French and Spanish tables through Ex. Last, it derives the Traditional Chinese table by
 * converting each Simplified Chinese string, first by phrase and then by character. Initialize
 * turns a preference string into the current language tag. Get and Translate look a key up in that
 * language's table, falling back to English, then Simplified Chinese, then the key itself.
 */
using System.Collections.Generic;
using System.Globalization;

namespace KeyGuard.Localization
{
    /// <summary>
    /// Everything is static, so one language choice applies to the whole process; there is no
    /// per-window language. The tables are filled only during type initialization, because Add and
    /// Ex are private and called only from the Build methods. After that they are only read, while
    /// Initialize can switch which table Get reads at any time.
    /// </summary>
    public static class Lang
    {
        /// <summary>
        /// Valid only as a preference. Normalize returns it for blank or unrecognised input, and
        /// Initialize replaces it with the detected system language, so Current never holds it.
        /// </summary>
        public const string Auto = "auto";
        /// <summary>
        /// These are the seven concrete tags. Table, IsChinese and IsTraditional compare _current
        /// against them without regard to case. Map only ever returns one of them, so any culture
        /// outside this set ends up as English.
        /// </summary>
        public const string Chinese = "zh-CN";
        public const string TraditionalChinese = "zh-TW";
        public const string English = "en-US";
        public const string Japanese = "ja-JP";
        public const string German = "de-DE";
        public const string French = "fr-FR";
        public const string Spanish = "es-ES";

        // tag → 界面里显示的名字
        public static readonly string[][] Options = new[]
        {
            new[] { Auto, "Auto" },
            new[] { Chinese, "中文" },
            new[] { TraditionalChinese, "繁體中文" },
            new[] { English, "English" },
            new[] { Japanese, "日本語" },
            new[] { German, "Deutsch" },
            new[] { French, "Français" },
            new[] { Spanish, "Español" },
        };

        /// <summary>
        /// Simplified Chinese and English are always written together by Add, their only writer, so
        /// a key present in one is present in the other. The Ordinal comparer makes lookups exact
        /// and case-sensitive, so "app_name" does not find "App_Name".
        /// </summary>
        static readonly Dictionary<string, string> Zh = new Dictionary<string, string>(System.StringComparer.Ordinal);
        static readonly Dictionary<string, string> En = new Dictionary<string, string>(System.StringComparer.Ordinal);
        // 第二批语言。没有译文的词会回落到英文
        static readonly Dictionary<string, string> Ja = new Dictionary<string, string>(System.StringComparer.Ordinal);
        /// <summary>
        /// Ja, De, Fr and Es are written only by Ex, which sets all four for a key in one call.
        /// These four tables therefore always end up with the same set of keys.
        /// </summary>
        static readonly Dictionary<string, string> De = new Dictionary<string, string>(System.StringComparer.Ordinal);
        static readonly Dictionary<string, string> Fr = new Dictionary<string, string>(System.StringComparer.Ordinal);
        static readonly Dictionary<string, string> Es = new Dictionary<string, string>(System.StringComparer.Ordinal);
        /// <summary>
        /// Neither Add nor Ex ever writes this Traditional Chinese table. BuildTw fills it by
        /// converting every Zh value, so it holds exactly Zh's keys and depends on Build having run
        /// first.
        /// </summary>
        static readonly Dictionary<string, string> Tw = new Dictionary<string, string>(System.StringComparer.Ordinal);

        /// <summary>
        /// Holds what Initialize stored after Normalize: either Auto or one of the concrete tags.
        /// It stays Auto until Initialize is called.
        /// </summary>
        static string _preference = Auto;
        /// <summary>
        /// The language that Get actually reads. The static constructor overwrites this English
        /// initializer with the detected system language before any caller can read it, and
        /// Initialize may overwrite it again later.
        /// </summary>
        static string _current = English;
        /// <summary>
        /// Resolved once in the static constructor from the thread that first touches Lang. Because
        /// it is readonly and never re-read, a UI culture change after type initialization does not
        /// affect what Detect returns.
        /// </summary>
        static readonly string _system;

        /// <summary>
        /// Runs once, on first use of Lang, after all static field initializers. CharMap and Terms
        /// therefore already exist when BuildTw uses them, even though they are declared further
        /// down. _system must be set before the final Detect call, which simply returns it.
        /// </summary>
        static Lang()
        {
            _system = DetectSystem();
            // Build must come before BuildTw, because BuildTw copies Zh. If the two were swapped,
            // Tw would stay empty and Traditional Chinese users would get English through Get's
            // fallback. The three extra builders only touch Ja, De, Fr and Es, so their order
            // among themselves does not matter.
            Build();
            BuildExtraA();
            BuildExtraB();
            BuildExtraC();
            BuildTw();
            // No preference has been applied at this point, so the language right after type
            // initialization is always the system one. A chosen setting takes effect only once
            // Initialize is called.
            _current = Detect();
        }

        // 设置值：auto / zh-CN / zh-TW / en-US / ja-JP / de-DE / fr-FR / es-ES
        public static string Current { get { return _current; } }
        /// <summary>
        /// Either Auto or one of the concrete tags, never a raw user string, because Initialize
        /// stores only what Normalize returns.
        /// </summary>
        public static string Preference { get { return _preference; } }
        /// <summary>
        /// True for both zh-CN and zh-TW. Because _current only ever holds one of the constants,
        /// the case-insensitive comparison behaves like an exact match.
        /// </summary>
        public static bool IsChinese
        {
            get { return string.Equals(_current, Chinese, System.StringComparison.OrdinalIgnoreCase) || string.Equals(_current, TraditionalChinese, System.StringComparison.OrdinalIgnoreCase); }
        }
        /// <summary>
        /// True only for zh-TW. Map also picks zh-TW for Hong Kong and Macau cultures and for any
        /// name containing "hant", so those users count as Traditional here too.
        /// </summary>
        public static bool IsTraditional
        {
            get { return string.Equals(_current, TraditionalChinese, System.StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// Passes the UI culture name through Map. An empty name, which is what the invariant
        /// culture reports, falls back to English. So does any exception thrown while reading the
        /// culture or mapping it, so the static constructor cannot fail at this step.
        /// </summary>
        static string DetectSystem()
        {
            try
            {
                var name = CultureInfo.CurrentUICulture.Name;
                // Examples: a UI culture of "de-AT" gives German, "zh-Hant-TW" gives zh-TW, and
                // "pt-BR" gives English.
                if (!string.IsNullOrEmpty(name)) return Map(name);
            }
            catch { }
            return English;
        }

        // 选项里的「auto」跟随系统，再不行回落到英文
        public static string Detect() { return _system; }

        /// <summary>
        /// Applies a preference string. Normalize first reduces anything unusable to Auto; Auto
        /// then resolves to the system language captured at start-up, and any other value becomes
        /// current directly. Table reads _current on every call, so Get and Translate pick up the
        /// new language on their next call. Text already handed out earlier is not updated by this
        /// class.
        /// </summary>
        public static void Initialize(string preference)
        {
            _preference = Normalize(preference);
            // Example: Initialize("  ZH-hk ") normalizes to zh-TW and Current becomes zh-TW.
            // Initialize("pt-BR") normalizes to Auto, so Current becomes whatever DetectSystem
            // found at start-up.
            _current = _preference == Auto ? Detect() : _preference;
        }

        /// <summary>
        /// Reduces any culture-like name to one of the seven concrete tags by looking only at its
        /// prefix, so regional variants share a table: "fr-CA" and "fr-FR" both give French. It
        /// never returns Auto, and everything unrecognised, English variants included, gives
        /// English. The name must not be null; both callers check for that first.
        /// </summary>
        static string Map(string name)
        {
            var n = name.ToLowerInvariant();
            // Chinese is the only language with two tables, so after the "zh" prefix the rest of
            // the name decides which one applies.
            if (n.StartsWith("zh"))
            {
                // 繁体：「hant」、台湾、香港、澳门
                var traditional = n.IndexOf("hant", System.StringComparison.Ordinal) >= 0 ||
                                  n.IndexOf("-tw", System.StringComparison.Ordinal) >= 0 ||
                                  n.IndexOf("-hk", System.StringComparison.Ordinal) >= 0 ||
                                  n.IndexOf("-mo", System.StringComparison.Ordinal) >= 0;
                // Examples after lowering: "zh-hant-cn" contains "hant" and gives zh-TW, while
                // "zh-sg" and a bare "zh" match nothing and give zh-CN.
                return traditional ? TraditionalChinese : Chinese;
            }
            // The remaining checks are plain two-letter prefixes, so "ja", "ja-JP" and "de-CH" all
            // resolve. These prefixes cannot overlap, so the order of the checks does not matter.
            if (n.StartsWith("ja")) return Japanese;
            if (n.StartsWith("de")) return German;
            if (n.StartsWith("fr")) return French;
            if (n.StartsWith("es")) return Spanish;
            // Used for English and for every language without a table of its own.
            return English;
        }

        /// <summary>
        /// Turns an arbitrary preference string into either Auto or a concrete tag, so any input
        /// can be passed straight to Initialize. Blank input and unknown languages both yield Auto
        /// rather than English, which means they follow the system language.
        /// </summary>
        public static string Normalize(string preference)
        {
            // Null, empty and whitespace-only values all mean "follow the system".
            if (string.IsNullOrWhiteSpace(preference)) return Auto;
            var p = preference.Trim();
            // "AUTO" and " auto " are both accepted, because the value is trimmed and compared
            // without regard to case.
            if (string.Equals(p, Auto, System.StringComparison.OrdinalIgnoreCase)) return Auto;
            var n = p.ToLowerInvariant();
            // Only prefixes that have a table, plus "en", count as known. Example: "es-MX" is
            // known, and Map turns it into es-ES. "pt-BR" is not known, so the preference stays
            // Auto instead of being pinned to English by Map's fallback.
            bool known = n.StartsWith("zh") || n.StartsWith("ja") || n.StartsWith("de") ||
                         n.StartsWith("fr") || n.StartsWith("es") || n.StartsWith("en");
            // Map receives the trimmed string rather than the lowered one. It lowers the text
            // again itself, so the casing of the input never changes the result.
            return known ? Map(p) : Auto;
        }

        /// <summary>
        /// Returns the label shown for a tag by scanning Options, where each row is a tag followed
        /// by its label. The labels are written in their own language, not the current one.
        /// Matching ignores case, so "ZH-tw" still finds the Traditional Chinese label.
        /// </summary>
        public static string DisplayName(string code)
        {
            foreach (var o in Options)
                if (string.Equals(o[0], code, System.StringComparison.OrdinalIgnoreCase)) return o[1];
            // Unknown tags come back unchanged. A null code returns null, because the comparison
            // never matches null.
            return code;
        }

        /// <summary>
        /// Looks a key up through a fixed chain: the current language's table, then English, then
        /// Simplified Chinese, and finally the key itself. A Japanese user therefore sees English
        /// for any key without an Ex entry. A missing key appears on screen as its raw name instead
        /// of throwing.
        /// </summary>
        public static string Get(string key)
        {
            // Null or empty keys return an empty string rather than the key, so callers can pass
            // an unset key without checking it first.
            if (string.IsNullOrEmpty(key)) return string.Empty;
            string s;
            // Table is evaluated on every call, so a language change made through Initialize
            // applies to the very next lookup.
            if (Table().TryGetValue(key, out s)) return s;
            if (En.TryGetValue(key, out s)) return s;
            if (Zh.TryGetValue(key, out s)) return s;
            // Returning the key keeps the result non-null. Example: Get("Foo_Bar"), with no entry
            // in any table, returns "Foo_Bar".
            return key;
        }

        /// <summary>
        /// Looks the key up through Get and then fills the {0}, {1} and following placeholders with
        /// args. Formatting uses the current culture of the thread, not the language chosen here,
        /// so numbers and dates follow regional settings. Example in English:
        /// Translate("Main_BlockedCount", 3) gives "3 shortcut presses blocked this session".
        /// </summary>
        public static string Translate(string key, params object[] args)
        {
            var f = Get(key);
            // With no arguments the text is returned as is, so literal braces in a text used
            // without args are never parsed.
            if (args == null || args.Length == 0) return f;
            // Any formatting failure returns the unformatted text instead of throwing. Examples
            // are a translation that names {1} when only one argument was passed, or one with an
            // unmatched brace. A bad translation then shows raw placeholders but never crashes the
            // caller.
            try { return string.Format(CultureInfo.CurrentCulture, f, args); }
            catch { return f; }
        }

        /// <summary>
        /// Registers one key for Simplified Chinese and English in a single call. The indexer
        /// overwrites, so a duplicate key silently keeps the last pair written. BuildTw copies Zh
        /// later, so the Traditional Chinese text for a key always comes from the Chinese argument
        /// given here.
        /// </summary>
        static void Add(string key, string zh, string en)
        {
            Zh[key] = zh;
            En[key] = en;
        }

        // 一次补齐 ja / de / fr / es，词条数量一眼看得出来有没有漏。
        static void Ex(string key, string ja, string de, string fr, string es)
        {
            // Writes one key to all four extra tables at once, in the argument order ja, de, fr,
            // es. Swapping two arguments would put text into the wrong language without any error.
            // Like Add, a repeated key overwrites the earlier entry.
            Ja[key] = ja;
            De[key] = de;
            Fr[key] = fr;
            Es[key] = es;
        }

        /// <summary>
        /// Chooses the dictionary that Get reads first, based on _current. zh-TW returns the
        /// derived Tw table, and every tag not listed here, en-US included, returns En.
        /// </summary>
        static Dictionary<string, string> Table()
        {
            if (string.Equals(_current, Chinese, System.StringComparison.OrdinalIgnoreCase)) return Zh;
            if (string.Equals(_current, TraditionalChinese, System.StringComparison.OrdinalIgnoreCase)) return Tw;
            if (string.Equals(_current, Japanese, System.StringComparison.OrdinalIgnoreCase)) return Ja;
            if (string.Equals(_current, German, System.StringComparison.OrdinalIgnoreCase)) return De;
            if (string.Equals(_current, French, System.StringComparison.OrdinalIgnoreCase)) return Fr;
            if (string.Equals(_current, Spanish, System.StringComparison.OrdinalIgnoreCase)) return Es;
            return En;
        }

        /// <summary>
        /// Fills the Simplified Chinese and English base tables. Every key the interface uses needs
        /// an entry here, because these are the only tables Get falls back to. A key added only
        /// through Ex would reach English and Chinese users as its raw name, and it would never get
        /// a Traditional Chinese version, because BuildTw reads only Zh.
        /// </summary>
        static void Build()
        {
            // 应用与托盘
            Add("App_Name", "WELVIZA KeyGuard", "WELVIZA KeyGuard");
            Add("App_Tagline", "打字照常，快捷键只给列表里的程序", "Type freely. Shortcuts only where you allow.");

            // Keys are grouped by a prefix naming the screen or area they belong to. The prefix is
            // only a naming convention: Get never parses it, and lookup uses the whole key.
            Add("Common_Cancel", "取消", "Cancel");
            Add("Common_Close", "关闭", "Close");
            Add("Common_Save", "保存", "Save");
            Add("Common_Delete", "删除", "Delete");
            Add("Common_Copy", "复制", "Copy");
            Add("Common_On", "开启", "On");
            // Common_Close and Common_Off share the same Chinese text. Values may repeat across
            // keys; only the keys themselves must be unique.
            Add("Common_Off", "关闭", "Off");

            Add("Tray_Enable", "开启拦截", "Turn on protection");
            // Tray_Disable has no phrase from Terms, so character mapping alone converts it: 拦
            // becomes 攔, giving 解除攔截 in the Traditional table.
            Add("Tray_Disable", "解除拦截", "Turn off protection");
            Add("Tray_StatusActive", "状态：拦截中", "Status: protecting");
            Add("Tray_StatusPaused", "状态：已暂停", "Status: paused");
            Add("Tray_Open", "打开主界面", "Open window");
            Add("Tray_Restart", "重新启动程序", "Restart app");
            Add("Tray_Exit", "退出", "Exit");
            Add("Tray_TipActive", "WELVIZA KeyGuard — 拦截中", "WELVIZA KeyGuard — protecting");
            Add("Tray_TipPaused", "WELVIZA KeyGuard — 已暂停", "WELVIZA KeyGuard — paused");

            // 主界面
            Add("Main_Enable", "开启拦截", "Turn on");
            Add("Main_Disable", "解除拦截", "Turn off");
            Add("Main_StatusActive", "拦截中", "Protecting");
            Add("Main_StatusPaused", "已暂停", "Paused");
            // The {0} here is filled by Translate. Each language's version of this key may move
            // {0} anywhere in the sentence, but must not use a higher index, or Translate falls
            // back to the raw text.
            Add("Main_SubActive", "只能打字；快捷键仅列表内程序可用，{0} 自动解除", "Typing works. Shortcuts only in listed apps. Releases at {0}.");
            Add("Main_SubActiveNoAuto", "只能打字；快捷键仅列表内程序可用", "Typing works. Shortcuts only in listed apps.");
            Add("Main_SubPaused", "拦截未生效，键盘完全正常", "Not active. Keyboard works normally.");
            // In the Traditional table, Terms turns 前台 into 前景 and 程序 into 程式, in that order, so
            // Main_Foreground reads 前景程式 without any character mapping being needed.
            Add("Main_Foreground", "前台程序", "Foreground app");
            Add("Main_Decision", "判定结果", "Decision");
            Add("Main_NoForeground", "（无前台窗口）", "(no foreground window)");
            Add("Main_Allow", "快捷键放行", "Shortcuts allowed");
            Add("Main_Block", "快捷键拦截", "Shortcuts blocked");

            // Main_ListAllowed shows both stages of conversion: Terms turns 程序 into 程式, then
            // character mapping turns 许 into 許, giving 允許的程式.
            Add("Main_ListAllowed", "允许的程序", "Allowed apps");
            Add("Main_ListBlocked", "限制的程序", "Restricted apps");
            Add("Main_Add", "+   添加程序", "+   Add app");
            Add("Main_Remove", "移除", "Remove");
            Add("Main_EmptyTitle", "列表还是空的", "The list is empty");
            Add("Main_EmptySub", "添加之后，这些程序里的快捷键也会放行", "Add an app here to let its shortcuts through too.");

            Add("Main_Settings", "设置", "Settings");
            Add("Main_Site", "官网", "Website");

            // Badge_Paid 高级版 is itself a phrase in Terms and becomes 進階版 as a whole. Character
            // mapping alone would only have changed 级 to 級.
            Add("Badge_Trial", "试用版", "Trial");
            Add("Badge_Paid", "高级版", "Pro");
            Add("Badge_TrialEnded", "试用已结束", "Trial ended");
            Add("Badge_Unverified", "待联网验证", "Needs verification");
            Add("Badge_Invalid", "授权已失效", "Licence invalid");
            Add("Main_Activate", "激活", "Activate");

            Add("Main_Elevated", "该窗口权限较高，按键可能拦不住", "This window runs elevated; keys may not be blocked");
            Add("Main_BlockedCount", "本次已拦截 {0} 次快捷键", "{0} shortcut presses blocked this session");
            Add("Main_LicenseUnknown", "", "");

            // 规则类型的副标题
            Add("Rule_KindExe", "程序", "App");
            // In the Traditional table, Rule_KindWildcard 通配符 is replaced as a whole phrase by
            // 萬用字元. Character-by-character conversion would have left it unchanged, since none of
            // its characters are in the pair table.
            Add("Rule_KindWildcard", "通配符", "Wildcard");
            Add("Rule_KindPath", "路径", "Path");
            Add("Rule_SubExe", "精确匹配程序名", "Exact file name");
            Add("Rule_SubWildcard", "匹配同一系列的程序", "Matches a family of apps");
            Add("Rule_SubPath", "匹配该目录下的所有程序", "Matches every app in the folder");

            // 判定原因（调试信息）
            Add("Reason_NoForeground", "无前台程序", "No foreground app");
            Add("Reason_Allowed", "允许：{0}", "Allowed: {0}");
            Add("Reason_NotInList", "不在允许列表", "Not on the allowed list");
            // Reason_Denied becomes 符合封鎖規則：{0} in Traditional Chinese, because the phrase 命中屏蔽 is
            // in Terms. Braces and digits have no entry in the pair table, so placeholders survive
            // BuildTw intact.
            Add("Reason_Denied", "命中屏蔽：{0}", "Blocked by rule: {0}");
            Add("Reason_NotBlocked", "未被屏蔽", "Not blocked");
            Add("Reason_Protected", "受保护程序，始终放行", "Protected app, always allowed");

            // 开启确认
            Add("Confirm_Title", "开启拦截", "Turn on protection");
            Add("Confirm_Header", "开启拦截前，请确认你了解以下影响", "Before you turn it on, please read this");
            // Each long sentence is stored under one key as a single string. The text has line
            // breaks only where a string contains an explicit newline escape, as the Dlg_ entries
            // do.
            Add("Confirm_Item1", "1. 开启后，列表外的程序只能打字：字母、数字、空格、退格、方向键照常可用；Ctrl+C、Ctrl+V 这类编辑快捷键默认放行，Alt+Tab、Ctrl+P 等其余组合键会被拦下。", "1. Outside your list, typing keeps working — letters, numbers, space, backspace, arrow keys. Everyday editing shortcuts such as Ctrl+C and Ctrl+V pass through; other combos like Alt+Tab or Ctrl+P are blocked.");
            Add("Confirm_Item2", "2. 系统安全序列、桌面与任务栏、输入法、无障碍功能以及本程序始终放行，永远不会被拦截。", "2. Windows security sequences, the desktop and taskbar, input methods, accessibility tools and this app are always allowed.");
            Add("Confirm_Item3", "3. 任何时候都可以右键单击托盘图标，第一项就是「解除拦截」，全程不需要用到键盘。", "3. At any time, right-click the tray icon and pick “Turn off protection”. No keyboard needed.");
            Add("Confirm_Item4Auto", "4. 到达设定时间（{0}）后会自动解除。", "4. Protection releases automatically after {0}.");
            Add("Confirm_Item4Never", "4. 当前设置为不自动解除，请记得手动关闭。", "4. Auto-release is off. Remember to turn it off yourself.");
            Add("Confirm_Warn", "提示：权限提升的窗口（例如以管理员身份运行的安装程序）中的按键无法被拦截，这是系统安全机制限制。", "Note: keystrokes in elevated windows (for example an installer running as administrator) cannot be blocked. This is a Windows security limit.");
            Add("Confirm_Ack", "我已了解上述影响，并且知道如何用鼠标解除拦截", "I understand the above and know how to turn it off with the mouse");
            Add("Confirm_Ok", "开启拦截", "Turn on");

            // 添加规则
            Add("Add_TitleAllow", "添加允许的程序", "Add an allowed app");
            Add("Add_TitleDeny", "添加要限制的程序", "Add an app to restrict");
            Add("Add_SubAllow", "列表内程序：打字和快捷键都正常", "Listed apps keep typing and shortcuts");
            Add("Add_SubDeny", "列表内程序：只能打字，快捷键被拦", "Listed apps can type, but shortcuts are blocked");
            // Add_Search in Traditional Chinese: Terms turns 搜索 into 搜尋 and 程序 into 程式, then 运
            // maps to 運, giving 搜尋正在運行的程式.
            Add("Add_Search", "搜索正在运行的程序", "Search running apps");
            Add("Add_Refresh", "刷新列表", "Refresh");
            Add("Add_Manual", "或者手动填写", "Or type a rule");
            Add("Add_KindExe", "程序名", "App name");
            Add("Add_KindWildcard", "通配符", "Wildcard");
            Add("Add_KindPath", "路径前缀", "Folder path");
            Add("Add_HintExe", "例如 photoshop.exe", "e.g. photoshop.exe");
            Add("Add_HintWildcard", "例如 Adobe*.exe，星号代表任意字符", "e.g. Adobe*.exe — the asterisk matches anything");
            // The doubled backslashes are C# escapes, so the stored hint contains single
            // backslashes between the folder names.
            Add("Add_HintPath", "例如 C:\\Program Files\\Adobe\\，该目录下的程序全部命中", "e.g. C:\\Program Files\\Adobe\\ — every app in that folder");
            Add("Add_Note", "备注", "Note");
            Add("Add_Ok", "添加", "Add");
            Add("Add_ErrSelect", "请先在列表中选中一个程序，或手动填写规则。", "Select an app from the list, or type a rule by hand.");
            Add("Add_ErrPath", "路径前缀需要是完整目录，例如 C:\\Program Files\\Adobe\\", "A folder path must be a full directory, e.g. C:\\Program Files\\Adobe\\");
            Add("Add_ErrDuplicate", "这条规则已经在列表里了。", "That rule is already on the list.");

            // 设置
            Add("Settings_Title", "设置", "Settings");
            Add("Settings_Mode", "工作模式", "Mode");
            Add("Settings_ModeWhitelist", "白名单：只有列表里的程序能用快捷键", "Allow list: only listed apps get shortcuts");
            Add("Settings_ModeWhitelistSub", "默认模式。列表外的程序能打字，复制粘贴照常可用，但 Alt+Tab、Ctrl+P 等其他组合键被拦。", "Default. Apps outside the list can still type and copy or paste; other combos such as Alt+Tab or Ctrl+P are blocked.");
            Add("Settings_ModeBlacklist", "黑名单：只限制列表里的程序", "Block list: only listed apps are restricted");
            Add("Settings_ModeBlacklistSub", "其余程序打字和快捷键都正常。适合只想限制个别软件的场景。", "Everything else keeps typing and shortcuts. Good for restricting a few apps only.");

            // Settings_PassLib in Traditional Chinese: 全局 becomes 全域 through Terms, and 库 becomes
            // 庫 by character, giving 全域放行庫.
            Add("Settings_PassLib", "全局放行库", "Global pass list");
            Add("Settings_PassLibSub", "名单里的组合键在任何程序里都放行。可以自己增删，也可以恢复默认。", "Combos on this list always work, in any app. Add, remove, or restore the defaults any time.");
            Add("Settings_PassLibEnable", "启用全局放行库（推荐）", "Enable the global pass list (recommended)");
            Add("Settings_PassLibAdd", "添加…", "Add…");
            Add("Settings_PassLibReset", "恢复默认", "Restore defaults");
            Add("Settings_PassLibCount", "{0} 项", "{0} items");
            Add("Settings_PassLibEmpty", "名单是空的，只有内置放行项生效。", "The list is empty — only the built-in pass-throughs apply.");
            Add("Settings_PassLibHint", "单键（打字、空格、退格、方向键）任何时候都能用，不用加到这里。", "Single keys — typing, space, backspace, arrows — always work and don't need to be listed.");
            Add("Settings_PassLibNote", "Alt+Tab、Win+D、Ctrl+P、截图这类能把内容带走的组合默认不放行，需要的话自己加。", "Combos that can take content away — Alt+Tab, Win+D, Ctrl+P, screenshots — are not in the defaults. Add them if you want.");
            Add("Settings_PassLibOff", "关闭后，这些组合键在列表外的程序里会被拦截。", "When off, these combos are blocked in apps outside your list.");
            Add("Settings_PassLibRemove", "移除", "Remove");

            Add("Settings_Accident", "顺手带出来的键", "Keys you never press on purpose");
            Add("Settings_AccidentSub", "这几组平时没人故意按，手一快就跟出来了。勾上的组合在所有程序里都失效——包括你放行的写作软件，那才是它最常出事的地方。真想用全角，把 Shift+Space 加进下面的放行库就能捞回来。", "Nobody presses these on purpose; they come out when you type fast. Checked combos stop working in every app — including the writing app you allowed, which is exactly where they hurt most. If you do use full-width punctuation, add Shift+Space to the pass list to get it back.");
            Add("Settings_BlockFullWidth", "Shift+Space\u3000全角/半角（整段标点变宽）", "Shift+Space — full-width / half-width (punctuation goes wide)");
            Add("Settings_BlockHardReturn", "Ctrl+Enter\u3000硬回车（Word 插分页符、聊天框发出半句话）", "Ctrl+Enter — hard return (page break in Word, half a sentence sent in chat)");
            Add("Settings_BlockWindowMenu", "Alt+Space\u3000窗口菜单（左上角弹菜单，焦点跑掉）", "Alt+Space — window menu (drops the system menu, focus jumps away)");
            Add("Settings_BlockCaseSwitch", "Shift+F3\u3000改大小写（Word 里整段被换掉）", "Shift+F3 — change case (Word swaps the case of a whole paragraph)");
            Add("Settings_AccidentNote", "Ctrl+Space、Win+Space 不在列表里：它们是切输入法的活路，拦了就打不出中文。", "Ctrl+Space and Win+Space are not listed: they are the only way back to Chinese input.");

            Add("Settings_Advanced", "高级", "Advanced");
            Add("Settings_PassLibDup", "这个组合已经在名单里了。", "That combo is already on the list.");
            // This value starts with 恢复默认名单, which Terms replaces as a whole with 還原預設清單. That
            // works only because this phrase is listed before the shorter 恢复默认 and 名单; either one
            // listed first would consume part of it, and the phrase would convert differently.
            Add("Settings_PassLibResetConfirm", "恢复默认名单？自己添加的项会被移除。", "Restore the default list? Items you added will be removed.");
            Add("Settings_ImeNote", "输入法切换（Ctrl+Space、Win+Space、Ctrl+Shift）属于内置放行，不在这个名单里，也不会被拦。", "IME switching (Ctrl+Space, Win+Space, Ctrl+Shift) is built in, is not part of this list, and is never blocked.");

            Add("Settings_AutoRelease", "自动解除", "Auto-release");
            Add("Settings_AutoReleaseSub", "默认不解除，什么时候让键盘回到原样由你决定。开了之后，拦截会在 30 分钟到 8 小时之间自己关掉。", "Off by default: you decide when the keyboard goes back to normal. Turn it on and protection releases itself somewhere between 30 minutes and 8 hours.");
            Add("Settings_AutoReleaseEnable", "开启自动解除（到点自动关闭拦截）", "Turn on auto-release (switch protection off after a set time)");
            Add("Settings_AutoReleaseMin", "30 分钟", "30 min");
            Add("Settings_AutoReleaseMax", "8 小时", "8 h");
            Add("Settings_Never", "不自动解除", "Never");
            Add("Dur_Minutes", "{0} 分钟", "{0} min");
            Add("Dur_Hours", "{0} 小时", "{0} h");
            // Needs two arguments, with hours in {0} and minutes in {1} as the texts read. Calling
            // Translate with only one argument makes string.Format fail, and Translate then
            // returns the pattern unformatted.
            Add("Dur_HoursMinutes", "{0} 小时 {1} 分", "{0} h {1} min");

            Add("Settings_Startup", "启动", "Launch");
            // 开机自动启动 matches neither 开机启动 nor 开机自启 in Terms, because 自动 sits between 开机 and 启动. It
            // is converted character by character into 開機自動啟動.
            Add("Settings_StartWithWindows", "开机自动启动", "Start with Windows");
            Add("Settings_StartupNote", "开机后只停在托盘，不会自己开始拦。上次是开启状态的话，8 秒后恢复——这 8 秒里可以右键托盘暂停。", "It only stays in the tray at boot; nothing is blocked until you say so. If it was on last time, it comes back after 8 seconds — pause it from the tray during that window.");

            Add("Settings_Language", "语言", "Language");
            Add("Settings_LangAuto", "跟随系统", "System default");
            // These language names are identical in both tables, so each option shows in its own
            // script whatever the current language is.
            Add("Settings_LangZh", "中文", "中文");
            Add("Settings_LangEn", "English", "English");
            Add("Settings_LangNote", "切换后界面会立即刷新。", "The interface reloads as soon as you switch.");

            Add("Settings_Safety", "应急与保护", "Safety");
            Add("Settings_Hotkey", "应急热键：Ctrl + Alt + Shift + F12，长按 3 秒解除拦截。", "Emergency hotkey: hold Ctrl + Alt + Shift + F12 for 3 seconds.");
            Add("Settings_TrayHint", "用鼠标右键单击托盘图标，第一项也是解除拦截，完全不需要键盘。", "Right-click the tray icon instead — the first item turns protection off, no keyboard needed.");
            Add("Settings_BuiltIn", "始终放行的程序（不可移除）", "Always allowed (cannot be removed)");

            // 放行组合
            Add("Pass_Title", "添加放行组合", "Add a pass-through combo");
            Add("Pass_Sub", "这个组合会在所有程序里都不被拦截。", "This combo will pass in every app.");
            Add("Pass_Capture", "点击这里，然后按下组合键", "Click here, then press the combo");
            Add("Pass_Manual", "或者按格式输入", "Or type it");
            Add("Pass_ManualHint", "例如 Ctrl+Shift+K、Win+E、Ctrl+.", "e.g. Ctrl+Shift+K, Win+E, Ctrl+.");
            Add("Pass_Ok", "添加", "Add");
            Add("Pass_ErrEmpty", "还没有记录到组合键。", "No combo captured yet.");
            Add("Pass_ErrInvalid", "这个组合用不了。需要有 Ctrl、Alt 或 Win，例如 Ctrl+K。", "That combo can't be used. It needs Ctrl, Alt or Win, for example Ctrl+K.");

            // 维护与激活
            Add("Settings_Maintenance", "维护", "Maintenance");
            Add("Settings_Restart", "重新启动程序", "Restart app");
            Add("Settings_RestartSub", "界面或键盘钩子出现异常时，重启即可恢复。重启前会先解除拦截。", "If the window or the keyboard hook misbehaves, restart to recover. Protection is released first.");
            Add("Settings_Restartting", "正在重新启动…", "Restarting…");
            Add("Settings_OpenLogs", "打开日志文件夹", "Open log folder");

            // Settings_Activation 激活 becomes 啟用 through Terms. Entries containing 激活码 get 授權碼
            // instead, because that longer phrase is listed first; for example, Lic_Empty becomes
            // 授權碼為空 once 为 maps to 為.
            Add("Settings_Activation", "激活", "Activation");
            Add("Act_NoKeyTitle", "还没有授权码？", "No license key yet?");
            Add("Act_NoKeyBody", "在官网付款后，授权码会发到下单时填的邮箱，一般一分钟内到。付款在浏览器里完成，这里只需把邮件里的码粘进来。", "Pay on the website and the key is emailed to the address you order with, usually within a minute. Payment happens in your browser — here you just paste the key from that email.");
            Add("Act_Buy", "去官网购买", "Buy on the website");
            Add("Act_FindKey", "没收到授权码 / 找回", "No email yet? Recover key");
            Add("Act_SiteLabel", "官网", "Website");
            Add("Settings_MachineCode", "本机机器码", "Machine code");
            Add("Settings_MachineNote", "官网购买后，把邮件里的授权码粘到下面即可，机器码会自动上传。", "Buy on the website, then paste the license key from your email below. This machine code is sent automatically.");
            Add("Settings_Email", "下单邮箱（可选）", "Order email (optional)");
            Add("Settings_EmailNote", "填了会在激活/解绑时做第二重校验，必须与下单时一致；不确定就留空。", "If set, it must match the address used for the order. Leave empty if unsure.");
            Add("Settings_EmailLocked", "下单邮箱（已锁定）", "Order email (locked)");
            Add("Settings_EmailNoteLocked", "激活后不可修改，解绑时用它做第二重核对。", "Locked while activated; it is checked again when you release this computer.");
            Add("Settings_EmailMissing", "本机没有记录下单邮箱，解绑时只凭授权码核对。", "No order email is stored on this machine; releasing will check the key alone.");
            Add("Settings_Release", "解绑本机", "Release this computer");
            Add("Release_Title", "解绑本机？", "Release this computer?");
            Add("Release_KeyLine", "授权码 {0}", "Licence {0}");
            Add("Release_Warn", "解绑成功后本机立刻回到未激活状态，要重新输入授权码才能再次激活；名额会马上释放给另一台电脑。", "Once released, this computer is unlicensed right away and needs the key again to reactivate. The slot is freed for another computer immediately.");
            Add("Release_Ack", "我已了解，确认释放本机名额", "I understand — release this computer's slot");
            Add("Release_Ok", "确认解绑", "Release");
            Add("Settings_Connecting", "正在连接授权服务器…", "Contacting the license server…");
            Add("Settings_ReleaseConfirm", "确定解绑本机？解绑后这台电脑回到未激活状态，名额可以给另一台电脑用。", "Release this computer? It returns to an unlicensed state and the slot can be used on another machine.");
            Add("Settings_ActivateBtn", "激活", "Activate");
            Add("Settings_Calculating", "计算中…", "Calculating…");
            Add("Settings_CalcFailed", "计算失败", "Unavailable");
            Add("Settings_ActivatedOk", "激活成功，感谢支持。", "Activated. Thank you for your support.");

            // 正式提示
            Add("Settings_StartupFail", "无法修改开机自启设置，可能被安全软件拦住了。", "Could not change the startup setting. A security tool may be blocking it.");
            Add("Settings_StartupByUser", "Windows 的「启动应用」里已经关掉了本程序。请到 任务管理器 → 启动 里重新启用，程序自己没法替你打开。", "It is turned off in Windows. Re-enable it in Task Manager → Startup apps; the app cannot do it for you.");
            Add("Settings_StartupByPolicy", "开机自启被系统策略禁止，这台电脑可能由公司统一管理，程序无法自行开启。", "Startup is blocked by system policy — this PC may be managed, so the app cannot turn it on.");
            Add("Settings_SaveFail", "设置没能写入磁盘，重启后会恢复原样。请检查磁盘空间，或确认安全软件没有拦住本程序写文件。", "Your settings could not be saved and will revert after a restart. Check free disk space, or make sure security software is not blocking this app from writing files.");
            // In the Traditional table, two separate Terms entries and character mapping combine
            // on this sentence: 以管理员身份运行 becomes 以系統管理員身分運行.
            Add("Notice_HookFail", "键盘钩子未能安装，拦截功能不可用。请尝试以管理员身份运行或检查安全软件拦截。", "The keyboard hook could not be installed, so protection is unavailable. Try running as administrator or check your security software.");
            Add("Notice_HookNotReady", "键盘钩子未就绪，无法开启拦截。", "The keyboard hook is not ready, so protection cannot start.");
            Add("Notice_AutoRelease", "已到设定时间（{0}），拦截自动解除。", "Reached the {0} limit. Protection is off.");
            Add("Notice_Escape", "已通过应急热键解除拦截。", "Protection released with the emergency hotkey.");
            Add("Notice_NoInput", "检测到长时间没有鼠标操作。想恢复键盘？右键单击托盘图标，选择「解除拦截」。", "No mouse activity for a while. To get the keyboard back, right-click the tray icon and choose “Turn off protection”.");
            Add("Notice_HookLost", "键盘钩子被系统释放且无法重新挂载，拦截已自动关闭。", "Windows released the keyboard hook and it could not be reinstalled. Protection is off.");
            Add("Notice_HookReinstalled", "键盘钩子已重新挂载。", "The keyboard hook was reinstalled.");
            Add("Notice_ResumePending", "上次退出时拦截是开着的，{0} 秒后自动恢复。要暂停，右键单击托盘图标。", "Protection was on when you last quit. It resumes in {0} seconds — right-click the tray icon to pause.");
            Add("Notice_TrialDisabled", "试用已结束，拦截无法开启。激活后可继续使用。", "The trial has ended, so protection cannot start. Activate to keep using it.");
            Add("Notice_TrialEnded", "授权已失效，拦截已停止。", "License no longer valid. Protection stopped.");
            // The newline escapes become real line breaks in the stored text, and Get returns them
            // as part of the string.
            Add("Dlg_TrialExpired", "试用期已结束，拦截功能已停用。\n你仍然可以打开软件查看和修改配置，激活后可继续使用。", "The trial has ended, so protection is disabled.\nYou can still open the app and change settings, or activate to keep using it.");
            Add("Dlg_EmptyList", "当前列表是空的。开启后所有程序都只能用单键打字，Ctrl+C、Ctrl+V 这类编辑快捷键仍然可用，其余组合键全部被拦。\n\n确定要这样开启吗？", "Your list is empty. With protection on, every app can only type single keys; everyday editing shortcuts such as Ctrl+C still work, while all other combos are blocked.\n\nTurn it on anyway?");
            Add("Dlg_Error", "程序遇到一个错误，拦截已自动关闭，键盘恢复正常。\n\n{0}", "Something went wrong. Protection was turned off and the keyboard is back to normal.\n\n{0}");
            Add("Dlg_RestartConfirm", "重新启动程序？当前拦截会先解除，重启后需要重新开启。", "Restart the app? Protection is released first and must be turned on again afterwards.");

            // 授权
            Add("Lic_Activated", "已激活，感谢支持", "Activated — thank you for your support");
            // Lic_ entries with {0} are formatted by Translate using the thread's current culture.
            // If a caller passes a date or number object rather than a string, its format follows
            // regional settings, not the language chosen here.
            Add("Lic_TrialLeft", "试用期剩余 {0} 天", "Trial: {0} days left");
            Add("Lic_Expired", "试用已结束，拦截功能已停用", "Trial ended — protection is disabled");
            Add("Lic_Empty", "激活码为空", "The activation code is empty");
            Add("Lic_BadFormat", "授权码格式不正确，应为 XXXX-XXXX-XXXX-XXXX-XXXX", "That does not look like a license key (XXXX-XXXX-XXXX-XXXX-XXXX)");
            Add("Lic_OfflineRetired", "离线激活码已停止使用，请输入购买邮件里的 20 位授权码（激活需要联网）。", "Offline codes are no longer supported. Enter the 20-character key from your purchase email (activation needs internet).");
            Add("Lic_Ok", "激活成功", "Activated");
            // Uses two placeholders, {0} and {1}, and both language versions use both. A
            // translation that leaves out {1} simply omits that value, while one that adds {2}
            // makes formatting fail and shows the raw text.
            Add("Lic_ActiveUntil", "已激活 · {0} 到期（剩 {1} 天）", "Activated · expires {0} ({1} days left)");
            Add("Lic_ExpiredOn", "授权已失效（{0} 到期，或已被解绑）。续费或重新激活即可。", "This license is no longer valid (expired {0}, or released). Renew or activate again.");
            Add("Lic_Invalid", "授权已失效：已退款、已解绑或已到期。续费或重新激活后即可恢复。", "This license is no longer valid — refunded, released or expired. Renew or activate again to restore it.");
            Add("Lic_Unverified", "已超过 {0} 天无法连接授权服务器，拦截已暂停。联网后点「立即联网验证」即可恢复，配置不受影响。", "We could not reach the license server for {0} days, so protection is paused. Go online and choose “Verify now” to restore it — your settings stay as they are.");
            Add("Lic_GraceLeft", "授权已到期，还能离线使用 {0} 天，请尽快联网验证", "License expired — {0} days of offline use left. Please verify online soon.");
            Add("Lic_VerifiedAgain", "联网验证通过，授权已恢复。", "Verified online. Your license is active again.");
            Add("Main_VerifyNow", "立即联网验证", "Verify now");
            Add("Dlg_LicenseLimited", "这台电脑上的授权目前无法验证，拦截功能已暂停。\n配置和规则都不会动，联网后点「立即联网验证」即可继续。", "The license on this computer cannot be verified right now, so protection is paused.\nYour rules and settings are untouched. Go online and choose “Verify now” to continue.");
            Add("Notice_LicenseLimited", "授权无法验证，拦截没有开启。请联网后再试。", "The license could not be verified, so protection did not start. Try again once you are online.");
            Add("Lic_NetFail", "无法连接授权服务器，请检查网络后重试。", "Cannot reach the license server. Check your connection and try again.");
            Add("Lic_ActivateFail", "激活失败，请确认授权码来自购买邮件。", "Activation failed. Make sure the key comes from your purchase email.");
            Add("Lic_NoOnlineKey", "本机还没有激活，没有可解绑的设备。", "This computer is not activated, so there is nothing to release.");
            Add("Lic_Released", "本机已解绑，可以在另一台电脑上激活了。", "This computer has been released. You can activate on another computer now.");
            Add("Lic_ReleaseFail", "解绑失败，请稍后重试或联系客服。", "Release failed. Try again later or contact support.");
            Add("Lic_KeyNotFound", "没有这个授权码，请检查是否复制完整。", "No such license key. Check that you copied all of it.");
            Add("Lic_KeyExpired", "这个授权码已过期。", "This license key has expired.");
            Add("Lic_KeyRefunded", "这个授权码已退款，无法继续使用。", "This license key was refunded and can no longer be used.");
            Add("Lic_KeyRevoked", "这个授权码已被停用，请联系客服。", "This license key has been revoked. Please contact support.");
            Add("Lic_Limit", "这台授权码的设备名额已用完。请先在不再使用的电脑上点「解绑本机」，或联系客服释放。", "All device slots for this key are taken. Release the license on a computer you no longer use, or contact support.");
            Add("Lic_NotIncluded", "这个授权码不包含当前产品的使用权限。", "This license key does not include this product.");
            Add("Lic_EmailMismatch", "邮箱与购买时填写的不一致，请填购买时用的邮箱。", "That email does not match the one used at checkout.");
            Add("Lic_Busy", "操作太频繁，请稍等一会儿再试。", "Too many requests. Please wait a moment and try again.");

            // 关于与版本更新
            Add("About_Title", "关于与更新", "About & updates");
            Add("About_Version", "版本 {0}", "Version {0}");
            Add("About_Website", "打开官网", "Visit website");
            Add("About_Download", "下载安装包", "Download installer");
            Add("About_CheckUpdate", "检查更新", "Check for updates");
            Add("About_Checking", "正在检查…", "Checking…");
            Add("About_UpToDate", "已是最新版本（{0}）", "You're on the latest version ({0})");
            Add("About_HasUpdate", "有新版本 {0}，可在官网下载安装包。", "Version {0} is available — download it from the website.");
            Add("About_GetUpdate", "下载 {0}", "Download {0}");
            Add("About_CheckFail", "连不上更新服务器。请检查网络，或直接打开官网下载安装包。", "Can't reach the update server. Check your network, or open the website to download the installer.");
            Add("About_CheckBadReply", "更新服务器返回的内容无法识别，请稍后再试。", "The update server returned something we couldn't read. Please try again later.");
            Add("Upd_Title", "发现新版本", "New version available");
            // Last key of the base tables. BuildTw reads Zh only once, so an entry added to Zh
            // after it ran would never reach Tw; that is why the static constructor calls Build
            // first.
            Add("Upd_Body", "你当前是 {0}，最新版本是 {1}。\n\n要打开官网下载安装包吗？覆盖安装即可，授权和设置都会保留。", "You're on {0}; the latest version is {1}.\n\nOpen the website to download the installer? Installing over the top keeps your licence and settings.");
        }

        /// <summary>
        /// First of three batches for Japanese, German, French and Spanish. The split into three
        /// methods has no effect on lookup, because all three run in the static constructor before
        /// any Get. A key registered only here would reach English and Chinese users as its raw
        /// name.
        /// </summary>
        static void BuildExtraA()
        {
            // Entries that read the same in every language are still written. Leaving one out
            // would not break anything, because Get would then return the English value.
            Ex("App_Name", "WELVIZA KeyGuard", "WELVIZA KeyGuard", "WELVIZA KeyGuard", "WELVIZA KeyGuard");
            Ex("App_Tagline", "入力はそのまま、ショートカットは許可したアプリだけ", "Tippen wie immer – Shortcuts nur in erlaubten Apps", "Tapez comme d'habitude, raccourcis seulement où vous permettez", "Escribe normal, atajos solo donde tú permitas");

            Ex("Common_Cancel", "キャンセル", "Abbrechen", "Annuler", "Cancelar");
            Ex("Common_Close", "閉じる", "Schließen", "Fermer", "Cerrar");
            Ex("Common_Save", "保存", "Speichern", "Enregistrer", "Guardar");
            Ex("Common_Delete", "削除", "Löschen", "Supprimer", "Eliminar");
            Ex("Common_Copy", "コピー", "Kopieren", "Copier", "Copiar");
            Ex("Common_On", "オン", "An", "Activé", "Activado");
            Ex("Common_Off", "オフ", "Aus", "Désactivé", "Desactivado");

            Ex("Tray_Enable", "保護を有効にする", "Schutz einschalten", "Activer la protection", "Activar la protección");
            Ex("Tray_Disable", "保護を解除する", "Schutz ausschalten", "Désactiver la protection", "Desactivar la protección");
            Ex("Tray_StatusActive", "状態：保護中", "Status: geschützt", "État : protégé", "Estado: protegido");
            Ex("Tray_StatusPaused", "状態：一時停止中", "Status: pausiert", "État : en pause", "Estado: en pausa");
            Ex("Tray_Open", "画面を開く", "Fenster öffnen", "Ouvrir la fenêtre", "Abrir la ventana");
            Ex("Tray_Restart", "アプリを再起動", "App neu starten", "Redémarrer l'app", "Reiniciar la app");
            Ex("Tray_Exit", "終了", "Beenden", "Quitter", "Salir");
            Ex("Tray_TipActive", "WELVIZA KeyGuard — 保護中", "WELVIZA KeyGuard — geschützt", "WELVIZA KeyGuard — protégé", "WELVIZA KeyGuard — protegido");
            Ex("Tray_TipPaused", "WELVIZA KeyGuard — 一時停止中", "WELVIZA KeyGuard — pausiert", "WELVIZA KeyGuard — en pause", "WELVIZA KeyGuard — en pausa");

            Ex("Main_Enable", "保護を有効にする", "Einschalten", "Activer", "Activar");
            Ex("Main_Disable", "保護を解除する", "Ausschalten", "Désactiver", "Desactivar");
            Ex("Main_StatusActive", "保護中", "Geschützt", "Protégé", "Protegido");
            Ex("Main_StatusPaused", "一時停止中", "Pausiert", "En pause", "En pausa");
            // Translations keep the placeholder of the base entry: {0} here takes the same value
            // as in the English Main_SubActive, and word order can move it anywhere in the
            // sentence.
            Ex("Main_SubActive", "入力のみ可能。ショートカットは一覧のアプリだけ。{0} に自動解除。", "Nur Tippen. Shortcuts nur in gelisteten Apps. Ende um {0}.", "Frappe seule. Raccourcis seulement dans les apps listées. Fin à {0}.", "Solo escritura. Atajos solo en las apps de la lista. Termina a las {0}.");
            Ex("Main_SubActiveNoAuto", "入力のみ可能。ショートカットは一覧のアプリだけ。", "Nur Tippen. Shortcuts nur in gelisteten Apps.", "Frappe seule. Raccourcis seulement dans les apps listées.", "Solo escritura. Atajos solo en las apps de la lista.");
            Ex("Main_SubPaused", "保護は無効です。キーボードは通常どおり使えます。", "Nicht aktiv. Die Tastatur funktioniert normal.", "Inactif. Le clavier fonctionne normalement.", "Inactivo. El teclado funciona con normalidad.");
            Ex("Main_Foreground", "前面のアプリ", "Vordergrund-App", "App au premier plan", "App en primer plano");
            Ex("Main_Decision", "判定", "Ergebnis", "Décision", "Decisión");
            Ex("Main_NoForeground", "（前面のウィンドウなし）", "(kein Vordergrundfenster)", "(aucune fenêtre active)", "(sin ventana activa)");
            Ex("Main_Allow", "ショートカット許可", "Shortcuts erlaubt", "Raccourcis autorisés", "Atajos permitidos");
            Ex("Main_Block", "ショートカット遮断", "Shortcuts blockiert", "Raccourcis bloqués", "Atajos bloqueados");

            Ex("Main_ListAllowed", "許可するアプリ", "Erlaubte Apps", "Apps autorisées", "Apps permitidas");
            Ex("Main_ListBlocked", "制限するアプリ", "Eingeschränkte Apps", "Apps restreintes", "Apps restringidas");
            Ex("Main_Add", "+   アプリを追加", "+   App hinzufügen", "+   Ajouter une app", "+   Añadir app");
            Ex("Main_Remove", "削除", "Entfernen", "Retirer", "Quitar");
            Ex("Main_EmptyTitle", "一覧はまだ空です", "Die Liste ist leer", "La liste est vide", "La lista está vacía");
            Ex("Main_EmptySub", "追加すると、そのアプリのショートカットも通ります。", "Füge eine App hinzu, damit auch dort Shortcuts durchgehen.", "Ajoutez une app pour laisser passer ses raccourcis.", "Añade una app para dejar pasar sus atajos.");

            Ex("Main_Settings", "設定", "Einstellungen", "Paramètres", "Ajustes");
            Ex("Main_Site", "公式サイト", "Website", "Site web", "Sitio web");

            Ex("Main_Activate", "ライセンス認証", "Aktivieren", "Activer", "Activar");
            Ex("Main_Elevated", "このウィンドウは権限が高く、キーを止められない場合があります", "Dieses Fenster läuft erhöht; Tasten greifen evtl. nicht", "Cette fenêtre est élevée ; les touches peuvent passer", "Esta ventana está elevada; las teclas pueden pasar");
            Ex("Main_BlockedCount", "今回ブロックしたショートカット: {0} 回", "{0} Shortcut-Tasten in dieser Sitzung blockiert", "{0} raccourcis bloqués cette session", "{0} atajos bloqueados en esta sesión");
            Ex("Main_LicenseUnknown", "", "", "", "");

            Ex("Rule_KindExe", "アプリ", "App", "App", "App");
            Ex("Rule_KindWildcard", "ワイルドカード", "Platzhalter", "Joker", "Comodín");
            Ex("Rule_KindPath", "パス", "Pfad", "Chemin", "Ruta");
            Ex("Rule_SubExe", "ファイル名を完全一致", "Exakter Dateiname", "Nom de fichier exact", "Nombre exacto");
            Ex("Rule_SubWildcard", "同じ系列のアプリに一致", "Trifft eine App-Familie", "Toute une famille d'apps", "Toda una familia de apps");
            Ex("Rule_SubPath", "そのフォルダー内のすべてに一致", "Alles in diesem Ordner", "Tout le dossier", "Toda la carpeta");

            Ex("Reason_NoForeground", "前面のアプリなし", "Keine Vordergrund-App", "Aucune app active", "Sin app activa");
            Ex("Reason_Allowed", "許可: {0}", "Erlaubt: {0}", "Autorisé : {0}", "Permitido: {0}");
            Ex("Reason_NotInList", "許可リストにない", "Nicht auf der Liste", "Absent de la liste", "No está en la lista");
            Ex("Reason_Denied", "ブロック規則に一致: {0}", "Blockiert durch Regel: {0}", "Bloqué par règle : {0}", "Bloqueado por regla: {0}");
            Ex("Reason_NotBlocked", "ブロックされていない", "Nicht blockiert", "Non bloqué", "No bloqueado");
            Ex("Reason_Protected", "保護対象のため常に許可", "Geschützte App, immer erlaubt", "App protégée, toujours autorisée", "App protegida, siempre permitida");

            Ex("Confirm_Title", "保護を有効にする", "Schutz einschalten", "Activer la protection", "Activar la protección");
            Ex("Confirm_Header", "有効にする前に、次の影響を確認してください", "Bitte vor dem Einschalten lesen", "À lire avant d'activer", "Léelo antes de activar");
            Ex("Confirm_Item1", "1. 有効にすると、一覧にないアプリでは入力のみ可能になります。文字・数字・スペース・Backspace・矢印キーは通常どおり、Ctrl+C や Ctrl+V などの編集ショートカットも既定で通ります。Alt+Tab や Ctrl+P などその他の組み合わせは遮断されます。", "1. Außerhalb Ihrer Liste bleibt Tippen möglich – Buchstaben, Ziffern, Leertaste, Rücktaste, Pfeiltasten. Alltägliche Kürzel wie Ctrl+C und Ctrl+V gehen durch; andere Kombinationen wie Alt+Tab oder Ctrl+P werden blockiert.", "1. Hors de votre liste, la frappe reste possible : lettres, chiffres, espace, retour arrière, flèches. Les raccourcis courants comme Ctrl+C et Ctrl+V passent ; les autres, comme Alt+Tab ou Ctrl+P, sont bloqués.", "1. Fuera de tu lista se puede escribir: letras, números, espacio, retroceso y flechas. Los atajos habituales como Ctrl+C y Ctrl+V pasan; otros como Alt+Tab o Ctrl+P se bloquean.");
            Ex("Confirm_Item2", "2. Windows のセキュリティシーケンス、デスクトップとタスクバー、IME、アクセシビリティ機能、およびこのアプリは常に許可され、遮断されません。", "2. Windows-Sicherheitssequenzen, Desktop und Taskleiste, Eingabemethoden, Barrierefreiheit und diese App sind immer erlaubt.", "2. Les séquences de sécurité de Windows, le bureau, la barre des tâches, les méthodes de saisie, l'accessibilité et cette app sont toujours autorisés.", "2. Las secuencias de seguridad de Windows, el escritorio, la barra de tareas, los métodos de entrada, la accesibilidad y esta app siempre están permitidos.");
            Ex("Confirm_Item3", "3. いつでもトレイアイコンを右クリックし、最初の項目「保護を解除する」で解除できます。キーボードは不要です。", "3. Jederzeit Rechtsklick auf das Tray-Symbol und „Schutz ausschalten“ wählen. Ohne Tastatur.", "3. À tout moment, clic droit sur l'icône de la zone de notification et choisissez « Désactiver la protection ». Sans clavier.", "3. En cualquier momento, clic derecho en el icono de la bandeja y elige «Desactivar la protección». Sin teclado.");
            Ex("Confirm_Item4Auto", "4. 設定した時間（{0}）が経つと自動で解除されます。", "4. Nach {0} wird automatisch freigegeben.", "4. La protection se relâche après {0}.", "4. Se desactiva solo tras {0}.");
            Ex("Confirm_Item4Never", "4. 自動解除はオフです。手動で解除してください。", "4. Automatisches Freigeben ist aus. Bitte selbst ausschalten.", "4. La libération auto est désactivée. Pensez à couper.", "4. La desactivación automática está apagada. Recuerda quitarla.");
            Ex("Confirm_Warn", "ヒント: 管理者として実行中のウィンドウ（インストーラーなど）ではキーを止められません。これは Windows の安全機構による制限です。", "Hinweis: In erhöhten Fenstern (z. B. ein Installer als Administrator) lassen sich Tasten nicht blockieren. Das ist eine Windows-Sicherheitsgrenze.", "Remarque : dans les fenêtres élevées (un installeur en administrateur, par exemple), les touches ne peuvent pas être bloquées. C'est une limite de sécurité de Windows.", "Nota: en ventanas elevadas (por ejemplo, un instalador como administrador) no se pueden bloquear las teclas. Es un límite de seguridad de Windows.");
            Ex("Confirm_Ack", "上記を理解し、マウスで解除する方法も分かっています", "Ich habe das gelesen und weiß, wie ich es mit der Maus ausschalte", "J'ai lu ce qui précède et je sais comment désactiver à la souris", "Lo he leído y sé cómo desactivarlo con el ratón");
            Ex("Confirm_Ok", "保護を有効にする", "Einschalten", "Activer", "Activar");
        }

        /// <summary>
        /// Second batch, covering the rule dialog, settings and pass-list texts. A typo in a key
        /// would create an extra entry that nothing asks for, and the intended key would fall back
        /// to English without any error.
        /// </summary>
        static void BuildExtraB()
        {
            Ex("Add_TitleAllow", "許可するアプリを追加", "Erlaubte App hinzufügen", "Ajouter une app autorisée", "Añadir app permitida");
            Ex("Add_TitleDeny", "制限するアプリを追加", "App zum Einschränken hinzufügen", "Ajouter une app à restreindre", "Añadir app a restringir");
            Ex("Add_SubAllow", "一覧のアプリ: 入力もショートカットも通常どおり", "Gelistete Apps: Tippen und Shortcuts wie gewohnt", "Apps listées : frappe et raccourcis normaux", "Apps de la lista: escritura y atajos normales");
            Ex("Add_SubDeny", "一覧のアプリ: 入力のみ、ショートカットは遮断", "Gelistete Apps: Tippen ja, Shortcuts blockiert", "Apps listées : frappe oui, raccourcis bloqués", "Apps de la lista: escritura sí, atajos bloqueados");
            Ex("Add_Search", "実行中のアプリを検索", "Laufende Apps durchsuchen", "Chercher une app ouverte", "Buscar apps abiertas");
            Ex("Add_Refresh", "一覧を更新", "Aktualisieren", "Rafraîchir", "Actualizar");
            Ex("Add_Manual", "またはルールを直接入力", "Oder eine Regel eintippen", "Ou saisir une règle", "O escribe una regla");
            Ex("Add_KindExe", "アプリ名", "App-Name", "Nom d'app", "Nombre de app");
            Ex("Add_KindWildcard", "ワイルドカード", "Platzhalter", "Joker", "Comodín");
            Ex("Add_KindPath", "パスの先頭", "Ordnerpfad", "Dossier", "Ruta de carpeta");
            Ex("Add_HintExe", "例: photoshop.exe", "z. B. photoshop.exe", "ex. photoshop.exe", "p. ej. photoshop.exe");
            Ex("Add_HintWildcard", "例: Adobe*.exe（* は任意の文字）", "z. B. Adobe*.exe – der Stern steht für beliebige Zeichen", "ex. Adobe*.exe — l'astérisque remplace n'importe quoi", "p. ej. Adobe*.exe: el asterisco sustituye cualquier cosa");
            Ex("Add_HintPath", "例: C:\\Program Files\\Adobe\\（そのフォルダー内のすべてが対象）", "z. B. C:\\Program Files\\Adobe\\ – jede App in diesem Ordner", "ex. C:\\Program Files\\Adobe\\ — toutes les apps du dossier", "p. ej. C:\\Program Files\\Adobe\\: todas las apps de esa carpeta");
            Ex("Add_Note", "メモ", "Notiz", "Note", "Nota");
            Ex("Add_Ok", "追加", "Hinzufügen", "Ajouter", "Añadir");
            Ex("Add_ErrSelect", "一覧からアプリを選ぶか、ルールを直接入力してください。", "Bitte eine App wählen oder eine Regel eintippen.", "Choisissez une app ou saisissez une règle.", "Elige una app o escribe una regla.");
            Ex("Add_ErrPath", "パスの先頭は完全なフォルダーにしてください。例: C:\\Program Files\\Adobe\\", "Ein Ordnerpfad muss ein vollständiger Ordner sein, z. B. C:\\Program Files\\Adobe\\", "Le chemin doit être un dossier complet, ex. C:\\Program Files\\Adobe\\", "La ruta debe ser una carpeta completa, p. ej. C:\\Program Files\\Adobe\\");
            Ex("Add_ErrDuplicate", "このルールはすでに一覧にあります。", "Diese Regel steht schon auf der Liste.", "Cette règle est déjà dans la liste.", "Esa regla ya está en la lista.");

            Ex("Settings_Title", "設定", "Einstellungen", "Paramètres", "Ajustes");
            Ex("Settings_Mode", "動作モード", "Modus", "Mode", "Modo");
            Ex("Settings_ModeWhitelist", "許可リスト: 一覧のアプリだけショートカット可", "Positivliste: Shortcuts nur in gelisteten Apps", "Liste blanche : raccourcis seulement dans les apps listées", "Lista blanca: atajos solo en las apps de la lista");
            Ex("Settings_ModeWhitelistSub", "既定のモードです。一覧にないアプリでも入力やコピー＆ペーストは可能ですが、Alt+Tab や Ctrl+P などは遮断されます。", "Standard. Apps außerhalb der Liste können tippen und kopieren; Alt+Tab oder Ctrl+P werden blockiert.", "Par défaut. Les apps hors liste peuvent taper et copier ; Alt+Tab ou Ctrl+P sont bloqués.", "Por defecto. Las apps fuera de la lista pueden escribir y copiar; Alt+Tab o Ctrl+P se bloquean.");
            Ex("Settings_ModeBlacklist", "拒否リスト: 一覧のアプリだけ制限", "Sperrliste: nur gelistete Apps werden eingeschränkt", "Liste noire : seules les apps listées sont restreintes", "Lista negra: solo se restringen las apps de la lista");
            Ex("Settings_ModeBlacklistSub", "その他のアプリは通常どおり使えます。特定のソフトだけ制限したいときに。", "Alles andere bleibt normal. Gut, wenn nur wenige Apps stören.", "Tout le reste reste normal. Utile pour limiter quelques apps.", "Todo lo demás sigue normal. Útil para limitar solo algunas apps.");

            Ex("Settings_PassLib", "グローバル許可リスト", "Globale Durchlassliste", "Liste de passage", "Lista de paso");
            Ex("Settings_PassLibSub", "ここにある組み合わせは、どのアプリでも通ります。追加・削除・初期化ができます。", "Diese Kombinationen gehen in jeder App. Hinzufügen, entfernen oder zurücksetzen.", "Ces combinaisons passent partout. Ajoutez, retirez ou réinitialisez.", "Estas combinaciones pasan en cualquier app. Añade, quita o restablece.");
            Ex("Settings_PassLibEnable", "グローバル許可リストを使う（推奨）", "Globale Durchlassliste nutzen (empfohlen)", "Utiliser la liste de passage (recommandé)", "Usar la lista de paso (recomendado)");
            Ex("Settings_PassLibAdd", "追加…", "Hinzufügen…", "Ajouter…", "Añadir…");
            Ex("Settings_PassLibReset", "初期値に戻す", "Standard wiederherstellen", "Rétablir les valeurs par défaut", "Restablecer");
            Ex("Settings_PassLibCount", "{0} 件", "{0} Einträge", "{0} entrées", "{0} entradas");
            Ex("Settings_PassLibEmpty", "リストは空です。組み込みの許可だけが有効です。", "Die Liste ist leer – nur die eingebauten Durchlässe gelten.", "La liste est vide : seuls les passages intégrés s'appliquent.", "La lista está vacía: solo se aplican los pasos integrados.");
            Ex("Settings_PassLibHint", "単キー（文字・スペース・Backspace・矢印）はいつでも使えるので、ここに追加する必要はありません。", "Einzeltasten – Buchstaben, Leertaste, Rücktaste, Pfeile – gehen immer und müssen hier nicht stehen.", "Les touches seules (lettres, espace, retour arrière, flèches) marchent toujours et n'ont pas besoin d'être listées.", "Las teclas sueltas (letras, espacio, retroceso, flechas) siempre funcionan y no hace falta listarlas.");
            Ex("Settings_PassLibNote", "Alt+Tab、Win+D、Ctrl+P、スクリーンショットなど、内容を持ち出せる組み合わせは既定では通しません。必要なら追加してください。", "Kombinationen, die Inhalte mitnehmen können – Alt+Tab, Win+D, Ctrl+P, Screenshots – sind nicht enthalten. Bei Bedarf selbst ergänzen.", "Les combinaisons qui emportent du contenu — Alt+Tab, Win+D, Ctrl+P, captures — ne passent pas par défaut. Ajoutez-les si besoin.", "Las combinaciones que se llevan contenido —Alt+Tab, Win+D, Ctrl+P, capturas— no pasan por defecto. Añádelas si quieres.");
            Ex("Settings_PassLibOff", "オフにすると、一覧外のアプリではこれらの組み合わせが遮断されます。", "Aus: Diese Kombinationen werden außerhalb der Liste blockiert.", "Désactivé : ces combinaisons sont bloquées hors liste.", "Desactivado: esas combinaciones se bloquean fuera de la lista.");
            Ex("Settings_PassLibRemove", "削除", "Entfernen", "Retirer", "Quitar");

            Ex("Settings_Accident", "つい出てしまうキー", "Tasten, die niemand absichtlich drückt", "Touches jamais pressées exprès", "Teclas que nadie pulsa a propósito");
            Ex("Settings_AccidentSub", "どれも普段は意識して押さない組み合わせですが、急いで打つと出てしまいます。チェックした組み合わせはすべてのアプリで無効になります——許可したエディタも含みます。そこが一番被害の大きい場所です。全角を本当に使う場合は、下の許可リストに Shift+Space を追加すれば戻せます。", "Niemand drückt diese Kombinationen absichtlich; sie kommen beim schnellen Tippen heraus. Angehakte Kombinationen wirken in allen Apps nicht mehr – auch in der erlaubten Schreib-App, wo sie am meisten Schaden anrichten. Wer wirklich Vollbreite braucht, nimmt Shift+Space in die Erlaubnisliste auf.", "Personne ne presse ces combinaisons exprès ; elles sortent quand on tape vite. Cochées, elles cessent d'agir dans toutes les apps — y compris l'éditeur autorisé, là où elles font le plus de dégâts. Si vous utilisez vraiment la pleine largeur, ajoutez Maj+Espace à la liste d'autorisation.", "Nadie pulsa estas combinaciones a propósito; salen al escribir rápido. Marcadas, dejan de funcionar en todas las apps, incluida la de escritura que permitiste, que es donde más daño hacen. Si de verdad usas ancho completo, añade Mayús+Espacio a la lista de permitidos.");
            // German, French and Spanish separate the combo with a dash as English does, while the
            // Japanese text keeps the ideographic space.
            Ex("Settings_BlockFullWidth", "Shift+Space\u3000全角／半角（句読点が広くなる）", "Shift+Space — Ganz-/Halbbreite (Satzzeichen werden breit)", "Maj+Espace — pleine largeur (la ponctuation s'élargit)", "Mayús+Espacio — ancho completo (la puntuación se ensancha)");
            Ex("Settings_BlockHardReturn", "Ctrl+Enter\u3000強制改行（Word は改ページ、チャットは中途送信）", "Ctrl+Enter — harter Zeilenumbruch (Seitenumbruch in Word, halber Satz im Chat)", "Ctrl+Entrée — retour forcé (saut de page dans Word, demi-phrase envoyée en chat)", "Ctrl+Intro — salto forzado (salto de página en Word, media frase enviada en chat)");
            Ex("Settings_BlockWindowMenu", "Alt+Space\u3000ウィンドウメニュー（左上にメニューが出てフォーカスが外れる）", "Alt+Space — Fenstermenü (Systemmenü oben links, Fokus springt weg)", "Alt+Espace — menu de fenêtre (menu système en haut à gauche, le focus part)", "Alt+Espacio — menú de ventana (menú del sistema arriba a la izquierda, el foco se va)");
            Ex("Settings_BlockCaseSwitch", "Shift+F3\u3000大文字小文字の切替（Word で段落ごと変わる）", "Shift+F3 — Groß-/Kleinschreibung (Word ändert einen ganzen Absatz)", "Maj+F3 — changer la casse (Word transforme tout un paragraphe)", "Mayús+F3 — cambiar mayúsculas (Word cambia todo un párrafo)");
            Ex("Settings_AccidentNote", "Ctrl+Space と Win+Space は一覧にありません。中国語入力に戻る唯一の道だからです。", "Ctrl+Space und Win+Space fehlen absichtlich: Sie sind der einzige Weg zurück zur chinesischen Eingabe.", "Ctrl+Espace et Win+Espace sont absents : c'est le seul retour vers la saisie chinoise.", "Ctrl+Espacio y Win+Espacio no están: son la única vuelta a la entrada en chino.");

            Ex("Settings_Advanced", "詳細", "Erweitert", "Avancé", "Avanzado");
            Ex("Settings_PassLibDup", "この組み合わせはすでに一覧にあります。", "Diese Kombination steht schon auf der Liste.", "Cette combinaison est déjà listée.", "Esa combinación ya está en la lista.");
            Ex("Settings_PassLibResetConfirm", "初期の一覧に戻しますか？追加した項目は削除されます。", "Standardliste wiederherstellen? Eigene Einträge gehen verloren.", "Rétablir la liste par défaut ? Vos ajouts seront perdus.", "¿Restablecer la lista predeterminada? Se perderán tus añadidos.");
            Ex("Settings_ImeNote", "IME の切り替え（Ctrl+Space、Win+Space、Ctrl+Shift）は組み込みで常に許可され、遮断されません。", "IME-Wechsel (Ctrl+Space, Win+Space, Ctrl+Shift) ist eingebaut und wird nie blockiert.", "Le changement de méthode de saisie (Ctrl+Space, Win+Space, Ctrl+Shift) est intégré et jamais bloqué.", "El cambio de método de entrada (Ctrl+Space, Win+Space, Ctrl+Shift) va integrado y nunca se bloquea.");

            Ex("Settings_AutoRelease", "自動解除", "Automatisch freigeben", "Libération automatique", "Desactivación automática");
            Ex("Settings_AutoReleaseSub", "既定では解除しません。キーボードをいつ戻すかはご自身で決めてください。オンにすると 30 分から 8 時間の間で自動的に解除されます。", "Standardmäßig aus: Sie entscheiden, wann die Tastatur wieder normal ist. Aktiviert gibt der Schutz zwischen 30 Minuten und 8 Stunden von selbst frei.", "Désactivé par défaut : c'est vous qui décidez quand le clavier redevient normal. Activé, la protection se relâche entre 30 minutes et 8 heures.", "Desactivado por defecto: tú decides cuándo vuelve la normalidad al teclado. Activado, la protección se libera entre 30 minutos y 8 horas.");
            Ex("Settings_AutoReleaseEnable", "自動解除をオンにする（時間が来たら保護をオフ）", "Automatische Freigabe einschalten (Schutz nach Zeit aus)", "Activer la libération automatique (couper la protection après un délai)", "Activar la desactivación automática (apagar la protección tras un tiempo)");
            Ex("Settings_AutoReleaseMin", "30 分", "30 Min.", "30 min", "30 min");
            Ex("Settings_AutoReleaseMax", "8 時間", "8 Std.", "8 h", "8 h");
            Ex("Settings_Never", "自動解除しない", "Nie", "Jamais", "Nunca");
            Ex("Dur_Minutes", "{0} 分", "{0} Min.", "{0} min", "{0} min");
            Ex("Dur_Hours", "{0} 時間", "{0} Std.", "{0} h", "{0} h");
            // Two placeholders again; every language keeps both so that Translate can fill in the
            // hours and minutes.
            Ex("Dur_HoursMinutes", "{0} 時間 {1} 分", "{0} Std. {1} Min.", "{0} h {1} min", "{0} h {1} min");

            Ex("Settings_Startup", "起動", "Start", "Démarrage", "Inicio");
            Ex("Settings_StartWithWindows", "Windows 起動時に自動起動", "Mit Windows starten", "Démarrer avec Windows", "Iniciar con Windows");
            Ex("Settings_StartupNote", "起動時はトレイに常駐するだけで、自動では保護しません。前回オンだった場合は 8 秒後に復帰します。その間にトレイから止められます。", "Beim Start bleibt es nur im Tray; nichts wird automatisch blockiert. War es zuletzt an, kommt es nach 8 Sekunden zurück – in dieser Zeit im Tray pausierbar.", "Au démarrage, il reste dans la zone de notification ; rien n'est bloqué automatiquement. S'il était actif, il revient après 8 secondes — vous pouvez le mettre en pause depuis la zone de notification.", "Al iniciar solo queda en la bandeja; no bloquea nada solo. Si estaba activo, vuelve a los 8 segundos: puedes pausarlo desde la bandeja.");

            Ex("Settings_Language", "言語", "Sprache", "Langue", "Idioma");
            Ex("Settings_LangAuto", "システムに合わせる", "Systemsprache", "Langue du système", "Idioma del sistema");
            // The language option labels keep their own script in all four tables, matching Build,
            // so they read the same whatever the current language is.
            Ex("Settings_LangZh", "中文", "中文", "中文", "中文");
            Ex("Settings_LangEn", "English", "English", "English", "English");
            Ex("Settings_LangNote", "切り替えると画面がすぐに再読み込みされます。", "Die Oberfläche wird sofort neu geladen.", "L'interface se recharge aussitôt.", "La interfaz se recarga al instante.");

            Ex("Settings_Safety", "緊急時と保護", "Notfall & Schutz", "Urgence et protection", "Emergencia y protección");
            Ex("Settings_Hotkey", "緊急ホットキー: Ctrl + Alt + Shift + F12 を 3 秒長押しで解除します。", "Notfall-Hotkey: Ctrl + Alt + Shift + F12 drei Sekunden halten.", "Raccourci d'urgence : maintenez Ctrl + Alt + Shift + F12 trois secondes.", "Atajo de emergencia: mantén Ctrl + Alt + Shift + F12 tres segundos.");
            Ex("Settings_TrayHint", "トレイアイコンを右クリックしても、最初の項目で解除できます。キーボードは不要です。", "Rechtsklick auf das Tray-Symbol tut es auch – ohne Tastatur.", "Un clic droit sur l'icône suffit aussi, sans clavier.", "Un clic derecho en el icono también sirve, sin teclado.");
            Ex("Settings_BuiltIn", "常に許可されるアプリ（削除不可）", "Immer erlaubt (nicht entfernbar)", "Toujours autorisées (non modifiables)", "Siempre permitidas (no se pueden quitar)");

            Ex("Pass_Title", "許可する組み合わせを追加", "Durchlass-Kombination hinzufügen", "Ajouter une combinaison", "Añadir una combinación");
            Ex("Pass_Sub", "この組み合わせはすべてのアプリで遮断されません。", "Diese Kombination geht in jeder App durch.", "Cette combinaison passe dans toutes les apps.", "Esta combinación pasa en todas las apps.");
            Ex("Pass_Capture", "ここをクリックして組み合わせを押してください", "Hier klicken, dann die Kombination drücken", "Cliquez ici puis appuyez sur la combinaison", "Haz clic aquí y pulsa la combinación");
            Ex("Pass_Manual", "または形式どおりに入力", "Oder eintippen", "Ou saisir la combinaison", "O escríbela");
            Ex("Pass_ManualHint", "例: Ctrl+Shift+K、Win+E、Ctrl+.", "z. B. Ctrl+Shift+K, Win+E, Ctrl+.", "ex. Ctrl+Shift+K, Win+E, Ctrl+.", "p. ej. Ctrl+Shift+K, Win+E, Ctrl+.");
            Ex("Pass_Ok", "追加", "Hinzufügen", "Ajouter", "Añadir");
            Ex("Pass_ErrEmpty", "まだ組み合わせが記録されていません。", "Noch keine Kombination erfasst.", "Aucune combinaison capturée.", "Aún no se ha capturado ninguna combinación.");
            Ex("Pass_ErrInvalid", "この組み合わせは使えません。Ctrl・Alt・Win のいずれかが必要です（例: Ctrl+K）。", "Diese Kombination geht nicht. Sie braucht Ctrl, Alt oder Win, z. B. Ctrl+K.", "Combinaison inutilisable. Il faut Ctrl, Alt ou Win, par exemple Ctrl+K.", "Esa combinación no sirve. Necesita Ctrl, Alt o Win, por ejemplo Ctrl+K.");
        }

        /// <summary>
        /// Third batch, covering maintenance, licence, notices, dialogs and update texts. The
        /// Badge_ entries are registered here even though Build registers them with the main-window
        /// keys. Registration order does not matter, because each table is keyed; the entries only
        /// need to exist before the first Get.
        /// </summary>
        static void BuildExtraC()
        {
            Ex("Settings_Maintenance", "メンテナンス", "Wartung", "Maintenance", "Mantenimiento");
            Ex("Settings_Restart", "アプリを再起動", "App neu starten", "Redémarrer l'app", "Reiniciar la app");
            Ex("Settings_RestartSub", "画面やキーボードフックがおかしいときは再起動で戻ります。再起動前に保護は解除されます。", "Wenn Fenster oder Tastatur-Hook spinnen, hilft ein Neustart. Der Schutz wird vorher freigegeben.", "Si la fenêtre ou le crochet clavier déraille, redémarrez. La protection est relâchée avant.", "Si la ventana o el gancho del teclado fallan, reinicia. La protección se libera antes.");
            Ex("Settings_Restartting", "再起動しています…", "Wird neu gestartet…", "Redémarrage…", "Reiniciando…");
            Ex("Settings_OpenLogs", "ログフォルダーを開く", "Protokollordner öffnen", "Ouvrir le dossier des journaux", "Abrir carpeta de registros");

            Ex("Settings_Activation", "ライセンス認証", "Aktivierung", "Activation", "Activación");
            Ex("Act_NoKeyTitle", "ライセンスキーをお持ちでない場合", "Noch kein Lizenzschlüssel?", "Pas encore de clé de licence ?", "¿Aún no tienes clave de licencia?");
            Ex("Act_NoKeyBody", "公式サイトでお支払い後、キーはご注文のメールアドレスに届きます（通常 1 分以内）。お支払いはブラウザで完了し、ここではメールのキーを貼り付けるだけです。", "Nach der Zahlung auf der Website kommt der Schlüssel per E-Mail an die Bestelladresse, meist innerhalb einer Minute. Bezahlt wird im Browser — hier fügen Sie nur den Schlüssel ein.", "Après le paiement sur le site, la clé arrive à l'adresse e-mail de la commande, généralement en moins d'une minute. Le paiement se fait dans le navigateur ; ici, collez simplement la clé reçue.", "Tras pagar en el sitio web, la clave llega al correo del pedido, normalmente en menos de un minuto. El pago se hace en el navegador; aquí solo pegas la clave del correo.");
            Ex("Act_Buy", "公式サイトで購入", "Auf der Website kaufen", "Acheter sur le site", "Comprar en el sitio web");
            Ex("Act_FindKey", "メールが届かない / キーを探す", "Keine E-Mail? Schlüssel holen", "Pas d'e-mail ? Retrouver la clé", "¿Sin correo? Recuperar clave");
            Ex("Act_SiteLabel", "公式サイト", "Website", "Site", "Sitio web");
            Ex("Badge_Trial", "体験版", "Testversion", "Version d'essai", "Versión de prueba");
            Ex("Badge_Paid", "プロ版", "Pro-Version", "Version Pro", "Versión Pro");
            Ex("Badge_TrialEnded", "体験終了", "Testversion abgelaufen", "Essai terminé", "Prueba finalizada");
            Ex("Badge_Unverified", "要オンライン確認", "Prüfung offen", "À vérifier", "Por verificar");
            Ex("Badge_Invalid", "ライセンス無効", "Lizenz ungültig", "Licence invalide", "Licencia no válida");
            Ex("Settings_MachineCode", "この PC のマシンコード", "Maschinencode", "Code machine", "Código de equipo");
            Ex("Settings_MachineNote", "公式サイトで購入し、メールのライセンスキーを下に貼り付けてください。マシンコードは自動で送信されます。", "Auf der Website kaufen, dann den Schlüssel aus der E-Mail unten einfügen. Der Maschinencode wird automatisch gesendet.", "Achetez sur le site, puis collez la clé reçue par e-mail ci-dessous. Le code machine est envoyé automatiquement.", "Compra en la web y pega abajo la clave del correo. El código de equipo se envía automáticamente.");
            Ex("Settings_Email", "注文メール（任意）", "Bestell-E-Mail (optional)", "E-mail de commande (facultatif)", "Correo del pedido (opcional)");
            Ex("Settings_EmailNote", "入力すると認証・解除時に二重チェックします。注文時と同じ必要があります。不明なら空欄で。", "Wenn gesetzt, muss sie zur Bestellung passen. Im Zweifel leer lassen.", "Si renseigné, il doit correspondre à la commande. En cas de doute, laissez vide.", "Si lo rellenas, debe coincidir con el pedido. Si dudas, déjalo vacío.");
            Ex("Settings_EmailLocked", "注文メール（固定）", "Bestell-E-Mail (gesperrt)", "E-mail de commande (verrouillé)", "Correo del pedido (bloqueado)");
            Ex("Settings_EmailNoteLocked", "認証中は変更できません。解除時に照合します。", "Während der Lizenz nicht änderbar; wird beim Freigeben erneut geprüft.", "Non modifiable pendant l'activation ; vérifié lors de la libération.", "No se puede cambiar mientras está activa; se comprueba al liberar.");
            Ex("Settings_EmailMissing", "この PC には注文メールの記録がありません。解除時はキーのみで照合します。", "Auf diesem PC ist keine Bestell-E-Mail gespeichert; beim Freigeben zählt nur der Schlüssel.", "Aucun e-mail de commande enregistré ici ; seule la clé sera vérifiée.", "No hay correo del pedido guardado; al liberar solo se comprobará la clave.");
            Ex("Settings_Release", "この PC を解除", "Diesen PC freigeben", "Libérer ce PC", "Liberar este equipo");
            Ex("Release_Title", "この PC を解除しますか？", "Diesen PC freigeben?", "Libérer ce PC ?", "¿Liberar este equipo?");
            Ex("Release_KeyLine", "ライセンス {0}", "Lizenz {0}", "Licence {0}", "Licencia {0}");
            Ex("Release_Warn", "解除するとこの PC はすぐ未認証に戻り、再度認証が必要です。枠は別の PC ですぐ使えます。", "Danach ist dieser PC sofort unlizenziert und braucht den Schlüssel erneut. Der Platz ist sofort für einen anderen PC frei.", "Ce PC repasse aussitôt en non activé et nécessite la clé à nouveau. La place est libérée immédiatement.", "Este equipo queda sin activar de inmediato y necesitará la clave otra vez. La plaza se libera al momento.");
            Ex("Release_Ack", "理解しました。この PC の枠を解放します", "Verstanden – Platz dieses PCs freigeben", "J'ai compris — libérer la place de ce PC", "Entendido: liberar la plaza de este equipo");
            Ex("Release_Ok", "解除する", "Freigeben", "Libérer", "Liberar");
            Ex("Settings_Connecting", "ライセンスサーバーに接続しています…", "Lizenzserver wird kontaktiert…", "Connexion au serveur de licence…", "Contactando con el servidor de licencias…");
            Ex("Settings_ReleaseConfirm", "この PC を解除しますか？未認証に戻り、枠を別の PC で使えます。", "Diesen PC freigeben? Er wird unlizenziert und der Platz ist für einen anderen PC frei.", "Libérer ce PC ? Il repasse en non activé et la place sert ailleurs.", "¿Liberar este equipo? Vuelve a sin activar y la plaza queda libre.");
            Ex("Settings_ActivateBtn", "認証", "Aktivieren", "Activer", "Activar");
            Ex("Settings_Calculating", "計算中…", "Wird berechnet…", "Calcul…", "Calculando…");
            Ex("Settings_CalcFailed", "取得できません", "Nicht verfügbar", "Indisponible", "No disponible");
            Ex("Settings_ActivatedOk", "認証しました。ご支援ありがとうございます。", "Aktiviert. Danke für Ihre Unterstützung.", "Activé. Merci de votre soutien.", "Activado. Gracias por tu apoyo.");

            Ex("Settings_StartupFail", "自動起動の設定を変更できませんでした。セキュリティソフトが止めている可能性があります。", "Autostart ließ sich nicht ändern. Möglicherweise blockiert ein Sicherheitstool.", "Impossible de modifier le démarrage auto. Un outil de sécurité bloque peut-être.", "No se pudo cambiar el inicio automático. Puede que un antivirus lo bloquee.");
            Ex("Settings_StartupByUser", "Windows の「スタートアップ アプリ」で無効にされています。タスク マネージャーの「スタートアップ」から有効に戻してください。アプリからは戻せません。", "Der Start ist in Windows deaktiviert. Bitte im Task-Manager unter „Autostart“ wieder aktivieren – die App kann das nicht.", "Le démarrage est désactivé dans Windows. Réactivez-le dans le Gestionnaire des tâches → Démarrage ; l'application ne peut pas le faire.", "El inicio está desactivado en Windows. Vuelve a activarlo en el Administrador de tareas → Inicio; la aplicación no puede hacerlo.");
            Ex("Settings_StartupByPolicy", "スタートアップがシステム ポリシーで禁止されています。会社で管理されている PC では、アプリから有効にできません。", "Der Autostart ist per Richtlinie gesperrt. Auf einem verwalteten PC kann die App ihn nicht aktivieren.", "Le démarrage automatique est bloqué par une stratégie système. Sur un PC géré, l'application ne peut pas l'activer.", "El inicio automático está bloqueado por una directiva del sistema. En un equipo administrado, la aplicación no puede activarlo.");
            Ex("Settings_SaveFail", "設定を保存できませんでした。再起動すると元に戻ります。空き容量とセキュリティソフトの設定を確認してください。", "Die Einstellungen konnten nicht gespeichert werden und gehen beim Neustart verloren. Prüfen Sie Speicherplatz und Sicherheitssoftware.", "Les réglages n'ont pas pu être enregistrés et seront perdus au redémarrage. Vérifiez l'espace disque et votre antivirus.", "No se pudo guardar la configuración y se perderá al reiniciar. Comprueba el espacio en disco y el antivirus.");
            Ex("Notice_HookFail", "キーボードフックを設定できず、保護は使えません。管理者として実行するか、セキュリティソフトの遮断を確認してください。", "Der Tastatur-Hook ließ sich nicht setzen, der Schutz ist nicht verfügbar. Als Administrator starten oder Sicherheitstool prüfen.", "Le crochet clavier n'a pas pu être installé, la protection est indisponible. Lancez en administrateur ou vérifiez votre antivirus.", "No se pudo instalar el gancho del teclado; la protección no está disponible. Ejecuta como administrador o revisa el antivirus.");
            Ex("Notice_HookNotReady", "キーボードフックの準備ができていないため、保護を有効にできません。", "Der Tastatur-Hook ist nicht bereit, der Schutz kann nicht starten.", "Le crochet clavier n'est pas prêt, la protection ne peut pas démarrer.", "El gancho del teclado no está listo; la protección no puede iniciarse.");
            Ex("Notice_AutoRelease", "設定した時間（{0}）が経過したため、保護を解除しました。", "Die Zeit ({0}) ist um, der Schutz ist aus.", "Le délai ({0}) est écoulé, la protection est coupée.", "El tiempo ({0}) ha terminado; la protección se ha desactivado.");
            Ex("Notice_Escape", "緊急ホットキーで保護を解除しました。", "Schutz per Notfall-Hotkey freigegeben.", "Protection libérée par le raccourci d'urgence.", "Protección liberada con el atajo de emergencia.");
            Ex("Notice_NoInput", "しばらくマウス操作がありません。キーボードを戻すには、トレイアイコンを右クリックして「保護を解除する」を選んでください。", "Länger keine Mausbewegung. Für die Tastatur: Rechtsklick auf das Tray-Symbol und „Schutz ausschalten“.", "Pas de souris depuis un moment. Pour le clavier : clic droit sur l'icône et « Désactiver la protection ».", "Sin ratón desde hace un rato. Para recuperar el teclado: clic derecho en el icono y «Desactivar la protección».");
            Ex("Notice_HookLost", "システムがキーボードフックを解放し、再設定できなかったため保護を解除しました。", "Windows hat den Hook freigegeben und er ließ sich nicht neu setzen. Der Schutz ist aus.", "Windows a libéré le crochet et il n'a pas pu être réinstallé. Protection coupée.", "Windows liberó el gancho y no se pudo reinstalar. La protección está desactivada.");
            Ex("Notice_HookReinstalled", "キーボードフックを再設定しました。", "Der Tastatur-Hook wurde neu gesetzt.", "Le crochet clavier a été réinstallé.", "El gancho del teclado se ha reinstalado.");
            Ex("Notice_ResumePending", "前回終了時に保護が有効でした。{0} 秒後に自動で復帰します。止めるにはトレイアイコンを右クリックしてください。", "Beim letzten Beenden war der Schutz an. Er kommt in {0} Sekunden zurück – Rechtsklick auf das Tray-Symbol zum Pausieren.", "La protection était active à la dernière fermeture. Elle revient dans {0} secondes — clic droit sur l'icône pour suspendre.", "La protección estaba activa al cerrar. Vuelve en {0} segundos: clic derecho en el icono para pausarla.");
            Ex("Notice_TrialDisabled", "試用期間が終了したため、保護を有効にできません。認証すると使い続けられます。", "Die Testphase ist vorbei, der Schutz kann nicht starten. Aktivieren Sie, um weiterzumachen.", "L'essai est terminé, la protection ne peut pas démarrer. Activez pour continuer.", "La prueba ha terminado; la protección no puede iniciarse. Activa para seguir.");
            Ex("Notice_TrialEnded", "ライセンスが無効になり、保護を停止しました。", "Lizenz ungültig, Schutz gestoppt.", "Licence invalide, protection arrêtée.", "Licencia no válida; protección detenida.");

            Ex("Dlg_TrialExpired", "試用期間が終了したため、保護機能を停止しました。\n設定の確認や変更は引き続き可能です。認証すると再び使えます。", "Die Testphase ist vorbei, der Schutz ist deaktiviert.\nSie können die App weiter öffnen und einstellen oder aktivieren.", "L'essai est terminé, la protection est désactivée.\nVous pouvez toujours ouvrir l'app et régler, ou activer.", "La prueba ha terminado y la protección está desactivada.\nPuedes seguir abriendo y ajustando la app, o activarla.");
            Ex("Dlg_EmptyList", "許可リストが空です。有効にすると、すべてのアプリで単キーの入力だけができ、Ctrl+C や Ctrl+V などの編集ショートカットは使えますが、その他の組み合わせはすべて遮断されます。\n\nこのまま有効にしますか？", "Ihre Liste ist leer. Mit Schutz können alle Apps nur noch einzelne Tasten tippen; Ctrl+C und Ctrl+V gehen, andere Kombinationen werden blockiert.\n\nTrotzdem einschalten?", "Votre liste est vide. Avec la protection, toutes les apps ne peuvent taper que des touches seules ; Ctrl+C et Ctrl+V passent, les autres combinaisons sont bloquées.\n\nActiver quand même ?", "Tu lista está vacía. Con la protección, todas las apps solo podrán escribir teclas sueltas; Ctrl+C y Ctrl+V pasan, las demás combinaciones se bloquean.\n\n¿Activar igual?");
            Ex("Dlg_Error", "エラーが発生したため、保護を解除しキーボードを通常に戻しました。\n\n{0}", "Etwas ist schiefgelaufen. Der Schutz wurde ausgeschaltet, die Tastatur ist normal.\n\n{0}", "Une erreur est survenue. La protection a été coupée, le clavier est normal.\n\n{0}", "Algo falló. La protección se desactivó y el teclado volvió a la normalidad.\n\n{0}");
            Ex("Dlg_RestartConfirm", "アプリを再起動しますか？現在の保護は解除され、再起動後に再度有効にする必要があります。", "App neu starten? Der Schutz wird freigegeben und muss danach erneut eingeschaltet werden.", "Redémarrer l'app ? La protection est relâchée et devra être réactivée.", "¿Reiniciar la app? La protección se libera y habrá que activarla de nuevo.");

            Ex("Lic_Activated", "認証済み。ご支援ありがとうございます", "Aktiviert – danke für Ihre Unterstützung", "Activé — merci de votre soutien", "Activado: gracias por tu apoyo");
            Ex("Lic_TrialLeft", "試用期間 残り {0} 日", "Testphase: {0} Tage übrig", "Essai : {0} jours restants", "Prueba: quedan {0} días");
            Ex("Lic_Expired", "試用期間が終了し、保護は停止しました", "Testphase vorbei – Schutz deaktiviert", "Essai terminé — protection désactivée", "Prueba finalizada: protección desactivada");
            Ex("Lic_Empty", "認証コードが空です", "Der Aktivierungscode ist leer", "Le code d'activation est vide", "El código de activación está vacío");
            // The XXXX pattern is literal text, not a placeholder; Translate interprets only
            // braces.
            Ex("Lic_BadFormat", "ライセンスキーの形式が正しくありません（XXXX-XXXX-XXXX-XXXX-XXXX）。", "Der Schlüssel sieht nicht richtig aus (XXXX-XXXX-XXXX-XXXX-XXXX).", "Clé incorrecte (XXXX-XXXX-XXXX-XXXX-XXXX).", "La clave no es válida (XXXX-XXXX-XXXX-XXXX-XXXX).");
            Ex("Lic_OfflineRetired", "オフライン認証コードは終了しました。購入メールの 20 桁キーを入力してください（認証には通信が必要です）。", "Offline-Codes gibt es nicht mehr. Bitte den 20-stelligen Schlüssel aus der E-Mail eingeben (Aktivierung braucht Netz).", "Les codes hors ligne ne sont plus acceptés. Saisissez la clé de 20 caractères de l'e-mail (activation en ligne).", "Los códigos sin conexión ya no valen. Usa la clave de 20 caracteres del correo (la activación necesita red).");
            Ex("Lic_Ok", "認証しました", "Aktiviert", "Activé", "Activado");
            Ex("Lic_ActiveUntil", "認証済み · {0} まで有効（残り {1} 日）", "Aktiviert · gültig bis {0} (noch {1} Tage)", "Activé · valable jusqu'au {0} ({1} jours restants)", "Activado · válido hasta {0} ({1} días restantes)");
            Ex("Lic_ExpiredOn", "ライセンスが無効になりました（{0} に期限切れ、または解除済み）。更新または再認証してください。", "Diese Lizenz gilt nicht mehr (abgelaufen am {0} oder freigegeben). Bitte verlängern oder neu aktivieren.", "Cette licence n'est plus valide (expirée le {0} ou libérée). Renouvelez ou réactivez.", "Esta licencia ya no vale (caducó el {0} o se liberó). Renueva o activa de nuevo.");
            Ex("Lic_Invalid", "ライセンスは無効です（返金・解除・期限切れ）。更新または再認証すると復旧します。", "Diese Lizenz gilt nicht mehr – erstattet, freigegeben oder abgelaufen. Verlängern oder neu aktivieren stellt sie wieder her.", "Cette licence n'est plus valide : remboursée, libérée ou expirée. Renouvelez ou réactivez pour la rétablir.", "Esta licencia ya no vale: reembolsada, liberada o caducada. Renueva o activa de nuevo para recuperarla.");
            Ex("Lic_Unverified", "{0} 日以上ライセンスサーバーに接続できなかったため、保護を停止しています。オンラインで「今すぐ確認」を押すと復旧します。設定はそのままです。", "Seit {0} Tagen war der Lizenzserver nicht erreichbar, deshalb ist der Schutz pausiert. Online „Jetzt prüfen“ wählen – Ihre Einstellungen bleiben unverändert.", "Serveur de licence injoignable depuis {0} jours : la protection est en pause. En ligne, choisissez « Vérifier maintenant » – vos réglages restent intacts.", "Sin contacto con el servidor de licencias desde hace {0} días: la protección está en pausa. Con conexión, elige «Verificar ahora»; tus ajustes siguen igual.");
            Ex("Lic_GraceLeft", "ライセンスの期限が切れています。オフラインで使えるのは残り {0} 日です。早めにオンラインで確認してください。", "Lizenz abgelaufen – noch {0} Tage Offline-Nutzung. Bitte bald online prüfen.", "Licence expirée – encore {0} jours hors ligne. Vérifiez en ligne dès que possible.", "Licencia caducada: quedan {0} días de uso sin conexión. Verifica en línea cuanto antes.");
            Ex("Lic_VerifiedAgain", "オンライン確認が完了し、ライセンスが復旧しました。", "Online geprüft. Ihre Lizenz ist wieder aktiv.", "Vérification en ligne réussie. Votre licence est de nouveau active.", "Verificado en línea. Tu licencia vuelve a estar activa.");
            Ex("Main_VerifyNow", "今すぐ確認", "Jetzt prüfen", "Vérifier maintenant", "Verificar ahora");
            Ex("Dlg_LicenseLimited", "この PC のライセンスを現在確認できず、保護を停止しています。\n設定やルールはそのままです。オンラインで「今すぐ確認」を押すと再開できます。", "Die Lizenz auf diesem PC ist derzeit nicht prüfbar, deshalb ist der Schutz pausiert.\nRegeln und Einstellungen bleiben unverändert. Online „Jetzt prüfen“ wählen, um fortzufahren.", "La licence de ce PC ne peut pas être vérifiée pour l'instant : la protection est en pause.\nVos règles et réglages sont intacts. En ligne, choisissez « Vérifier maintenant ».", "La licencia de este equipo no se puede verificar ahora mismo: la protección está en pausa.\nTus reglas y ajustes siguen igual. Con conexión, elige «Verificar ahora».");
            Ex("Notice_LicenseLimited", "ライセンスを確認できないため、保護を開始しませんでした。オンラインでもう一度お試しください。", "Die Lizenz war nicht prüfbar, daher startete der Schutz nicht. Bitte online erneut versuchen.", "Licence non vérifiable : la protection n'a pas démarré. Réessayez en ligne.", "No se pudo verificar la licencia, así que la protección no se inició. Inténtalo con conexión.");

            Ex("Lic_NetFail", "ライセンスサーバーに接続できません。通信状況を確認して再試行してください。", "Lizenzserver nicht erreichbar. Verbindung prüfen und erneut versuchen.", "Serveur de licence injoignable. Vérifiez la connexion et réessayez.", "No se puede conectar al servidor de licencias. Revisa la conexión e inténtalo de nuevo.");
            Ex("Lic_ActivateFail", "認証に失敗しました。購入メールのキーか確認してください。", "Aktivierung fehlgeschlagen. Bitte Schlüssel aus der E-Mail prüfen.", "Échec de l'activation. Vérifiez la clé de l'e-mail.", "Error de activación. Revisa la clave del correo.");
            Ex("Lic_NoOnlineKey", "この PC は認証されていないため、解除するものはありません。", "Dieser PC ist nicht aktiviert, es gibt nichts freizugeben.", "Ce PC n'est pas activé, rien à libérer.", "Este equipo no está activado; no hay nada que liberar.");
            Ex("Lic_Released", "この PC を解除しました。別の PC で認証できます。", "Dieser PC ist freigegeben. Jetzt kann ein anderer aktiviert werden.", "Ce PC est libéré. Vous pouvez activer un autre PC.", "Este equipo está liberado. Ya puedes activar otro.");
            Ex("Lic_ReleaseFail", "解除に失敗しました。後で再試行するか、サポートに連絡してください。", "Freigabe fehlgeschlagen. Später erneut versuchen oder Support kontaktieren.", "Échec de la libération. Réessayez plus tard ou contactez le support.", "Error al liberar. Inténtalo más tarde o contacta con soporte.");
            Ex("Lic_KeyNotFound", "そのライセンスキーは存在しません。全体をコピーしたか確認してください。", "Kein solcher Schlüssel. Bitte prüfen, ob alles kopiert wurde.", "Clé introuvable. Vérifiez que tout a été copié.", "Esa clave no existe. Comprueba que la copiaste entera.");
            Ex("Lic_KeyExpired", "このライセンスキーは期限切れです。", "Dieser Schlüssel ist abgelaufen.", "Cette clé a expiré.", "Esta clave ha caducado.");
            Ex("Lic_KeyRefunded", "このキーは返金済みのため使えません。", "Dieser Schlüssel wurde erstattet und ist nicht mehr nutzbar.", "Cette clé a été remboursée et ne sert plus.", "Esta clave se reembolsó y ya no sirve.");
            Ex("Lic_KeyRevoked", "このキーは無効化されました。サポートに連絡してください。", "Dieser Schlüssel wurde gesperrt. Bitte Support kontaktieren.", "Cette clé a été révoquée. Contactez le support.", "Esta clave se ha revocado. Contacta con soporte.");
            Ex("Lic_Limit", "このキーの端末枠が埋まっています。使わない PC で「この PC を解除」するか、サポートに連絡してください。", "Alle Geräteplätze dieses Schlüssels sind belegt. Auf einem alten PC freigeben oder Support kontaktieren.", "Toutes les places de cette clé sont prises. Libérez un ancien PC ou contactez le support.", "Todas las plazas de esta clave están ocupadas. Libera un equipo antiguo o contacta con soporte.");
            Ex("Lic_NotIncluded", "このキーには現在の製品の権限が含まれていません。", "Dieser Schlüssel gilt nicht für dieses Produkt.", "Cette clé ne couvre pas ce produit.", "Esta clave no incluye este producto.");
            Ex("Lic_EmailMismatch", "メールが購入時と一致しません。購入時のメールを入力してください。", "Die E-Mail passt nicht zur Bestellung. Bitte die E-Mail vom Kauf eintragen.", "L'e-mail ne correspond pas à la commande. Utilisez celle de l'achat.", "El correo no coincide con el pedido. Usa el de la compra.");
            Ex("Lic_Busy", "操作が多すぎます。少し待ってから再試行してください。", "Zu viele Anfragen. Bitte kurz warten.", "Trop de requêtes. Patientez un instant.", "Demasiadas solicitudes. Espera un momento.");

            Ex("About_Title", "このアプリについて", "Über & Updates", "À propos et mises à jour", "Acerca de y actualizaciones");
            Ex("About_Version", "バージョン {0}", "Version {0}", "Version {0}", "Versión {0}");
            Ex("About_Website", "Web サイトを開く", "Website öffnen", "Ouvrir le site", "Abrir el sitio web");
            Ex("About_Download", "インストーラーをダウンロード", "Installer herunterladen", "Télécharger l'installateur", "Descargar instalador");
            Ex("About_CheckUpdate", "更新を確認", "Nach Updates suchen", "Rechercher des mises à jour", "Buscar actualizaciones");
            Ex("About_Checking", "確認しています…", "Wird geprüft…", "Vérification…", "Comprobando…");
            Ex("About_UpToDate", "最新バージョンです（{0}）", "Sie sind auf dem neuesten Stand ({0})", "Vous êtes à jour ({0})", "Tienes la última versión ({0})");
            Ex("About_HasUpdate", "新しいバージョン {0} があります。Web サイトからダウンロードできます。", "Version {0} ist verfügbar – im Web herunterladen.", "La version {0} est disponible — à télécharger sur le site.", "La versión {0} está disponible; descárgala en el sitio.");
            Ex("About_GetUpdate", "{0} をダウンロード", "{0} herunterladen", "Télécharger {0}", "Descargar {0}");
            Ex("About_CheckFail", "更新サーバーに接続できません。通信を確認するか、Web サイトから直接ダウンロードしてください。", "Update-Server nicht erreichbar. Netzwerk prüfen oder direkt auf der Website herunterladen.", "Serveur de mise à jour injoignable. Vérifiez le réseau ou téléchargez sur le site.", "No se puede conectar al servidor. Revisa la red o descarga desde el sitio.");
            Ex("About_CheckBadReply", "更新サーバーの応答を読み取れませんでした。しばらくしてからお試しください。", "Die Antwort des Update-Servers war unlesbar. Bitte später erneut versuchen.", "Réponse du serveur illisible. Réessayez plus tard.", "La respuesta del servidor no se pudo leer. Inténtalo más tarde.");
            Ex("Upd_Title", "新しいバージョンがあります", "Neue Version verfügbar", "Nouvelle version disponible", "Nueva versión disponible");
            // Last entry for the extra languages. The Traditional Chinese table is built next, and
            // only from Zh, so nothing written by Ex ever reaches it.
            Ex("Upd_Body", "現在 {0}、最新は {1} です。\n\n公式サイトを開いてインストーラーをダウンロードしますか？上書きインストールで、認証と設定はそのまま残ります。", "Sie haben {0}, aktuell ist {1}.\n\nJetzt die Website öffnen und den Installer laden? Ein Update darüber behält Lizenz und Einstellungen.", "Vous êtes en {0}, la dernière version est {1}.\n\nOuvrir le site pour télécharger l'installateur ? Une installation par-dessus conserve la licence et les réglages.", "Tienes {0}; la última es {1}.\n\n¿Abrir el sitio para descargar el instalador? Instalar encima conserva la licencia y los ajustes.");
        }

        // ---------- 繁體中文 ----------
        // 做法：先換台灣用語，再逐字轉換。
        // 每條簡體詞條都會整體轉一遍，不必逐條覆寫。

        // 逐字配對表：每兩個字一組，前簡後繁。
        const string Pairs =
            "于於后後与與个個为為买買产產仅僅会會传傳余餘儿兒关關内內写寫准準凭憑击擊划劃则則删刪别別务務动動单單发發叠疊号號吗嗎启啟员員周週响響图圖"
            + "场場备備复復夹夾尝嘗尽盡属屬带帶并並库庫应應开開异異弹彈当當录錄径徑态態护護拦攔择擇挂掛换換数數无無时時暂暫机機权權条條来來标標栏欄样樣检檢"
            + "没沒测測浏瀏点點热熱状狀现現电電盘盤码碼确確碍礙离離类類级級线線组組终終经經绑綁结結给給络絡统統继繼绪緒续續维維缀綴编編网網联聯脑腦荐薦装裝"
            + "规規览覽计計认認记記许許设設证證试試话話该該语語误誤请請谢謝败敗购購贴貼费費软軟载載较較辑輯输輸达達过過运運还還这這进進远遠连連适適选選"
            + "邮郵释釋里裡钟鐘钩鉤错錯键鍵长長闭閉间間随隨项項频頻额額验驗台臺对對盖蓋识識锁鎖须須马馬从從们們几幾卫衛变變宽寬触觸让讓"
            + "顺順捞撈车車页頁么麼决決";

        /// <summary>
        /// Character table for the second stage of ToTraditional, built once from Pairs, where each
        /// simplified character is followed directly by its traditional form. As a field
        /// initializer it is ready before the static constructor body calls BuildTw.
        /// </summary>
        static readonly Dictionary<char, char> CharMap = BuildCharMap();

        /// <summary>
        /// Reads Pairs two characters at a time. If a simplified character appears twice, the later
        /// pair wins, because the indexer overwrites the earlier one.
        /// </summary>
        static Dictionary<char, char> BuildCharMap()
        {
            // The capacity equals the number of pairs, so the dictionary never has to grow while
            // it is filled.
            var map = new Dictionary<char, char>(Pairs.Length / 2);
            // The bound i + 1 < Length guarantees that Pairs[i + 1] exists. With a length of 5,
            // for example, i takes the values 0 and 2, and the fifth character is ignored.
            for (int i = 0; i + 1 < Pairs.Length; i += 2)
            {
                map[Pairs[i]] = Pairs[i + 1];
            }
            return map;
        }

        /// <summary>
        /// Derives the whole Traditional Chinese table from Simplified Chinese instead of storing
        /// it, so every Add entry gets a Traditional version automatically. Zh is only enumerated
        /// here while Tw is written, so the loop never modifies the collection it is reading.
        /// </summary>
        static void BuildTw()
        {
            foreach (var kv in Zh)
            {
                // Examples: Tray_Exit 退出 matches a Terms phrase and becomes 結束. Tray_Restart
                // 重新启动程序 first has 程序 replaced by 程式, then 启 and 动 are mapped character by
                // character, giving 重新啟動程式.
                Tw[kv.Key] = ToTraditional(kv.Value);
            }
        }

        // 台灣用語要認的就這幾個詞。
        // 「文件夾」那一行要放在「文件」之前——配對表是依序代換的，詞在前面換掉才吃得到。
        static readonly string[] Terms = new[]
        {
            "恢复默认名单", "還原預設清單",
            "恢复默认", "還原預設值",
            "任务管理器", "工作管理員",
            "应用程序", "應用程式",
            "运行计划", "排程",
            "托盘图标", "系統匣圖示",
            "开机启动", "開機啟動",
            "开机自启", "開機自動啟動",
            "命中屏蔽", "符合封鎖規則",
            "未被屏蔽", "未被封鎖",
            "快捷键", "快速鍵",
            "文件夹", "資料夾",
            "安装包", "安裝程式",
            "服务器", "伺服器",
            "通配符", "萬用字元",
            "管理员", "系統管理員",
            "程序名", "程式名稱",
            "激活码", "授權碼",
            "任务栏", "工作列",
            "粘进来", "貼進來",
            "高级版", "進階版",
            "备注", "備註",
            "联系", "聯絡",
            "前台", "前景",
            "当前", "目前",
            "添加", "新增",
            "列表", "清單",
            "名单", "名單",
            "重复", "重複",
            "匹配", "比對",
            "校验", "驗證",
            "检测", "偵測",
            "屏蔽", "封鎖",
            "修改", "變更",
            "搜索", "搜尋",
            "内置", "內建",
            "身份", "身分",
            "应急", "緊急",
            "磁盘", "磁碟",
            "没能", "無法",
            "粘到", "貼到",
            "托盘", "系統匣",
            "鼠标", "滑鼠",
            "屏幕", "螢幕",
            "界面", "介面",
            "支持", "支援",
            "激活", "啟用",
            "保存", "儲存",
            "在线", "線上",
            "离线", "離線",
            "链接", "連結",
            "账号", "帳號",
            "邮箱", "電子郵件",
            "路径", "路徑",
            "目录", "目錄",
            "日志", "日誌",
            "复制", "複製",
            "粘贴", "貼上",
            "恢复", "恢復",
            "全局", "全域",
            "下载", "下載",
            "退出", "結束",
            "联网", "連線",
            "计划", "排程",
            "默认", "預設",
            "设置", "設定",
            "程序", "程式",
            "文件", "檔案",
            "网络", "網路",
            "软件", "軟體",
            "信息", "資訊",
            "视频", "影片",
            "打印", "列印",
            "窗口", "視窗",
        };

        /// <summary>
        /// Converts Simplified Chinese in two stages: phrase substitution through Terms, read as
        /// pairs of simplified and traditional phrases, then character mapping through CharMap.
        /// Each Replace sees the output of the ones before it, so a longer phrase must come before
        /// any shorter phrase it contains. The character stage also runs over text Terms has
        /// already produced, so a phrase's output stays as written only where none of its
        /// characters is a key in the pair table.
        /// </summary>
        static string ToTraditional(string text)
        {
            // Null and empty strings are returned unchanged, so the method works for any input
            // rather than only for the Zh values.
            if (string.IsNullOrEmpty(text)) return text;
            string s = text;

            // 先換詞，再換單字——單字換掉之後詞就對不上了
            for (int i = 0; i + 1 < Terms.Length; i += 2)
            {
                // string.Replace with string arguments compares ordinally and replaces every
                // occurrence. Example: 打开日志文件夹 becomes 打开日誌資料夾 at this stage, because 文件夹 is
                // listed before 文件; had 文件 come first, the result would be 檔案夹.
                s = s.Replace(Terms[i], Terms[i + 1]);
            }

            // Second stage: a single pass that builds a new string, so replacing a character never
            // shifts later positions. Continuing the example, 打开日誌資料夾 becomes 打開日誌資料夾, since only
            // 开 has a pair.
            var sb = new System.Text.StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char repl;
                // Lookup is done per UTF-16 char. Characters without an entry, including ASCII,
                // braces and the full-width space, are copied unchanged, and so are surrogate
                // halves outside the Basic Multilingual Plane.
                sb.Append(CharMap.TryGetValue(s[i], out repl) ? repl : s[i]);
            }
            return sb.ToString();
        }
    }
}
