/*
 * Turns times into display strings. SecondsToHHMM splits a seconds value into minutes, seconds and
 * hundredths. It appends each part as two digits only when that part's flag is set, and always
 * appends a divider after minutes and after seconds. The CalculateTimeDifference methods describe
 * the time from a start to an end moment as a localised count of the largest unit that is
 * non-zero. They round that count up by one and fall back to one unit, or to a "no events" text
 * for an end moment before the year 2000. The one-argument overloads measure from the current UTC
 * time, so end moments should be UTC too.
 */
using System;
using System.Text;

namespace Engine.UiCommon
{
    public class TimeFormatter
    {
        [Flags]
        public enum TimeFormatterFlags
        {
            None = 0,
            ForceTwoDigitMinutes = 1 << 0,
            ForceTwoDigitSeconds = 1 << 1,
            ForceTwoDigitMilliseconds = 1 << 2,
            DividerSymbolStandard = 1 << 3,
            DividerWhiteSpace = 1 << 4,
        }

        private string m_standardDivider = String.Empty;

        public TimeFormatter()
        {
            // The standard divider is read from localisation once, when the formatter is created.
            m_standardDivider = Localisation.GetTranslation("lng_time_separator_mintosec");
        }

        public string SecondsToHHMM(double time, TimeFormatterFlags flags)
        {
            StringBuilder outTime = new StringBuilder(128);

            SecondsToHHMM(time, flags, outTime);

            return outTime.ToString();
        }

        public void SecondsToHHMM(double time, TimeFormatterFlags flags, StringBuilder outTime)
        {
            // Truncates each part. For example, 125.5 gives 2 minutes, 5 seconds and 50 in the
            // third field, which holds hundredths of a second.
            int minutes = (int)(time / 60.0);
            int seconds = (int)(time - minutes * 60);
            int milliSeconds = (int)((time - minutes * 60 - seconds) * 100);

            // Without this flag the minutes are not written at all, yet the divider after them
            // still is. For example, 125.5 with only ForceTwoDigitSeconds and DividerWhiteSpace
            // gives " 05 ".
            if ((flags & TimeFormatterFlags.ForceTwoDigitMinutes) == TimeFormatterFlags.ForceTwoDigitMinutes)
            {
                outTime.AppendFormatNoAlloc("{0:00}", minutes);
            }

            AppendDivider(flags, outTime);

            if ((flags & TimeFormatterFlags.ForceTwoDigitSeconds) == TimeFormatterFlags.ForceTwoDigitSeconds)
            {
                outTime.AppendFormatNoAlloc("{0:00}", seconds);
            }

            AppendDivider(flags, outTime);

            if ((flags & TimeFormatterFlags.ForceTwoDigitMilliseconds) == TimeFormatterFlags.ForceTwoDigitMilliseconds)
            {
                outTime.AppendFormatNoAlloc("{0:00}", milliSeconds);
            }
        }

        private void AppendDivider(TimeFormatterFlags flags, StringBuilder outTime)
        {
            // The standard symbol wins when both divider flags are set. The whitespace flag and no
            // flag both produce a single space.
            if ((flags & TimeFormatterFlags.DividerSymbolStandard) == TimeFormatterFlags.DividerSymbolStandard)
            {
                outTime.Append(m_standardDivider);
            }
            else if ((flags & TimeFormatterFlags.DividerWhiteSpace) == TimeFormatterFlags.DividerWhiteSpace)
            {
                outTime.Append(" ");
            }
            else
            {
                // default divider
                outTime.Append(" ");
            }
        }

        public static DateTime ForceGetUTCTime()
        {
            DateTime outTime = DateTime.UtcNow;

            return outTime;
        }

        public void CalculateTimeDifferenceAccuracyHours(DateTime endTime, out string outString, bool useShortenedUnits = false)
        {
            DateTime curentTime = ForceGetUTCTime();
            // Measures from the current UTC time.
            CalculateTimeDifferenceAccuracyHours(endTime, curentTime, out outString, useShortenedUnits);
        }

        public void CalculateTimeDifferenceAccuracyHours(DateTime endTime, DateTime startTime, out string outString, bool useShortenedUnits = false)
        {
            StringBuilder outStringBuilder = new StringBuilder(128);

            TimeSpan interval = endTime - startTime;

            // Counts round up. For example, 2 days 3 hours shows "3" days. Days and hours are both
            // zero or negative for an interval under an hour and for an end time already past, so
            // both go to the final branch.
            if (interval.Days > 0)
            {
                // The count goes in through the "[x]" placeholder after the unit text is appended.
                // Replace works on the whole builder, so an "[x]" inside a translated unit would
                // be replaced too.
                outStringBuilder.Append("[x]");

                if (useShortenedUnits)
                {
                    // Short units are appended directly after the number, while long units get a
                    // space first.
                    outStringBuilder.Append(Localisation.GetTranslation("lng_days_short"));
                }
                else
                {
                    outStringBuilder.Append(" ");
                    outStringBuilder.Append(Localisation.GetTranslation("lng_days"));
                }

                outStringBuilder.Replace("[x]", (interval.Days + 1).ToString());
            }
            else if (interval.Hours > 0)
            {
                outStringBuilder.Append("[x]");

                if (useShortenedUnits)
                {
                    outStringBuilder.Append(Localisation.GetTranslation("lng_hour_short"));
                }
                else
                {
                    outStringBuilder.Append(" ");
                    outStringBuilder.Append(Localisation.GetTranslation("lng_hours_long"));
                }

                outStringBuilder.Replace("[x]", (interval.Hours + 1).ToString());
            }
            else
            {
                // An end time before the year 2000 gives the "no events" text instead of a count.
                if (endTime.Year < 2000)
                {
                    // invalid end time [dead time]
                    outStringBuilder.Append(Localisation.GetTranslation("lng_no_events"));
                }
                else
                {
                    outStringBuilder.Append("[x]");

                    if (useShortenedUnits)
                    {
                        outStringBuilder.Append(Localisation.GetTranslation("lng_hour_short"));
                    }
                    else
                    {
                        outStringBuilder.Append(" ");
                        outStringBuilder.Append(Localisation.GetTranslation("lng_hours_long"));
                    }

                    // Any remaining valid interval, including an end time already past, shows as
                    // one hour.
                    outStringBuilder.Replace("[x]", (1).ToString());
                }
            }

            outString = outStringBuilder.ToString();
        }

        public void CalculateTimeDifferenceAccuracyMinutes(DateTime endTime, out string outString)
        {
            // Reads DateTime.UtcNow directly, which gives the same value ForceGetUTCTime returns.
            DateTime curentTime = DateTime.UtcNow;
            CalculateTimeDifferenceAccuracyMinutes(endTime, curentTime, out outString);
        }

        public void CalculateTimeDifferenceAccuracyMinutes(DateTime endTime, DateTime startTime, out string outString)
        {
            StringBuilder outStringBuilder = new StringBuilder(128);

            TimeSpan interval = endTime - startTime;

            // Same scheme as the hours version, with one more step for minutes and no short units.
            // For example, 4 minutes 30 seconds shows "5" minutes, and under a minute shows "1"
            // with the singular minute text.
            if (interval.Days > 0)
            {
                outStringBuilder.Append("[x]");
                outStringBuilder.Append(" ");
                outStringBuilder.Append(Localisation.GetTranslation("lng_days"));

                outStringBuilder.Replace("[x]", (interval.Days + 1).ToString());
            }
            else if (interval.Hours > 0)
            {
                outStringBuilder.Append("[x]");
                outStringBuilder.Append(" ");
                outStringBuilder.Append(Localisation.GetTranslation("lng_hours_long"));

                outStringBuilder.Replace("[x]", (interval.Hours + 1).ToString());
            }
            else if (interval.Minutes > 0)
            {
                outStringBuilder.Append("[x]");
                outStringBuilder.Append(" ");
                outStringBuilder.Append(Localisation.GetTranslation("lng_minutes_long"));

                outStringBuilder.Replace("[x]", (interval.Minutes + 1).ToString());
            }
            else
            {
                if (endTime.Year < 2000)
                {
                    // invalid end time [dead time]
                    outStringBuilder.Append(Localisation.GetTranslation("lng_no_events"));
                }
                else
                {
                    outStringBuilder.Append("[x]");
                    outStringBuilder.Append(" ");
                    outStringBuilder.Append(Localisation.GetTranslation("lng_minute_long"));

                    outStringBuilder.Replace("[x]", (1).ToString());
                }
            }

            outString = outStringBuilder.ToString();
        }
    }
}
