/*
 * Matches a window against rules of three kinds: exact executable name, path prefix and wildcard.
 * The constructor normalizes each pattern once and files it under its kind, and TryMatch checks
 * exact names first, then path prefixes against the executable path, then wildcards against the
 * process name, returning the first rule that hits.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using KeyGuard.Core;

namespace Codes
{
    public sealed class RuleMatcher
    {
        /// <summary>
        /// Case-insensitive set used to reject a name quickly before the ordered scan of
        /// exactRules.
        /// </summary>
        private readonly HashSet<string> exactMap = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> pathList = new List<string>();
        private readonly List<KeyValuePair<Regex, Rule>> wildcardList = new List<KeyValuePair<Regex, Rule>>();
        // 保存精确匹配和路径前缀类型的原始 key-value，用于在匹配时返回原始规则给调用者
        private readonly List<KeyValuePair<string, Rule>> exactRules = new List<KeyValuePair<string, Rule>>();
        private readonly List<KeyValuePair<string, Rule>> pathRules = new List<KeyValuePair<string, Rule>>();
        public RuleMatcher(IEnumerable<Rule> rules)
        {
            if (rules == null) return;
            foreach (Rule rule in rules)
            {
                // Null rules and blank patterns are skipped, as are wildcards that fail to compile
                // and patterns that normalize to empty.
                if (rule == null || string.IsNullOrWhiteSpace(rule.Pattern)) continue;
                var raw = rule.Pattern.Trim();
                switch (rule.Kind)
                {
                    case MatchKind.Wildcard:
                        Regex wr = WildcardToRegex(raw);
                        if (wr != null) wildcardList.Add(new KeyValuePair<Regex, Rule>(wr, rule));
                        break;
                    case MatchKind.PathPrefix:
                        string pp = NormalizePrefix(raw);
                        if (pp.Length > 0) { pathList.Add(pp); pathRules.Add(new KeyValuePair<string, Rule>(pp, rule)); }
                        break;
                    // Any kind other than Wildcard or PathPrefix is treated as an exact executable
                    // name.
                    default:
                        string e = NormalizeExecutable(raw);
                        if (e.Length > 0) { exactMap.Add(e); exactRules.Add(new KeyValuePair<string, Rule>(e, rule)); }
                        break;
                }
            }
        }
        /// <summary>
        /// Counts stored rules, so two exact rules with the same name count twice though exactMap
        /// holds one entry.
        /// </summary>
        public int Count { get { return exactRules.Count + pathRules.Count + wildcardList.Count; } }
        public bool TryMatch(WindowInfo window, out Rule matchedRule)
        {
            matchedRule = null;
            string name = window.ProcessName;
            if (string.IsNullOrEmpty(name)) return false;
            // 精确匹配
            if (exactMap.Count > 0 && exactMap.Contains(name))
            {
                // Within each kind the earliest rule in input order wins.
                for (int i = 0; i < exactRules.Count; i++)
                    if (string.Equals(exactRules[i].Key, name, StringComparison.OrdinalIgnoreCase)) { matchedRule = exactRules[i].Value; return true; }
            }
            string path = window.ExePath;
            // 路径前缀匹配
            if (!string.IsNullOrEmpty(path) && pathList.Count > 0)
            {
                // The prefix is compared ignoring case against the full ExePath; wildcard rules
                // are tried only when no exact or prefix rule hit.
                for (int i = 0; i < pathRules.Count; i++)
                    if (path.StartsWith(pathRules[i].Key, StringComparison.OrdinalIgnoreCase)) { matchedRule = pathRules[i].Value; return true; }
            }
            // 通配符匹配
            for (int i = 0; i < wildcardList.Count; i++)
                if (wildcardList[i].Key.IsMatch(name)) { matchedRule = wildcardList[i].Value; return true; }
            return false;
        }
        /// <summary>
        /// Keeps the part after the last slash or backslash unless the text ends in one, and
        /// appends Strings.aR() when no dot is present; e.g. "C:\Tools\app" becomes "app" plus that
        /// suffix.
        /// </summary>
        public static string NormalizeExecutable(string value)
        {
            string t = (value ?? string.Empty).Trim();
            if (t.Length == 0) return string.Empty;
            int i = t.LastIndexOfAny(new[] { '\\', '/' });
            if (i >= 0 && i < t.Length - 1) t = t.Substring(i + 1);
            if (t.IndexOf('.') < 0) t += Strings.aR();
            return t;
        }
        private static string NormalizePrefix(string value)
        {
            // Quotes are stripped and forward slashes become backslashes so prefixes compare alike
            // whichever separator was typed; the Strings.cf() ending is added only when missing.
            string t = (value ?? string.Empty).Trim().Trim('"');
            if (t.Length == 0) return string.Empty;
            t = t.Replace('/', '\\');
            if (!t.EndsWith(Strings.cf(), StringComparison.Ordinal)) t += Strings.cf();
            return t;
        }
        /// <summary>
        /// '*' becomes Strings.ct(), '?' matches one character, everything else is escaped, and ^
        /// and $ anchor the whole name; any exception, including from a null pattern, yields null.
        /// </summary>
        public static Regex WildcardToRegex(string pattern)
        {
            try
            {
                StringBuilder b = new StringBuilder("^");
                string p = pattern.Trim();
                for (int i = 0; i < p.Length; i++)
                {
                    char ch = p[i];
                    if (ch == '*') b.Append(Strings.ct());
                    else if (ch == '?') b.Append('.');
                    else b.Append(Regex.Escape(ch.ToString()));
                }
                b.Append('$');
                return new Regex(b.ToString(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            }
            catch { return null; }
        }
    }
}
