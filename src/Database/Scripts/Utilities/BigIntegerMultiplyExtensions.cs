/*
 * Multiplies an arbitrary-precision integer by a float or double without floating-point rounding.
 * The double is split into a sign, an integer mantissa and a power-of-two exponent. The mantissa
 * is multiplied in exactly, and the exponent is then applied as repeated multiplication or
 * division by powers of two. ToBigInteger uses the same path by multiplying one.
 */
using System;
using ScottGarland;

public static class BigIntegerMultiplyExtensions
{
    /// <summary>
    /// 2^63 is the largest power of two one UInt64 shift can produce, so exponents above 63 are
    /// applied in chunks of it.
    /// </summary>
    private const UInt64 TWO_TO_63 = 9223372036854775808;
    
    //Multiplication of BigInteger by float and double
    public static BigInteger Multiply(this BigInteger lhs, float rhs)
    { 
        return Multiply(lhs, (double) rhs); 
    }
    public static BigInteger Multiply(this BigInteger lhs, double rhs)
    {
        bool negative;
        long mantissa;
        int exponent;
        DecomposeDouble(rhs, out negative, out mantissa, out exponent);
        
        BigInteger retVal = (BigInteger) (negative ? -mantissa : mantissa) * lhs;

        // For 2^100 the mantissa is 1 and the exponent 100. One pass multiplies by 2^63, then 1 <<
        // 37 finishes.
        if (exponent > 0) 
        {
            // These loops avoid precision losses for exponents that do not fit in a single shift
            for (; exponent > 63; exponent -= 63) retVal *= (BigInteger) TWO_TO_63;

            retVal *= (BigInteger) ((UInt64) 1 << exponent);
            return retVal;
        }

        if (exponent < 0) 
        {
            exponent = -exponent;

            for (; exponent > 63; exponent -= 63) retVal /= (BigInteger) TWO_TO_63;

            retVal /= (BigInteger) ((UInt64) 1 << exponent);
            return retVal;
        }

        return lhs * (BigInteger) (long) rhs;
    }

    public static BigInteger ToBigInteger(this float value)
    {
        return  Multiply(new BigInteger(1), value);
    }
    
    public static BigInteger ToBigInteger(this double value)
    {
        return Multiply(new BigInteger(1), value);
    }
    
    private static void DecomposeDouble(double d, out bool negative, out long mantissa, out int exponent)
    {
        long longVal = BitConverter.DoubleToInt64Bits(d);
        negative = (longVal < 0);
        exponent = (int) ((longVal >> 52) & 2047L);
        mantissa = longVal & 4503599627370495L;
        if (exponent == 0) exponent++; // Denormalized
        else mantissa |= 4503599627370496L; // Normalized

        // Subtracting the 1023 bias plus 52 fraction bits makes the value equal mantissa times
        // 2^exponent. For example, 3.0 gives mantissa 3·2^51 and exponent -51, which the loop
        // shrinks to 3 and 0, so Multiply reaches its exact long cast.
        exponent -= 1075;

        if (mantissa == 0) return;

        // Shrinking the mantissa and increasing exponent is minor performance improvement
        while ((mantissa & 1) == 0) 
        {/*  mantissa is even */
            mantissa >>= 1;
            exponent++;
        }
    }
}
