/*
 * Writes a reference XML file: for each configured source path it scans relevant files, filters
 * out ThirdParty and Mcal paths unless ConsiderMCAL is set and skips a fixed set of file names,
 * then records each remaining file's name, relative path and SHA-256 hash. The caller fills
 * sourcePaths and the flags before calling Create. An overall hash of all recorded hashes, in
 * writing order, closes the file so later edits can be detected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;

namespace SipModificationChecker
{
    class RefFileCreator
    {
        /// <summary>
        /// Saved as "True" or "False" and read back by the checker to rate moved files as errors.
        /// </summary>
        public Boolean treadMovedFilesAsError = false;
        public Boolean ConsiderMCAL = false;
        private string rootPath;

        public List<string> sourcePaths = new List<string>();
        private List<string> HashList = new List<string>();

        public RefFileCreator(string rootPath)
        {
            this.rootPath = rootPath;
        }
        public void Create(string refFile)
        {
            Console.WriteLine("CreateReferenceFile");
            foreach (var sourcePath in sourcePaths)
            {
                Console.WriteLine("  CheckPath:      "+ sourcePath);
            }
            Console.WriteLine("  ReferenceFile: " + refFile);

            XmlWriterSettings settings = new XmlWriterSettings();
            // UTF-8 without a byte order mark; with the declaration omitted, WriteStartDocument
            // writes no XML declaration.
            settings.Encoding = new UTF8Encoding(false);
            settings.OmitXmlDeclaration = true;
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(refFile, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("SipModificationChecker");

                writer.WriteElementString("date", EnvHelper.GetDateTime());
                writer.WriteElementString("treadMovedFilesAsError", treadMovedFilesAsError.ToString());
                HashList.Clear();
                foreach (string sourcePath in sourcePaths)
                {
                    foreach (MyFile f in PathHelper.GetRelevantFiles(sourcePath))
                    {
                        // Relative to rootPath, which is the first command-line path, while
                        // sourcePaths are its subfolders.
                        string relPath = f.GetRelativePath(rootPath);
                        // Relative paths contain the "\ThirdParty" and "\BSWMD\Mcal" segments (with the
                        // platform's separator) only because they keep their leading ".\"; matching
                        // is case-sensitive.
                        char sep = Path.DirectorySeparatorChar;
                        // With root "C:\P", ".\ThirdParty\x.c" and ".\BSWMD\Mcal\y.c" are left out
                        // unless ConsiderMCAL is set; ".\thirdparty\x.c" would be kept.
                        if (ConsiderMCAL || (!ConsiderMCAL && !relPath.Contains(sep + "ThirdParty") && !relPath.Contains(sep + "BSWMD" + sep + "Mcal") ) )
                        {
                            Console.WriteLine("  " + relPath);
                            // Excluded names are still printed once as relative paths before the
                            // ignoring message.
                            if (f.FileName == "Vita_bswmd.arxml" ||
                                f.FileName == "Brs_bswmd.arxml" ||
                                f.FileName == "UserManual_StartApplication.pdf" ||
                                f.FileName.StartsWith("IssueReport_CBD") || f.FileName.StartsWith("Readme_CBD") || f.FileName.StartsWith("Safety_Manual_CBD")
                                )
                            {
                                Console.WriteLine("  ignoring file " + relPath);
                            }
                            else
                            {
                                writer.WriteStartElement("file");
                                writer.WriteElementString("name", f.FileName);
                                writer.WriteElementString("path", relPath);
                                string hash = f.CreateHash();
                                writer.WriteElementString("hash", hash);
                                writer.WriteEndElement();          // file
                                // Hashes are appended in the same order as the file elements,
                                // which the checker relies on when rebuilding the overall hash.
                                HashList.Add(hash);
                            }
                        }
                    }
                }
                writer.WriteElementString("overallHash", OverallHash.Calculate(HashList));
                writer.WriteEndElement();       // SipModificationChecker
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
                Console.WriteLine("...done");
            }
        }
    }
}
