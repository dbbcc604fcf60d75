// Stand-in for Scott Garland's BigInteger class: arbitrary-precision integers, handing on to System.Numerics.BigInteger.
using System.Globalization;
using Big = System.Numerics.BigInteger;

namespace ScottGarland
{
    /// <summary>An immutable integer of any size. A class, as the original: a null BigInteger is possible and compares by value.</summary>
    public class BigInteger : IComparable<BigInteger>, IComparable, IEquatable<BigInteger>
    {
        readonly Big value;

        BigInteger(Big value) { this.value = value; }
        /// <summary>Zero (WalletBase makes its start amount with new T()).</summary>
        public BigInteger() { }
        public BigInteger(int value) { this.value = value; }
        public BigInteger(long value) { this.value = value; }
        public BigInteger(ulong value) { this.value = value; }
        /// <summary>Parses a decimal number with an optional sign; throws FormatException on anything else.</summary>
        public BigInteger(string value) { this.value = Big.Parse(value.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture); }

        public static implicit operator BigInteger(int value) { return new BigInteger(value); }
        public static implicit operator BigInteger(long value) { return new BigInteger(value); }
        public static implicit operator BigInteger(ulong value) { return new BigInteger(value); }

        public static BigInteger operator +(BigInteger a, BigInteger b) { return new BigInteger(a.value + b.value); }
        public static BigInteger operator -(BigInteger a, BigInteger b) { return new BigInteger(a.value - b.value); }
        public static BigInteger operator *(BigInteger a, BigInteger b) { return new BigInteger(a.value * b.value); }
        /// <summary>Truncates toward zero; throws DivideByZeroException for a zero divisor.</summary>
        public static BigInteger operator /(BigInteger a, BigInteger b) { return new BigInteger(Big.Divide(a.value, b.value)); }
        public static BigInteger operator -(BigInteger a) { return new BigInteger(-a.value); }

        public static bool operator ==(BigInteger a, BigInteger b) { return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b)); }
        public static bool operator !=(BigInteger a, BigInteger b) { return !(a == b); }
        public static bool operator <(BigInteger a, BigInteger b) { return a.value < b.value; }
        public static bool operator <=(BigInteger a, BigInteger b) { return a.value <= b.value; }
        public static bool operator >(BigInteger a, BigInteger b) { return a.value > b.value; }
        public static bool operator >=(BigInteger a, BigInteger b) { return a.value >= b.value; }

        public int CompareTo(BigInteger other) { return ReferenceEquals(other, null) ? 1 : value.CompareTo(other.value); }
        public int CompareTo(object obj) { return CompareTo(obj as BigInteger); }
        public bool Equals(BigInteger other) { return !ReferenceEquals(other, null) && value == other.value; }
        public override bool Equals(object obj) { return Equals(obj as BigInteger); }
        public override int GetHashCode() { return value.GetHashCode(); }
        public override string ToString() { return value.ToString(CultureInfo.InvariantCulture); }

        /// <summary>Throws OverflowException when the value does not fit in an int.</summary>
        public static int ToInt32(BigInteger value) { return (int)value.value; }
    }
}
