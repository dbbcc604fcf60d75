/*
 * A shared zero for the ScottGarland BigInteger type.
 */
using ScottGarland;

public static class BigIntegerConstants
{
    public static readonly BigInteger Zero = new BigInteger(0);
}
