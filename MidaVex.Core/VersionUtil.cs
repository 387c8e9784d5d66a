/*
 * Works on dot-separated version strings: it normalizes the segment count, compares versions
 * numerically and tests a fourth segment. Empty segments from repeated dots are dropped before any
 * of this.
 */
using System;
using System.Linq;

namespace MidaVex.Core
{
    internal static class VersionUtil
    {
        public static string RefineVersion(string originalVersion, int segmentCount = 3)
        {
            char[] separator = { '.' };

            string[] versionSegments = new string[segmentCount];
            string[] originalSegments = originalVersion.Split(separator, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < segmentCount; i++)
            {
                if (i < originalSegments.Length)
                {
                    versionSegments[i] = originalSegments[i];
                }
                else
                {
                    versionSegments[i] = "0";
                }
            }

            return string.Join(".", versionSegments);
        }

        public static int Compare(string versionA, string versionB)
        {
            char[] separator = { '.' };

            string[] versionSegmentsA = versionA.Split(separator, StringSplitOptions.RemoveEmptyEntries);
            string[] versionSegmentsB = versionB.Split(separator, StringSplitOptions.RemoveEmptyEntries);

            // Missing segments count as 0, so "1.2" equals "1.2.0". Segments compare as numbers,
            // so "1.10" is greater than "1.9". A non-numeric segment makes int.Parse throw
            // FormatException.
            for (int i = 0; i < Math.Max(versionSegmentsA.Length, versionSegmentsB.Length); i++)
            {
                int segmentA = i < versionSegmentsA.Length ? int.Parse(versionSegmentsA[i]) : 0;
                int segmentB = i < versionSegmentsB.Length ? int.Parse(versionSegmentsB[i]) : 0;

                if (segmentA > segmentB)
                {
                    return 1;
                }
                if (segmentA < segmentB)
                {
                    return -1;
                }
            }

            return 0;
        }


        public static bool IsDev(this string version)
        {
            char[] separator = { '.' };

            string[] versionSegments = version.Split(separator, StringSplitOptions.RemoveEmptyEntries);

            if (versionSegments.Length < 4) return false;
            if (versionSegments[3] == "0") return false;

            return true;
        }
    }
}
