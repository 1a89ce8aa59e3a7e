/*
 * Hashes UTF-8 strings or raw bytes with MD5. The 16-byte digest is then wrapped in a Guid and
 * printed as 32 lowercase hex characters without dashes.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Briraria.Platform.Common.Algorithms
{
    public static class HashAlgorithmExtensions
    {
        public static byte[] ComputeHash(this MD5 md5, string s)
        {
            return md5.ComputeHash(Encoding.UTF8.GetBytes(s));
        }

        private static Guid ComputeHashGuid(this MD5 md5, string s)
        {
            return new Guid(md5.ComputeHash(s));
        }

        public static string ComputeHashString(this MD5 md5, string s)
        {
            // The Guid byte layout swaps the order of its first three fields, so this text differs
            // from the usual MD5 hex of the same digest.
            return md5.ComputeHashGuid(s).ToString("N");
        }

        public static string ComputeHashString(this MD5 md5, byte[] bytes)
        {
            var hash = md5.ComputeHash(bytes);
            var guid = new Guid(hash);
            return guid.ToString("N");
        }
    }
}
