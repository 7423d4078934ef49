/*
 * Provides hashing of UTF-8 strings with a comparison, hex-to-byte parsing, and the XOR value that
 * GuardantUpdate uses on Base64-encoded access codes.
 */
using System.Security.Cryptography;
using System.Text;

namespace GuardantShared;

public static class Helpers
{
    public static byte[] GetHash(HashAlgorithm hashAlgorithm, string input)
    {
        return hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(input));
    }

    public static bool VerifyHash(HashAlgorithm hashAlgorithm, string input, byte[] hash)
    {
        byte[] hashOfInput = GetHash(hashAlgorithm, input);

        return hash.SequenceEqual(hashOfInput);
    }

    /// <summary>
    /// Each pair of hex digits becomes one byte, so "0aFF" gives {0x0A, 0xFF}; an odd length makes
    /// Substring throw on the last pair.
    /// </summary>
    public static byte[] HexStringToByteArray(string hex)
    {
        var numberChars = hex.Length;
        var bytes = new byte[numberChars / 2];
        for (var i = 0; i < numberChars; i += 2)
            bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
        return bytes;
    }
    
    public static uint GetKey()
    {
        return 3417725147;
    }
}
