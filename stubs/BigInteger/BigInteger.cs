// Stand-in for the third-party BigInteger class that RSAClass (007) uses: a thin class over
// System.Numerics.BigInteger with only the members RSAClass calls. Byte arrays are unsigned and
// big-endian, most significant byte first.
using System;

public class BigInteger
{
    /// <summary>
    /// This stub holds an unbounded System.Numerics.BigInteger, while the library class keeps a
    /// fixed-size array of 32-bit words and throws ArithmeticException when a result outgrows it.
    /// </summary>
    private readonly System.Numerics.BigInteger value_;

    private BigInteger(System.Numerics.BigInteger value)
    {
        value_ = value;
    }

    public BigInteger(long value)
    {
        value_ = value;
    }

    public BigInteger(string value, int radix)
    {
        System.Numerics.BigInteger result = System.Numerics.BigInteger.Zero;
        string digits = value.Trim();
        bool negative = digits.StartsWith("-");
        if (negative)
        {
            digits = digits.Substring(1);
        }
        if (digits.Length == 0)
        {
            throw new ArithmeticException("Invalid string in constructor.");
        }
        foreach (char c in digits.ToUpperInvariant())
        {
            int digit = Char.IsDigit(c) ? c - '0' : (c >= 'A' && c <= 'Z' ? c - 'A' + 10 : radix);
            if (digit >= radix)
            {
                throw new ArithmeticException("Invalid string in constructor.");
            }
            result = result * radix + digit;
        }
        value_ = negative ? -result : result;
    }

    public BigInteger(byte[] data)
    {
        byte[] littleEndian = new byte[data.Length + 1];
        for (int i = 0; i < data.Length; i++)
        {
            littleEndian[i] = data[data.Length - 1 - i];
        }
        value_ = new System.Numerics.BigInteger(littleEndian);
    }

    public static BigInteger genPseudoPrime(int bits, int confidence, Random rand)
    {
        while (true)
        {
            System.Numerics.BigInteger candidate = randomBits(bits, rand) | System.Numerics.BigInteger.One;
            if (isProbablePrime(candidate, confidence, rand))
            {
                return new BigInteger(candidate);
            }
        }
    }

    public BigInteger genCoPrime(int bits, Random rand)
    {
        while (true)
        {
            System.Numerics.BigInteger candidate = randomBits(bits, rand);
            if (System.Numerics.BigInteger.GreatestCommonDivisor(candidate, value_).IsOne)
            {
                return new BigInteger(candidate);
            }
        }
    }

    public BigInteger modInverse(BigInteger modulus)
    {
        System.Numerics.BigInteger m = modulus.value_;
        System.Numerics.BigInteger r0 = m, r1 = ((value_ % m) + m) % m;
        System.Numerics.BigInteger t0 = 0, t1 = 1;
        while (!r1.IsZero)
        {
            System.Numerics.BigInteger q = r0 / r1;
            System.Numerics.BigInteger r = r0 - q * r1;
            r0 = r1;
            r1 = r;
            System.Numerics.BigInteger t = t0 - q * t1;
            t0 = t1;
            t1 = t;
        }
        if (!r0.IsOne)
        {
            throw new ArithmeticException("No inverse!");
        }
        return new BigInteger(((t0 % m) + m) % m);
    }

    public BigInteger modPow(BigInteger exp, BigInteger n)
    {
        return new BigInteger(System.Numerics.BigInteger.ModPow(value_, exp.value_, n.value_));
    }

    public byte[] getBytes()
    {
        byte[] littleEndian = value_.ToByteArray();
        int length = littleEndian.Length;
        while (length > 1 && littleEndian[length - 1] == 0)
        {
            length--;
        }
        byte[] result = new byte[length];
        for (int i = 0; i < length; i++)
        {
            result[i] = littleEndian[length - 1 - i];
        }
        return result;
    }

    /// <summary>
    /// The radix is not checked in this stub; the library class throws ArgumentException for a
    /// radix outside 2 to 36.
    /// </summary>
    public string ToString(int radix)
    {
        if (value_.IsZero)
        {
            return "0";
        }
        const string charSet = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        System.Text.StringBuilder result = new System.Text.StringBuilder();
        System.Numerics.BigInteger a = System.Numerics.BigInteger.Abs(value_);
        while (!a.IsZero)
        {
            result.Insert(0, charSet[(int)(a % radix)]);
            a /= radix;
        }
        if (value_.Sign < 0)
        {
            result.Insert(0, '-');
        }
        return result.ToString();
    }

    public override string ToString()
    {
        return ToString(10);
    }

    public override bool Equals(object o)
    {
        BigInteger other = o as BigInteger;
        return !ReferenceEquals(other, null) && value_ == other.value_;
    }

    public override int GetHashCode()
    {
        return value_.GetHashCode();
    }

    public static BigInteger operator *(BigInteger a, BigInteger b)
    {
        return new BigInteger(a.value_ * b.value_);
    }

    public static BigInteger operator -(BigInteger a, BigInteger b)
    {
        return new BigInteger(a.value_ - b.value_);
    }

    public static bool operator ==(BigInteger a, BigInteger b)
    {
        return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
    }

    public static bool operator !=(BigInteger a, BigInteger b)
    {
        return !(a == b);
    }

    // A random number of exactly the given bit length (top bit set).
    private static System.Numerics.BigInteger randomBits(int bits, Random rand)
    {
        byte[] data = new byte[(bits + 7) / 8 + 1];
        rand.NextBytes(data);
        data[data.Length - 1] = 0;
        System.Numerics.BigInteger result = new System.Numerics.BigInteger(data);
        result &= (System.Numerics.BigInteger.One << bits) - 1;
        return result | (System.Numerics.BigInteger.One << (bits - 1));
    }

    // Miller-Rabin with the given number of rounds.
    private static bool isProbablePrime(System.Numerics.BigInteger n, int rounds, Random rand)
    {
        if (n < 4)
        {
            return n == 2 || n == 3;
        }
        System.Numerics.BigInteger d = n - 1;
        int s = 0;
        while (d.IsEven)
        {
            d >>= 1;
            s++;
        }
        int bits = (int)Math.Ceiling(System.Numerics.BigInteger.Log(n, 2));
        for (int round = 0; round < rounds; round++)
        {
            System.Numerics.BigInteger a = randomBits(bits, rand) % (n - 3) + 2;
            System.Numerics.BigInteger x = System.Numerics.BigInteger.ModPow(a, d, n);
            if (x.IsOne || x == n - 1)
            {
                continue;
            }
            bool composite = true;
            for (int i = 1; i < s && composite; i++)
            {
                x = System.Numerics.BigInteger.ModPow(x, 2, n);
                composite = x != n - 1;
            }
            if (composite)
            {
                return false;
            }
        }
        return true;
    }
}
