/*
 * Converts between raw bytes, numbers, time values and display text for the rest of the program.
 * Byte arrays become strings by a zero-terminated or fixed-length copy. Doubles become fixed-width
 * text, scaled by powers of a thousand with an exponent suffix, and durations become text with a
 * unit suffix. T64 values count 1 ns steps from the epoch t0 built in those methods, and calendar
 * values are packed into 6- and 16-byte layouts, plain binary or BCD, which the RtcPrint methods
 * turn back into text. Many methods share the one static StringBuilder StrSb: each clears it first
 * and returns a ToString copy, so a returned string is not changed by later calls.
 */
using System;
using System.Globalization;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;

public static class StrUtils
{
    // *** Byte array to strings ***
    private static StringBuilder StrSb = new StringBuilder();

    /// <summary>
    /// Reads from offs up to, but not including, the first zero byte, and widens each byte to the
    /// char with the same code; if no zero byte comes before the end of the array, the indexer
    /// throws IndexOutOfRangeException.
    /// </summary>
    public static string GetString(byte[] data, uint offs)
    {
        StrSb.Length = 0;
        while (data[offs] != 0)
        {
            StrSb.Append((char)data[offs]);
            offs++;
        }
        return StrSb.ToString();
    }

    /// <summary>
    /// Copies exactly len bytes starting at offs with no stop at zero, so any embedded zero bytes
    /// become '\0' chars in the result.
    /// </summary>
    public static string GetString(byte[] data, uint offs, uint len)
    {
        StrSb.Length = 0;
        for (int i = 0; i < len; i++)
        {
            StrSb.Append((char)data[offs + i]);
        }
        return StrSb.ToString();
    }

    /// <summary>
    /// Builds a banner made of two CRLF pairs, twenty dashes, the text p, twenty more dashes and
    /// two more CRLF pairs.
    /// </summary>
    public static string Separator(string p)
    {
        StrSb.Length = 0;
        StrSb.Append("\r\n\r\n");
        StrSb.Append('-', 20);
        StrSb.Append(p);
        StrSb.Append('-', 20);
        StrSb.Append("\r\n\r\n");
        return StrSb.ToString();
    }

    // US number format instance to output consistent floating point numbers.
    public static NumberFormatInfo UsNF = (new CultureInfo("en-US", false)).NumberFormat;

    // *** Floating point numbers ***

    public static string D2S(double d)
    {
        StrSb.Length = 0;
        D2S_Internal(d, StrSb);
        return StrSb.ToString();
    }

    /// <summary>
    /// Recursive worker that appends to s. In each range from 0.1 up to 1000, the integer and
    /// fraction digits add up to a fixed width so that columns line up, e.g. 3.5 gives "3.5000000"
    /// and 42 gives "42.000000".
    /// </summary>
    private static void D2S_Internal(double d, StringBuilder s)
    {
        int exp = 0;

        if (double.IsPositiveInfinity(d))
        {
            s.Append("+Inf");
            return;
        }
        if (double.IsNegativeInfinity(d))
        {
            s.Append("-Inf");
            return;
        }
        // The sign is written once here and d is made positive, so the range tests and the
        // recursive calls only see non-negative values; NaN fails every comparison below, so
        // nothing is appended for it.
        if (d < 0)
        {
            s.Append('-');
            d = -d;
        }
        // Regular numbers
        if (d >= 100 && d < 1000)
        {
            s.Append(d.ToString("000.00000", UsNF));
            return;
        }
        if (d >= 10 && d < 100)
        {
            s.Append(d.ToString("00.000000", UsNF));
            return;
        }
        if (d >= 1 && d < 10)
        {
            s.Append(d.ToString("0.0000000", UsNF));
            return;
        }
        if (d >= 0.1 && d < 1)
        {
            s.Append(d.ToString("0.00000000", UsNF));
            return;
        }
        // Zeroes
        if (d == 0)
        {
            s.Append("0.00");
            return;
        }
        // Too big numbers - scale down to 1 ... 1000
        if (d >= 1000)
        {
            // Example: 12345.678 is divided once to 12.345678 with exp 3, the recursive call
            // formats that as "12.345678", and the output is "12.345678e3"; the exponent is always
            // a multiple of 3.
            while (d >= 1000)
            {
                d /= 1000;
                exp += 3;
            }
            D2S_Internal(d, s);
            s.Append('e');
            s.Append(exp.ToString());
            return;
        }
        // Too small numbers - scale up to 0.1 ... 100
        if (d < 0.1)
        {
            // Example: 0.00123 is scaled to 1.23 with exp -3 and prints as "1.2300000e-3"; the
            // loop stops once d is at least 0.1, so the recursive call lands in one of the regular
            // ranges.
            while (d < 0.1)
            {
                d *= 1000;
                exp -= 3;
            }
            D2S_Internal(d, s);
            s.Append('e');
            s.Append(exp.ToString());
        }
    }

    /// <summary>
    /// Rounds d to the nearest multiple of resolution, e.g. 3.14159 with resolution 0.01 becomes
    /// 314 * 0.01, then prints it with the current culture's default ToString rather than UsNF.
    /// </summary>
    public static string D2S(double d, double resolution)
    {
        d = (Int32)Math.Round(d / resolution) * resolution;
        return d.ToString();
    }

    public static string D2S_LowRes(double d)
    {
        StrSb.Length = 0;
        LowResD2S_Internal(d, StrSb);
        return StrSb.ToString();
    }

    /// <summary>
    /// Uses the same sign handling, ranges and exponent scheme as D2S_Internal but with fewer
    /// digits: whole numbers from 10 up and one decimal below 10, so 0.00123 prints as "1.2e-3".
    /// </summary>
    private static void LowResD2S_Internal(double d, StringBuilder s)
    {
        int exp = 0;

        if (double.IsPositiveInfinity(d))
        {
            s.Append("+Inf");
            return;
        }
        if (double.IsNegativeInfinity(d))
        {
            s.Append("-Inf");
            return;
        }
        if (d < 0)
        {
            s.Append('-');
            d = -d;
        }
        // Regular numbers
        if (d >= 100 && d < 1000)
        {
            s.Append(d.ToString("0", UsNF));
            return;
        }
        if (d >= 10 && d < 100)
        {
            s.Append(d.ToString("0", UsNF));
            return;
        }
        if (d >= 1 && d < 10)
        {
            s.Append(d.ToString("0.0", UsNF));
            return;
        }
        if (d >= 0.1 && d < 1)
        {
            s.Append(d.ToString("0.0", UsNF));
            return;
        }
        // Zeroes
        if (d == 0)
        {
            s.Append("0.0");
            return;
        }
        // Too big numbers - scale down to 1 ... 1000
        if (d >= 1000)
        {
            while (d >= 1000)
            {
                d /= 1000;
                exp += 3;
            }
            LowResD2S_Internal(d, s);
            s.Append('e');
            s.Append(exp.ToString());
            return;
        }
        // Too small numbers - scale up to 0.1 ... 100
        if (d < 0.1)
        {
            while (d < 0.1)
            {
                d *= 1000;
                exp -= 3;
            }
            LowResD2S_Internal(d, s);
            s.Append('e');
            s.Append(exp.ToString());
        }
    }

    // Nice format for showing time in seconds (s), ms, us, ns, ps or smaller. A bit crude and dependent.
    public static string D2Time(double time)
    {
        // Each threshold sits at half of the next larger unit, so 0.25 s prints as "250ms" while
        // 0.5 s falls through to the seconds path; magnitudes below 0.5 ps print as "0.0".
        double abst = Math.Abs(time);
        if (abst < 5e-13)
            return "0.0";
        if (abst < 5e-10)
            return string.Format("{0:g6}ps", time * 1e12);
        if (abst < 5e-07)
            return string.Format("{0:g6}ns", time * 1e9);
        if (abst < 5e-04)
            return string.Format("{0:g6}us", time * 1e6);
        if (abst < 5e-1)
            return string.Format("{0:g6}ms", time * 1e3);
        // From half a second up, truncating division splits off whole days, hours and minutes, and
        // the seconds left over keep their fraction; 3725 s gives hours 1, mins 2 and time 5,
        // printed as "1h:2min:5s".
        int days = (int)(time / 86400);
        time -= days * 86400;
        int hours = (int)(time / 3600);
        time -= hours * 3600;
        int mins = (int)(time / 60);
        time -= mins * 60;
        if (days > 0)
            return string.Format("{0}day:{1}h:{2}min:{3:g6}s", days, hours, mins, time);
        if (hours > 0)
            return string.Format("{0}h:{1}min:{2:g6}s", hours, mins, time);
        if (mins > 0)
            return string.Format("{0}min:{1:g6}s", mins, time);
        return string.Format("{0:g6}s", time);
    }

    /// <summary>
    /// Uses the same small-unit thresholds as D2Time, but larger values are shown with one decimal
    /// in a single unit chosen by magnitude; for example, 90 s is below 1800 and prints as "1.5m".
    /// </summary>
    public static string D2TimeLowRes(double time)
    {
        double abst = Math.Abs(time);
        if (abst < 5e-13)
            return "0.0";
        if (abst < 5e-10)
            return string.Format("{0:f1}ps", time * 1e12);
        if (abst < 5e-07)
            return string.Format("{0:f1}ns", time * 1e9);
        if (abst < 5e-04)
            return string.Format("{0:f1}us", time * 1e6);
        if (abst < 5e-1)
            return string.Format("{0:f1}ms", time * 1e3);
        if (abst < 30)
            return string.Format("{0:f1}s", time);
        if (abst < 1800)
            return string.Format("{0:f1}m", time / 60);
        if (abst < 43200)
            return string.Format("{0:f1}h", time / 3600);
        return string.Format("{0:f1}d", time / 86400);
    }

    /// <summary>
    /// A T64 unit is 1/100 of a .NET tick, so dividing by 100 gives ticks and drops any remainder
    /// below 100 ns; the result is shown to microseconds with a literal " UTC" appended.
    /// </summary>
    public static string Format_T64(UInt64 time)
    {
        DateTime dt;
        StrSb.Length = 0;
        DateTime t0 = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        dt = t0 + new System.TimeSpan((long)(time / 100));
        StrSb.Append(dt.ToString("yyyy'-'MM'-'dd HH':'mm':'ss'.'ffffff") + " UTC");
        return StrSb.ToString();
    }

    // Return T64 number as a DateTime structure.
    public static DateTime T64_Datetime(UInt64 time)
    {
        DateTime t0 = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        const UInt64 div = 100;
        DateTime dt = t0 + new System.TimeSpan((long)(time / div));
        return dt;
    }

    // Convert string date to T64.
    public static UInt64 DateTime_T64(string dt)
    {
        // Parses with DateTime.Parse under the current culture's rules, then converts through the
        // DateTime overload below.
        return DateTime_T64(DateTime.Parse(dt));
    }

    /// <summary>
    /// Inverse of T64_Datetime: the ticks since t0 are multiplied by 100, so a time one second
    /// after t0 (10,000,000 ticks) gives 1,000,000,000. DateTime subtraction ignores DateTimeKind,
    /// so a local dt is counted as if it were UTC.
    /// </summary>
    public static UInt64 DateTime_T64(DateTime dt)
    {
        DateTime t0 = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        TimeSpan s = dt - t0;
        const UInt64 mult = 100;
        UInt64 t64 = (UInt64)s.Ticks * mult;
        return t64;
    }

    // ***** Formated print of integers. A little bit ineffective *****
    public static void FormatBinary(UInt64 u, StringBuilder sb, byte nbit)
    {
        // With nbit 0 the scan starts at bit 31 and skips leading zeros until the first 1; for u
        // == 0 a single "0" is still written, because the digit at mask 1 is always printed,
        // giving "0b0".
        UInt64 mask = 0x80000000;
        UInt64 nupper;
        bool on = false;
        sb.Append("0b");
        nupper = u;
        // A nonzero nbit starts the scan at bit nbit-1 with on already set, so leading zeros are
        // printed too; nbit 8 with u 5 gives "0b00000101".
        if (nbit > 0)
        {
            mask = (UInt64)1 << (nbit - 1);
            on = true;
        }
        while (mask != 0)
        {
            if ((mask & nupper) != 0)
            {
                sb.Append("1");
                on = true;
            }
            else
            {
                if (on || mask == 1)
                {
                    sb.Append("0");
                }
            }
            mask >>= 1;
        }
    }

    public static string FormatBinary(UInt64 u, byte nbit)
    {
        StrSb.Length = 0;
        FormatBinary(u, StrSb, nbit);
        return StrSb.ToString();
    }

    // Convert a string of binary digits to an integer value.
    public static UInt64 ParseBinary(string text)
    {
        UInt64 val = 0;
        for (int i = 0; i < text.Length; i++)
        {
            // The value is shifted before each digit is tested, so "101" yields 5; an empty string
            // gives 0, any char other than '0' or '1' throws FormatException, and digits beyond 64
            // push the earliest bits out of the top.
            val <<= 1;
            if (text[i] != '0')
            {
                if (text[i] == '1')
                    val |= 1;
                else
                    throw new FormatException("Binary number format error");
            }
        }
        return val;
    }

    // Format a 32-bit count of 200 ms ticks as hours, minutes and seconds.
    public static string FormatT32_200ms(UInt32 ticks)
    {
        // Splits the tick count at 18000 per hour, 300 per minute and 5 per second; the last
        // remainder (0 to 4) times 2 is the tenths digit. Example: 18306 leaves 306 after 1 hour,
        // 6 after 1 minute and 1 after 1 second, so it prints "0001h 01m:01.2s".
        StrSb.Length = 0;
        // Each hour = 18000 x 200ms
        UInt32 div = ticks / 18000;
        ticks -= div * 18000;
        // Each minute=
        UInt32 mins = ticks / 300;
        ticks -= mins * 300;
        // Each second=
        UInt32 secs = ticks / 5;
        ticks -= secs * 5;
        StrSb.AppendFormat("{0:d4}h {1:d2}m:{2:d2}.{3}s", div, mins, secs, (ticks * 2));
        return StrSb.ToString();
    }

    // Parse a T32_200ms formated string back to a number
    public static UInt32 ParseT32_200ms(string s)
    {
        Regex pattern = new Regex(@"\d+h{1}\s*\d+m{1}\s*:\s*\d+.\d+s");
        // Lowercasing before the match lets uppercase H, M and S unit letters through both the
        // pattern and the IndexOf searches below.
        s = s.ToLower();
        if (!pattern.Match(s).Success)
            throw new FormatException("T32_200ms parsing error");

        // Each field is cut between markers: hours come before the first 'h', minutes lie between
        // 'h' and the first 'm', and seconds lie between ':' and the first 's'; UInt32.Parse
        // accepts the space left in front of the minutes.
        int i = s.IndexOf('h');
        UInt32 hrs = UInt32.Parse(s.Substring(0, i));
        int prev = i;

        i = s.IndexOf('m');
        UInt32 mins = UInt32.Parse(s.Substring(prev + 1, i - (prev + 1)));

        prev = s.IndexOf(':');
        i = s.IndexOf('s');
        double secs = StrUtils.ParseDouble(s.Substring(prev + 1, i - (prev + 1)));

        // Recombines the fields at 5 ticks per second and rounds; "0001h 01m:01.2s" gives (61 * 60
        // + 1.2) * 5 = 18306, which matches FormatT32_200ms.
        UInt32 val = (UInt32)Math.Round(((((double)hrs) * 60 + mins) * 60 + secs) * 5);

        return val;
    }

    // Parse a T64 formated string back to a number
    private static DateTime t64_base = new DateTime(2000, 1, 1);
    /// <summary>
    /// The seven 'f' digits give full tick resolution in the fractional part.
    /// </summary>
    private static string t64_fmt = "yyyy/MM/dd - HH:mm:ss:fffffff";
    public static ulong ParseT64(string s)
    {
        // t64_base has DateTimeKind.Unspecified, but subtraction ignores kind, so the count starts
        // from the same instant value as t0; ticks times 100 gives T64 units.
        return ((ulong)((DateTime.ParseExact(s, t64_fmt, CultureInfo.InvariantCulture) - t64_base).Ticks * 100));
    }

    /// <summary>
    /// Convert any valid string to a double value ("123.456" or "123,456"), 0 for errors
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    public static double ParseDouble(string s)
    {
        // Commas are turned into dots so that either decimal separator parses under UsNF; text
        // that still fails to parse is logged through LOG.Info and yields 0, and an empty string
        // also yields 0.
        string s1 = s.Replace(',', '.');
        double val = 0;

        if (!string.IsNullOrEmpty(s))
        {
            try
            {
                val = double.Parse(s1, UsNF);
            }
            catch
            {
                LOG.Info(string.Format("Cannot parse double value '{0}'", s));
            }
        }
        return val;
    }

    private static DateTime ParseDate(string dt)
    {
        // All spaces are removed first, so input with spaces around the dash still matches the
        // exact "yyyy/MM/dd-HH:mm:ss" pattern; a mismatch makes ParseExact throw FormatException.
        dt = dt.Replace(" ", "");
        DateTime date = DateTime.ParseExact(dt, "yyyy/MM/dd-HH:mm:ss",
                                 CultureInfo.InvariantCulture);
        return date;
    }

    // *** Date conversions ***
    public static byte[] DateTime_TB48(string dt)
    {
        return DateTime_TB48(ParseDate(dt));
    }

    /// <summary>
    /// TB48 layout: bytes 0 to 5 hold the hour, minute, second, month, day and the year minus 2000,
    /// each in plain binary.
    /// </summary>
    public static byte[] DateTime_TB48(DateTime dt)
    {
        byte[] dr = new byte[6];
        dr[0] = (byte)dt.Hour;
        dr[1] = (byte)dt.Minute;
        dr[2] = (byte)dt.Second;
        dr[3] = (byte)(dt.Month);
        dr[4] = (byte)(dt.Day);
        dr[5] = (byte)(dt.Year - 2000);
        return dr;
    }

    public static DateTime TB48_DateTime(byte[] data)
    {
        // Reads the TB48 layout back; fields out of range make the DateTime constructor throw
        // ArgumentOutOfRangeException.
        return new DateTime(data[5] + 2000, data[3], data[4], data[0], data[1], data[2]);
    }

    public static byte[] DateTime_TB128(string dt)
    {
        return DateTime_TB128(ParseDate(dt));
    }

    /// <summary>
    /// 16-byte layout: the time is in bytes 0 to 2, the weekday in byte 8, and the month, day and
    /// year minus 2000 in bytes 9 to 11; every other byte stays zero.
    /// </summary>
    public static byte[] DateTime_TB128(DateTime dt)
    {
        byte[] dr = new byte[16];
        dr[0] = (byte)dt.Hour;
        dr[1] = (byte)dt.Minute;
        dr[2] = (byte)dt.Second;
        // DayOfWeek runs from 0 (Sunday) to 6; remapping 0 to 7 makes the stored weekday run from
        // 1 (Monday) to 7 (Sunday).
        dr[8] = (byte)(dt.DayOfWeek);
        // 0 = sunday, conversion needed.
        if (dr[8] == 0) dr[8] = 7;
        dr[9] = (byte)(dt.Month);
        dr[10] = (byte)(dt.Day);
        dr[11] = (byte)(dt.Year - 2000);
        return dr;
    }

    public static byte[] DateTime_TD48(string dt)
    {
        return DateTime_TD48(ParseDate(dt));
    }

    public static byte[] DateTime_TD48(DateTime dt)
    {
        byte[] dr = new byte[6];
        // Same field order as TB48, but each field is BCD-encoded, so minute 45 is stored as 0x45.
        dr[0] = BinToBcd((byte)(dt.Hour));
        dr[1] = BinToBcd((byte)(dt.Minute));
        dr[2] = BinToBcd((byte)(dt.Second));
        dr[3] = BinToBcd((byte)(dt.Month));
        dr[4] = BinToBcd((byte)(dt.Day));
        dr[5] = BinToBcd((byte)(dt.Year - 2000));
        return dr;
    }

    public static byte[] DateTime_TD128(string dt)
    {
        return DateTime_TD128(ParseDate(dt));
    }

    public static byte[] DateTime_TD128(DateTime dt)
    {
        byte[] dr = new byte[16];
        dr[0] = BinToBcd((byte)dt.Hour);
        dr[1] = BinToBcd((byte)dt.Minute);
        dr[2] = BinToBcd((byte)dt.Second);
        // The weekday stays plain binary even in this BCD layout; the values 1 to 7 are the same
        // in both encodings.
        dr[8] = (byte)(int)dt.DayOfWeek;
        // 0 = sunday, conversion needed.
        if (dr[8] == 0) dr[8] = 7;
        dr[9] = BinToBcd((byte)dt.Month);
        dr[10] = BinToBcd((byte)dt.Day);
        dr[11] = BinToBcd((byte)(dt.Year - 2000));
        return dr;
    }

    // *** RTC printout ***
    public static string RtcPrint_Bcd16byte(byte[] Data)
    {
        StringBuilder sb = new StringBuilder();

        // Each BCD byte is split into its high nibble (tens) and low nibble (units), which are
        // printed side by side, so 0x24 prints as "24"; the month is rebuilt as a number so that
        // MonthName can format it.
        int dec = Data[11] & 0xf;
        int hex = Data[11] >> 4;
        int date = Data[9] & 0xF;
        int month = (Data[9] >> 4) & 0xF;
        byte MOT = (byte)(date + month * 10);

        int dec_d0 = Data[10] & 0xF;
        int hex_d0 = Data[10] >> 4;

        sb.AppendFormat("20{0}{1}/{2}/{3}{4}",
                        hex, dec, MonthName(MOT), hex_d0, dec_d0);

        sb.Append(" - ");

        int dec_h = Data[0] & 0xF;
        int hex_h = Data[0] >> 4;
        int dec_m = Data[1] & 0xF;
        int hex_m = Data[1] >> 4;
        int dec_s = Data[2] & 0xF;
        int hex_s = Data[2] >> 4;
        sb.AppendFormat("{0}{1}:{2}{3}:{4}{5}",
                        hex_h, dec_h, hex_m, dec_m, hex_s, dec_s);

        // 12h mode
        if ((Data[3] & 0x2) > 0)
        {
            // Bit 1 of byte 3 turns on the AM/PM suffix and bit 0 then picks PM over AM; the hour
            // digits are printed unchanged either way.
            if ((Data[3] & 0x1) > 0) sb.Append(" PM");
            else sb.Append(" AM");
        }
        return sb.ToString();
    }

    public static string RtcPrint_Bcd6byte(byte[] Data)
    {
        StringBuilder sb = new StringBuilder();

        // Same decoding as RtcPrint_Bcd16byte, with the TD48 positions (byte 3 month, 4 day, 5
        // year) and no AM/PM flag.
        int dec = Data[5] & 0xf;
        int hex = Data[5] >> 4;
        int date = Data[3] & 0xF;
        int month = (Data[3] >> 4) & 0xF;
        byte MOT = (byte)(date + month * 10);

        int dec_d0 = Data[4] & 0xF;
        int hex_d0 = Data[4] >> 4;

        sb.AppendFormat("20{0}{1}/{2}/{3}{4}",
                        hex, dec, MonthName(MOT), hex_d0, dec_d0);

        sb.Append(" - ");

        int dec_h = Data[0] & 0xF;
        int hex_h = Data[0] >> 4;
        int dec_m = Data[1] & 0xF;
        int hex_m = Data[1] >> 4;
        int dec_s = Data[2] & 0xF;
        int hex_s = Data[2] >> 4;
        sb.AppendFormat("{0}{1}:{2}{3}:{4}{5}",
                        hex_h, dec_h, hex_m, dec_m, hex_s, dec_s);

        return sb.ToString();
    }

    public static string RtcPrint_Bin16byte(byte[] Data)
    {
        StringBuilder sb = new StringBuilder();

        // Fields are plain binary, printed two digits each; byte 9 goes in the month position and
        // byte 10 in the day position, as in the TB128 layout.
        byte year = Data[11];
        byte date = Data[9];
        byte month = Data[10];

        sb.AppendFormat("20{0:d2}/{1}/{2}", year, MonthName(date), month);

        sb.Append(" - ");

        byte hour = Data[0];
        byte min = Data[1];
        byte sec = Data[2];

        sb.AppendFormat("{0:d2}:{1:d2}:{2:d2}", hour, min, sec);

        // 12h mode
        if ((Data[3] & 0x2) > 0)
        {
            if ((Data[3] & 0x1) > 0) sb.Append(" PM");
            else sb.Append(" AM");
        }
        return sb.ToString();
    }

    public static string RtcPrint_Bin6byte(byte[] Data)
    {
        StringBuilder sb = new StringBuilder();

        // 6-byte binary version: byte 3 goes in the month position and byte 4 in the day position,
        // as in the TB48 layout.
        byte year = Data[5];
        byte date = Data[3];
        byte month = Data[4];

        sb.AppendFormat("20{0:d2}/{1}/{2}", year, MonthName(date), month);

        sb.Append(" - ");

        byte hour = Data[0];
        byte min = Data[1];
        byte sec = Data[2];

        sb.AppendFormat("{0:d2}:{1:d2}:{2:d2}", hour, min, sec);

        return sb.ToString();
    }

    private static string MonthName(byte month)
    {
        // Gives the month as a two-digit number, not as a name.
        return string.Format("{0:d2}", month);
    }

    // *** Other utilities ***
    public static byte BinToBcd(byte b)
    {
        byte h;

        // Example: 45 gives tens 4 in the high nibble and units 5 in the low nibble, so the result
        // is 0x45.
        h = (byte)(b / 10);
        return (byte)(((byte)(b % 10)) | (h << 4));
    }

    public static byte BcdToBin(byte b)
    {
        byte h;

        h = (byte)(b >> 4);
        // Example: 0x45 gives 4 * 10 + 5 = 45.
        return (byte)(((byte)(b & 0xf)) + h * 10);
    }

    public static string DataLenToStr(UInt64 byte_len)
    {
        // Thresholds are powers of 1024; 1536 bytes prints as "1.5 kByte", megabytes show two
        // decimals and gigabytes show three.
        if (byte_len < 1024)
            return string.Format("{0} bytes", byte_len);
        if (byte_len < (1024 * 1024))
        {
            double kb = (double)byte_len / 1024;
            return string.Format("{0:f1} kByte", kb);
        }
        if (byte_len < (1024 * 1024 * 1024))
        {
            double mb = (double)byte_len / (1024 * 1024);
            return string.Format("{0:f2} MByte", mb);
        }
        else
        {
            double gb = (double)byte_len / (1024 * 1024);
            gb /= 1024;
            return string.Format("{0:f3} GByte", gb);
        }
    }
}
