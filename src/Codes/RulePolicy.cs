/*
 * Decides whether a window is allowed under the current configuration, returning a verdict with a
 * localized reason and the deciding rule. AccessGuard builds allow and deny RuleMatcher instances
 * from the configuration; in blacklist mode it consults only the deny list, otherwise only the
 * allow list.
 */
using KeyGuard.Core;
using KeyGuard.Localization;

namespace Codes
{
    public sealed class MatchResult
    {
        public Toggle Verdict { get { return verdict; } set { verdict = value; } }
        public string Message { get { return message; } set { message = value; } }
        public Rule MatchedRule { get { return matchedRule; } set { matchedRule = value; } }
        /// <summary>
        /// Toggle.Off means the window is allowed.
        /// </summary>
        public bool IsAllowed { get { return Verdict == Toggle.Off; } }
        private Toggle verdict;
        private string message;
        private Rule matchedRule;
    }
    public sealed class AccessGuard
    {
        public AccessGuard(AppConfig config)
        {
            Reload(config);
        }
        public void Reload(AppConfig config)
        {
            // A null configuration keeps the current matchers and mode.
            if (config == null) return;
            allowMatcher = new RuleMatcher(config.Allow);
            denyMatcher = new RuleMatcher(config.Deny);
            blacklistMode = config.BlacklistMode;
        }
        public bool BlacklistMode { get { return blacklistMode; } }
        public MatchResult Evaluate(WindowInfo window)
        {
            // Each volatile field is read once into a local so a Reload running meanwhile cannot
            // swap a matcher halfway through this call.
            RuleMatcher am = allowMatcher;
            RuleMatcher dm = denyMatcher;
            bool bl = blacklistMode;
            // A window without a process name is allowed.
            if (string.IsNullOrEmpty(window.ProcessName))
            {
                var d = new MatchResult(); d.Verdict = Toggle.Off; d.Message = Lang.Get(Strings.cU()); return d;
            }
            Rule hit;
            if (bl)
            {
                // Blacklist mode: a deny hit blocks (On); everything else is allowed.
                if (dm.TryMatch(window, out hit))
                {
                    var r = new MatchResult();
                    r.Verdict = Toggle.On; r.Message = Lang.Translate(Strings.cv(), new object[] { hit.Pattern }); r.MatchedRule = hit; return r;
                }
                var d2 = new MatchResult(); d2.Verdict = Toggle.Off; d2.Message = Lang.Get(Strings.cW()); return d2;
            }
            else
            {
                // Whitelist mode: an allow hit permits (Off); everything else is blocked.
                if (am.TryMatch(window, out hit))
                {
                    var r = new MatchResult();
                    r.Verdict = Toggle.Off; r.Message = Lang.Translate(Strings.cu(), new object[] { hit.Pattern }); r.MatchedRule = hit; return r;
                }
                var d2 = new MatchResult(); d2.Verdict = Toggle.On; d2.Message = Lang.Get(Strings.cV()); return d2;
            }
        }
        /// <summary>
        /// Empty matchers let Evaluate run before any Reload with a real configuration.
        /// </summary>
        private volatile RuleMatcher allowMatcher = new RuleMatcher(null);
        private volatile RuleMatcher denyMatcher = new RuleMatcher(null);
        private volatile bool blacklistMode;
    }
}
