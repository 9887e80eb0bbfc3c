/*
 * Turns calendar fields into text and back using pattern letters, keeps a growable list of longs,
 * forwards socket events to a connection manager under a connection id, and builds mail attachment
 * parts. DateTimeFormatter keeps its date, time and UTC offset in separate int fields. Those
 * fields are filled from a DateTime, from Unix milliseconds, from setters or by ParseFrom, and
 * FormatInto reads them back out. The other three classes are thin: LongList manages its own
 * array, SocketConnection passes each callback on with its id, and MailAttachment routes its
 * constructor arguments into base-class setters.
 */
using System;
namespace App.Crypto
{
    /// <summary>
    /// Holds one broken-down date and time plus an offset in whole hours. FormatInto and ParseFrom
    /// use the same pattern letters: y/Y year, M month, d day, D weekday name, h and H hour, a/A
    /// marker, m minute, s second, x millisecond, G numeric offset and Z zone name.
    /// </summary>
    internal class DateTimeFormatter
    {
        /// <summary>
        /// Every parse failure in ParseFrom throws EngineException with this code.
        /// </summary>
        public const int InvalidDateErrorCode = 676;
        private int year;
        private int month;
        private int day;
        /// <summary>
        /// Weekday as 0 to 6 with Sunday as 0, matching System.DayOfWeek and the index of the
        /// day-name arrays.
        /// </summary>
        private int dayOfWeek;
        /// <summary>
        /// Always 0 to 23; the 12-hour form is worked out from it when needed.
        /// </summary>
        private int hour;
        private int minute;
        private int second;
        private int millisecond;
        /// <summary>
        /// Whole hours east of UTC; negative values are west, and it indexes zoneNames after adding
        /// 12.
        /// </summary>
        private int utcOffset;
        private const long TicksPerHour = 36000000000L;
        private const char YearUpper = 'Y';
        private const char YearLower = 'y';
        private const char MonthChar = 'M';
        private const char DayChar = 'd';
        private const char DayNameChar = 'D';
        private const char Hour12Char = 'h';
        private const char AmPmLower = 'a';
        private const char AmPmUpper = 'A';
        private const char Hour24Char = 'H';
        private const char MinuteChar = 'm';
        private const char SecondChar = 's';
        private const char MillisecondChar = 'x';
        private const char OffsetChar = 'G';
        private const char ZoneChar = 'Z';
        private const char QuoteChar = '\'';

        public DateTimeFormatter()
            : this(false)
        {
        }

        /// <summary>
        /// Unset (tick 0) marks a formatter built without a real moment, so no fields are filled
        /// from it.
        /// </summary>
        private bool IsUnset(System.DateTime value)
        {
            return value == Unset;
        }
        /// <summary>
        /// Uses the Hours part of the local zone's offset, so minutes are dropped: a +05:30 zone
        /// yields 5. An unset value is replaced by the current time.
        /// </summary>
        public int GetUtcOffsetHours(System.DateTime value)
        {
            return System.TimeZoneInfo.Local.GetUtcOffset(IsUnset(value) ? System.DateTime.Now : value).Hours;
        }
        /// <summary>
        /// Builds a DateTime from the current fields to look up the local offset in effect at that
        /// moment. Every field must hold a valid calendar value or the DateTime constructor throws.
        /// </summary>
        public void UpdateUtcOffset()
        {
            System.DateTime value = new System.DateTime(year, month, day, hour, minute, second, millisecond);
            utcOffset = GetUtcOffsetHours(value);
        }
        /// <summary>
        /// With useNow false the fields stay at zero, and only utcOffset is taken from the current
        /// local time.
        /// </summary>
        public DateTimeFormatter(bool useNow)
            : this(useNow ? System.DateTime.Now : Unset)
        {
        }
        /// <summary>
        /// Set whenever the hour is stored through SetFrom, GetHour12 or SetHour24AndAm, and by the
        /// A field in ParseFrom; SetHour24 leaves it alone.
        /// </summary>
        private bool isAm = true;
        /// <summary>
        /// The offset is computed before the unset check, so it is filled even when the date fields
        /// are not.
        /// </summary>
        public DateTimeFormatter(System.DateTime value)
        {
            utcOffset = GetUtcOffsetHours(value);
            if (!IsUnset(value))
            {
                SetFrom(value);
            }
        }
        /// <summary>
        /// Copies each component of the DateTime as it is, without converting time zones, so a UTC
        /// value gives UTC fields.
        /// </summary>
        private void SetFrom(System.DateTime value)
        {
            year = value.Year;
            month = value.Month;
            day = value.Day;
            dayOfWeek = (int)value.DayOfWeek;
            isAm = value.Hour < 12;
            hour = value.Hour;
            minute = value.Minute;
            second = value.Second;
            millisecond = value.Millisecond;
        }
        /// <summary>
        /// The fields come out in UTC and the offset is set to 0 to match. For example, 86400000
        /// gives 1970-01-02 00:00:00.000, a Friday, so dayOfWeek is 5.
        /// </summary>
        public void SetFromUnixMilliseconds(long milliseconds)
        {
            utcOffset = 0;
            SetFrom(new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).AddMilliseconds(milliseconds));
        }
        public int GetYear()
        {
            return year;
        }
        public int GetMonth()
        {
            return month;
        }
        public int GetDay()
        {
            return day;
        }
        public int GetDayOfWeek()
        {
            return dayOfWeek;
        }
        /// <summary>
        /// Also refreshes isAm from the hour. Hour 13 gives 1 with isAm false, and hour 0 gives 0,
        /// which FormatInto prints as 12.
        /// </summary>
        public int GetHour12()
        {
            isAm = hour < 12;
            return hour - (isAm ? 0 : 12);
        }
        public int GetHour24()
        {
            return hour;
        }
        public int GetMinute()
        {
            return minute;
        }
        public int GetSecond()
        {
            return second;
        }
        public int GetMillisecond()
        {
            return millisecond;
        }
        public int GetUtcOffset()
        {
            return utcOffset;
        }
        public bool IsAm()
        {
            return isAm;
        }
        public void SetYear(int value)
        {
            year = value;
        }
        public void SetMonth(int value)
        {
            month = value;
        }
        public void SetDay(int value)
        {
            day = value;
        }
        public void SetDayOfWeek(int value)
        {
            dayOfWeek = value;
        }
        /// <summary>
        /// Use this one when AM/PM output must follow the new hour; SetHour24 changes only the
        /// hour.
        /// </summary>
        public void SetHour24AndAm(int value)
        {
            isAm = (value < 12);
            hour = value;
        }
        public void SetHour24(int value)
        {
            hour = value;
        }
        public void SetMinute(int value)
        {
            minute = value;
        }
        public void SetSecond(int value)
        {
            second = value;
        }
        public void SetMillisecond(int value)
        {
            millisecond = value;
        }
        public void SetUtcOffset(int value)
        {
            utcOffset = value;
        }
        /// <summary>
        /// For offsets from -12 to 12, index offset+12 picks the entry, so 0 gives "GMT" and -5
        /// gives "EST". An offset of 13 is sent to index 14 instead.
        /// </summary>
        public string GetZoneName()
        {
            if (utcOffset == 13)
            {
                return zoneNames[utcOffset + 1];
            }
            return zoneNames[utcOffset + 12];
        }
        /// <summary>
        /// Walks the pattern one run of identical characters at a time; count is the run length,
        /// and i ends on the run's last character. Literal text sits between single quotes, and any
        /// other character is copied as many times as it repeats. The return value is 0 on every
        /// path.
        /// </summary>
        public int FormatInto(TextBuffer output, string format)
        {
            int result = 0;
            int hour12 = 0;
            int offset = 0;
            TextBuffer pattern = new TextBuffer();
            pattern.Set(format);
            for (int i = 0; i < pattern.ByteLength(); i++)
            {
                int count = 1;
                char c = pattern.ByteAt(i);
                // Collapses a run such as "yyyy" into one field of width 4 before the switch acts
                // on it.
                while (i + 1 < pattern.ByteLength() && pattern.ByteAt(i + 1) == c)
                {
                    i++;
                    count++;
                }
                switch (c)
                {
                    case 'Y':
                    case 'y':
                        // One to three letters keep only the low digits: 2024 with "yy" becomes
                        // "24" and with "y" becomes "4". Four or more letters print up to four
                        // digits, zero-padded.
                        if (count <= 3)
                        {
                            AppendNumberTruncated(output, year, Min(count, 2), '0');
                            break;
                        }
                        AppendNumberTruncated(output, year, Min(count, 4), '0');
                        break;
                    case 'M':
                        // "M" and "MM" print the number ("MM" pads 3 to "03"), "MMM" prints the
                        // short name and "MMMM" or longer prints the full name. month must be 1 to
                        // 12 for the name lookups.
                        if (count <= 2)
                        {
                            AppendNumberTruncated(output, month, Min(count, 2), '0');
                            break;
                        }
                        if (count == 3)
                        {
                            output.Append(shortMonthNames[month - 1]);
                            break;
                        }
                        output.Append(monthNames[month - 1]);
                        break;
                    case 'd':
                        // Day, hours, minutes and seconds are padded to at most two digits and are
                        // never truncated.
                        AppendNumber(output, day, Min(count, 2), '0', false);
                        break;
                    case 'D':
                        // "D" prints two letters ("Mo"), "DD" three letters ("Mon"), and three or
                        // more letters the full name.
                        switch (count)
                        {
                            case 1:
                                output.Append(twoLetterDayNames[dayOfWeek]);
                                break;
                            case 2:
                                output.Append(shortDayNames[dayOfWeek]);
                                break;
                            default:
                                output.Append(dayNames[dayOfWeek]);
                                break;
                        }
                        break;
                    case 'h':
                        // GetHour12 also refreshes isAm, so a later a/A field in the same pattern
                        // reflects this hour.
                        hour12 = GetHour12();
                        if (hour12 == 0)
                        {
                            AppendNumber(output, 12, Min(count, 2), '0', false);
                            break;
                        }
                        AppendNumber(output, hour12, Min(count, 2), '0', false);
                        break;
                    case 'A':
                    case 'a':
                        // One letter prints "A" or "P"; two or more print "AM" or "PM". It reads
                        // isAm as it stands, which comes from the last hour setter or from an
                        // earlier h field.
                        if (count == 1)
                        {
                            output.Append(isAm ? "A" : "P");
                            break;
                        }
                        output.Append(isAm ? "AM" : "PM");
                        break;
                    case 'H':
                        AppendNumber(output, hour, Min(count, 2), '0', false);
                        break;
                    case 'm':
                        AppendNumber(output, minute, Min(count, 2), '0', false);
                        break;
                    case 's':
                        AppendNumber(output, second, Min(count, 2), '0', false);
                        break;
                    case 'x':
                        AppendNumber(output, millisecond, 3, '0', false);
                        break;
                    // The sign is always written. The hours are padded to two digits at most, and
                    // runs longer than two add "00" for minutes, so "GGG" with offset -5 gives
                    // "-0500" and "G" with +9 gives "+9".
                    case 'G':
                        offset = utcOffset;
                        if (offset < 0)
                        {
                            output._HGC('-');
                            offset = -offset;
                        }
                        else
                        {
                            output._HGC('+');
                        }
                        AppendNumber(output, offset, Min(count, 2), '0', false);
                        if (count > 2)
                        {
                            output.Append("00");
                        }
                        break;
                    case 'Z':
                        output.Append(GetZoneName());
                        break;
                    case '\'':
                        // Copies characters up to the next quote, or to the end of the pattern if
                        // there is none. i is left on the closing quote, so the loop continues
                        // after it.
                        while (++i < pattern.ByteLength())
                        {
                            c = pattern.ByteAt(i);
                            if (c == '\'')
                            {
                                break;
                            }
                            output._HGC(c);
                        }
                        break;
                    default:
                        while (count-- > 0)
                        {
                            output._HGC(c);
                        }
                        break;
                }
            }
            return result;
        }
        /// <summary>
        /// Reads fields from text at positions taken from the pattern. shift holds how far the
        /// input has drifted from the pattern index, because month and day names and one-digit M/d
        /// values are a different length from their pattern runs. Only the fields named in the
        /// pattern are changed. The hour must come before the A field, because A adjusts the hour
        /// that is already stored. The return value is 0 on every path.
        /// </summary>
        public int ParseFrom(string text, string format)
        {
            int result = 0;
            bool hasMillisecond = false;
            bool hasOffset = false;
            TextBuffer pattern = new TextBuffer();
            TextBuffer input = new TextBuffer();
            pattern.Set(format);
            input.Set(text);
            TextBuffer field = new TextBuffer();
            int index = 0;
            int shift = 0;
            for (int i = 0; i < pattern.ByteLength(); i++)
            {
                int count = 1;
                // The input position comes from the index where this run starts, before i is moved
                // to its end, plus the drift so far.
                int position = i + shift;
                char c = pattern.ByteAt(i);
                while (i + 1 < pattern.ByteLength() && pattern.ByteAt(i + 1) == c)
                {
                    i++;
                    count++;
                }
                field.SetFirst(input._m8b(position), count);
                switch (c)
                {
                    case 'Y':
                    case 'y':
                        // One- or two-letter years are taken as 2000 plus the value, so "24" gives
                        // 2024; longer runs store the value as written.
                        if (count <= 2)
                        {
                            year = field._XtB() + 2000;
                        }
                        else
                        {
                            year = field._XtB();
                        }
                        break;
                    case 'M':
                        switch (count)
                        {
                            case 1:
                                month = field._XtB();
                                break;
                            case 2:
                                month = field._XtB();
                                // If the second character of "MM" is not a digit, the value had
                                // one digit ("3/…"). The drift drops by one so that later fields
                                // line up.
                                if (field.ByteAt(1) < '0' || field.ByteAt(1) > '9')
                                {
                                    shift--;
                                }
                                break;
                            case 3:
                                for (index = 0; index < 12; index++)
                                {
                                    if (field._yVb(shortMonthNames[index]))
                                    {
                                        month = index + 1;
                                        break;
                                    }
                                }
                                if (index == 12)
                                {
                                    throw new EngineException(InvalidDateErrorCode, "Invalid date.");
                                }
                                break;
                            default:
                                // The full name can be longer than the run, so the field is reset
                                // before the prefix test. The drift then grows by the name length
                                // minus the run length: "MMMM" matching "September" adds 5.
                                field.Set(input._m8b(position));
                                for (index = 0; index < 12; index++)
                                {
                                    if (field.StartsWith(monthNames[index]))
                                    {
                                        month = index + 1;
                                        shift += (GetLength(monthNames[index]) - count);
                                        break;
                                    }
                                }
                                if (index == 12)
                                {
                                    throw new EngineException(InvalidDateErrorCode, "Invalid date.");
                                }
                                break;
                        }
                        break;
                    case 'd':
                        switch (count)
                        {
                            case 1:
                                day = field._XtB();
                                break;
                            case 2:
                                day = field._XtB();
                                if (field.ByteAt(1) < '0' || field.ByteAt(1) > '9')
                                {
                                    shift--;
                                }
                                break;
                            default:
                                // Three or more d letters have no meaning here and are rejected.
                                throw new EngineException(InvalidDateErrorCode, "Invalid date.");
                        }
                        break;
                    case 'D':
                        // Unlike FormatInto, "DD" matches two-letter names, "DDD" three-letter
                        // names and other run lengths full names.
                        switch (count)
                        {
                            case 2:
                                for (index = 0; index < 7; index++)
                                {
                                    if (field._yVb(twoLetterDayNames[index]))
                                    {
                                        dayOfWeek = index;
                                        break;
                                    }
                                }
                                if (index == 7)
                                {
                                    throw new EngineException(InvalidDateErrorCode, "Invalid date.");
                                }
                                break;
                            case 3:
                                for (index = 0; index < 7; index++)
                                {
                                    if (field._yVb(shortDayNames[index]))
                                    {
                                        dayOfWeek = index;
                                        break;
                                    }
                                }
                                if (index == 7)
                                {
                                    throw new EngineException(InvalidDateErrorCode, "Invalid date.");
                                }
                                break;
                            default:
                                field.Set(input._m8b(position));
                                for (index = 0; index < 7; index++)
                                {
                                    if (field.StartsWith(dayNames[index]))
                                    {
                                        dayOfWeek = index;
                                        shift += (GetLength(dayNames[index]) - count);
                                        break;
                                    }
                                }
                                if (index == 7)
                                {
                                    throw new EngineException(InvalidDateErrorCode, "Invalid date.");
                                }
                                break;
                        }
                        break;
                    case 'h':
                        hour = field._XtB();
                        break;
                    case 'A':
                        // AM turns 12 into 0, and PM adds 12 to hours below 12, so "12 AM" is hour
                        // 0 and "3 PM" is hour 15. Only uppercase A is read here; a lowercase a
                        // falls through to the literal case.
                        if (field._yVb("A") || field._yVb("AM"))
                        {
                            isAm = true;
                            if (hour == 12)
                            {
                                hour = 0;
                            }
                            break;
                        }
                        if (!field._yVb("P") && !field._yVb("PM"))
                        {
                            throw new EngineException(InvalidDateErrorCode, "Invalid date.");
                        }
                        isAm = false;
                        if (hour < 12)
                        {
                            hour += 12;
                            break;
                        }
                        break;
                    case 'H':
                        hour = field._XtB();
                        break;
                    case 'm':
                        minute = field._XtB();
                        break;
                    case 's':
                        second = field._XtB();
                        break;
                    case 'x':
                        millisecond = field._XtB();
                        hasMillisecond = true;
                        break;
                    case 'G':
                        if (field._ElA("00"))
                        {
                            field._EHc(field.ByteLength() - 2);
                        }
                        // Values above 24 are rejected. The stored offset is the field's value as
                        // read, with no sign handling in this branch.
                        if (field._XtB() > 24)
                        {
                            throw new EngineException(InvalidDateErrorCode, "Invalid date.");
                        }
                        utcOffset = field._XtB();
                        hasOffset = true;
                        break;
                    case 'Z':
                        field.Set(input._m8b(position));
                        // Blank entries are passed over. Entries that hold a trailing space may
                        // match input before the intended name does, because the scan stops at the
                        // first index that matches.
                        for (index = 0; index < 25; index++)
                        {
                            if (GetLength(zoneNames[index]) > 0 && field.StartsWith(zoneNames[index]))
                            {
                                // The position in the table gives the offset: a match at index 20
                                // stores +8.
                                utcOffset = index - 12;
                                hasOffset = true;
                                shift += (GetLength(zoneNames[index]) - count);
                                break;
                            }
                        }
                        if (index == 25)
                        {
                            throw new EngineException(InvalidDateErrorCode, "Invalid date.");
                        }
                        break;
                    default:
                        // Any literal character seen before an x field zeros the milliseconds, so
                        // a stale value is not kept when the pattern has no millisecond field.
                        if (!hasMillisecond)
                        {
                            millisecond = 0;
                        }
                        break;
                }
            }
            // Without G or Z in the pattern, the offset is taken from the local zone at the parsed
            // moment, so the date fields must form a valid DateTime by this point.
            if (!hasOffset)
            {
                UpdateUtcOffset();
            }
            return result;
        }

        private static int Min(int value, int limit)
        {
            if (value <= limit)
            {
                return value;
            }
            return limit;
        }
        /// <summary>
        /// Formats the current local time with the current local offset.
        /// </summary>
        public static int FormatCurrentInto(TextBuffer output, string format)
        {
            DateTimeFormatter formatter = new DateTimeFormatter(true);
            return formatter.FormatInto(output, format);
        }
        private int AppendNumberTruncated(TextBuffer output, int value, int width, char padding)
        {
            return AppendNumber(output, value, width, padding, true);
        }
        /// <summary>
        /// A negative value gets its sign first, then padding fills up to width, then (only when
        /// truncate is set) the leading digits past width are cut. For example, 7 with width 2
        /// gives "07", and 2024 with width 2 and truncate gives "24".
        /// </summary>
        private int AppendNumber(TextBuffer output, int value, int width, char padding, bool truncate)
        {
            TextBuffer digits = new TextBuffer();
            if (value < 0)
            {
                output.Append("-");
                value = -value;
            }
            digits.AppendNumber(value);
            for (int i = 0; i < width - digits.ByteLength(); i++)
            {
                output._HGC(padding);
            }
            if (truncate && width < digits.ByteLength())
            {
                digits.RemoveLeadingBytes(digits.ByteLength() - width);
            }
            return output.Append(digits.ToText());
        }
        /// <summary>
        /// Treats the fields as UTC and subtracts the offset to reach real UTC, then converts to
        /// the local zone. For example, 10:00 with offset +2 is 08:00 UTC before conversion.
        /// </summary>
        public System.DateTime ToLocalDateTime()
        {
            System.DateTime value = new System.DateTime(year, month, day, hour, minute, second, millisecond, System.DateTimeKind.Utc);
            System.TimeZoneInfo local = System.TimeZoneInfo.Local;
            value = value.AddHours(-utcOffset);
            return System.TimeZoneInfo.ConvertTime(value, local);
        }
        public int GetLength(string value)
        {
            return value.Length;
        }
        /// <summary>
        /// Returns 0 when both strings agree over the first length characters as cut by
        /// SubstringRange, and 1 otherwise; it gives no ordering.
        /// </summary>
        public int CompareLeadingChars(string first, string second, int length)
        {
            if (!ByteArrayHelper.SubstringRange(first, 0, length).Equals(ByteArrayHelper.SubstringRange(second, 0, length)))
            {
                return 1;
            }
            return 0;
        }
        /// <summary>
        /// Index minus 12 is the offset in hours, from -12 to +12. Empty entries have no name for
        /// that offset.
        /// </summary>
        private static string[] zoneNames = new string[]
        {
			"IDLW",
			"NT ",
			"AHST",
			"YST",
			"PST",
			"MST",
			"CST",
			"EST",
			"EDT",
			"",
			"AT ",
			"WAT",
			"GMT",
			"CET",
			"EET",
			"BT ",
			"",
			"",
			"",
			"",
			"CCT",
			"JST",
			"GST",
			"",
			"IDLE"
		};
        /// <summary>
        /// Indexed by month minus 1, in both formatting and parsing.
        /// </summary>
        private static string[] shortMonthNames = new string[]
        {
            "Jan",
            "Feb",
            "Mar",
            "Apr",
            "May",
            "Jun",
            "Jul",
            "Aug",
            "Sep",
            "Oct",
            "Nov",
            "Dec"
        };
        private static string[] monthNames = new string[]
        {
            "January",
            "February",
            "March",
            "April",
            "May",
            "June",
            "July",
            "August",
            "September",
            "October",
            "November",
            "December"
        };
        /// <summary>
        /// Indexed by dayOfWeek with Sunday at 0, like shortDayNames and dayNames.
        /// </summary>
        private static string[] twoLetterDayNames = new string[]
        {
            "Su",
            "Mo",
            "Tu",
            "We",
            "Th",
            "Fr",
            "Sa"
        };
        private static string[] shortDayNames = new string[]
        {
            "Sun",
            "Mon",
            "Tue",
            "Wed",
            "Thu",
            "Fri",
            "Sat"
        };
        private static string[] dayNames = new string[]
        {
            "Sunday",
            "Monday",
            "Tuesday",
            "Wednesday",
            "Thursday",
            "Friday",
            "Saturday"
        };
        /// <summary>
        /// Tick 0, which DateTime.Now never returns, so it serves as the no-value marker.
        /// </summary>
        private static System.DateTime Unset = new System.DateTime(0L);
    }

    /// <summary>
    /// Holds longs in an array that grows on demand; count is the number in use, and the array may
    /// be larger.
    /// </summary>
    internal class LongList
    {
        private const int InitialCapacity = 10;
        private int count;
        private long[] items;
        public LongList()
        {
            Reset();
        }
        public void Reset()
        {
            count = 0;
            // Drops the old array entirely instead of clearing it, so earlier contents are freed
            // and capacity goes back to 10.
            items = new long[InitialCapacity];
        }
        public int GetCount()
        {
            return count;
        }
        public long GetAt(int index)
        {
            return items[index];
        }
        /// <summary>
        /// Gives this list its own array of the same capacity, so later changes to either list do
        /// not affect the other.
        /// </summary>
        public void CopyFrom(LongList other)
        {
            items = new long[other.items.Length];
            SharedCore.ArrayCopy.Copy(other.items, 0, items, 0, items.Length);
            count = other.count;
        }
        public void Add(long value)
        {
            if (count == items.Length)
            {
                // Grows by half: 10 to 15 to 22. Growth happens only when the array is full.
                long[] grown = new long[items.Length + items.Length / 2];
                SharedCore.ArrayCopy.Copy(items, 0, grown, 0, items.Length);
                items = grown;
            }
            items[count] = value;
            count++;
        }
        /// <summary>
        /// An index outside 0 to count-1 is ignored without error. Otherwise the tail is shifted
        /// left by one; the last slot keeps its old value but lies outside count.
        /// </summary>
        public void RemoveAt(int index)
        {
            int size = GetCount();
            if (index < 0 || index >= size)
            {
                return;
            }
            if (index < size - 1)
            {
                int next = index + 1;
                int moved = size - next;
                SharedCore.ArrayCopy.Copy(items, next, items, index, moved);
            }
            count--;
        }
    }
    /// <summary>
    /// A socket wrapper that sends every base-class callback to its ConnectionManager, tagged with
    /// connectionId so the manager can tell which connection spoke.
    /// </summary>
    internal class SocketConnection : SocketBase, ICloneable, IConnectionHandler
    {
        private ConnectionManager manager;
        /// <summary>
        /// Non-zero means the next incoming chunk may be dropped if it starts with the pattern
        /// checked in HandleReceivedData.
        /// </summary>
        private int pendingSkip;
        protected internal bool isSecured;
        protected internal string connectionId;
        private byte[] buffer = FipsPolicy.EmptyBytes;
        internal SocketConnection(ConnectionManager manager, System.Net.Sockets.Socket socket, object state, string connectionId) : base(null, socket, state)
        {
            this.manager = manager;
            this.connectionId = connectionId;
        }
        public void SetHostName(string hostName)
        {
            if (ContextProvider._2NB() != null)
            {
                ContextProvider._2NB()._DnA(hostName);
            }
        }
        /// <summary>
        /// Falls back to "*" when no context is available.
        /// </summary>
        public string GetHostName()
        {
            if (ContextProvider._2NB() != null)
            {
                return ((IHostNameProvider)ContextProvider._2NB())._1Gc();
            }
            return "*";
        }
        public override void SetSecured(bool value)
        {
            isSecured = value;
        }
        public override bool IsSecured()
        {
            return isSecured;
        }
        public virtual void ProcessData(SharedCore.StreamAdapter data)
        {
            _S7A(data);
        }
        public string GetConnectionId()
        {
            return connectionId;
        }
        public byte[] GetBuffer()
        {
            return buffer;
        }
        public void SetBuffer(byte[] value)
        {
            buffer = value;
        }
        public void SetBufferRange(byte[] data, int offset, int length)
        {
            SetBuffer(ByteArrayHelper.CopyRange(data, offset, length));
        }
        public string GetConnectionName()
        {
            return GetLocalHost();
        }
        public override void ResetPending()
        {
            // Arms the skip only when _wZ() is true; otherwise it clears the skip.
            pendingSkip = (_wZ() ? 16 : 0);
        }
        public override void ReportError(int code, string description)
        {
            manager._4Ec(connectionId, code, description);
        }
        public override void NotifyDisconnected()
        {
            manager._AAA(connectionId);
        }
        public override void HandleReceivedData(byte[] data, bool isEndOfLine)
        {
            // While the skip is armed, a chunk starting with bytes 20,0,0,12 is dropped without
            // being passed on. Any chunk clears the flag, so only the first chunk can be skipped.
            // A chunk shorter than four bytes is never skipped.
            if (pendingSkip > 0 && data.Length >= 4 && data[0] == 20 && data[1] == 0 && data[2] == 0 && data[3] == 12)
            {
                pendingSkip = 0;
                return;
            }
            pendingSkip = 0;
            manager._MZB(connectionId, data, isEndOfLine);
        }
        public override void ReportStatus(int code, string description)
        {
            manager._8c(connectionId, code, description);
        }
        public override void ReportWarning(int code, string description)
        {
            manager._HK(connectionId, code, description);
        }
        public override void FireSSLServerAuthentication(byte[] e, string o, string @as, string by, bool[] ce)
        {
            manager._uk(connectionId, e, o, @as, by, ce);
        }
        public override void FireSSLStatus(string e)
        {
            manager._xYA(connectionId, e);
        }
        public void RaiseServerAuthentication(string id, byte[] certificate, string fingerprint, string issuer, string status, bool[] accept)
        {
            manager._uk(connectionId, certificate, fingerprint, issuer, status, accept);
        }
        public void RaiseSslStatus(string id, string message)
        {
            manager._xYA(connectionId, message);
        }
        public void RaiseCertificateEvent(string id, string first, string second, int[] numbers, string[] values1, string[] values2, string[] values3)
        {
            manager._iI(connectionId, first, second, numbers, values1, values2, values3);
        }
        /// <summary>
        /// Connections are never duplicated; any call throws.
        /// </summary>
        public virtual object Clone()
        {
            throw new EngineException(_Vz, "Clone is not supported by Connection.");
        }
    }
    /// <summary>
    /// A multipart body part marked as an attachment, with a file name, a display name, optional
    /// content and an option string.
    /// </summary>
    internal class MailAttachment : MultipartPart
    {
        public MailAttachment() : this("", "", null, "")
        {
        }
        public MailAttachment(string fileName) : this(fileName, "", null, "")
        {
        }
        /// <summary>
        /// Note the argument order: this overload takes displayName first but passes fileName first
        /// to the main constructor.
        /// </summary>
        public MailAttachment(string displayName, string fileName) : this(fileName, displayName, null, "")
        {
        }
        public MailAttachment(string displayName, SharedCore.StreamAdapter content) : this("", displayName, content, "")
        {
        }
        public MailAttachment(string displayName, SharedCore.StreamAdapter content, string option) : this("", displayName, content, option)
        {
        }
        /// <summary>
        /// Empty strings and null content leave the base defaults alone; option must not be null,
        /// because its Length is read. The option is applied first, then the file name, display
        /// name and content. The part is always labelled "attachment" last.
        /// </summary>
        public MailAttachment(string fileName, string displayName, SharedCore.StreamAdapter content, string option)
        {
            if (option.Length > 0)
            {
                _soB(option);
            }
            if (fileName.Length > 0)
            {
                SetFileName(fileName);
            }
            if (displayName.Length > 0)
            {
                SetDisplayName(displayName);
            }
            if (content != null)
            {
                SetContent(content);
            }
            _NTB("attachment");
        }
        public string GetFileName()
        {
            return _Ahc();
        }
        public SharedCore.StreamAdapter GetEncoding()
        {
            return _WFc();
        }
        /// <summary>
        /// When GetEncoding returns a value, the new display name is also passed to _51b.
        /// </summary>
        public override void SetDisplayName(string value)
        {
            base.SetDisplayName(value);
            if (GetEncoding() != null)
            {
                _51b(value);
            }
        }
        public void SetFileName(string value)
        {
            _CiB(value);
        }
        /// <summary>
        /// For non-null content, _51b receives _Toc()'s value before the content is stored.
        /// </summary>
        public void SetContent(SharedCore.StreamAdapter content)
        {
            if (content != null)
            {
                _51b(_Toc());
            }
            _ClB(content);
        }
        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone shares any referenced objects, such
        /// as content, with the original.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}
