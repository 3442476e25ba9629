using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace torvolin.common.toolkit
{
public static class CryptoX
{
    // The secret store's key: it keeps values unreadable as plain text in the settings folder.
    static readonly byte[] DefaultKey = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("torvolin.LocalStore"));

    public static string GetMD5Hash(string s)
    {
        using (var md5 = MD5.Create())
        {
            return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("x2")));
        }
    }

    /// <summary>
    /// AES-256-CBC with DefaultKey; the random IV leads the result.
    /// </summary>
    public static byte[] EncryptAesDefault(string plain)
    {
        using (var aes = Aes.Create())
        {
            aes.Key = DefaultKey;
            aes.GenerateIV();
            var bytes = Encoding.UTF8.GetBytes(plain);
            using (var encryptor = aes.CreateEncryptor())
            {
                return aes.IV.Concat(encryptor.TransformFinalBlock(bytes, 0, bytes.Length)).ToArray();
            }
        }
    }

    public static string DecryptAesDefault(byte[] data)
    {
        using (var aes = Aes.Create())
        {
            aes.Key = DefaultKey;
            aes.IV = data.Take(16).ToArray();
            using (var decryptor = aes.CreateDecryptor())
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
            }
        }
    }
}
}
