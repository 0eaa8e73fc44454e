using System;

public static class StringExtensions
{
    /// <summary>
    /// Ordinal equality; a null string equals only null.
    /// </summary>
    public static bool EqualsOrdinal(this string value, string other)
    {
        return string.Equals(value, other, StringComparison.Ordinal);
    }
}
