/*
 * Generates RSA key pairs and raises UTF-8 message bytes to a key's exponent modulo its modulus.
 * GenerateKeyPair must run before PublicKey or PrivateKey return anything but null. It stores each
 * key as "exponent modulus" in base 10, the form that Encode and Decode split on one space. Both
 * methods share the byte limit set in the constructor. A nested Random subclass supplies
 * cryptographic randomness for prime and coprime generation.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Ralvavan.Security.Server
{
    public class RSAClass
    {
        private string privateKey;
        private string publicKey;
        private int bitSize;
        private int nMaxMessageSize;

        public RSAClass()
        {
            bitSize = 512;
            // With bitSize 512 this is 512*2/8-1 = 127 bytes; p and q have 512 bits each, so n has
            // at least 1023 bits, and a 127-byte value (1016 bits) always stays below n.
            nMaxMessageSize = bitSize * 2 / 8 - 1;
        }

        public void GenerateKeyPair()
        {
            BigInteger p = BigInteger.genPseudoPrime(bitSize, 10, new CryptoRandom());
            BigInteger q;
            // Repeats until q differs from p, because equal primes would make n a square.
            do
                q = BigInteger.genPseudoPrime(bitSize, 10, new CryptoRandom());
            while (p == q);
            BigInteger n = p * q;
            BigInteger ton = (p - new BigInteger(1)) * (q - new BigInteger(1));
            // ton is (p-1)(q-1); mE is drawn coprime to it so the modular inverse mD exists.
            BigInteger mE = ton.genCoPrime(bitSize, new CryptoRandom());
            BigInteger mD = mE.modInverse(ton);
            Console.WriteLine("modulus:" + n);
            Console.WriteLine("PublicExponent:" + mE);
            privateKey = mD.ToString(10) + " " + n.ToString(10);
            publicKey = mE.ToString(10) + " " + n.ToString(10);
        }

        public string PublicKey
        {
            get { return publicKey; }
        }

        public string PrivateKey
        {
            get { return privateKey; }
        }
        public byte[] Encode(string message, string key)
        {
            // The key needs exactly two parts: exponent first, then modulus.
            string[] keys = key.Split(' ');
            if (keys.Length != 2)
            {
                throw new Exception("invalid key");
            }
            BigInteger modulus = new BigInteger(keys[1], 10);
            BigInteger exponent = new BigInteger(keys[0], 10);
            byte[] bdata = Encoding.UTF8.GetBytes(message);
            if (bdata.Length > nMaxMessageSize)
            {
                throw new Exception("message too long");
            }
            BigInteger messagePlain = new BigInteger(bdata);
            BigInteger bResult = messagePlain.modPow(exponent, modulus);

            return bResult.getBytes();
        }
        public string Decode(byte[] data, string key)
        {
            string[] keys = key.Split(' ');
            if (keys.Length != 2)
            {
                throw new Exception("invalid key");
            }
            BigInteger modulus = new BigInteger(keys[1],10);
            BigInteger exponent = new BigInteger(keys[0],10);
            BigInteger messageCoded  =new BigInteger(data);
            BigInteger messageDecoded = messageCoded.modPow(exponent, modulus);
            // Applies the same modPow step with the other key of the pair and reads the resulting
            // bytes back as UTF-8.
            return Encoding.UTF8.GetString(messageDecoded.getBytes());
        }

        private sealed class CryptoRandom : Random
        {
            private readonly RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();

            protected override double Sample()
            {
                byte[] buffer = new byte[8];
                rng.GetBytes(buffer);
                // Keeps the top 53 of 64 random bits and divides by 2^53, which gives a double
                // from 0 up to just below 1.
                return (BitConverter.ToUInt64(buffer, 0) >> 11) / (double)(1UL << 53);
            }

            public override int Next()
            {
                return (int)(Sample() * int.MaxValue);
            }

            public override int Next(int minValue, int maxValue)
            {
                if (minValue > maxValue)
                {
                    throw new ArgumentOutOfRangeException("minValue");
                }
                // Widens to long so the range width cannot overflow int: int.MinValue to
                // int.MaxValue gives 4294967295.
                return (int)(minValue + (long)(Sample() * ((long)maxValue - minValue)));
            }

            public override void NextBytes(byte[] buffer)
            {
                rng.GetBytes(buffer);
            }
        }
    } 
}
