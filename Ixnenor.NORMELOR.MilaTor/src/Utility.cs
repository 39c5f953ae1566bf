/*
 * Splits src on delimiter into the caller's list, trimming each piece and dropping empty ones. For
 * example, " a | |b" with "|" appends "a" and "b".
 */
using System;
using System.Collections.Generic;

namespace Ixnenor.NORMELOR.MilaTor
{
    internal static class Utility
    {
        public static void Split(List<String> list, String src, String delimiter)
        {
            Int32 pos = 0;
            String result = "";

            do
            {
                pos = src.IndexOf(delimiter);
                if (-1 != pos)
                {
                    result = src.Substring(0, pos).Trim();
                    src = src.Substring(pos + delimiter.Length);
                }
                else
                {
                    result = src.Trim();
                }
                // A blank piece, such as the space between two delimiters, adds nothing.
                if (0 != result.Length)
                {
                    list.Add(result);
                }
            } while (-1 != pos);
        }
    }
}
