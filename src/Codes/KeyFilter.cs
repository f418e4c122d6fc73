/*
 * Answers two questions for the guard engine: whether a process name is exempt from protection,
 * and whether a key-down with the current modifier state is an operating-system shortcut that must
 * pass. A name is exempt if it matches the reserved set case-insensitively or contains a reserved
 * fragment. Key state comes from the caller through a callback, so the engine's tracked state is
 * used rather than the system's.
 */
using System;
using System.Collections.Generic;

namespace Codes
{
    /// <summary>
    /// 보호 대상에서 제외되는 예약 프로세스 이름과, 가로채지 않는 시스템 단축키 판정.
    /// </summary>
    public static class KeyFilter
    {
        private static readonly HashSet<string> s_reservedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            Strings.Z(), Strings.z(),
            Strings.aA(), Strings.aa(),
            Strings.aB(), Strings.ab(),
            Strings.aC(), Strings.ac(),
            Strings.aD(), Strings.ad(),
            Strings.aE(), Strings.ae(),
            Strings.aF(), Strings.af(),
            Strings.aG(), Strings.ag(),
            Strings.aH(), Strings.ah(),
            Strings.aI(), Strings.ai(),
            Strings.aJ(), Strings.aj(),
            Strings.aK(), Strings.ak(),
            Strings.aL(), Strings.al(),
            Strings.aM(), Strings.am(),
            Strings.aN(), Strings.an(),
            Strings.aO(), Strings.ao(),
            Strings.aP(), Strings.ap(),
            Strings.aQ()
        };

        private static readonly string[] s_reservedFragments = new string[] { Strings.aq() };

        public static IEnumerable<string> ReservedNames
        {
            get { return s_reservedNames; }
        }

        public static bool IsReservedName(string name)
        {
            // Null or empty names count as reserved, so a window whose process couldn't be named
            // is exempt from the per-application policy.
            if (string.IsNullOrEmpty(name)) return true;
            if (s_reservedNames.Contains(name)) return true;
            // The name is lowercased and compared ordinally, so a fragment only matches if it is
            // itself lowercase.
            string lower = name.ToLowerInvariant();
            for (int i = 0; i < s_reservedFragments.Length; i++)
            {
                if (lower.IndexOf(s_reservedFragments[i], StringComparison.Ordinal) >= 0) return true;
            }
            return false;
        }

        /// <summary>
        /// 운영체제 단축키(Win+L, Ctrl/Win+Space, Ctrl+Shift+Esc) 여부.
        /// </summary>
        public static bool IsSystemShortcut(int code, Func<int, bool> isDown)
        {
            // Virtual-key codes: 17/162/163 are Ctrl, 16/160/161 are Shift and 91/92 are the
            // Windows keys; 76 is L, 32 is Space and 27 is Esc.
            bool isCtrl = isDown(17) || isDown(162) || isDown(163);
            bool isShift = isDown(16) || isDown(160) || isDown(161);
            bool isWin = isDown(91) || isDown(92);

            /* Win+L */
            if (isWin && code == 76) return true;
            if (code == 32 && (isCtrl || isWin)) return true;
            // Ctrl+Shift+Esc. A true result makes the engine pass the key through.
            if (isCtrl && isShift && code == 27) return true;

            return false;
        }
    }
}
