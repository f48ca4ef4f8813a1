using System;

namespace Versions
{
    /// <summary>
    /// Application version "major.minor.build", compared part by part; missing parts count as 0.
    /// </summary>
    [Serializable]
    public class Version : IComparable<Version>
    {
        public int major;
        public int minor;
        public int build;

        public Version()
        {
        }

        public Version(int major, int minor, int build)
        {
            this.major = major;
            this.minor = minor;
            this.build = build;
        }

        public int CompareTo(Version other)
        {
            if (other is null)
            {
                return 1;
            }

            if (major != other.major)
            {
                return major.CompareTo(other.major);
            }

            return minor != other.minor ? minor.CompareTo(other.minor) : build.CompareTo(other.build);
        }

        private static int Compare(Version a, Version b) => a is null ? (b is null ? 0 : -1) : a.CompareTo(b);

        public static bool operator >(Version a, Version b) => Compare(a, b) > 0;
        public static bool operator <(Version a, Version b) => Compare(a, b) < 0;
        public static bool operator >=(Version a, Version b) => Compare(a, b) >= 0;
        public static bool operator <=(Version a, Version b) => Compare(a, b) <= 0;

        public override string ToString() => major + "." + minor + "." + build;
    }
}
