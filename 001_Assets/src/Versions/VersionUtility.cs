namespace Versions
{
    public static class VersionUtility
    {
        /// <summary>
        /// Reads "1.2.3" (a leading "v" and anything after a non-digit in a part are ignored,
        /// "1.2.3-beta" gives 1.2.3); an empty or unreadable string gives 0.0.0.
        /// </summary>
        public static Version GetVersionFromString(string versionString)
        {
            var parts = (versionString ?? "").Trim().TrimStart('v', 'V').Split('.');
            var numbers = new int[3];
            for (int i = 0; i < numbers.Length && i < parts.Length; i++)
            {
                int value = 0;
                foreach (char c in parts[i])
                {
                    if (!char.IsDigit(c))
                    {
                        break;
                    }
                    value = value * 10 + (c - '0');
                }
                numbers[i] = value;
            }

            return new Version(numbers[0], numbers[1], numbers[2]);
        }
    }
}
