/*
 * Converts integers and doubles into Chinese numeral text, builds random alphanumeric strings, and
 * shortens coin amounts with the 万 and 亿 units. The methods are static and do not call one
 * another.
 */
using UnityEngine;
using System.Text;
using System.Linq;
using System.Text.RegularExpressions;
using System;

public class NumberUtils
{
    public static string NumToChinese(int num)
    {
        // The custom format string puts placeholder letters between the digit positions. The regex
        // then removes leading zeros and runs of zeros along with their placeholders. Each
        // remaining character is looked up by its offset from '-' in the character string, so '-'
        // becomes 负.
        string result = Regex.Replace(Regex.Replace(num.ToString("#L#E#D#C#K#E#D#C#J#E#D#C#I#E#D#C#H#E#D#C#G#E#D#C#F#E#D#C#.0B0A"),
         @"((?<=-|^)[^1-9]*)|((?'z'0)[0A-E]*((?=[1-9])|(?'-z'(?=[F-L\.]|$))))|((?'b'[F-L])(?'z'0)[0A-L]*((?=[1-9])|(?'-z'(?=[\.]|$))))",
         "${b}${z}"), ".", m => "负 空零一二三四五六七八九空空空空空空空分角十百千万亿兆京垓秭穰"[m.Value[0] - '-'].ToString()).TrimEnd();
        // Numbers from 10 to 19 lose their first character, so they read as 十 followed by the ones
        // digit, with no leading 一.
        if (num >= 10 && num < 20)
        {
            result = result.Substring(1);
        }
        return result;
    }

    /// <summary>
    /// 获取随机数字符串方法
    /// </summary>
    /// <param name="length">随机数的长度</param>
    /// <returns></returns>
    public static string getRandomString(int length)
    {
        string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        StringBuilder builder = new StringBuilder();

        for (int i = 0; i < length; i++)
        {
            // The int overload of Range excludes its upper bound, so index runs from 0 to 61 over
            // the 62 characters. A length of zero or less returns an empty string.
            int index = UnityEngine.Random.Range(0, chars.Count());
            builder.Append(chars.ElementAt(index));
        }

        return builder.ToString();
    }

    public static string ConvertToChinese(double dou)
    {
        string[] nums = new string[] { "零", "一", "二", "三", "四", "五", "六", "七", "八", "九" };
        string[] unit = new string[] { "", "十", "百", "千", "万", "十", "百", "千", "亿", "十", "百", "千", "兆" };

        string strNum = dou.ToString();
        string strInt = String.Empty;
        string strDec = String.Empty;

        int nPos = 0;
        nPos = strNum.IndexOf(".");
        string strRes = String.Empty;
        // Only the part before the decimal point is kept and strDec stays empty, so 12.7 is
        // converted as 12.
        if (nPos > -1)
        {
            strInt = strNum.Substring(0, nPos);
            strDec = "";
        }
        else
        {
            strInt = strNum;
        }

        if (!String.IsNullOrEmpty(strInt))
        {
            nPos = 0;
            // Walking the digits from the right pairs each one with its place unit, so 1005 builds
            // 1千0百0十5 before the digits are swapped for characters.
            foreach (char c in strInt.Reverse())
            {
                strRes = c.ToString() + unit[nPos] + strRes;
                nPos++;
            }
        }
        for (int i = 0; i < 10; i++)
        {
            strRes = strRes.Replace(i.ToString(), nums[i]);
        }
        // These replacements collapse runs of zeros. 一千零百零十五 becomes 一千零五, and 10000 passes
        // through 一万零 and ends as 一万 once the trailing 零 is removed.
        strRes = Regex.Replace(strRes, "[零]+千", "零");
        strRes = Regex.Replace(strRes, "[零]+百", "零");
        strRes = Regex.Replace(strRes, "[零]+十", "零");
        strRes = Regex.Replace(strRes, "[零]+亿", "亿");
        strRes = Regex.Replace(strRes, "[零]+万", "万");
        strRes = Regex.Replace(strRes, "[零]+", "零");
        strRes = Regex.Replace(strRes, "(?<=.)零$", "");
        strRes = Regex.Replace(strRes, "亿[万|千|百|十]+", "亿");
        strRes = Regex.Replace(strRes, "万[千|百|十]+", "万");
        strRes = Regex.Replace(strRes, "仟[百|十]+", "千");
        strRes = Regex.Replace(strRes, "百十", "百");

        // Uses the same teen rule as NumToChinese: 12 first builds 一十二, which is cut to 十二, and 10
        // becomes 十.
        if (dou >= 10 && dou < 20)
        {
            strRes = strRes.Substring(1);
        }
        return strRes;
    }

    public static string getRealGold(int coin)
    {
        string real = "";
        // The thresholds are inclusive and the quotient is rounded to two places, so 123456 gives
        // 12.35万 and 150000000 gives 1.5亿. Below 10000 the plain number is returned.
        if (coin >= 100000000)
        {
            real = Math.Round((coin / (100000000f)), 2).ToString("0.##") + "亿";
        }
        else if (coin >= 10000)
        {
            real = Math.Round((coin / (10000f)), 2).ToString("0.##") + "万";
        }
        else
        {
            real = coin.ToString();
        }
        return real;
    }
}
