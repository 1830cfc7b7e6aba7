/*
 * Copies a license file named by the first command-line argument to license.json in a fixed folder
 * under the ProgramData directory, and reports each outcome as a process exit code. Main runs
 * straight through: check the argument, make sure the target folder exists, move any existing
 * license.json aside to a timestamped name (or delete it), then copy the new file in. Codes 1 to
 * 21 cover argument and folder failures, 101 to 120 cover backup and copy failures, and 0 means
 * success. Each failure ends the process at once, so no later step runs after an error.
 */
using System;
using System.IO;

namespace MTDLicenseCopier
{
    class Program
    {
        static int Main(string[] args)
        {


            string LicFilenameOnly = "license.json";

            string LicFilenameWithPath = "";


            #region get license file as argument
            // Only args[0] is used, and any further arguments are ignored.
            if (args.Length >= 1)
            {
                LicFilenameWithPath = args[0];
            }
            else // end with 21 if nothing to do
            {
                Environment.Exit(21);
                return 21;
            }
            #endregion


            #region check if license exists
            // File.Exists returns false for a missing file, a directory or a path the caller
            // cannot read, so all of these give exit code 1.
            if (File.Exists(LicFilenameWithPath) == false)
            {
                Environment.Exit(1);
                return 1;
            }
            #endregion


            #region create directories
            // The %programdata% variable is expanded and a backslash is appended, which
            // Path.Combine keeps when the file names are added below.
            string Directory_Programdata_Plus_AlvoTro_Plus_MTD = Path.Combine(Environment.ExpandEnvironmentVariables("%programdata%"), @"AlvoTro\MTD") + @"\";

            try
            {
                Console.WriteLine("Making sure the directory " + Directory_Programdata_Plus_AlvoTro_Plus_MTD + " exists.");
                // CreateDirectory does nothing if the folder already exists, so repeated runs get
                // past this step.
                Directory.CreateDirectory(Directory_Programdata_Plus_AlvoTro_Plus_MTD);
            }
            // error handling: https://learn.microsoft.com/en-us/dotnet/api/system.io.directory.createdirectory?view=net-7.0#system-io-directory-createdirectory(system-string)
            catch (UnauthorizedAccessException)
            {
                Environment.Exit(2);
                return  2;
            }
            catch (PathTooLongException)
            {
                Environment.Exit(3);
                return 3;
            }
            catch (DirectoryNotFoundException)
            {
                Environment.Exit(4);
                return 4;
            }
            catch (NotSupportedException)
            {
                Environment.Exit(5);
                return 5;
            }
            catch (IOException)
            {
                // PathTooLongException and DirectoryNotFoundException derive from IOException, so
                // their handlers must come before this one, and any other I/O failure ends here
                // with code 7.
                Environment.Exit(7);
                return 7;
            }
            catch (Exception)
            {
                Environment.Exit(20);
                return 20;
            }

            // file path
            string FilenameWithPath = Path.Combine(Directory_Programdata_Plus_AlvoTro_Plus_MTD, LicFilenameOnly);
            // The pattern gives eight date digits, a dash, six time digits, a dot and
            // milliseconds, so backups from runs in different milliseconds get distinct names.
            string OldFileDateTime = DateTime.Now.ToString("yyyyMMdd-HHmmss.fff");
            string NewFilenameWithPath = Path.Combine(Directory_Programdata_Plus_AlvoTro_Plus_MTD, LicFilenameOnly + "_" + OldFileDateTime + ".json");

            #endregion


            #region create backup
            try
            {
                Console.WriteLine("Trying to make a backup of " + FilenameWithPath);
                // Move throws when no license.json exists yet or when the backup name is already
                // taken, and either case falls through to the delete below.
                File.Move(FilenameWithPath, NewFilenameWithPath);
            }   
            catch (Exception)
            {
                try
                {
                    Console.WriteLine("...backup was not successful - trying to delete it.");
                    // File.Delete does not throw for an absent file, so a first run succeeds here;
                    // the old file must be gone because File.Copy without overwrite throws
                    // IOException when the target exists.
                    File.Delete(FilenameWithPath);
                    Console.WriteLine("...done.");
                }
                catch (Exception)
                {
                    Environment.Exit(101);
                    return 101; // license file could not be backuped up or deleted - error during launch may occur
                }
                
            }
            // This line is reached both after a successful move and after the delete fallback.
            Console.WriteLine("Backup made.");
            #endregion


            #region license file copy Environment.
            try // happy case is no exception at all
            {
                Console.WriteLine("Now the main action: trying to copy " + LicFilenameWithPath + " to " + FilenameWithPath);
                // The source was checked earlier but can disappear before this copy, and that case
                // gives code 106.
                File.Copy(LicFilenameWithPath, FilenameWithPath);
                Console.WriteLine("Done!");
            }
            catch (UnauthorizedAccessException)
            {
                Environment.Exit(102);
                return 102;
            }
            catch (PathTooLongException)
            {
                Environment.Exit(103);
                return 103;
            }
            catch (DirectoryNotFoundException)
            {
                Environment.Exit(104);
                return 104;
            }
            catch (NotSupportedException)
            {
                Environment.Exit(105);
                return 105;
            }
            catch (FileNotFoundException)
            {
                Environment.Exit(106);
                return 106;
            }
            catch (IOException)
            {
                Environment.Exit(107);
                return 107;
            }
            catch (Exception)
            {
                Environment.Exit(120);
                return 120;
            }
            #endregion

            
            
            Console.WriteLine("SUCCESS!");
            // Exit code 0 tells the caller that the new license is in place.
            Environment.Exit(0);
            return 0;
        }
    }
}
