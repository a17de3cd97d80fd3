using System;

namespace OptionManager
{
    /// <summary>
    /// Compares two dotted version strings part by part, numerically where both parts are numbers
    /// (missing parts count as 0). An empty first version stands for an open upper bound.
    /// </summary>
    public class VersionMatch
    {
        private readonly string first;
        private readonly string second;

        /// <summary>
        /// Initializes a comparison of the first version against the second.
        /// </summary>
        public VersionMatch(string firstVersion, string secondVersion)
        {
            first = firstVersion ?? string.Empty;
            second = secondVersion ?? string.Empty;
        }

        /// <summary>
        /// True when the first version is greater than or equal to the second, or either is empty.
        /// </summary>
        public bool IsGreaterEqual
        {
            get { return first.Length == 0 || second.Length == 0 || Compare(first, second) >= 0; }
        }

        /// <summary>
        /// True when both versions are equal.
        /// </summary>
        public bool IsMatch
        {
            get { return Compare(first, second) == 0; }
        }

        /// <summary>
        /// True when the first version (a minimum) is above the second (a maximum); an empty maximum is open.
        /// </summary>
        public bool IsRange
        {
            get { return second.Length != 0 && Compare(first, second) > 0; }
        }

        private static int Compare(string a, string b)
        {
            string[] pa = a.Split('.');
            string[] pb = b.Split('.');
            for (int i = 0; i < Math.Max(pa.Length, pb.Length); i++)
            {
                string x = i < pa.Length ? pa[i].Trim() : "0";
                string y = i < pb.Length ? pb[i].Trim() : "0";
                long nx, ny;
                int result = long.TryParse(x, out nx) && long.TryParse(y, out ny)
                    ? nx.CompareTo(ny) : string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
                if (result != 0)
                {
                    return result;
                }
            }
            return 0;
        }
    }
}
