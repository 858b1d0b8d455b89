/*
 * Checks directory trees against a reference XML file and writes an HTML report. Relevant files
 * are gathered from every check path, then each reference entry is matched by file name, annotated
 * with a found child per candidate recording location and content comparisons, and given a status
 * and rating. The expected hashes are rehashed and compared with the stored overall hash to detect
 * edits to the reference itself. The annotated tree is finally transformed by an embedded XSLT
 * into the report, and the method returns an exit code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using System.Reflection;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace SipModificationChecker
{
    class RefFileChecker
    {
        /// <summary>
        /// Public, static and shared by all instances; it is cleared before each run and refilled
        /// with the expected hashes in reference order.
        /// </summary>
        public static List<string> HashList = new List<string>();
        enum ErrorCodes
        {
            Ok = 0,
            ProcessError = 20,
            Error = 10,
            Warning = 1
        }

        private string rootPath;
        public RefFileChecker(string rootPath)
        {
            this.rootPath = rootPath;
        }
        public int CheckAndCreateReport(List<string> checkPaths, string refFile, string htmlOutputFile="")
        {
            string safeOutputFile = htmlOutputFile;
            if (htmlOutputFile == "")
            {
                // Without "-o=", the report goes beside the reference: "C:\R\ref.xml" gives
                // "C:\R\ref_Result.html"; for a bare "ref.xml" the directory part is empty and the
                // report lands in the working directory.
                safeOutputFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(refFile), System.IO.Path.GetFileNameWithoutExtension(refFile) + "_Result.html");
            }
            Console.WriteLine("CheckRefFile");
            foreach (var checkPath in checkPaths)
            {
                Console.WriteLine("  CheckPath:     " + checkPath);
            }
            Console.WriteLine("  ReferenceFile: " + refFile);
            Console.WriteLine("  OutputFile:    " + safeOutputFile);

            if (!File.Exists(refFile))
            {
                Console.WriteLine("RefFile does not exist: " + refFile);
                return (int) ErrorCodes.ProcessError;
            }

            // Any single missing path aborts the whole check before files are scanned.
            foreach (var checkPath in checkPaths)
            {
                if (!PathHelper.Exists(checkPath))
                {
                    return (int) ErrorCodes.ProcessError;
                }
            }

            // MyFileList = Recursive(FolderToBeChecked)
            List<MyFile> MyFileList = new List<MyFile>();
            foreach (var checkPath in checkPaths)
            {
                // Overlapping check paths add the same file twice, which then yields two found
                // children for its entry.
                MyFileList.AddRange(PathHelper.GetRelevantFiles(checkPath));
            }

            XElement XMLroot;
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            // The DTD is skipped and no resolver is set, so no external resources are fetched
            // while loading; whitespace nodes are dropped.
            readerSettings.DtdProcessing = DtdProcessing.Ignore;
            readerSettings.XmlResolver = null;
            readerSettings.IgnoreWhitespace = true;
            using (XmlReader reader = XmlReader.Create(refFile, readerSettings))
            {
                XMLroot = XElement.Load(reader);
            }
            if (XMLroot != null)
            {
                Boolean moveIsError = false;
                // The creator writes this flag via Boolean.ToString as "True" or "False", hence
                // the uppercase comparison; a missing element reads as empty and means false.
                if(Helper.GetNodeValue(XMLroot, "treadMovedFilesAsError").ToUpper() == "TRUE")
                {
                    moveIsError = true;
                }
                if(moveIsError)
                {
                    Console.WriteLine("  MoveIsError:   Yes");
                }
                HashList.Clear();
                foreach (XElement FileNode in XMLroot.Elements("file"))
                {
                    string name = Helper.GetNodeValue(FileNode, "name");
                    string soll_hash = Helper.GetNodeValue(FileNode, "hash");
                    string rel_path = Helper.GetNodeValue(FileNode, "path");
                    // Every expected hash is collected whether or not the file is found, so the
                    // overall hash covers the whole reference.
                    HashList.Add(soll_hash);

                    //ich brauche eine Liste von Dateien mit gleichem Namen:

                    List<MyFile> FindedFiles = MyFileList.FindAll(x => x.FileName == name);
                    foreach (MyFile f in FindedFiles)
                    {
                        // Paths are made relative to the first check path only; a file found under
                        // another path keeps its absolute path and so compares as "different".
                        string mypath = f.GetRelativePath(rootPath);

                        XElement foundElement = new XElement("found");
                        FileNode.Add(foundElement);
                        foundElement.SetAttributeValue("path",f.file);
                        foundElement.SetAttributeValue("relPath", mypath);
                        // Ordinal string equality: with root "C:\P", a file at "C:\P\a\x.c"
                        // matches a stored path ".\a\x.c" but not ".\A\x.c".
                        if (mypath == rel_path)
                        {
                            foundElement.SetAttributeValue("location", "equal");
                        }
                        else
                        {
                            foundElement.SetAttributeValue("location", "different");
                        }

                        // The file is read and hashed again for each reference entry that shares
                        // its name.
                        if (f.CompareWithHash(soll_hash))
                        {
                            foundElement.SetAttributeValue("content", "equal");
                        }
                        else
                        {
                            foundElement.SetAttributeValue("content", "modified");
                        }
                    }
                    // Precedence: one exact match (same place, same content) is ok; otherwise a
                    // same-content copy elsewhere is "moved", ok unless moved files count as
                    // errors; otherwise any modified copy or no copy at all leaves the rating at
                    // error.
                    string rating = "error";
                    if (FileNode.XPathSelectElements("found[@location='equal'][@content='equal']").Count() > 0)
                    {
                        rating = "ok";
                        FileNode.SetAttributeValue("status", "equal");
                    }
                    else if (FileNode.XPathSelectElements("found[@location='different'][@content='equal']").Count() > 0)
                    {
                        if (!moveIsError)
                        {
                            rating = "ok";
                        }
                        FileNode.SetAttributeValue("status", "moved");
                    }
                    else if (FileNode.XPathSelectElements("found[@content='modified']").Count() > 0)
                    {
                        FileNode.SetAttributeValue("status", "modified");
                    }
                    else if (FileNode.XPathSelectElements("found").Count() == 0)
                    {
                        FileNode.SetAttributeValue("status", "not found");
                    }
                    else
                    {
                        FileNode.SetAttributeValue("status", "unknown");
                    }
                    FileNode.SetAttributeValue("rating", rating);
                }
                Boolean overallHashOK = true;
                // Rebuilt from the expected hashes in document order, which matches the order in
                // which the creator appended them.
                string newHash = OverallHash.Calculate(HashList);
                // A reference with no overallHash element passes this test; with several, each
                // must match.
                foreach (XElement oeNode in XMLroot.Elements("overallHash"))
                {
                    if (oeNode.Value != newHash)
                    {
                        overallHashOK = false;
                    }
                }
                // Records the run time on the root for the report.
                XMLroot.SetAttributeValue("execDate", EnvHelper.GetDateTime());
                Console.WriteLine("Result:");
                if (!overallHashOK)
                {
                    Console.WriteLine("   WARNING: Reference file was manually modified.");
                    XMLroot.SetAttributeValue("xmlFileModified", "true");
                }
                Console.WriteLine("  Reference: " + XMLroot.Elements("file").Count() +" files contained in ReferenceFile from Northwind Tooling");
                Console.WriteLine("  Rating:    " + XMLroot.XPathSelectElements("file[@rating='ok']").Count() + " ok");
                Console.WriteLine("             " + XMLroot.XPathSelectElements("file[@rating='error']").Count() + " error");
                Console.WriteLine("  Refer to OutputFile for details");
                int ret = (int) ErrorCodes.Ok;

                if (XMLroot.XPathSelectElements("file[@rating='error']").Count() > 0 || !overallHashOK)
                {
                    XMLroot.SetAttributeValue("rating", "error");
                    Console.WriteLine("=> ERROR");
                    ret = (int)ErrorCodes.Error;
                }
                else
                {
                    XMLroot.SetAttributeValue("rating", "ok");
                    Console.WriteLine("=> OK");
                    ret =  (int) ErrorCodes.Ok;
                }
                // The annotated tree, with found children and status, rating, execDate and
                // xmlFileModified attributes, is the report's input.
                TransformXml2(XMLroot, safeOutputFile);
                return ret;
            }
            else
            {
                Console.WriteLine("RefFile could not be loaded");
            }
            return (int) ErrorCodes.ProcessError;
        }
        private static void TransformXml2(XElement xElement, string outFile)
        {
            XslCompiledTransform xslt = new XslCompiledTransform();
            // The stylesheet comes from a resource embedded in this assembly under this exact
            // name.
            XmlTextReader xsltReader = new XmlTextReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("SipModificationChecker.ModificationReport.xslt"));
            xslt.Load(xsltReader);
            XsltArgumentList Arguments = new XsltArgumentList();
            // The stylesheet receives the time again as parameter currentDateTime in the empty
            // namespace.
            Arguments.AddParam("currentDateTime", "", EnvHelper.GetDateTime());

            // An invalid output path throws.
            XmlWriter xmlWriter = XmlWriter.Create(outFile);

            xslt.Transform(xElement.CreateReader(), Arguments, xmlWriter);
            xmlWriter.Close();
        }
    }
}
