/*
 * Compares two strings in natural order. It walks both strings together, comparing each pair of
 * digit runs by numeric value and every other character singly, culture-aware and
 * case-insensitive, and stops at the first difference.
 */
namespace Valvavel.Components.ElsterControl20
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// Natural order as the Windows Explorer sorts (StrCmpLogicalW): case is ignored and runs of
    /// digits compare by their number, so "Firma 2" comes before "Firma 10". Null sorts first.
    /// </summary>
    public class LogicalStringComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (x == null) return -1;
            if (y == null) return 1;

            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    int startX = i, startY = j;
                    while (i < x.Length && char.IsDigit(x[i])) i++;
                    while (j < y.Length && char.IsDigit(y[j])) j++;
                    // Example: in "Firma 2" and "Firma 10" the first six characters match. The
                    // runs "2" and "10" then meet, and CompareNumbers returns a negative result.
                    var result = CompareNumbers(x.Substring(startX, i - startX), y.Substring(startY, j - startY));
                    if (result != 0) return result;
                }
                else
                {
                    var result = string.Compare(x, i, y, j, 1, CultureInfo.CurrentCulture, CompareOptions.IgnoreCase);
                    if (result != 0) return result;
                    i++;
                    j++;
                }
            }

            // When every compared part is equal, the string with fewer characters left sorts
            // first, so "abc" comes before "abcd".
            return (x.Length - i).CompareTo(y.Length - j);
        }

        private static int CompareNumbers(string x, string y)
        {
            var trimmedX = x.TrimStart('0');
            var trimmedY = y.TrimStart('0');
            // The trimmed length decides first, so "10" sorts after "9". "007" and "7" tie here
            // and in the ordinal compare, and "7" comes first by its raw length.
            if (trimmedX.Length != trimmedY.Length) return trimmedX.Length.CompareTo(trimmedY.Length);
            var result = string.CompareOrdinal(trimmedX, trimmedY);
            // Equal numbers: fewer leading zeros first.
            return result != 0 ? result : x.Length.CompareTo(y.Length);
        }
    }
}
