// Stand-in for Tester.decryptStringFromBytes_AES, called only by the unused Form1.Decrypt.
// The code hides its own strings there, so this stand-in decodes nothing: it refuses.
using System;

namespace XmlTester
{
    static class Tester
    {
        public static string decryptStringFromBytes_AES(byte[] cipherText, byte[] key, byte[] iv)
        {
            throw new NotSupportedException("Decrypting hidden strings is not supported.");
        }
    }
}
