/*
 * Shortens a string to a maximum length and can mark the cut with two dots.
 */
using System;

namespace RPG
{
    public static class Extensions
    {
        public static string LimitLength(this String source, int maxLength, bool add_dots)
        {
            if (source.Length <= maxLength)
                return source;
            // The dots are appended after the cut, so the result can be maxLength + 2 long:
            // "abcdef" with 4 and true gives "abcd..".
            if (add_dots)
                return source.Substring(0, maxLength) + "..";
            else
                return source.Substring(0, maxLength);
        }
    }
}
