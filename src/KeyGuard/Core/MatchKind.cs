/*
 * Three matching kinds, Exe, Wildcard and PathPrefix, numbered 0 to 2 by default.
 */
namespace KeyGuard.Core
{
    public enum MatchKind
    {
        Exe,
        Wildcard,
        PathPrefix
    }
}
