// http://xorshift.di.unimi.it/xorshift32.c
public static class Xorshift32
{
    /// <summary>
    /// One xorshift step with shifts 13, 17 and 5; a seed of zero stays zero.
    /// </summary>
    public static void Next(ref uint seed)
    {
        seed ^= seed << 13;
        seed ^= seed >> 17;
        seed ^= seed << 5;
    }

    public static uint Next(uint seed)
    {
        Next(ref seed);
        return seed;
    }

    /// <summary>
    /// Scales a value in [0, 1) to an int in [0, n) by truncation, e.g. n = 6 and 0.5 give 3.
    /// </summary>
    public static int Next(ref uint seed, int n)
    {
        return (int)(n * NextDouble(ref seed));
    }

    public static int Next(uint seed, int n)
    {
        return Next(ref seed, n);
    }

    /// <summary>
    /// Dividing by 2^32 maps the uint into [0, 1).
    /// </summary>
    public static double NextDouble(ref uint seed)
    {
        Next(ref seed);
        return seed * (1.0 / 4294967296.0);
    }

    public static double NextDouble(uint seed)
    {
        return NextDouble(ref seed);
    }
}
