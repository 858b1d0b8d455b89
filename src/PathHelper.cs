/*
 * Finds the files the checker cares about: it confirms a directory exists, reporting a missing one
 * on the console, then walks it recursively and keeps files that pass an extension and name
 * filter, wrapping each with the scanned directory as its root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace SipModificationChecker
{
    static public class PathHelper
    {
        static public bool Exists(string path)
        {
            bool exists = Directory.Exists(path);
            if (!exists)
            {
                Console.WriteLine("Path does not exist: " + path);
            }
            return exists;
        }
        static public List<MyFile> GetRelevantFiles(string path)
        {
            List<MyFile> list = new List<MyFile>();
            // A missing directory yields an empty list rather than an exception.
            if (PathHelper.Exists(path))
            {
                foreach (string file in System.IO.Directory.EnumerateFiles(path, "*.*", System.IO.SearchOption.AllDirectories))
                {
                    if (IsRelevantFile(file))
                    {
                        list.Add(new MyFile(file, path));
                    }
                }
            }
            return list;
        }
        static private bool IsRelevantFile(string file)
        {
            bool isRelevant = false;
            string extension = System.IO.Path.GetExtension(file).ToLower();
            string fileName = System.IO.Path.GetFileName(file);
            if (extension == ".c" || extension == ".h" || extension == ".pdf" || extension == ".plugin")
            {
                isRelevant = true;
            }
            // Exclusions run last and override inclusion: "T_Can.c" and "a__b.h" are dropped,
            // "Xyz_bswmd.arxml" is kept; the extension test ignores case but these name tests do
            // not.
            if (fileName.EndsWith("bswmd.arxml")) isRelevant = true;
            if (fileName.StartsWith("_")) isRelevant = false;
            if (fileName.StartsWith("T_")) isRelevant = false;
            if (fileName.Contains("__")) isRelevant = false;
            return isRelevant;

        }
    }
}
