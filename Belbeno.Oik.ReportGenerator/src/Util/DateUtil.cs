/*
 * Parses a date-time string in day.month.year hour:minute form where each field is either a number
 * or a T placeholder relative to the current local time. An exact parse is tried first; otherwise
 * a regex splits out the five fields, and each one adjusts a copy of the current time in turn,
 * year, month, day, hour, then minute, with seconds dropped at the end.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Belbeno.Oik.ReportGenerator.Util;

public static class DateUtil
{
    /**
     * Формат должен быть таким: <b>"dd.MM.yyyy HH:mm"</b>
     * <dl>Примеры правильного формата:
     * <dt>25.09.2022 15:01</dt>
     * <dt>25.09.2022 8:3</dt>
     * Также можно добавлять переменные:
     * <dt>T.09.2022 15:03</dt>
     * <dt>25.T-4.2022 8:3</dt>
     * <dt>25.09.2022 T 15:3</dt>
     * <dt>T-0.T.2022 15:3</dt>
     * <dt>25.T.2022 T-3:3</dt>
     * <dt>25.T.2022 23:T-3</dt>
     */
    public static bool TryParseTemplatedDateTime(string dtString, out DateTime dt)
    {
        dt = default;

        if (string.IsNullOrWhiteSpace(dtString))
            return false;

        // Returns directly when the fixed format matches; only other strings fall through to the
        // placeholder handling.
        if (DateTime.TryParseExact(dtString, "dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture,
                DateTimeStyles.None, out dt))
            return true;

        var match = new Regex(@"^([-0-9T]+)\.([-0-9T]+)\.([-0-9T]+) ([-0-9T]+):([-0-9T]+)$").Match(dtString);
        if (!match.Success)
            return false;

        // Placeholder form: 'T' keeps the field's current value and 'T-n' subtracts n, e.g. with
        // the current hour at 10, 'T-3' gives 7; a field that is neither a number nor contains T
        // makes the whole parse fail.
        const string pattern = @"T(?:-(\d+))?";
        dt = DateTime.Now;

        var yearsPart = match.Groups[3].Value;
        // A number sets the field by adding its difference from the current value, so values
        // outside the field's range roll over: minute 75 moves into the next hour.
        if (int.TryParse(yearsPart, out var years))
            dt = dt.AddYears(years - dt.Year);
        else
        {
            var yearsMatch = new Regex(pattern).Match(yearsPart);
            if (!yearsMatch.Success)
                return false;

            if (yearsMatch.Groups[1].Success)
            {
                var yearsI = int.Parse(yearsMatch.Groups[1].Value);
                dt = dt.AddYears(-yearsI);
            }
        }

        // Fields are applied year first, so a month change can clamp the current day, e.g. the
        // 31st becomes the 30th in a 30-day month, before the day field is applied.
        var monthPart = match.Groups[2].Value;
        if (int.TryParse(monthPart, out var months))
            dt = dt.AddMonths(months - dt.Month);
        else
        {
            var monthMatch = new Regex(pattern).Match(monthPart);
            if (!monthMatch.Success)
                return false;

            if (monthMatch.Groups[1].Success)
            {
                var monthsI = int.Parse(monthMatch.Groups[1].Value);
                dt = dt.AddMonths(-monthsI);
            }
        }

        var dayPart = match.Groups[1].Value;
        if (int.TryParse(dayPart, out var days))
            dt = dt.AddDays(days - dt.Day);
        else
        {
            var dayMatch = new Regex(pattern).Match(dayPart);
            if (!dayMatch.Success)
                return false;

            if (dayMatch.Groups[1].Success)
            {
                var daysI = int.Parse(dayMatch.Groups[1].Value);
                dt = dt.AddDays(-daysI);
            }
        }

        var hourPart = match.Groups[4].Value;
        if (int.TryParse(hourPart, out var hours))
            dt = dt.AddHours(hours - dt.Hour);
        else
        {
            var hourMatch = new Regex(pattern).Match(hourPart);
            if (!hourMatch.Success)
                return false;

            if (hourMatch.Groups[1].Success)
            {
                var hoursI = int.Parse(hourMatch.Groups[1].Value);
                dt = dt.AddHours(-hoursI);
            }
        }

        var minutePart = match.Groups[5].Value;
        if (int.TryParse(minutePart, out var minutes))
            dt = dt.AddMinutes(minutes - dt.Minute);
        else
        {
            var minuteMatch = new Regex(pattern).Match(minutePart);
            if (!minuteMatch.Success)
                return false;

            if (minuteMatch.Groups[1].Success)
            {
                var minutesI = int.Parse(minuteMatch.Groups[1].Value);
                dt = dt.AddMinutes(-minutesI);
            }
        }

        // Drops the seconds and fractions inherited from the current time, so results fall on
        // whole minutes.
        dt = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0);
        return true;
    }
}
