/*
 * Provides the shared helpers: hourly log files for each kind of operation, a folder builder, and
 * GPG encryption and decryption run through bash. WriteLog builds its folder from
 * ConfigHelper.Config.Drive and Seperator, creates the folder with CreateDirectory when it is
 * missing, and then appends one timestamped line. Every other method reports through WriteLog and
 * passes the operation code that picks the log folder. The GPG methods quote their paths with
 * ShellQuote, start gpg under /bin/bash -c, read its standard output to the end and then wait for
 * it to exit. No method throws: each one catches its own exceptions and either ignores or logs
 * them.
 */
using MySqlConnector;
using PgpCore;
using System;
using System.Diagnostics;
using System.IO;
using TollXpertICD2._4Service.Helper;

namespace TollXpertICD2._4Service.Logic
{
    public class Common
    {
        /// <summary>
        /// The MTTTID values of the mtollxperttabletype rows (TypeID 39) that name the front (LPIC)
        /// and rear (ICS) image folders.
        /// </summary>
        public enum PacketsImageFolder
        {
            LPIC = 1,
            ICS = 2
        }

        /// <summary>
        /// Appends one line to the current hour's log file, in a folder chosen by OpertionType.
        /// Values 0 to 6 and 8 select FastagService, TransactionFile, BlacklistFile, ViolationFile,
        /// ReconcilationFile, OSIDataFile, DeleteAkcFile and BlacklistInitFile under
        /// TollXpertFastagService, and 7 selects ExportBlacklist under TollXpertICDApiService. Any
        /// other value leaves the category empty, so the file lands in the Log folder itself.
        /// Example with Drive "/" and Seperator "/": type 2 at 14:05 writes to
        /// /TollXpert/Log/TollXpertFastagService/BlacklistFile/&lt;yyyy-MM-dd&gt;/14.txt. Hours are
        /// not zero-padded, so 9 a.m. gives 9.txt.
        /// </summary>
        public static void WriteLog(string message, bool IsSuccess, int OpertionType = 0)
        {
            // Any exception, including one from a null ConfigHelper.Config, is swallowed, so
            // logging never throws into the caller.
            try
            {
                string Filepath = "";
                switch (OpertionType)
                {
                    case 0:
                        Filepath = "TollXpertFastagService" + ConfigHelper.Config.Seperator + "FastagService" + ConfigHelper.Config.Seperator + DateTime.Now.ToString("yyyy-MM-dd");
                        break;
                    case 1:
                        Filepath = "TollXpertFastagService" + ConfigHelper.Config.Seperator + "TransactionFile" + ConfigHelper.Config.Seperator + DateTime.Now.ToString("yyyy-MM-dd");
                        break;
                    case 2:
                        Filepath = "TollXpertFastagService" + ConfigHelper.Config.Seperator + "BlacklistFile" + ConfigHelper.Config.Seperator + DateTime.Now.ToString("yyyy-MM-dd");
                        break;
                    case 3:
                        Filepath = "TollXpertFastagService" + ConfigHelper.Config.Seperator + "ViolationFile" + ConfigHelper.Config.Seperator + DateTime.Now.ToString("yyyy-MM-dd");
                        break;
                    case 4:
                        Filepath = "TollXpertFastagService" + ConfigHelper.Config.Seperator + "ReconcilationFile" + ConfigHelper.Config.Seperator + DateTime.Now.ToString("yyyy-MM-dd");
                        break;
                    case 5:
                        Filepath = "TollXpertFastagService" + ConfigHelper.Config.Seperator + "OSIDataFile" + ConfigHelper.Config.Seperator + DateTime.Now.ToString("yyyy-MM-dd");
                        break;
                    case 6:
                        Filepath = "TollXpertFastagService" + ConfigHelper.Config.Seperator + "DeleteAkcFile" + ConfigHelper.Config.Seperator + DateTime.Now.ToString("yyyy-MM-dd");
                        break;
                    case 7:
                        Filepath = "TollXpertICDApiService" + ConfigHelper.Config.Seperator + "ExportBlacklist" + ConfigHelper.Config.Seperator + DateTime.Now.ToString("yyyy-MM-dd");
                        break;
                    case 8:
                        Filepath = "TollXpertFastagService" + ConfigHelper.Config.Seperator + "BlacklistInitFile" + ConfigHelper.Config.Seperator + DateTime.Now.ToString("yyyy-MM-dd");
                        break;
                    default:
                        break;
                }

                string finalfolderpath = ConfigHelper.Config.Drive + "TollXpert" + ConfigHelper.Config.Seperator + "Log" + ConfigHelper.Config.Seperator + Filepath;

                // The date part of the path changes every day, so a new folder chain is built the
                // first time each day writes.
                if (!Directory.Exists(finalfolderpath))
                {
                    CreateDirectory(finalfolderpath);
                }

                string Fullpath = finalfolderpath + ConfigHelper.Config.Seperator + DateTime.Now.Hour.ToString() + ".txt";
                FileStream Fs = null;
                // Creates the hour's file empty, shared like the append below so that two threads
                // starting the same hour don't lock each other out; the using block closes the
                // handle before the append below reopens it.
                if (!System.IO.File.Exists(Fullpath))
                {
                    using (Fs = new FileStream(Fullpath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
                    {
                    }

                    Fs.Close();
                }

                StreamWriter vStreamWriter;
                // FileShare.ReadWrite lets other handles read or write the same hourly file during
                // the append. Each entry starts with a line break, followed by HH:mm:ss.fff, " |
                // ", the message and ", Status=Success" or ", Status=Failed".
                using (var fs = new FileStream(Fullpath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                {
                    vStreamWriter = new StreamWriter(fs);
                    vStreamWriter.Write(Environment.NewLine);
                    vStreamWriter.Write(DateTime.Now.ToString("HH:mm:ss.fff"));
                    vStreamWriter.Write(" | " + message + ", Status=" + (IsSuccess ? "Success" : "Failed"));

                    vStreamWriter.Flush();
                    vStreamWriter.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds a path one level at a time: it splits on Seperator and creates each missing
        /// cumulative prefix. For example, a/b/c with "/" checks a, then a/b, then a/b/c. A failure
        /// on one level is ignored and the loop goes on to the next, and nothing reaches the
        /// caller.
        /// </summary>
        public static void CreateDirectory(string Path)
        {
            try
            {
                var Directories = Path.Split(ConfigHelper.Config.Seperator);
                if (Directories.Length > 0)
                {
                    // Null until the first part, so the empty part before a leading separator keeps
                    // an absolute path absolute: /a/b checks "", then /a, then /a/b.
                    string finalpath = null;
                    foreach (var P in Directories)
                    {
                        try
                        {
                            finalpath = finalpath != null ? finalpath + ConfigHelper.Config.Seperator + P : P;
                            if (!System.IO.Directory.Exists(finalpath))
                            {
                                System.IO.Directory.CreateDirectory(finalpath);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Wraps a value in single quotes for bash and turns each embedded quote into '\'' (close
        /// the quote, add an escaped quote, reopen), so bash passes the value to gpg as one word.
        /// Null becomes ''. Example: it's becomes 'it'\''s'.
        /// </summary>
        private static string ShellQuote(string value)
        {
            return "'" + (value ?? "").Replace("'", "'\\''") + "'";
        }

        /// <summary>
        /// Runs gpg -e with FastagBank.PublicKeyPath passed as the -r recipient. By default gpg
        /// writes the encrypted copy next to the input with .gpg appended and leaves the input in
        /// place. The method returns true only when gpg exits with 0. Only standard output is
        /// captured, so gpg's messages on stderr go to the service's own stderr.
        /// </summary>
        public static bool EncryptFile(string FilePath)
        {
            bool Isencrypted = false;
            try
            {
                string Command = "gpg -e -r " + ShellQuote(FastagBank.PublicKeyPath) + " " + ShellQuote(FilePath);
                Common.WriteLog(Command, true, 1);

                using Process p = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = "/bin/bash",
                        ArgumentList = { "-c", Command },
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    }
                };
                p.Start();

                // Standard output is read to the end before WaitForExit, so gpg cannot stall on a
                // full pipe while this thread waits for it.
                string result = p.StandardOutput.ReadToEnd();

                p.WaitForExit();

                if (result.Length > 0)
                {
                    Common.WriteLog("EncryptFile() Result-" + result + " File Name = " + FilePath, true, 1);
                }

                Isencrypted = p.ExitCode == 0;
            }
            catch (Exception ex)
            {
                Common.WriteLog("EncryptFile() Error-" + ex.ToString() + " File Name = " + FilePath, false, 1);
            }

            return Isencrypted;
        }

        /// <summary>
        /// Runs gpg -d, and bash redirects the plaintext to the input path with every ".gpg"
        /// removed: /data/in/BL1.xml.gpg goes to /data/in/BL1.xml, and an existing file there is
        /// overwritten. type picks the log folder, as in WriteLog. As with EncryptFile, true only
        /// when gpg exits with 0: a wrong key or a damaged file can leave part of the plaintext
        /// behind, and that is a failure.
        /// </summary>
        public static bool DecryptFile(string FilePath, int type = 0)
        {
            bool IsDecrypted = false;
            try
            {
                string Command = "gpg -d " + ShellQuote(FilePath) + " > " + ShellQuote(FilePath.Replace(".gpg", ""));
                Common.WriteLog("Going tod deccrypt- " + Command + ", File Name = " + FilePath, true, type);

                using Process p = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = "/bin/bash",
                        ArgumentList = { "-c", Command },
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    }
                };
                p.Start();

                // bash has already sent stdout to the file, so this read is normally empty; it is
                // drained so that the wait below cannot stall.
                string result = p.StandardOutput.ReadToEnd();

                p.WaitForExit();
                IsDecrypted = p.ExitCode == 0;
            }
            catch (Exception ex)
            {
                Common.WriteLog("DecryptFile() Error-" + ex.ToString() + " File Name = " + FilePath, false, type);
            }

            return IsDecrypted;
        }

        /// <summary>
        /// Runs gpg -d with no redirect, so the decrypted content comes back on standard output;
        /// only its length is written into the log, in the BlacklistFile folder by default, never
        /// the plaintext. It writes and removes no file. It returns true when the process ran
        /// without an exception.
        /// </summary>
        public static bool DeleteSFTFile(string FilePath, int type = 2)
        {
            bool IsDecrypted = false;
            try
            {
                string Command = "gpg -d " + ShellQuote(FilePath);
                Common.WriteLog("Going tod deccrypt- " + Command + ", File Name = " + FilePath, true, type);

                using Process p = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = "/bin/bash",
                        ArgumentList = { "-c", Command },
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    }
                };
                p.Start();

                string result = p.StandardOutput.ReadToEnd();

                p.WaitForExit();

                Common.WriteLog("DecryptFile() Result length-" + result.Length + " File Name = " + FilePath, true, type);

                IsDecrypted = true;
            }
            catch (Exception ex)
            {
                Common.WriteLog("DecryptFile() Error-" + ex.ToString() + " File Name = " + FilePath, false, type);
            }

            return IsDecrypted;
        }
    }

    /// <summary>
    /// WriteLog operation types for the packet jobs: transaction lines go under TransactionFile
    /// and violation image lines under ViolationFile.
    /// </summary>
    public static class LogSeverity
    {
        public const int Info = 1;
        public const int Error = 3;
        public const int FatalErr = 1;
    }
}
