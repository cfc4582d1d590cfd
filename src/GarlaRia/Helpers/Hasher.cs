/*
 * Computes a file's SHA-1 digest by reading it as a stream and returns lowercase hex with the
 * dashes removed, so 20 bytes become 40 characters.
 */
using System.IO;
using System.Security.Cryptography;

namespace GarlaRia.Helpers
{
    public static class Hasher
    {
        private static readonly HashAlgorithm algorithm = new SHA1CryptoServiceProvider();

        public static string GenerateHash(string filePath)
        {
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                var hash =  algorithm.ComputeHash(stream);
                return System.BitConverter.ToString(hash).Replace("-", string.Empty).ToLower();
            }
        }
    }
}
