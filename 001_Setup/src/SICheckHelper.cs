/*
 * Compares dotted version strings number by number; null counts as empty, and a missing or
 * non-numeric part counts as 0. So "4.0" equals "4.0.0", "4.10" is newer than "4.9", and "4.5.2"
 * against "4.6" stops at 5 < 6 and gives -1.
 */
using System;

namespace Setup
{
    public class SICheckHelper
    {
        /// <summary>
        /// 逐段按数字比较版本号
        /// </summary>
        /// <returns>a较新大于0，相同等于0，较旧小于0</returns>
        public static int CompareVersion(string a, string b)
        {
            string[] partsA = (a ?? string.Empty).Split('.');
            string[] partsB = (b ?? string.Empty).Split('.');
            for (int i = 0; i < Math.Max(partsA.Length, partsB.Length); i++)
            {
                long x = 0, y = 0;
                // A failed parse leaves x at 0, so "4.x" compares as "4.0".
                if (i < partsA.Length) long.TryParse(partsA[i].Trim(), out x);
                if (i < partsB.Length) long.TryParse(partsB[i].Trim(), out y);
                if (x != y)
                    return x > y ? 1 : -1;
            }
            return 0;
        }
    }
}
