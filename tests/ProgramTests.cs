/*
 * These tests run the checker end to end through its assembly entry point. Each test builds a
 * small tree of files under its own temp directory, creates a reference XML with "Create", then
 * checks the tree against it. They then inspect the console text, the exit code, the XML and the
 * HTML report. Run stores the exit code in a field, so each exitCode assertion refers to the Run
 * just before it. The last two tests call MyFile.GetRelativePath and EnvHelper.GetDateTime
 * directly.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using SipModificationChecker;
using Xunit;

// Program.Main writes to the console and sets the exit code, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SipModificationChecker.Tests
{
    /// <summary>
    /// xUnit makes a new instance for every test and calls Dispose after it, so each test gets
    /// fresh directories.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so every instance gets a distinct
        /// directory.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "SipTest_" + Guid.NewGuid().ToString("N"));
        private readonly string root;
        private readonly string refFile;
        /// <summary>
        /// Holds the Environment.ExitCode seen at the end of the most recent Run.
        /// </summary>
        private int exitCode;

        public ProgramTests()
        {
            root = Path.Combine(dir, "P");
            refFile = Path.Combine(dir, "refs", "ref.xml");
            // Only the refs directory is made here; the tree under root exists only once MakeTree
            // writes files into it.
            Directory.CreateDirectory(Path.GetDirectoryName(refFile));
        }

        public void Dispose()
        {
            // The recursive delete removes the tree, the reference XML and any reports written
            // under dir.
            Directory.Delete(dir, true);
        }

        // Runs the exe's entry point as a user would; returns what it printed.
        private string Run(params string[] args)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            // Resetting first means a code left over from an earlier run cannot be read as this
            // run's result.
            Environment.ExitCode = 0;
            try
            {
                // The entry point takes one string[] parameter, so args is wrapped as the single
                // element of the object array.
                typeof(MyFile).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(console);
                // The code is read in finally and then cleared, so a failing test does not leave
                // the test process with a nonzero exit code.
                exitCode = Environment.ExitCode;
                Environment.ExitCode = 0;
            }
            return output.ToString();
        }

        // Each file holds its own relative path, so every file has its own hash.
        private void MakeTree(params string[] files)
        {
            foreach (string file in files)
            {
                string path = Path.Combine(root, file);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // For example, "BSW/a.c" gets the text "BSW/a.c", so no two files share content or
                // hash.
                File.WriteAllText(path, file);
            }
        }

        private string[] EntryPaths(string xmlFile)
        {
            // Returns the path text of each file element, in document order.
            return XElement.Load(xmlFile).Elements("file").Select(f => f.Element("path").Value).ToArray();
        }

        private static string Sha256(byte[] bytes)
        {
            // Produces 64 lowercase hex characters with no dashes, the form compared against the
            // XML.
            return BitConverter.ToString(SHA256.Create().ComputeHash(bytes)).Replace("-", "").ToLower();
        }

        private static string Rel(params string[] parts)
        {
            // Rel("BSW", "a.c") gives "./BSW/a.c" on Unix and ".\BSW\a.c" on Windows, which is the
            // form the reference file stores.
            return "." + Path.DirectorySeparatorChar + Path.Combine(parts);
        }

        [Fact]
        public void SyntaxHelp()
        {
            // A lone path, or --help, prints the syntax and still exits with 0.
            Assert.Contains("Syntax: SipModificationChecker", Run(root));
            Assert.Equal(0, exitCode);
            Assert.Contains("Syntax: SipModificationChecker", Run("--help", refFile));
            Assert.Equal(0, exitCode);
            // A check with no path, or a Create with no reference file, shows the syntax too.
            Assert.Contains("Syntax: SipModificationChecker", Run(refFile, "-o=" + Path.Combine(dir, "report.html")));
            Assert.Equal(0, exitCode);
            Assert.Contains("Syntax: SipModificationChecker", Run("Create", root));
            Assert.Equal(0, exitCode);
            // Confirms that a Create without a reference file wrote nothing.
            Assert.False(File.Exists(refFile));
        }

        [Fact]
        public void CreateWritesHashesAndOverallHash()
        {
            MakeTree("BSW/a.c", "Doc/d.pdf");
            Run("Create", root, refFile);

            XElement xml = XElement.Load(refFile);
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d$", xml.Element("date").Value);
            // The element name is spelled as the program writes it; "False" is the bool text when
            // -m is absent.
            Assert.Equal("False", xml.Element("treadMovedFilesAsError").Value);
            XElement a = xml.Elements("file").Single(f => f.Element("name").Value == "a.c");
            Assert.Equal(Rel("BSW", "a.c"), a.Element("path").Value);
            Assert.Equal(Sha256(File.ReadAllBytes(Path.Combine(root, "BSW", "a.c"))), a.Element("hash").Value);
            Assert.Equal(2, xml.Elements("file").Count());
            // The overall hash is taken over the UTF-16 text of all hashes in document order.
            string hashes = string.Concat(xml.Elements("file").Select(f => f.Element("hash").Value));
            // Encoding.Unicode is UTF-16 little-endian, so each hex character of the concatenation
            // contributes two bytes.
            Assert.Equal(Sha256(Encoding.Unicode.GetBytes(hashes)), xml.Element("overallHash").Value);
        }

        [Fact]
        public void CreateKeepsOnlyRelevantFiles()
        {
            // Only five files are expected to be kept: a.c, b.H (upper-case extension), m.plugin,
            // x_bswmd.arxml and d.pdf. The rest are dropped: .txt, a leading underscore, a T_
            // prefix, a double underscore, a .bak suffix, the two named exceptions, and the
            // ThirdParty and BSWMD/Mcal folders that default mode does not scan.
            MakeTree("BSW/a.c", "BSW/b.H", "BSW/m.plugin", "BSW/x_bswmd.arxml", "Doc/d.pdf",
                     "BSW/n.txt", "BSW/_u.c", "BSW/T_t.c", "BSW/a__b.c", "BSW/x_bswmd.arxml.bak",
                     "Doc/Readme_CBD1.pdf", "BSWMD/Vita_bswmd.arxml",
                     "ThirdParty/t.c", "BSWMD/Mcal/m.h");
            string output = Run("Create", root, refFile);

            Assert.Equal(new[] { "a.c", "b.H", "d.pdf", "m.plugin", "x_bswmd.arxml" },
                         EntryPaths(refFile).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray());
            // Only these two dropped files are asserted to be reported as ignored.
            Assert.Contains("ignoring file " + Rel("Doc", "Readme_CBD1.pdf"), output);
            Assert.Contains("ignoring file " + Rel("BSWMD", "Vita_bswmd.arxml"), output);
        }

        [Fact]
        public void CreateMode1ScansBswBswmdDocAndMssvOnly()
        {
            MakeTree("BSW/a.c", "BSWMD/b_bswmd.arxml", "BSWMD/Mcal/m.h", "Doc/d.pdf", "Generators/MSSV/g.plugin",
                     "Generators/Other/o.c", "ThirdParty/t.c", "Other/o.h");
            // With -mode1, BSWMD is scanned without its Mcal subfolder, and of Generators only
            // MSSV is scanned.
            Run("Create", root, refFile, "-mode1");

            Assert.Equal(new[] { Rel("BSW", "a.c"), Rel("BSWMD", "b_bswmd.arxml"), Rel("Doc", "d.pdf"), Rel("Generators", "MSSV", "g.plugin") },
                         EntryPaths(refFile).OrderBy(p => p, StringComparer.Ordinal).ToArray());
        }

        [Fact]
        public void CreateMode2AddsThirdPartyAndMcal()
        {
            MakeTree("BSW/a.c", "BSWMD/Mcal/m.h", "ThirdParty/t.c", "Other/o.h");
            // Mode 2 adds ThirdParty and BSWMD/Mcal, while Other stays excluded.
            Run("Create", root, refFile, "-mode2");

            Assert.Equal(new[] { Rel("BSW", "a.c"), Rel("BSWMD", "Mcal", "m.h"), Rel("ThirdParty", "t.c") },
                         EntryPaths(refFile).OrderBy(p => p, StringComparer.Ordinal).ToArray());
        }

        [Fact]
        public void CheckRatesTreeAndWritesReportBesideReferenceFile()
        {
            MakeTree("BSW/a.c", "BSW/b.c", "Doc/d.pdf");
            Run("Create", root, refFile);

            string output = Run(root, refFile);
            Assert.Contains("3 ok", output);
            Assert.EndsWith("=> OK", output.Trim());
            Assert.Equal(0, exitCode);
            // Without -o, the report goes beside the reference file, named after it with
            // "_Result.html" appended.
            Assert.True(File.Exists(Path.Combine(dir, "refs", "ref_Result.html")));

            File.AppendAllText(Path.Combine(root, "BSW", "a.c"), "changed");
            output = Run(root, refFile);
            Assert.Contains("2 ok", output);
            Assert.Contains("1 error", output);
            Assert.EndsWith("=> ERROR", output.Trim());
            // One modified file turns the result into ERROR, which gives exit code 10.
            Assert.Equal(10, exitCode);
        }

        [Fact]
        public void ReportShowsStatusAndRatingOfEachFile()
        {
            MakeTree("BSW/equal.c", "BSW/moved.c", "BSW/modified.c", "BSW/missing.c");
            Run("Create", root, refFile);
            // Without -m at Create time, a file found elsewhere with equal content is rated ok.
            File.Move(Path.Combine(root, "BSW", "moved.c"), Path.Combine(root, "moved.c"));
            File.AppendAllText(Path.Combine(root, "BSW", "modified.c"), "changed");
            File.Delete(Path.Combine(root, "BSW", "missing.c"));
            string report = Path.Combine(dir, "report.html");

            Run(root, refFile, "-o=" + report);
            string html = File.ReadAllText(report);
            Assert.Equal(10, exitCode);
            Assert.Contains("<td>" + Rel("BSW", "equal.c") + "</td><td>equal</td><td>ok</td>", html);
            Assert.Contains("<td>" + Rel("BSW", "moved.c") + "</td><td>moved</td><td>ok</td>", html);
            Assert.Contains("<td>" + Rel("BSW", "modified.c") + "</td><td>modified</td><td>error</td>", html);
            Assert.Contains("<td>" + Rel("BSW", "missing.c") + "</td><td>not found</td><td>error</td>", html);
            // The report gives the new location of a moved file along with how it compares.
            Assert.Contains(Path.Combine(root, "moved.c") + " (location: different, content: equal)", html);
            Assert.Contains("<b>error</b>", html);
            // The reference file is untouched here, so no warning appears.
            Assert.DoesNotContain("WARNING", html);
        }

        [Fact]
        public void MovedFileIsErrorWhenCreatedWithM()
        {
            MakeTree("BSW/a.c");
            // The -m option is accepted before the path arguments and is stored as True in the
            // XML.
            Run("Create", "-m", root, refFile);
            Assert.Equal("True", XElement.Load(refFile).Element("treadMovedFilesAsError").Value);
            File.Move(Path.Combine(root, "BSW", "a.c"), Path.Combine(root, "a.c"));

            string output = Run(root, refFile);
            Assert.Contains("MoveIsError:   Yes", output);
            Assert.Contains("1 error", output);
            Assert.Equal(10, exitCode);
        }

        [Fact]
        public void HandEditedReferenceFileIsAnError()
        {
            MakeTree("BSW/a.c");
            Run("Create", root, refFile);
            XElement xml = XElement.Load(refFile);
            // Replacing the overall hash leaves every file hash intact, so only the integrity
            // check over the reference file itself can fail.
            xml.Element("overallHash").Value = new string('0', 64);
            xml.Save(refFile);
            string report = Path.Combine(dir, "report.html");

            string output = Run(root, refFile, "-o=" + report);
            Assert.Contains("WARNING: Reference file was manually modified.", output);
            // The single file still matches, yet the overall result is ERROR because the reference
            // file was altered.
            Assert.Contains("1 ok", output);
            Assert.EndsWith("=> ERROR", output.Trim());
            Assert.Equal(10, exitCode);
            Assert.Contains("WARNING: Reference file was manually modified.", File.ReadAllText(report));
        }

        [Fact]
        public void MissingReferenceFileOrPathGives20()
        {
            MakeTree("BSW/a.c");
            // Before any Create the reference file is absent, which gives exit code 20.
            Assert.Contains("RefFile does not exist", Run(root, refFile));
            Assert.Equal(20, exitCode);

            Run("Create", root, refFile);
            // A nonexistent path among the arguments also gives 20, even though the reference file
            // now exists.
            Assert.Contains("Path does not exist", Run(root, Path.Combine(dir, "nothere"), refFile));
            Assert.Equal(20, exitCode);
        }

        [Fact]
        public void RelativePathStripsOnlyTheLeadingBase()
        {
            // "P/a/P.c" against base "P" gives "./a/P.c": the P in the file name is kept, so only
            // the leading base is removed.
            Assert.Equal(Rel("a", "P.c"), new MyFile(Path.Combine("P", "a", "P.c")).GetRelativePath("P"));
        }

        [Fact]
        public void DateTimeIgnoresCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Switching away from the test machine's culture shows that the text keeps its fixed
            // yyyy-MM-dd HH:mm:ss shape under another culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fi-FI");
            try
            {
                Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d$", EnvHelper.GetDateTime());
            }
            finally
            {
                // Restores the thread's culture so that later tests running on the same thread are
                // unaffected.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
