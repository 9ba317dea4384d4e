/*
 * Generates an RSA key pair, encodes text with the public key and decodes it with the private key.
 * It also checks that text too long for the key, and malformed or empty keys, raise a plain
 * Exception with a fixed message.
 */
using System;
using Ralvavan.Security.Server;
using Xunit;

public class RsaTests
{
    [Fact]
    public void AKeyPairEncodesAndDecodes()
    {
        RSAClass rsa = new RSAClass();
        rsa.GenerateKeyPair();

        byte[] coded = rsa.Encode("user@example.com|secret", rsa.PublicKey);

        Assert.NotEqual("user@example.com|secret", System.Text.Encoding.UTF8.GetString(coded));
        Assert.Equal("user@example.com|secret", rsa.Decode(coded, rsa.PrivateKey));
        // Two hundred characters are more than one encode call with this key accepts.
        Assert.Equal("message too long", Assert.Throws<Exception>(() => rsa.Encode(new string('a', 200), rsa.PublicKey)).Message);
    }

    [Fact]
    public void ABadKeyIsRefused()
    {
        RSAClass rsa = new RSAClass();
        Assert.Equal("invalid key", Assert.Throws<Exception>(() => rsa.Encode("x", "12345")).Message);
        Assert.Equal("invalid key", Assert.Throws<Exception>(() => rsa.Decode(new byte[] { 1 }, "")).Message);
        // Encryption.Encrypt fails the same way as a bad key passed by hand.
        Assert.Equal("invalid key", Assert.Throws<Exception>(() => Encryption.Encrypt("x")).Message);
    }
}
