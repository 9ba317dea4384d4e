/*
 * Encrypts a message by passing it to RSAClass.Encode with a key string from a static field, whose
 * initializer runs once when the class is first used.
 */
using System;
using System.Text;

namespace Ralvavan.Security.Server
{
    public class Encryption
    {
        private static string privateKey_ = Encoding.ASCII.GetString(Convert.FromBase64String(""));
        private string publicKey_ = Encoding.ASCII.GetString(Convert.FromBase64String(""));
        public static byte[] Encrypt(string message)
        {
            RSAClass rsa= new RSAClass();            
            return rsa.Encode(message,privateKey_);
        }
    }
}
