using System;
using System.IO;
using System.Security.Cryptography;

namespace SipModificationChecker
{
    public class MyFile
    {
        public string file;
        public string rootPath;
        public MyFile(string file, string rootPath = "")
        {
            this.file = file;
            this.rootPath = rootPath;
        }
        public string FileName
        {
            get
            {
                return Path.GetFileName(file);
            }

        }
        /// <summary>
        /// Returns 64 lowercase hex characters, the same format CompareWithHash expects.
        /// </summary>
        public string CreateHash()
        {
            FileStream fs = File.OpenRead(file);
            SHA256 sha256 = new SHA256CryptoServiceProvider();
            byte[] result = sha256.ComputeHash(fs);
            fs.Close();
            return BitConverter.ToString(result).Replace("-", "").ToLower();
        }

        /// <summary>
        /// Only a leading base path is replaced: with base "C:\P", "C:\P\a\x.c" becomes ".\a\x.c";
        /// the match is case-sensitive, and a file outside the base keeps its full path.
        /// </summary>
        public string GetRelativePath(string basePath)
        {
            return file.StartsWith(basePath, StringComparison.Ordinal) ? "." + file.Substring(basePath.Length) : file;
        }
        public bool CompareWithHash(string sollHash)
        {
            // The stored hash is lowercased so that uppercase hashes in the reference file still
            // match.
            if (CreateHash() == sollHash.ToLower()) return true;
            return false;
        }
    }
}
