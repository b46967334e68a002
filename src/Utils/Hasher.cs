/*
 * Turns a string into a stable file name by taking its MD5 digest and writing it as a 32-character
 * lowercase hex Guid.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EVSANO.FileStorage.FileSystem.Utils
{
    public static class Hasher
    {
        public static string GetHash(string data)
        {
            using var md5 = MD5.Create();

            var byt = Encoding.UTF8.GetBytes(data);
            var hash = md5.ComputeHash(byt);
            // The 16-byte digest fills a Guid exactly, and "N" prints it without dashes.
            return new Guid(hash).ToString("N");
        }
    }
}
