/*
 * Draws bounded random ints from a seed held in a reactive property, writing the advanced seed
 * back after each draw so the sequence continues across calls.
 */
using System;
using UniRx;
using UnityEngine;

public class XorshiftRandom
{
    IReactiveProperty<uint> seed;
    Func<uint> seedGenerator;
    int skipCount;

    public XorshiftRandom(IReactiveProperty<uint> seed, Func<uint> seedGenerator, int skipCount = 0)
    {
        this.seed = seed;
        this.seedGenerator = seedGenerator;
        this.skipCount = skipCount;
    }

    public IReactiveProperty<uint> Seed
    {
        get { return seed; }
    }

    public int? Next(int n)
    {
        uint s = seed.Value; // rentention temporary seed
        // Zero marks an unset seed. A new seed comes from seedGenerator and is advanced skipCount
        // times; if the generator also gives zero, Next returns null and leaves the property
        // unchanged.
        if (s == 0)
        {
            s = seedGenerator();
            if (s == 0)
            {
                return null;
            }

            // skip first N times of value
            for (int i = 0; i < skipCount; i++)
            {
                Xorshift32.Next(ref s);
            }
        }

        var result = Xorshift32.Next(ref s, n);

        seed.Value = s; // save

        return result;
    }
}
