/*
 * Tests the licence copier end to end by running its built DLL under dotnet with a fresh temporary
 * folder as programdata, then checking exit codes and the files left under that folder. One test
 * installs a licence, installs a changed one, and expects the new content plus a single backup
 * holding the old. The other test triggers each failure case and checks the exit code it produces.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace MTDLicenseCopier.Tests
{
    public class ProgramTests
    {
        // Runs the built program as a child process, since Main ends with Environment.Exit.
        static int Run(string programdata, params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "MTDLicenseCopier.dll"));
            foreach (string arg in args) start.ArgumentList.Add(arg);
            // Set only for the child, so the licence folder the program resolves lies inside the
            // test's temporary folder.
            start.Environment["programdata"] = programdata;
            using var process = Process.Start(start)!;
            // Reading stdout to the end before waiting keeps the child from blocking on a full
            // output pipe.
            process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return process.ExitCode;
        }

        static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        static string LicenceFolder(string programdata) => Path.Combine(programdata, @"AlvoTro\MTD") + @"\";

        [Fact]
        public void InstallsThenReplacesKeepingOneBackup()
        {
            string programdata = NewFolder();
            string source = Path.Combine(NewFolder(), "new.json");
            string licence = Path.Combine(LicenceFolder(programdata), "license.json");

            File.WriteAllText(source, "{\"key\":\"first\"}");
            Assert.Equal(0, Run(programdata, source));
            Assert.Equal("{\"key\":\"first\"}", File.ReadAllText(licence));

            File.WriteAllText(source, "{\"key\":\"second\"}");
            Assert.Equal(0, Run(programdata, source));
            Assert.Equal("{\"key\":\"second\"}", File.ReadAllText(licence));
            // Assert.Single checks that the second install left exactly one backup file.
            string backup = Assert.Single(Directory.GetFiles(LicenceFolder(programdata), "license.json_*.json"));
            Assert.Equal("{\"key\":\"first\"}", File.ReadAllText(backup));
        }

        [Fact]
        public void EachFailureEndsWithItsOwnExitCode()
        {
            string programdata = NewFolder();
            string source = Path.Combine(NewFolder(), "license.json");
            File.WriteAllText(source, "{}");

            // With no source argument, the program is expected to exit with 21.
            Assert.Equal(21, Run(programdata));
            Assert.Equal(1, Run(programdata, Path.Combine(programdata, "missing.json")));

            string regularFile = Path.Combine(programdata, "file");
            File.WriteAllText(regularFile, "");
            // Here programdata is a regular file, so no licence folder can be made beneath it.
            Assert.Equal(4, Run(regularFile, source));

            // A directory at the licence file's path makes writing the licence fail.
            Directory.CreateDirectory(Path.Combine(LicenceFolder(programdata), "license.json"));
            Assert.Equal(101, Run(programdata, source));
        }
    }
}
