/*
 * Normalizes the auto-release setting to 0 (off) or a multiple of 30 from 30 to 480 minutes, and
 * turns it into a localized hours-and-minutes phrase.
 */
using KeyGuard.Localization;

namespace Codes
{
    public static class ReleaseMinutes
    {
        public const int NoRelease = 0;
        public const int DefaultMinutes = 30;
        public const int MaxMinutes = 8 * 60;
        public const int MinuteStep = 30;
        public const int MinutesPerHour = 60;

        public static int RoundMinutes(int storedMinutes)
        {
            if (storedMinutes <= NoRelease)
            {
                return NoRelease;
            }
            if (storedMinutes <= MinuteStep)
            {
                return MinuteStep;
            }
            if (storedMinutes >= MaxMinutes)
            {
                return MaxMinutes;
            }
            // 가장 가까운 30분 단위로 반올림.
            int rounded = ((storedMinutes + MinuteStep / 2) / MinuteStep) * MinuteStep;
            return rounded < MinuteStep ? MinuteStep : rounded;
        }

        public static string DescribeMinutes(int storedMinutes)
        {
            int total = RoundMinutes(storedMinutes);
            if (total == NoRelease)
            {
                return Lang.Get(Strings.X());
            }
            // For 90 this gives 1 hour and 30 minutes and uses the two-value format; 120 uses the
            // hours-only format, and 30 the minutes-only one.
            int hours = total / MinutesPerHour;
            int minutes = total % MinutesPerHour;
            if (hours == 0)
            {
                return Lang.Translate(Strings.x(), new object[] { minutes });
            }
            if (minutes != 0)
            {
                return Lang.Translate(Strings.Y(), new object[] { hours, minutes });
            }
            return Lang.Translate(Strings.y(), new object[] { hours });
        }
    }
}
