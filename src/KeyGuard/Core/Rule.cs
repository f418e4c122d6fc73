/*
 * Describes one match rule: its kind, the pattern RuleMatcher interprets according to that kind,
 * an optional note, and localized text for display. Each rule gets a GUID id formatted as 32 hex
 * digits without hyphens.
 */
using System;
using Codes;
using KeyGuard.Localization;

namespace KeyGuard.Core
{
    public sealed class Rule
    {
        public string Id { get; set; }
        public MatchKind Kind { get; set; }
        public string Pattern { get; set; }
        public string Note { get; set; }
        public bool IncludeChildren { get; set; }
        public Rule() { Id = Guid.NewGuid().ToString("N"); }
        public static Rule Create(MatchKind kind, string pattern, string note)
        {
            // Trims the pattern and turns null into an empty string; the object initializer
            // assigns a fresh Id after the one from the constructor.
            return new Rule { Id = Guid.NewGuid().ToString("N"), Kind = kind, Pattern = (pattern ?? string.Empty).Trim(), Note = note };
        }
        public string KindText
        {
            get
            {
                // Any kind other than Wildcard or PathPrefix gets the exact-name label, as
                // RuleMatcher treats such rules.
                switch (Kind)
                {
                    case MatchKind.Wildcard: return Lang.Get(Strings.cQ());
                    case MatchKind.PathPrefix: return Lang.Get(Strings.cq());
                    default: return Lang.Get(Strings.cR());
                }
            }
        }
        public string Subtitle
        {
            get
            {
                // A non-blank note takes precedence over the per-kind description.
                if (!string.IsNullOrWhiteSpace(Note)) return Note;
                switch (Kind)
                {
                    case MatchKind.Wildcard: return Lang.Get(Strings.cr());
                    case MatchKind.PathPrefix: return Lang.Get(Strings.cS());
                    default: return Lang.Get(Strings.cs());
                }
            }
        }
    }
}
