/*
 * Folds a list of hex hashes into one SHA-256 digest by joining them without separators and
 * hashing the UTF-16 bytes of the result, returned as 64 lowercase hex characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace SipModificationChecker
{
    static public class OverallHash
    {
        static public string Calculate(List<string> HashList)
        {
            // No separator is inserted, so ["ab","cd"] and ["abc","d"] produce the same digest;
            // list order does matter.
            string fullHash = String.Join(string.Empty, HashList.ToArray());
            return getHashSha256(fullHash);
        }
        static private string getHashSha256(string text)
        {
            byte[] bytes = Encoding.Unicode.GetBytes(text);
            SHA256 sha256 = new SHA256CryptoServiceProvider();
            byte[] hash = sha256.ComputeHash(bytes);
            string hashString = string.Empty;
            foreach (byte x in hash)
            {
                hashString += String.Format("{0:x2}", x);
            }
            return hashString;
        }
    }
}
