/*
 * Orders locations by line, then column, using the Location operators; equal pairs compare as 0.
 */
using System.Collections.Generic;

namespace AppConfigVerifier
{
    public class LocationComparer : IComparer<Location>
    {
        public int Compare(Location x, Location y)
        {
            if (x < y) return -1;
            if (x.Equals(y)) return 0;
            return 1;
        }
    }
}
