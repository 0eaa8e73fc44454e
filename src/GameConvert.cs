using System;
using System.Globalization;

/// <summary>
/// Tolerant conversions of untyped values (JSON values, GObject.data, text). They never throw:
/// null, empty or unreadable input gives 0, false or "".
/// </summary>
public static class GameConvert
{
    public static int IntConvert(object value)
    {
        long number = LongConvert(value);
        return number > int.MaxValue || number < int.MinValue ? 0 : (int)number;
    }

    /// <summary>
    /// Whole numbers are read exactly; fractions are cut toward zero ("3.7" gives 3).
    /// </summary>
    public static long LongConvert(object value)
    {
        long number;
        if (long.TryParse(StringConvert(value).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
        {
            return number;
        }
        double real = DoubleConvert(value);
        return real >= long.MaxValue || real <= long.MinValue ? 0 : (long)real;
    }

    public static float FloatConvert(object value)
    {
        return (float)DoubleConvert(value);
    }

    /// <summary>
    /// A bool gives 1 or 0.
    /// </summary>
    public static double DoubleConvert(object value)
    {
        string text = StringConvert(value).Trim();
        bool parsed;
        if (bool.TryParse(text, out parsed))
        {
            return parsed ? 1 : 0;
        }
        double number;
        if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number)
            && !double.IsNaN(number) && !double.IsInfinity(number))
        {
            return number;
        }
        return 0;
    }

    /// <summary>
    /// true for "true" in any case (or a true bool), or a number other than 0.
    /// </summary>
    public static bool BoolConvert(object value)
    {
        bool parsed;
        return bool.TryParse(StringConvert(value).Trim(), out parsed) ? parsed : DoubleConvert(value) != 0;
    }

    /// <summary>
    /// null gives ""; numbers and JSON values are written as invariant text.
    /// </summary>
    public static string StringConvert(object value)
    {
        IFormattable formattable = value as IFormattable;
        if (formattable != null)
        {
            return formattable.ToString(null, CultureInfo.InvariantCulture);
        }
        return value == null ? string.Empty : value.ToString();
    }
}
