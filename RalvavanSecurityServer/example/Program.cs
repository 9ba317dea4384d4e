using System;

namespace Ralvavan.Security.Server
{
    /// <summary>
    /// Example: makes a key pair, encodes the message given on the command line with the public
    /// key, decodes it with the private one, and prints the public key and the decoded text.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: RsaExample.exe \"message\"");
                return 1;
            }
            RSAClass rsa = new RSAClass();
            rsa.GenerateKeyPair();
            byte[] coded = rsa.Encode(args[0], rsa.PublicKey);
            Console.WriteLine("public key: " + rsa.PublicKey);
            Console.WriteLine("encoded: " + coded.Length + " bytes");
            Console.WriteLine("decoded: " + rsa.Decode(coded, rsa.PrivateKey));
            return 0;
        }
    }
}
