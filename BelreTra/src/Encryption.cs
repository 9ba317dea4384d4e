using System;
using System.Text;
using Ralvavan.Security.Server;

namespace Ralvavan.Security.Client
{
    /// <summary>
    /// Client side of Ralvavan.Security.Server.Encryption: decodes what the server encoded, with
    /// the public key.
    /// </summary>
    public class Encryption
    {
        private static string publicKey_ = Encoding.ASCII.GetString(Convert.FromBase64String(""));

        public static string Decrypt(byte[] data)
        {
            RSAClass rsa = new RSAClass();
            return rsa.Decode(data, publicKey_);
        }
    }
}
