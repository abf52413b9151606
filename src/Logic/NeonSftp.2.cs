/*
 * Moves files between local folders and the bank's SFTP server, using settings from FastagBank and
 * remote folder paths from ConfigHelper.Config. Every public method opens its own SftpClient,
 * connects, does its work and closes the client in finally, so no connection outlives a call. When
 * IsSftpDiscFocefully is 1 the client is closed through SftDisconect.Dispose; otherwise it is
 * disposed directly. The download methods list a remote folder, copy each qualifying file to a
 * local folder, pause, and then delete the remote copy; the upload methods push local files to the
 * server. All errors are logged through Common.WriteLog under the operation's log folder and are
 * never thrown.
 */
using Renci.SshNet;
using Renci.SshNet.Sftp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using TollXpertICD2._4Service.Helper;

namespace TollXpertICD2._4Service.Logic
{
    public class NeonSftp
    {
        /// <summary>
        /// Trusts the server only when the SHA256 fingerprint of its host key, written as
        /// ssh-keygen -l shows it (SHA256:...), is the bank row's FingPrintKey.
        /// </summary>
        private static void CheckHostKey(object sender, Renci.SshNet.Common.HostKeyEventArgs e)
        {
            e.CanTrust = ("SHA256:" + e.FingerPrintSHA256).Equals(FastagBank.FingPrintKey);
        }

        /// <summary>
        /// Fetches files from SftpBlacklistPath into FastagBank.BlacklistFilepath and removes each
        /// one from the server after its download returns; logs go to the BlacklistFile folder
        /// (type 2). An exception on any file ends the loop, so that file and all later ones stay
        /// on the server for the next run.
        /// </summary>
        public void DownloadBlacklist()
        {
            try
            {
                string SftpFilepath = ConfigHelper.Config.SftpBlacklistPath;
                // A passphrase longer than 2 characters selects a connection that offers both
                // password and private-key login; otherwise only the password is offered. A null
                // passphrase throws here, and the outer catch logs it.
                if (FastagBank.SshPrivateKeyPassphrase.Length > 2)
                {
                    var connectionInfo = new ConnectionInfo(FastagBank.SftpAddress, FastagBank.PortNo, FastagBank.SftpUserName, new AuthenticationMethod[]
                    {
                        new PasswordAuthenticationMethod(FastagBank.SftpUserName, FastagBank.SftpPwd),
                        new PrivateKeyAuthenticationMethod(FastagBank.SftpUserName, new PrivateKeyFile[]{new PrivateKeyFile(FastagBank.SshPrivateKeyPath, FastagBank.SshPrivateKeyPassphrase)} )
                    });

                    using (var SftpClient = new SftpClient(connectionInfo))
                    {
                        SftpClient.HostKeyReceived += CheckHostKey;
                        try
                        {
                            SftpClient.Connect();
                            // The listing returns every entry in the remote folder, folders
                            // included; the file and length checks below filter them.
                            IEnumerable<SftpFile> Files = SftpClient.ListDirectory(SftpFilepath);
                            string path = "";
                            foreach (var Afile in Files)
                            {
                                // Only files whose full remote path is longer than 30 characters
                                // are fetched; ".", ".." and subfolders are not files. For
                                // example, under a 20-character folder path plus the separator, a
                                // name needs at least 10 characters (20 + 1 + 10 = 31).
                                if (Afile.IsRegularFile && Afile.FullName.Length > 30)
                                {
                                    path = Path.Combine(FastagBank.BlacklistFilepath, Afile.Name);
                                    using (Stream fileStream = File.Create(path))
                                    {
                                        Common.WriteLog("Going to download source path=" + Afile.FullName + " & destination path" + path, true, 2);

                                        SftpClient.DownloadFile(Afile.FullName, fileStream);
                                        // Adds a fixed 2-second pause for each file, so n files
                                        // take at least 2n seconds.
                                        Thread.Sleep(2000);
                                        Common.WriteLog("DownloadFromSFTP() File Name=" + path + " Download Sucessfully.", true, 2);
                                        if (File.Exists(path))
                                        {
                                            // The remote copy is removed only after DownloadFile
                                            // has returned without throwing, so a failed transfer
                                            // leaves the file on the server.
                                            SftpClient.DeleteFile(Afile.FullName);
                                            Common.WriteLog("File dalete from sftp. File Name=" + Afile.FullName + " Download Sucessfully.", true, 2);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Common.WriteLog("DownloadFromSFTP(SftpAddress=" + FastagBank.SftpAddress + ", PortNo=" + FastagBank.PortNo.ToString()
                                + ", SftpUserName=" + FastagBank.SftpUserName + ") error=" + ex.ToString(), false, 2);
                        }
                        finally
                        {
                            SftpClient.Dispose();
                        }
                    }
                }
                else
                {
                    // Password-only branch: it runs the same loop as above, but closes the client
                    // according to IsSftpDiscFocefully.
                    using (var SftpClient = new SftpClient(FastagBank.SftpAddress, FastagBank.PortNo, FastagBank.SftpUserName, FastagBank.SftpPwd))
                    {
                        SftpClient.HostKeyReceived += CheckHostKey;
                        try
                        {
                            SftpClient.Connect();
                            IEnumerable<SftpFile> Files = SftpClient.ListDirectory(SftpFilepath);
                            string path = "";
                            foreach (var Afile in Files)
                            {
                                if (Afile.IsRegularFile && Afile.FullName.Length > 30)
                                {
                                    path = Path.Combine(FastagBank.BlacklistFilepath, Afile.Name);
                                    using (Stream fileStream = File.Create(path))
                                    {
                                        Common.WriteLog("Going to download source path=" + Afile.FullName + " & destination path" + path, true, 2);

                                        SftpClient.DownloadFile(Afile.FullName, fileStream);
                                        Thread.Sleep(2000);
                                        Common.WriteLog("DownloadFromSFTP() File Name=" + path + " Download Sucessfully.", true, 2);
                                        if (File.Exists(path))
                                        {
                                            SftpClient.DeleteFile(Afile.FullName);
                                            Common.WriteLog("File dalete from sftp. File Name=" + Afile.FullName + " Download Sucessfully.", true, 2);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Common.WriteLog("DownloadFromSFTP(SftpAddress=" + FastagBank.SftpAddress + ", PortNo=" + FastagBank.PortNo.ToString()
                                + ", SftpUserName=" + FastagBank.SftpUserName + ") error=" + ex.ToString(), false, 2);
                        }
                        finally
                        {
                            if (ConfigHelper.Config.IsSftpDiscFocefully.Equals(1))
                            {
                                SftDisconect d = new SftDisconect();
                                d.Dispose(SftpClient, 2);
                            }
                            else
                            {
                                SftpClient.Dispose();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures that happen before a client exists, such as a null passphrase
                // or invalid connection settings.
                Common.WriteLog("DownloadBlacklist(SftpAddress=" + FastagBank.SftpAddress + ", PortNo=" + FastagBank.PortNo.ToString()
                    + ", SftpUserName=" + FastagBank.SftpUserName + ") error=" + ex.ToString(), false, 2);
            }
        }

        /// <summary>
        /// Deletes the entry in SftpBlacklistPath whose name equals FileName exactly (ordinal,
        /// case-sensitive), using password login only. A null or unmatched name deletes nothing.
        /// Logs under type 2.
        /// </summary>
        public void DeleteFileFromSftp(string FileName)
        {
            try
            {
                string SftpFilepath = ConfigHelper.Config.SftpBlacklistPath;
                using (var SftpClient = new SftpClient(FastagBank.SftpAddress, FastagBank.PortNo, FastagBank.SftpUserName, FastagBank.SftpPwd))
                {
                    SftpClient.HostKeyReceived += CheckHostKey;
                    try
                    {
                        SftpClient.Connect();
                        IEnumerable<SftpFile> Files = SftpClient.ListDirectory(SftpFilepath);

                        foreach (var Afile in Files)
                        {
                            // Compares the bare name, not the full path, so FileName must not
                            // include a folder.
                            if (Afile.Name.Equals(FileName))
                            {
                                SftpClient.DeleteFile(Afile.FullName);
                                Common.WriteLog("File dalete from sftp. File Name=" + Afile.FullName + " Download Sucessfully.", true, 2);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Common.WriteLog("DeleteFileFromSftp(SftpAddress=" + FastagBank.SftpAddress + ", PortNo=" + FastagBank.PortNo.ToString()
                            + " SftpUserName=" + FastagBank.SftpUserName + ") error=" + ex.ToString(), false, 2);
                    }
                    finally
                    {
                        if (ConfigHelper.Config.IsSftpDiscFocefully.Equals(1))
                        {
                            SftDisconect d = new SftDisconect();
                            d.Dispose(SftpClient, 2);
                        }
                        else
                        {
                            SftpClient.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("DeleteFileFromSftp() error=" + ex.ToString(), false, 2);
            }
        }

        /// <summary>
        /// Fetches files from SftpReconciliationPath into FastagBank.ReconFilePath with password
        /// login and deletes each remote copy after its download. Logs go to the ReconcilationFile
        /// folder (type 4). Unlike the blacklist download, it first creates the local folder when
        /// it is missing.
        /// </summary>
        public void DownloadReconciliation()
        {
            try
            {
                // Common.CreateDirectory swallows its own errors, so a folder it cannot create
                // shows up later as a failed File.Create that gets logged.
                if (!Directory.Exists(FastagBank.ReconFilePath))
                {
                    Common.CreateDirectory(FastagBank.ReconFilePath);
                }

                string SftpFilepath = ConfigHelper.Config.SftpReconciliationPath;
                using (var SftpClient = new SftpClient(FastagBank.SftpAddress, FastagBank.PortNo, FastagBank.SftpUserName, FastagBank.SftpPwd))
                {
                    SftpClient.HostKeyReceived += CheckHostKey;
                    try
                    {
                        SftpClient.Connect();
                        IEnumerable<SftpFile> Files = SftpClient.ListDirectory(SftpFilepath);
                        string path = "";
                        foreach (var file in Files)
                        {
                            // Only files with names longer than 10 characters are fetched, which
                            // also skips the . and .. entries and subfolders in a listing. For
                            // example, R_0001.csv (10 characters) is skipped and R_00001.csv (11)
                            // is fetched.
                            if (file.IsRegularFile && file.Name.Length > 10)
                            {
                                path = Path.Combine(FastagBank.ReconFilePath, file.Name);
                                Common.WriteLog("Going to download source path=" + file.FullName + " & destination path" + path, true, 4);

                                using (Stream fileStream = File.Create(path))
                                {
                                    SftpClient.DownloadFile(file.FullName, fileStream);
                                    Thread.Sleep(1000);

                                    Common.WriteLog("DownloadReconciliation() File Name=" + path + " Download Sucessfully.", true, 4);
                                    if (File.Exists(path))
                                    {
                                        // The remote file is deleted only when the download
                                        // returned without an exception, after a 1-second pause.
                                        // An exception stops the loop and leaves that file and
                                        // every later one on the server.
                                        SftpClient.DeleteFile(file.FullName);
                                        Common.WriteLog("File dalete from sftp. File Name=" + file.FullName + " Download Sucessfully.", true, 4);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Common.WriteLog("DownloadReconciliation(SftpAddress=" + FastagBank.SftpAddress + ", PortNo=" + FastagBank.PortNo.ToString()
                            + ", SftpUserName=" + FastagBank.SftpUserName + ") error=" + ex.ToString(), false, 4);
                    }
                    finally
                    {
                        if (ConfigHelper.Config.IsSftpDiscFocefully.Equals(1))
                        {
                            SftDisconect d = new SftDisconect();
                            d.Dispose(SftpClient, 4);
                        }
                        else
                        {
                            SftpClient.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("DownloadReconciliation(SftpAddress=" + FastagBank.SftpAddress + ", PortNo=" + FastagBank.PortNo.ToString()
                    + ", SftpUserName=" + FastagBank.SftpUserName + ") error=" + ex.ToString(), false, 4);
            }
        }

        /// <summary>
        /// Deletes, without downloading, every entry whose name is longer than 10 characters, first
        /// from SftpFileAckPath and then from SftpImageAckPath, and logs each one under type 6.
        /// Both folders share one try, so a failure in the first folder skips the second entirely.
        /// </summary>
        public void DeleteAkcFile()
        {
            try
            {
                string SftpFilepath = ConfigHelper.Config.SftpFileAckPath;
                using (var SftpClient = new SftpClient(FastagBank.SftpAddress, FastagBank.PortNo, FastagBank.SftpUserName, FastagBank.SftpPwd))
                {
                    SftpClient.HostKeyReceived += CheckHostKey;
                    try
                    {
                        SftpClient.Connect();
                        IEnumerable<SftpFile> Files = SftpClient.ListDirectory(SftpFilepath);

                        foreach (var file in Files)
                        {
                            if (file.Name.Length > 10)
                            {
                                SftpClient.DeleteFile(file.FullName);
                                Common.WriteLog("Ack File dalete from sftp. File Name=" + file.FullName + ".", true, 6);
                            }
                        }

                        // Reuses the same connection for the second folder, with the same rule: a
                        // 14-character name is deleted and ack.png (7 characters) stays.
                        Files = SftpClient.ListDirectory(ConfigHelper.Config.SftpImageAckPath);

                        foreach (var file in Files)
                        {
                            if (file.Name.Length > 10)
                            {
                                SftpClient.DeleteFile(file.FullName);
                                Common.WriteLog("Ack image dalete from sftp. File Name=" + file.FullName + ".", true, 6);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Common.WriteLog("DeleteAkcFile(SftpAddress=" + FastagBank.SftpAddress + ", PortNo=" + FastagBank.PortNo.ToString()
                            + ", SftpUserName=" + FastagBank.SftpUserName + ") error=" + ex.ToString(), false, 6);
                    }
                    finally
                    {
                        if (ConfigHelper.Config.IsSftpDiscFocefully.Equals(1))
                        {
                            SftDisconect d = new SftDisconect();
                            d.Dispose(SftpClient, 6);
                        }
                        else
                        {
                            SftpClient.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("DeleteAkcFile(SftpAddress=" + FastagBank.SftpAddress + ", PortNo=" + FastagBank.PortNo.ToString()
                    + ", SftpUserName=" + FastagBank.SftpUserName + ") error=" + ex.ToString(), false, 6);
            }
        }

        /// <summary>
        /// Uploads every file directly inside the local SourcePath (no subfolders) to
        /// remoteDirectory, overwrites any remote file with the same name, and deletes each local
        /// file after its upload. Returns true if at least one file finished. An empty folder
        /// returns false, and an error partway through still returns true when earlier files
        /// finished; those files are already removed locally.
        /// </summary>
        public bool UploadFile(string SourcePath, string remoteDirectory)
        {
            bool IsFileUploadSuccess = false;
            try
            {
                using (var SftpClient = new SftpClient(FastagBank.SftpAddress, FastagBank.PortNo, FastagBank.SftpUserName, FastagBank.SftpPwd))
                {
                    SftpClient.HostKeyReceived += CheckHostKey;
                    try
                    {
                        SftpClient.Connect();
                        // GetFiles throws when SourcePath does not exist; that lands in the catch
                        // below and the method returns false.
                        string[] filePaths = Directory.GetFiles(SourcePath);
                        foreach (var Fpath in filePaths)
                        {
                            if (Fpath.Length > 0)
                            {
                                using (Stream fileStream = File.OpenRead(Fpath))
                                {
                                    // Joins remoteDirectory with the bare local file name, so
                                    // /data/out/T1.csv uploaded to /in becomes /in/T1.csv.
                                    string RemotefilePath = remoteDirectory.TrimEnd('/') + "/" + new FileInfo(Fpath).Name;
                                    SftpClient.UploadFile(fileStream, RemotefilePath, true, null);

                                    Common.WriteLog("File Name=" + Fpath + " Uploaded Sucessfully.", true, 1);
                                }

                                // The local file is deleted only after its stream is closed and
                                // the upload has returned; each file also waits 0.5 seconds.
                                Thread.Sleep(500);
                                File.Delete(Fpath);
                                IsFileUploadSuccess = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Common.WriteLog("UploadFile(SftpAddress=" + FastagBank.SftpAddress + ", PortNo=" + FastagBank.PortNo.ToString()
                            + " SftpUserName=" + FastagBank.SftpUserName + ") error=" + ex.ToString(), false, 1);
                    }
                    finally
                    {
                        if (ConfigHelper.Config.IsSftpDiscFocefully.Equals(1))
                        {
                            SftDisconect d = new SftDisconect();
                            d.Dispose(SftpClient, 1);
                        }
                        else
                        {
                            SftpClient.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("UploadFile() error=" + ex.ToString(), false, 1);
            }

            return IsFileUploadSuccess;
        }

        /// <summary>
        /// Uploads one local file to SftpTransactionsPath under its own name, overwrites any
        /// existing remote file, and leaves the local file in place. Returns true only when the
        /// file is found on the server after a 1-second wait. An exception, such as a missing local
        /// file or a failed connection, returns false.
        /// </summary>
        public bool UploadFile(string SourcePath)
        {
            bool IsFileUploadSuccess = false;
            try
            {
                using (var SftpClient = new SftpClient(FastagBank.SftpAddress, FastagBank.PortNo, FastagBank.SftpUserName, FastagBank.SftpPwd))
                {
                    SftpClient.HostKeyReceived += CheckHostKey;
                    try
                    {
                        SftpClient.Connect();
                        // In this overload the remote folder always comes from configuration;
                        // callers cannot choose it.
                        string remoteDirectory = ConfigHelper.Config.SftpTransactionsPath;

                        using (Stream fileStream = File.OpenRead(SourcePath))
                        {
                            string RemotefilePath = remoteDirectory.TrimEnd('/') + "/" + new FileInfo(SourcePath).Name;
                            SftpClient.UploadFile(fileStream, RemotefilePath, true, null);

                            Thread.Sleep(1000);
                            // Exists confirms only that the remote path is there, not that its
                            // size or content matches the local file.
                            if (SftpClient.Exists(RemotefilePath))
                            {
                                IsFileUploadSuccess = true;
                                Common.WriteLog("File Name=" + SourcePath + " Uploaded Sucessfully.", true, 1);
                            }
                            else
                            {
                                Common.WriteLog("File Name=" + SourcePath + "  not found on sftp at verification time.", true, 1);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Common.WriteLog("UploadFile(SftpAddress=" + FastagBank.SftpAddress + ", PortNo=" + FastagBank.PortNo.ToString()
                            + " SftpUserName=" + FastagBank.SftpUserName + ") error=" + ex.ToString(), false, 1);
                    }
                    finally
                    {
                        if (ConfigHelper.Config.IsSftpDiscFocefully.Equals(1))
                        {
                            SftDisconect d = new SftDisconect();
                            d.Dispose(SftpClient, 1);
                        }
                        else
                        {
                            SftpClient.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("UploadFile() error=" + ex.ToString(), false, 1);
            }

            return IsFileUploadSuccess;
        }
    }
}
