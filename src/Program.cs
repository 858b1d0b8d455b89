/*
 * Command-line entry point with two paths: "Create" builds a reference file of hashes from chosen
 * subfolders of a root, and otherwise the given directories are checked against an existing
 * reference file, producing an HTML report and an exit code. Arguments are sorted into paths,
 * flags and a reference file before either branch runs. Fewer than two arguments only shows the
 * syntax.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SipModificationChecker
{
    class Program
    {
        enum CheckMode
        {
            All,
            BSW_DOC,
            BSW_DOC_MCAL
        }

        static void Main(string[] args)
        {
            Console.WriteLine("SipModificationChecker 1.04.02");
            Console.WriteLine("Copyright by Northwind Tooling Ltd");
            Console.WriteLine();
            if (args.Length > 1)
            {
                // Help words count only as the first argument, and only when a second argument
                // follows, because of the length test above.
                if (args[0] == "?" ||
                    args[0] == "help" ||
                    args[0] == "--help" ||
                    args[0] == "-h"
                    )
                {
                    ShowSyntax();
                    return;
                }

                List<string> filepaths = new List<string>();
                String refFile = "";
                String outFile = "";
                Boolean moveIsError = false;
                Boolean bCreate = false;
                CheckMode mode = CheckMode.All;

                // Tests run in order, so "-o=r.xml" sets the output file rather than the reference
                // file; a later ".xml" argument replaces an earlier one, and every unmatched
                // argument is taken as a directory path. Example: "C:\P ref.xml -o=out.html" gives
                // path "C:\P", reference "ref.xml", output "out.html".
                for (int argc = 0; argc < args.Length; argc++)
                {
                    if (args[argc].StartsWith("-o="))
                    {
                        outFile = args[argc].Substring(3);
                    }
                    else if (args[argc] == "-m")
                    {
                        moveIsError = true;
                    }
                    else if (args[argc] == "-mode1")
                    {
                        mode = CheckMode.BSW_DOC;
                    }
                    else if (args[argc] == "-mode2")
                    {
                        mode = CheckMode.BSW_DOC_MCAL;
                    }
                    else if (args[argc] == "Create")
                    {
                        bCreate = true;
                    }
                    else if (args[argc].EndsWith(".xml"))
                    {
                        refFile = args[argc];
                    }
                    else
                    {
                        filepaths.Add(args[argc]);
                    }

                }
                // Without a path, or without a reference file to create, only the syntax is shown.
                if (filepaths.Count == 0 || (bCreate && refFile == ""))
                {
                    ShowSyntax();
                    return;
                }
                if (bCreate)
                {
                    // Only the first path is used as root.
                    RefFileCreator creator = new RefFileCreator(filepaths[0]);
                    // Each mode lists fixed subfolders under the root; they are combined, not
                    // checked, so a missing subfolder is just reported and yields no files during
                    // scanning.
                    switch (mode)
                    {
                        case CheckMode.BSW_DOC:
                            creator.sourcePaths.Add(Path.Combine(filepaths[0], "BSW"));
                            creator.sourcePaths.Add(Path.Combine(filepaths[0], "BSWMD"));
                            creator.sourcePaths.Add(Path.Combine(filepaths[0], "Doc"));
                            creator.sourcePaths.Add(Path.Combine(filepaths[0], "Generators", "MSSV"));
                            break;
                        case CheckMode.BSW_DOC_MCAL:
                            creator.sourcePaths.Add(Path.Combine(filepaths[0], "BSW"));
                            creator.sourcePaths.Add(Path.Combine(filepaths[0], "BSWMD"));
                            creator.sourcePaths.Add(Path.Combine(filepaths[0], "Doc"));
                            creator.sourcePaths.Add(Path.Combine(filepaths[0], "Generators", "MSSV"));
                            creator.sourcePaths.Add(Path.Combine(filepaths[0], "ThirdParty"));
                            break;
                        // All scans the whole root, where the creator still drops ThirdParty and
                        // BSWMD\Mcal paths because ConsiderMCAL stays false.
                        default:
                            creator.sourcePaths.Add(filepaths[0]);
                            break;
                    }
                    // Only this mode keeps ThirdParty and Mcal files in the reference.
                    if(mode == CheckMode.BSW_DOC_MCAL)
                    {
                        creator.ConsiderMCAL = true;
                    }
                    if (moveIsError)
                    {
                        // The flag is written into the reference file and read back by the
                        // checker, so "-m" and the mode flags have no effect on a check run.
                        creator.treadMovedFilesAsError = moveIsError;
                    }
                    creator.Create(refFile);
                    return;
                }
                else
                {
                    // The first path is the base for relative paths, while files are gathered from
                    // every listed path; a missing reference argument leaves refFile empty, which
                    // the checker reports as a process error.
                    RefFileChecker check = new RefFileChecker(filepaths[0]);
                    int ret = check.CheckAndCreateReport(filepaths, refFile, outFile);
                    // The exit code is 0 when all files rate ok, 10 on any error or an altered
                    // reference, and 20 when the reference or a path is missing.
                    Environment.ExitCode = ret;
                    return;
                }
            }
            ShowSyntax();
        }

        static void ShowSyntax()
        {
            Console.WriteLine("Syntax: SipModificationChecker <rootPath> <referenceFile> [-o=<outputHtml>]");
            Console.WriteLine("        rootPath:      path to the directory that is used as base for analysis");
            Console.WriteLine("        referenceFile: path to the provided reference file");
            Console.WriteLine("        -o=outputHtml: optional path to the resulting HTML report (otherwise default is used)");
            Console.WriteLine("");
            Console.WriteLine("Example: SipModificationChecker c:\\Project\\Code c:\\Project\\SipModificationChecker.xml ");
        }

    }
}
