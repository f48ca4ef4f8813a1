/*
 * Integer helpers for cryptographic random values, rounding to and testing multiples, range checks
 * and comparison against several numbers.
 */
using System;
using System.Security.Cryptography;

public static class Int32Extension
{
    public static int GetRandomInt()
    {
        int seed = -1;
        using (var rng = new RNGCryptoServiceProvider())
        {
            var intBuffer = new byte[4];

            rng.GetBytes(intBuffer);
            // The four random bytes become any int, negative values included, and the initial -1
            // is always overwritten.
            seed = BitConverter.ToInt32(intBuffer, 0);
        }
        return seed;
    }

    public static int RoundToMultiplicity(this int value, int multiplicity)
    {
        // The quotient is rounded half away from zero and then scaled back: 17 and 5 give 3.4, so
        // 15, while 25 and 10 give 2.5, so 30.
        return (int)Math.Round(value / (double)multiplicity, MidpointRounding.AwayFromZero) * multiplicity;
    }

    public static bool CheckMultiplicity(this int value, int multiplicity)
    {
        return value % multiplicity == 0;
    }

    public static bool IsWithinRange(this int value, int min, int max)
    {
        return ((value >= min) && (value <= max));
    }

    public static bool IsNotWithinRange(this int value, int min, int max)
    {
        return !IsWithinRange(value, min, max);
    }

    public static bool IsEqualsTo(this int value, params int[] numbers)
    {
        foreach (var number in numbers)
        {
            if (number != value)
                return false;
        }

        return true;
    }
}
