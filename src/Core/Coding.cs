/*
 * Hashes text with MD5 over the system default encoding and returns it as 32 lowercase hex
 * characters, which Downloader uses to build release folder names.
 */
using System;
using System.Security.Cryptography;

namespace SwfDownloader.Core
{
    class Coding
    {
        public static string md5(string text)
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] originalBytes = System.Text.Encoding.Default.GetBytes(text);
            byte[] encodedBytes = md5.ComputeHash(originalBytes);
            return BitConverter.ToString(encodedBytes).Replace("-", "").ToLower();
        }

    }
}
