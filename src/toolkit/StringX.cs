/*
 * Extension helpers for cutting strings around a delimiter, plus a random code generator. The Sub*
 * methods compare candidate slices with == and fall back to def, or to the whole input when def is
 * null, if sep never occurs.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace torvolin.common.toolkit
{
public static class StringX
{
    public static string TrimStartString(this string s, string trim)
    {
        if (s.StartsWith(trim)) return s.Substring(trim.Length);
        return s;
    }

    public static string TrimEndString(this string s, string trim)
    {
        if (s.EndsWith(trim)) return s.Substring(0, s.Length - trim.Length);
        return s;
    }

    /// <summary>
    /// Substring before a delimiter
    /// </summary>
    public static string SubBefore(this string s, string sep, string? def = null)
    {
        // Takes the first match scanning forward, so "a=b=c" with "=" gives "a". If sep is longer
        // than s, the loop never runs and the fallback is returned.
        for (var i = 0; i <= s.Length - sep.Length; i++)
        {
            if (s.Substring(i, sep.Length) == sep)
                return s.Substring(0, i);
        }

        return def ?? s;
    }
    
    /// <summary>
    /// Substring after a delimiter
    /// </summary>
    public static string SubAfter(this string s, string sep, string? def = null)
    {
        // Takes the first match, so "a=b=c" with "=" gives "b=c".
        for (var i = 0; i <= s.Length - sep.Length; i++)
        {
            if (s.Substring(i, sep.Length) == sep)
                return s.Substring(i + sep.Length);
        }

        return def ?? s;
    }
    
    /// <summary>
    /// Substring before a delimiter, travels the string from end to start
    /// </summary>
    public static string SubBeforeLast(this string s, string sep, string? def = null)
    {
        // Scans backward from the last start where sep still fits, so "a=b=c" with "=" gives
        // "a=b".
        for (var i = s.Length - sep.Length; i > -1; i--)
        {
            if (s.Substring(i, sep.Length) == sep)
                return s.Substring(0, i);
        }

        return def ?? s;
    }
    
    /// <summary>
    /// Substring after a delimiter, travels the string from end to start
    /// </summary>
    public static string SubAfterLast(this string s, string sep, string? def = null)
    {
        // Takes the last match, so "a=b=c" with "=" gives "c".
        for (var i = s.Length - sep.Length; i > -1; i--)
        {
            if(s.Substring(i, sep.Length) == sep)
                return s.Substring(i + sep.Length);
        }

        return def ?? s;
    }
    
    /// <summary>
    /// One Random instance is shared by every call. Each character is drawn independently from the
    /// 36 uppercase letters and digits.
    /// </summary>
    private static Random random = new Random();
    public static string RandomString(int length)
    {
        const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        return new string(Enumerable.Repeat(chars, length)
            .Select(s => s[random.Next(s.Length)]).ToArray());
    }

    public static string[] SplitOnce(this string s, string sep)
    {
        // The result always has two elements. With no match the second is empty, so "key" gives
        // ["key", ""], while "a:b:c" on ":" gives ["a", "b:c"].
        var result = new string[] { "", "" };
        var index = s.IndexOf(sep);
        if (index == -1)
        {
            result[0] = s;
            return result;
        }
            
        result[0] = s.Substring(0, index);
        result[1] = s.Substring(index + sep.Length);
        return result;
    }
}
}
