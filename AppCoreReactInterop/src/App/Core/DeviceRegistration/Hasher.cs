/*
 * Produces the lowercase hexadecimal SHA-1 digest of a string's UTF-8 bytes, or an empty string
 * for null, empty or whitespace input.
 */
using System.Security.Cryptography;

using System.Text;

namespace App.Core.DeviceRegistration;

public static class Hasher
{
    public static string Hash(string input)
    {
        if (string.IsNullOrWhiteSpace(input))
            return string.Empty;

        byte[] bytes = SHA1.HashData(Encoding.UTF8.GetBytes(input));

        var sb = new StringBuilder(bytes.Length * 2);
        // Each byte gives two hex digits, so the 20-byte digest becomes 40 characters.
        foreach (byte b in bytes)
            sb.Append(b.ToString("x2"));

        return sb.ToString();
    }
}
