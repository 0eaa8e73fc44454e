using System;
using System.Globalization;
using Newtonsoft.Json.Linq;

/// <summary>
/// Tolerant conversions of untyped values (JSON values, GObject.data, text). They never throw:
/// null, empty or unreadable input gives 0, false or "".
/// </summary>
public static class GameConvert
{
    public static int IntConvert(object value)
    {
        long number = LongConvert(value);
        if (number > int.MaxValue || number < int.MinValue)
        {
            return 0;
        }
        return (int)number;
    }

    /// <summary>
    /// Whole numbers are read exactly; fractions are cut toward zero ("3.7" gives 3).
    /// </summary>
    public static long LongConvert(object value)
    {
        value = Unwrap(value);
        if (value == null)
        {
            return 0;
        }
        if (value is bool)
        {
            return (bool)value ? 1 : 0;
        }
        string text = value as string;
        if (text != null)
        {
            long parsed;
            if (long.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed))
            {
                return parsed;
            }
            return Truncate(DoubleConvert(text));
        }
        if (value is float || value is double || value is decimal)
        {
            return Truncate(DoubleConvert(value));
        }
        IConvertible convertible = value as IConvertible;
        if (convertible != null)
        {
            try
            {
                return convertible.ToInt64(CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return 0;
            }
        }
        return LongConvert(value.ToString());
    }

    public static float FloatConvert(object value)
    {
        return (float)DoubleConvert(value);
    }

    public static double DoubleConvert(object value)
    {
        value = Unwrap(value);
        if (value == null)
        {
            return 0;
        }
        if (value is bool)
        {
            return (bool)value ? 1 : 0;
        }
        string text = value as string;
        if (text != null)
        {
            double parsed;
            if (double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out parsed)
                && !double.IsNaN(parsed) && !double.IsInfinity(parsed))
            {
                return parsed;
            }
            return 0;
        }
        IConvertible convertible = value as IConvertible;
        if (convertible != null)
        {
            try
            {
                return convertible.ToDouble(CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return 0;
            }
        }
        return DoubleConvert(value.ToString());
    }

    /// <summary>
    /// true for a true bool, "true" in any case, or a number other than 0.
    /// </summary>
    public static bool BoolConvert(object value)
    {
        value = Unwrap(value);
        if (value == null)
        {
            return false;
        }
        if (value is bool)
        {
            return (bool)value;
        }
        string text = value as string;
        if (text != null)
        {
            bool parsed;
            if (bool.TryParse(text.Trim(), out parsed))
            {
                return parsed;
            }
        }
        return DoubleConvert(value) != 0;
    }

    /// <summary>
    /// null gives "".
    /// </summary>
    public static string StringConvert(object value)
    {
        value = Unwrap(value);
        if (value == null)
        {
            return string.Empty;
        }
        IFormattable formattable = value as IFormattable;
        if (formattable != null)
        {
            return formattable.ToString(null, CultureInfo.InvariantCulture);
        }
        return value.ToString();
    }

    /// <summary>
    /// A JSON value gives its plain value; another JSON token gives its text.
    /// </summary>
    private static object Unwrap(object value)
    {
        JValue jsonValue = value as JValue;
        if (jsonValue != null)
        {
            return jsonValue.Value;
        }
        JToken token = value as JToken;
        if (token != null)
        {
            return token.ToString();
        }
        return value;
    }

    private static long Truncate(double number)
    {
        if (double.IsNaN(number) || number >= long.MaxValue || number <= long.MinValue)
        {
            return 0;
        }
        return (long)number;
    }
}
