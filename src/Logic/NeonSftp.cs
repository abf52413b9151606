/*
 * Moves files between local folders and the remote SFTP server. Three download methods copy remote
 * entries into local folders and delete each remote copy once it has been written. Two delete
 * methods remove remote entries, and two upload methods push either a whole local folder or a
 * single file. Every method opens its own SftpClient from the FastagBank connection settings and
 * the ConfigHelper.Config directories, so calls share no connection and can come in any order,
 * and every client trusts the server only when its host key matches FastagBank.FingPrintKey.
 * When IsSftpMonitor is 1, each method moves its own sftpmonitorconfig row, picked by a fixed
 * MonitoringID, through connect, process and disconnect flags. Every error is logged and
 * swallowed, so callers see failure only as a false return or as files left where they were.
 */
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using TollXpertICD2._4Service.Helper;

namespace TollXpertICD2._4Service.Logic
{
    /// <summary>
    /// Has no fields. Each method creates, uses and disposes its own client inside a using block,
    /// so an instance keeps nothing between calls and no call depends on an earlier one.
    /// </summary>
    public class NeonSftp
    {
        /// <summary>
        /// Trusts the server only when the SHA256 fingerprint of its host key, written as
        /// ssh-keygen -l shows it (SHA256:...), is the bank row's FingPrintKey.
        /// </summary>
        private static void CheckHostKey(object sender, HostKeyEventArgs e)
        {
            e.CanTrust = ("SHA256:" + e.FingerPrintSHA256).Equals(FastagBank.FingPrintKey);
        }

        /// <summary>
        /// Downloads every matching .gpg entry from the remote blacklist directory into
        /// FastagBank.BlacklistFilepath and removes each remote entry after its local file exists.
        /// It uses monitor row 1. There are two nearly parallel branches: one offers password and
        /// private-key authentication, the other offers password only. Only the password-only
        /// branch deletes an old local copy first and raises the large-file flag.
        /// </summary>
        public void DownloadBlacklist()
        {
            try
            {
                // Read once per call, so a configuration change takes effect on the next call, not
                // during a listing already under way.
                string sftpBlacklistPath = ConfigHelper.Config.SftpBlacklistPath;
                // Chooses the branch. A passphrase longer than two characters, for example "abc",
                // gives the combined password and key connection. A passphrase such as "ab" or an
                // empty one gives the password-only client. A null passphrase throws here and is
                // logged by the outer catch, and nothing is downloaded.
                if (FastagBank.SshPrivateKeyPassphrase.Length > 2)
                {
                    // Offers both authentication methods in one ConnectionInfo. SSH.NET tries
                    // whichever ones the server accepts. Building PrivateKeyFile reads and
                    // decrypts the key file at this point, before any monitor update. A missing
                    // key file or a wrong passphrase therefore goes straight to the outer catch,
                    // and row 1 is never touched.
                    ConnectionInfo connectionInfo = new ConnectionInfo(FastagBank.SftpAddress, FastagBank.PortNo, FastagBank.SftpUserName,
                  new AuthenticationMethod[]{

                     // Pasword based Authentication
                     new PasswordAuthenticationMethod(FastagBank.SftpUserName,FastagBank.SftpPwd),
                     new PrivateKeyAuthenticationMethod(FastagBank.SftpUserName,new PrivateKeyFile[]{new PrivateKeyFile(FastagBank.SshPrivateKeyPath, FastagBank.SshPrivateKeyPassphrase)})
                      
                    });
                    using (var sftp = new SftpClient(connectionInfo))
                    {
                        sftp.HostKeyReceived += CheckHostKey;
                        try
                        {
                            // The connect flag and its time are written before Connect is
                            // attempted. While Connect blocks, the row shows issftconnect=1, and
                            // the finally block later resets it whether Connect succeeds or
                            // throws.
                            if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                            {
                                BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=1,sftconnecttime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=1;", 2);
                            }
                            // A failed connection throws, which skips the whole listing and goes
                            // to the catch and then to the finally block, so no file is downloaded
                            // or deleted on this call.
                            sftp.Connect();
                            if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                            {
                                // Marks the move from connecting to processing in one update:
                                // issftconnect drops to 0 and issftpprocess rises to 1 with a
                                // fresh processing time.
                                BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=1,sftpprocesstime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=1;", 2);
                            }
                            // SSH.NET's ListDirectory returns every entry in the directory,
                            // including "." and "..". The filter below is what limits work to real
                            // encrypted files.
                            var files = sftp.ListDirectory(sftpBlacklistPath);
                            string destinationPath = string.Empty;

                            foreach (var file in files)
                            {
                                // Both checks must pass. An entry named "a.gpg" under a short
                                // directory, giving the full name "/bl/a.gpg" with 9 characters,
                                // is skipped. So are "." and "..", and any name ending in ".GPG",
                                // because EndsWith here is case-sensitive.
                                if (file.FullName.Length > 30 && file.Name.EndsWith(".gpg"))
                                {
                                    // The local file keeps the remote name, so two remote
                                    // directories with the same file name would write to the same
                                    // local path.
                                    destinationPath = Path.Combine(FastagBank.BlacklistFilepath, file.Name);
                                    // File.Create empties an existing file and creates the file
                                    // when it is absent. The stream stays open until the using
                                    // block ends, after the remote delete below.
                                    using (Stream fileStream = File.Create(destinationPath))
                                    {
                                        Common.WriteLog("Going to download source path=" + file.FullName + " & destination path" + destinationPath, true, 2);
                                        // Copies the whole remote file into the local stream. If
                                        // the transfer throws, the loop stops, the remote file is
                                        // left in place, and the remaining entries wait for the
                                        // next call.
                                        sftp.DownloadFile(file.FullName, fileStream);
                                        // Pauses two seconds after every file while holding the
                                        // connection. Ten matching files add twenty seconds to the
                                        // run.
                                        Thread.Sleep(2000);
                                        Common.WriteLog("DownloadFromSFTP() File Name=" + destinationPath + " Download Sucessfully.", true, 2);
                                        // The remote copy is deleted only when the local path
                                        // exists, and the local stream is still open when that
                                        // happens. A failed delete throws into the catch and stops
                                        // the loop for the remaining entries.
                                        if (File.Exists(destinationPath))
                                        {
                                            sftp.DeleteFile(file.FullName);
                                            Common.WriteLog("File dalete from sftp. File Name=" + file.FullName + " Download Sucessfully.", true, 2);
                                        }
                                    }
                                }
                            }
                            // Reached only when every matching file was handled without an
                            // exception. It clears the process flag and stamps the time the work
                            // ended.
                            if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                            {
                                BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=0,sftpprocesstime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=1;", 2);
                            }
                        }

                        catch (Exception e)
                        {
                            // Logs the connection details with the password masked. Control then
                            // falls to the finally block, and the method returns normally, so the
                            // caller is never told about the failure.
                            Common.WriteLog("DownloadFromSFTP(SftpAddress=" + FastagBank.SftpAddress + ", PortNo=" + Convert.ToString(FastagBank.PortNo) +
                                ", SftpPwd=****" +
                                ", SftpUserName=" + FastagBank.SftpUserName +
                                ") error=" + e.ToString(), false, 2);
                        }
                        finally
                        {
                            

                            // Runs on both success and failure. The disconnect flag and time are
                            // set before the client is released, so a hang during release leaves
                            // issftdisconnect=1 visible.
                            if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                            {
                                BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=0,issftdisconnect=1,sftdisconnecttime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=1;", 2);
                            }

                            // When IsSftpDiscFocefully is 1, the client is handed to
                            // SftDisconect.Dispose. Otherwise it is disconnected here. In both
                            // cases the enclosing using block still disposes the client
                            // afterwards.
                            if (ConfigHelper.Config.IsSftpDiscFocefully.Equals(1))
                            {
                                SftDisconect objsftDisconect = new SftDisconect();
                                objsftDisconect.Dispose(sftp,2);
                            }
                            else
                            {
                                sftp.Disconnect();
                            }
                        // Returns the row to idle, with all three flags at 0, and keeps the last
                        // timestamps. If an update in this finally block throws, the outer catch
                        // logs it.
                        if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                            {
                                BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=0,issftdisconnect=0 where MonitoringID=1;", 2);
                            }
                        }
                    }
                }
                else
                {
                    // The password-only client, used whenever the passphrase has two characters or
                    // fewer. Its flow matches the branch above, except for the large-file flag and
                    // the removal of an old local copy.
                    using (var sftp = new SftpClient(FastagBank.SftpAddress, FastagBank.PortNo, FastagBank.SftpUserName, FastagBank.SftpPwd))
                    {
                        sftp.HostKeyReceived += CheckHostKey;
                        try
                        {
                            if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                            {
                                BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=1,sftconnecttime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=1;", 2);
                            }
                            sftp.Connect();
                            if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                            {
                                BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=1,sftpprocesstime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=1;", 2);
                            }

                            var files = sftp.ListDirectory(sftpBlacklistPath);
                            string destinationPath = string.Empty;

                            foreach (var file in files)
                            {
                                if (file.FullName.Length > 30 && file.Name.EndsWith(".gpg"))
                                {
                                    // Integer division turns bytes into whole MiB. A
                                    // 262,144,000-byte file gives 250 and sets IsInitFileProcess.
                                    // A 210,239,488-byte file (200.5 MiB) gives 200 and does not.
                                    // The flag is only written when monitoring is on.
                                    if ((file.Length / 1048576) > 200 && ConfigHelper.Config.IsSftpMonitor.Equals(1))
                                    {
                                        BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=1,IsInitFileProcess=1,sftpprocesstime='"
                                            + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "', InitFileProcesstime='"
                                            + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=1;", 2);
                                    }

                                    destinationPath = Path.Combine(FastagBank.BlacklistFilepath, file.Name);

                                    // An old local file with the same name is removed first.
                                    // File.OpenWrite does not truncate, so a shorter new download
                                    // would otherwise leave the old file's trailing bytes after
                                    // the new data.
                                    if (File.Exists(destinationPath))
                                    {
                                        File.Delete(destinationPath);
                                    }
                                    using (Stream fileStream = File.OpenWrite(destinationPath))
                                    {
                                        Common.WriteLog("Going to download source path=" + file.FullName + " & destination path" + destinationPath, true, 2);
                                        sftp.DownloadFile(file.FullName, fileStream);
                                        Thread.Sleep(2000);
                                        Common.WriteLog("DownloadFromSFTP() File Name=" + destinationPath + " Download Sucessfully.", true, 2);
                                        if (File.Exists(destinationPath))
                                        {
                                            sftp.DeleteFile(file.FullName);
                                            Common.WriteLog("File dalete from sftp. File Name=" + file.FullName + " Download Sucessfully.", true, 2);
                                        }
                                    }
                                }
                            }
                            // Also clears IsInitFileProcess. A large file therefore keeps the flag
                            // raised from its own download until the whole listing is finished,
                            // not just until that one file is done.
                            if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                            {
                                BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=0,IsInitFileProcess=0,sftpprocesstime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=1;", 2);
                            }
                        }

                        catch (Exception e)
                        {
                            Common.WriteLog("DownloadFromSFTP(SftpAddress=" + FastagBank.SftpAddress + ", PortNo=" + Convert.ToString(FastagBank.PortNo) +
                                ", SftpPwd=****" +
                                ", SftpUserName=" + FastagBank.SftpUserName +
                                ") error=" + e.ToString(), false, 2);
                        }
                        finally
                        {
                            if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                            {
                                // Clears IsInitFileProcess together with the other flags, so a
                                // failure in the middle of a large download cannot leave that flag
                                // set once the method ends.
                                BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=0,IsInitFileProcess=0,issftdisconnect=1,sftdisconnecttime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=1;", 2);
                            }
                            if (ConfigHelper.Config.IsSftpDiscFocefully.Equals(1))
                            {
                                SftDisconect objsftDisconect = new SftDisconect();
                                objsftDisconect.Dispose(sftp,2);
                            }
                            else
                            {
                                sftp.Disconnect();
                            }
                            if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                            {
                                BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,IsInitFileProcess=0,issftpprocess=0,issftdisconnect=0 where MonitoringID=1;", 2);
                            }
                        }
                    }
                }
          
               
            }

            catch (Exception e)
            {
                // Catches what the inner blocks do not cover: building the ConnectionInfo or key
                // file, creating the client, and any exception thrown from a finally block, such
                // as a failed monitor update.
                Common.WriteLog("DownloadBlacklist(SftpAddress=" + FastagBank.SftpAddress + ", PortNo=" + Convert.ToString(FastagBank.PortNo) +
                    ", SftpPwd=****" +
                    ", SftpUserName=" + FastagBank.SftpUserName +
                    ") error=" + e.ToString(), false, 2);
            }            
        }        
        /// <summary>
        /// Removes every entry in the remote blacklist directory whose name equals FileName
        /// exactly. It uses monitor row 2. A name that matches nothing, or a null name, completes
        /// quietly with nothing deleted.
        /// </summary>
        public void DeleteFileFromSftp(string FileName)
        {
            try
            {
                string sftpBlacklistPath = ConfigHelper.Config.SftpBlacklistPath;                
                // Always connects with the password only, whatever the passphrase setting, unlike
                // the two key-aware download methods.
                using (var sftp = new SftpClient(FastagBank.SftpAddress, FastagBank.PortNo, FastagBank.SftpUserName, FastagBank.SftpPwd))
                {
                    sftp.HostKeyReceived += CheckHostKey;
                    try
                    {
                        if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                        {
                            BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=1,sftconnecttime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=2;", 2);
                        }
                        sftp.Connect();
                        if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                        {
                            BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=1,sftpprocesstime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=2;", 2);
                        }
                        // The search is limited to the blacklist directory, so the same name in
                        // any other remote directory is never touched.
                        var files = sftp.ListDirectory(sftpBlacklistPath);                               
                        foreach (var file in files)
                        {
                            // string.Equals compares ordinally, so "List.gpg" does not match
                            // "list.gpg". Every matching entry is deleted, not only the first one.
                            if(file.Name.Equals(FileName))
                            {
                                 sftp.DeleteFile(file.FullName);
                                 Common.WriteLog("File dalete from sftp. File Name=" + file.FullName + " Download Sucessfully.", true, 2);                                
                            }                            
                        }
                         if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                        {
                            BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=0,sftpprocesstime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=2;", 2);
                        }               
                    }                    

                    catch (Exception e)
                    {
                        Common.WriteLog("DeleteFileFromSftp(SftpAddress=" + FastagBank.SftpAddress + ", PortNo=" + Convert.ToString(FastagBank.PortNo) +
                            ", SftpPwd=****" + " SftpUserName=" + FastagBank.SftpUserName +
                            ") error=" + e.ToString(), false, 2);
                    }
                    finally
                    {
                          if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                        {
                            BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=0,issftdisconnect=1,sftdisconnecttime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=2;", 2);
                        }
                        if (ConfigHelper.Config.IsSftpDiscFocefully.Equals(1))
                        {
                            SftDisconect objsftDisconect = new SftDisconect();
                            objsftDisconect.Dispose(sftp,2);
                        }
                        else
                        {
                            // This method and the ones below release the client with Dispose
                            // instead of Disconnect. Disposing also closes the session, and the
                            // using block's own Dispose then has nothing left to do.
                            sftp.Dispose();
                        }  
                        if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                        {
                            BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=0,issftdisconnect=0 where MonitoringID=2;", 2);
                        }
                    }
                }
            }

            catch (Exception e)
            {
                Common.WriteLog("DeleteFileFromSftp() error=" + e.ToString(), false, 2);
            }
        }
        
        /// <summary>
        /// Mirrors DownloadBlacklist, but for the remote discount directory. It writes into
        /// FastagBank.DiscountFilePath and uses monitor row 8, with the same two authentication
        /// branches and the same .gpg filter.
        /// </summary>
        public void DownloadDiscountFile()
        {
            try
            {
                string sftpDiscountPath = ConfigHelper.Config.SftpDiscountPath;

              
                // Uses the same passphrase-length rule as the blacklist download. A passphrase
                // longer than two characters selects password plus private-key authentication.
                if (FastagBank.SshPrivateKeyPassphrase.Length > 2)
                {
                    ConnectionInfo connectionInfo = new ConnectionInfo(FastagBank.SftpAddress, FastagBank.PortNo, FastagBank.SftpUserName,
                  new AuthenticationMethod[]{

                     // Pasword based Authentication
                     new PasswordAuthenticationMethod(FastagBank.SftpUserName,FastagBank.SftpPwd),
                     new PrivateKeyAuthenticationMethod(FastagBank.SftpUserName,new PrivateKeyFile[]{new PrivateKeyFile(FastagBank.SshPrivateKeyPath, FastagBank.SshPrivateKeyPassphrase)})
                      
                    });
                    using (var sftp = new SftpClient(connectionInfo))
                    {
                        sftp.HostKeyReceived += CheckHostKey;
                        try
                        {
                            if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                            {
                                BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=1,sftconnecttime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=8;", 2);
                            }
                            sftp.Connect();
                            if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                            {
                                BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=1,sftpprocesstime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=8;", 2);
                            }
                            var files = sftp.ListDirectory(sftpDiscountPath);
                            string destinationPath = string.Empty;

                            foreach (var file in files)
                            {
                                // Uses the same filter as the blacklist: the full remote path must
                                // be longer than 30 characters, and the name must end in
                                // lower-case ".gpg".
                                if (file.FullName.Length > 30 && file.Name.EndsWith(".gpg"))
                                {
                                    destinationPath = Path.Combine(FastagBank.DiscountFilePath, file.Name);
                                    using (Stream fileStream = File.Create(destinationPath))
                                    {
                                        Common.WriteLog("Going to download source path=" + file.FullName + " & destination path" + destinationPath,true,9);
                                        sftp.DownloadFile(file.FullName, fileStream);
                                        // Waits two seconds per downloaded file before checking
                                        // the local path and deleting the remote copy.
                                        Thread.Sleep(2000);
                                        Common.WriteLog("DownloadFromSFTP() File Name=" + destinationPath + " Download Sucessfully.", true, 9);
                                        if (File.Exists(destinationPath))
                                        {
                                            sftp.DeleteFile(file.FullName);
                                            Common.WriteLog("File dalete from sftp. File Name=" + file.FullName + " Download Sucessfully.",true, 9);
                                        }
                                    }
                                }
                            }
                            if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                            {
                                BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=0,sftpprocesstime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=8;", 9);
                            }
                        }

                        catch (Exception e)
                        {
                            Common.WriteLog("DownloadFromSFTP(SftpAddress=" + FastagBank.SftpAddress + ", PortNo=" + Convert.ToString(FastagBank.PortNo) +
                                ", SftpPwd=****" +
                                ", SftpUserName=" + FastagBank.SftpUserName +
                                ") error=" + e.ToString(),false,9);
                        }
                        finally
                        {
                            if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                            {
                                BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=0,issftdisconnect=1,sftdisconnecttime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=8;", 9);
                            }
                            if (ConfigHelper.Config.IsSftpDiscFocefully.Equals(1))
                            {
                                SftDisconect objsftDisconect = new SftDisconect();
                                objsftDisconect.Dispose(sftp,2);
                            }
                            else
                            {
                                sftp.Disconnect();
                            }
                            if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                            {
                                BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=0,issftdisconnect=0 where MonitoringID=8;", 9);
                            }
                        }
                    }
                }
                else
                {
                    using (var sftp = new SftpClient(FastagBank.SftpAddress, FastagBank.PortNo, FastagBank.SftpUserName, FastagBank.SftpPwd))
                    {
                        sftp.HostKeyReceived += CheckHostKey;
                        try
                        {
                            if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                            {
                                BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=1,sftconnecttime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=8;", 9);
                            }
                            sftp.Connect();
                            if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                            {
                                BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=1,sftpprocesstime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=8;", 9);
                            }

                            var files = sftp.ListDirectory(sftpDiscountPath);
                            string destinationPath = string.Empty;

                            foreach (var file in files)
                            {
                                if (file.FullName.Length > 30 && file.Name.EndsWith(".gpg"))
                                {
                                    // The same whole-MiB check as the blacklist branch, written to
                                    // row 8. Only files above 200 MiB raise IsInitFileProcess, and
                                    // only when monitoring is enabled.
                                    if ((file.Length / 1048576) > 200 && ConfigHelper.Config.IsSftpMonitor.Equals(1))
                                    {
                                        BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=1,IsInitFileProcess=1,sftpprocesstime='"
                                            + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "', InitFileProcesstime='"
                                            + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=8;", 9);
                                    }

                                    destinationPath = Path.Combine(FastagBank.DiscountFilePath, file.Name);

                                    // Removes any earlier local file of the same name so that
                                    // File.OpenWrite starts from an empty file instead of
                                    // overwriting a longer one in place.
                                    if (File.Exists(destinationPath))
                                    {
                                        File.Delete(destinationPath);
                                    }
                                    using (Stream fileStream = File.OpenWrite(destinationPath))
                                    {
                                        Common.WriteLog("Going to download source path=" + file.FullName + " & destination path" + destinationPath, true, 9);
                                        sftp.DownloadFile(file.FullName, fileStream);
                                        Thread.Sleep(2000);
                                        Common.WriteLog("DownloadFromSFTP() File Name=" + destinationPath + " Download Sucessfully.", true, 9);
                                        if (File.Exists(destinationPath))
                                        {
                                            sftp.DeleteFile(file.FullName);
                                            Common.WriteLog("File dalete from sftp. File Name=" + file.FullName + " Download Sucessfully.", true, 9);
                                        }
                                    }
                                }
                            }
                            if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                            {
                                // Clears the processing and large-file flags on row 8 after every
                                // entry in the listing has been handled.
                                BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=0,IsInitFileProcess=0,sftpprocesstime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=8;", 9);
                            }
                        }

                        catch (Exception e)
                        {
                            Common.WriteLog("DownloadFromSFTP(SftpAddress=" + FastagBank.SftpAddress + ", PortNo=" + Convert.ToString(FastagBank.PortNo) +
                                ", SftpPwd=****" +
                                ", SftpUserName=" + FastagBank.SftpUserName +
                                ") error=" + e.ToString(), false, 2);
                        }
                        finally
                        {                         
                            if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                            {
                                BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=0,IsInitFileProcess=0,issftdisconnect=1,sftdisconnecttime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=8;", 9);
                            }
                            if (ConfigHelper.Config.IsSftpDiscFocefully.Equals(1))
                            {
                                SftDisconect objsftDisconect = new SftDisconect();
                                objsftDisconect.Dispose(sftp,2);
                            } 
                            else
                            {
                                sftp.Disconnect();
                            }
                            if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                            {
                                BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,IsInitFileProcess=0,issftpprocess=0,issftdisconnect=0 where MonitoringID=8;", 9);
                            }
                        }
                    }
                }
               
               
            }
            catch (Exception e)
            {
                Common.WriteLog("DownloadDiscountFile(SftpAddress=" + FastagBank.SftpAddress + ", PortNo=" + Convert.ToString(FastagBank.PortNo) +
                    ", SftpPwd=****" +
                    ", SftpUserName=" + FastagBank.SftpUserName +
                    ") error=" + e.ToString(),false,9);
            }
        }
        /// <summary>
        /// Downloads every remote reconciliation entry with a name longer than ten characters into
        /// FastagBank.ReconFilePath, deleting each remote copy afterward. It uses monitor row 3 and
        /// password authentication only. It returns whether at least one file was downloaded and
        /// removed.
        /// </summary>
        public bool DownloadReconciliation()
        {
            // Starts false and only ever becomes true. A later exception does not reset it, so
            // true can come back from a run that stopped partway through.
            bool isDownloaded = false;
            try
            {
                // Creates the local folder on first use, so File.Create below does not fail
                // because a directory is missing.
                if (Directory.Exists(FastagBank.ReconFilePath) == false)
                {
                    Common.CreateDirectory(FastagBank.ReconFilePath);
                }
                string sftpReconciliationPath = ConfigHelper.Config.SftpReconciliationPath;
                using (var sftp = new SftpClient(FastagBank.SftpAddress, FastagBank.PortNo, FastagBank.SftpUserName, FastagBank.SftpPwd))
                {
                    sftp.HostKeyReceived += CheckHostKey;
                    try
                    {
                        if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                        {
                            BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=1,sftconnecttime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=3;", 2);
                        }
                        sftp.Connect();
                        if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                        {
                            BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=1,sftpprocesstime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=3;", 2);
                        }
                        var files = sftp.ListDirectory(sftpReconciliationPath);
                        string destinationPath = string.Empty;

                        foreach (var file in files)
                        {
                            // This length rule replaces the .gpg filter used by the other
                            // downloads. "." and ".." are skipped, and so is any name of ten
                            // characters or fewer, such as "recon1.csv", whatever its extension,
                            // and any entry that is not a file, such as a subfolder.
                            if (file.IsRegularFile && file.Name.Length > 10)
                            {
                                destinationPath = Path.Combine(FastagBank.ReconFilePath, file.Name);
                                Common.WriteLog("Going to download source path=" + file.FullName + " & destination path" + destinationPath, true, 4);
                                // An earlier local copy of the same name is emptied first.
                                using (Stream fileStream = File.Create(destinationPath))
                                {
                                    sftp.DownloadFile(file.FullName, fileStream);
                                    // Pauses one second per file, half the wait used by the .gpg
                                    // downloads. Five files add five seconds.
                                    Thread.Sleep(1000);
                                    Common.WriteLog("DownloadReconciliation() File Name=" + destinationPath + " Download Sucessfully.", true, 4);
                                    if (File.Exists(destinationPath))
                                    {
                                        sftp.DeleteFile(file.FullName);
                                        Common.WriteLog("File dalete from sftp. File Name=" + file.FullName + " Download Sucessfully.", true, 4);
                                        // Set only after a local file exists and its remote copy
                                        // has been deleted. An empty listing, or one where every
                                        // name is ten characters or fewer, returns false.
                                        isDownloaded = true;
                                    }
                                }
                            }
                        }
                        if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                        {
                            BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=0,sftpprocesstime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=3;", 2);
                        }
                    }

                    catch (Exception e)
                    {
                        Common.WriteLog("DownloadReconciliation(SftpAddress=" + FastagBank.SftpAddress + ", PortNo=" + Convert.ToString(FastagBank.PortNo) +
                            ", SftpPwd=****" +
                            ", SftpUserName=" + FastagBank.SftpUserName +
                            ") error=" + e.ToString(), false, 4);
                    }
                    finally
                    {
                         if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                        {
                            BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=0,issftdisconnect=1,sftdisconnecttime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=3;", 2);
                        }
                        if (ConfigHelper.Config.IsSftpDiscFocefully.Equals(1))
                        {
                            SftDisconect objsftDisconect = new SftDisconect();
                            objsftDisconect.Dispose(sftp,2);
                        }
                        else
                        {
                            sftp.Dispose();
                        }
                        if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                        {
                            BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=0,issftdisconnect=0 where MonitoringID=3;", 2);
                        }
                    }
                }
            }

            catch (Exception e)
            {
                Common.WriteLog("DownloadReconciliation(SftpAddress=" + FastagBank.SftpAddress + ", PortNo=" + Convert.ToString(FastagBank.PortNo) +
                    ", SftpPwd=****" +
                    ", SftpUserName=" + FastagBank.SftpUserName +
                    ") error=" + e.ToString(), false, 4);
            }

            // Returns after every catch and finally block has run. A connection failure and an
            // empty directory both give false.
            return isDownloaded;
        }
        /// <summary>
        /// Deletes every entry with a name longer than ten characters from the remote file
        /// acknowledgement directory, and then from the image acknowledgement directory, without
        /// downloading anything. It uses monitor row 4 and password authentication only.
        /// </summary>
        public void DeleteAkcFile()
        {
            try
            {
                string sftpFileAckPath = ConfigHelper.Config.SftpFileAckPath;
                using (var sftp = new SftpClient(FastagBank.SftpAddress, FastagBank.PortNo, FastagBank.SftpUserName, FastagBank.SftpPwd))
                {
                    sftp.HostKeyReceived += CheckHostKey;
                    try
                    {
                        if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                        {
                            BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=1,sftconnecttime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=4;", 2);
                        }
                        sftp.Connect();
                        if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                        {
                            BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=1,sftpprocesstime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=4;", 2);
                        }
                        // Listed first. An exception while deleting here skips the whole image
                        // directory below, because both loops share one try block.
                        var files = sftp.ListDirectory(sftpFileAckPath);
                        foreach (var file in files)
                        {
                            // The same length rule as the reconciliation download keeps "." and
                            // ".." out of the delete. Every other entry with a name longer than
                            // ten characters is removed, whatever its type or extension.
                            if (file.Name.Length > 10)
                            {
                                sftp.DeleteFile(file.FullName);
                                Common.WriteLog("Ack File dalete from sftp. File Name=" + file.FullName + ".",true, 6);
                            }
                        }

                        // Uses the same open connection, so both directories are cleared in one
                        // session and under one monitor cycle.
                        var files1 = sftp.ListDirectory(ConfigHelper.Config.SftpImageAckPath);
                        foreach (var file in files1)
                        {
                            if (file.Name.Length > 10)
                            {
                                sftp.DeleteFile(file.FullName);
                                Common.WriteLog("Ack image dalete from sftp. File Name=" + file.FullName + ".",true, 6);
                            }
                        }

                        if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                        {
                            BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=0,sftpprocesstime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=4;", 2);
                        }
                    }

                    catch (Exception e)
                    {
                        Common.WriteLog("DeleteAkcFile(SftpAddress=" + FastagBank.SftpAddress + ", PortNo=" + Convert.ToString(FastagBank.PortNo) +
                            ", SftpPwd=****" +
                            ", SftpUserName=" + FastagBank.SftpUserName +
                            ") error=" + e.ToString(),false, 6);
                    }
                    finally
                    {
                        if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                        {
                            BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=0,issftdisconnect=1,sftdisconnecttime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=4;", 2);
                        }
                        if (ConfigHelper.Config.IsSftpDiscFocefully.Equals(1))
                        {
                            SftDisconect objsftDisconect = new SftDisconect();
                            objsftDisconect.Dispose(sftp,2);
                        }
                        else
                        {
                            sftp.Dispose();
                        }
                        if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                        {
                            BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=0,issftdisconnect=0 where MonitoringID=4;", 2);
                        }
                    }
                }
          
               
            }
            catch (Exception e)
            {
                Common.WriteLog("DeleteAkcFile(SftpAddress=" + FastagBank.SftpAddress + ", PortNo=" + Convert.ToString(FastagBank.PortNo) +
                    ", SftpPwd=****" +
                    ", SftpUserName=" + FastagBank.SftpUserName +
                    ") error=" + e.ToString(),false, 6);
            }
        }
        /// <summary>
        /// Uploads every file in the local folder SourcePath into remoteDirectory and deletes each
        /// local file after its upload. It uses monitor row 5. It returns true when at least one
        /// file was uploaded, even if a later file failed.
        /// </summary>
        public bool UploadFile(string SourcePath, string remoteDirectory)
        {
            bool isUploaded = false;
            try
            {
                using (var sftp = new SftpClient(FastagBank.SftpAddress, FastagBank.PortNo, FastagBank.SftpUserName, FastagBank.SftpPwd))
                {
                    sftp.HostKeyReceived += CheckHostKey;
                    try
                    {
                        if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                        {
                            BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=1,sftconnecttime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=5;", 2);
                        }
                        sftp.Connect();
                        if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                        {
                            BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=1,sftpprocesstime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=5;", 2);
                        }
                        // Lists only the files directly inside SourcePath. Subfolders are ignored.
                        // A missing folder throws, goes to the catch, and the method returns
                        // false.
                        string[] fileEntries = Directory.GetFiles(SourcePath);
                        foreach (string fileName in fileEntries)
                        {
                            if (fileName.Length > 0)
                            {
                                // The read stream is closed at the end of this block, before the
                                // local delete below. A file that is still open elsewhere cannot
                                // be removed.
                                using (Stream fs = File.OpenRead(fileName))
                                {
                                    // The remote name is the local file name with no folder part,
                                    // joined with the SFTP separator on every platform. For
                                    // example, C:\out\tx1.xml goes to remoteDirectory/tx1.xml.
                                    string destinationPath = remoteDirectory.TrimEnd('/') + "/" + new FileInfo(fileName).Name;
                                    // The true argument allows overwrite, so a remote file with
                                    // the same name is replaced instead of causing an error.
                                    sftp.UploadFile(fs, destinationPath, true);
                                    Common.WriteLog("File Name=" + fileName + " Uploaded Sucessfully.", true, 1);

                                }
                                // Waits half a second after each upload. Then the local file is
                                // deleted without checking the remote side, which makes the upload
                                // call's success the only evidence the file arrived.
                                Thread.Sleep(500);
                                File.Delete(fileName);
                                // Set after each successful upload and delete. If the second of
                                // three files fails, the first is already gone locally, the rest
                                // stay for the next call, and the method returns true.
                                isUploaded = true;
                            }
                        }
                        if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                        {
                            BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=0,sftpprocesstime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=5;", 2);
                        }
                    }

                    catch (Exception e)
                    {
                        Common.WriteLog("UploadFile(SftpAddress=" + FastagBank.SftpAddress + ", PortNo=" + Convert.ToString(FastagBank.PortNo) +
                            ", SftpPwd=****" +
                            " SftpUserName=" + FastagBank.SftpUserName +
                            ") error=" + e.ToString(), false, 1);
                    }
                    finally
                    {
                          if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                        {
                            BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=0,issftdisconnect=1,sftdisconnecttime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=5;", 2);
                        }
                        if (ConfigHelper.Config.IsSftpDiscFocefully.Equals(1))
                        {
                            SftDisconect objsftDisconect = new SftDisconect();
                            objsftDisconect.Dispose(sftp,2);
                        }
                        else
                        {
                            sftp.Dispose();
                        }
                        if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                        {
                            BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=0,issftdisconnect=0 where MonitoringID=5;", 2);
                        }
                    }
                }
            }

            catch (Exception e)
            {
                Common.WriteLog("UploadFile() error=" + e.ToString(), false, 1);
            }

            return isUploaded;
        }
        /// <summary>
        /// Uploads one local file into the configured remote transactions directory and confirms
        /// that it exists there. It uses monitor row 6. Unlike the folder upload, it never deletes
        /// the local file, and it returns true only when the remote existence check succeeds.
        /// </summary>
        public bool UploadFile(string SourcePath)
        {
            bool isUploaded = false;
            try
            {
                using (var sftp = new SftpClient(FastagBank.SftpAddress, FastagBank.PortNo, FastagBank.SftpUserName, FastagBank.SftpPwd))
                {
                    sftp.HostKeyReceived += CheckHostKey;
                    try
                    {
                        if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                        {
                            BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=1,sftconnecttime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=6;", 2);
                        }
                        sftp.Connect();
                        if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                        {
                            BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=1,sftpprocesstime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=6;", 2);
                        }
                        
                        // The target directory is fixed by configuration here, while the other
                        // overload takes it from the caller.
                        string sftpDirPath = ConfigHelper.Config.SftpTransactionsPath;
                        using (Stream fs = File.OpenRead(SourcePath))
                        {
                            string destinationPath = sftpDirPath.TrimEnd('/') + "/" + new FileInfo(SourcePath).Name;
                            // Overwrite is allowed, so sending the same file name twice replaces
                            // the earlier remote copy.
                            sftp.UploadFile(fs, destinationPath, true);
                            Thread.Sleep(1000);
                            // Checks for the remote path one second after the upload. A missing
                            // path is logged and leaves isUploaded false, while a transfer that
                            // throws skips the check entirely and goes to the catch.
                            if (sftp.Exists(destinationPath))
                            {
                                isUploaded = true;
                                Common.WriteLog("File Name=" + SourcePath + " Uploaded Sucessfully.", true, 1);
                            }
                            else
                            {
                                Common.WriteLog("File Name=" + SourcePath + "  not found on sftp at verification time.", true, 1);
                            }
                            
                        }
                        if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                        {
                            BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=0,sftpprocesstime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=6;", 2);
                        }
                    }

                    catch (Exception e)
                    {
                        Common.WriteLog("UploadFile(SftpAddress=" + FastagBank.SftpAddress + ", PortNo=" + Convert.ToString(FastagBank.PortNo) +
                            ", SftpPwd=****" +
                            " SftpUserName=" + FastagBank.SftpUserName +
                            ") error=" + e.ToString(), false, 1);
                    }
                    finally
                    {
                        if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                        {
                            BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=0,issftdisconnect=1,sftdisconnecttime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where MonitoringID=6;", 2);
                        }
                       if (ConfigHelper.Config.IsSftpDiscFocefully.Equals(1))
                        {
                            SftDisconect objsftDisconect = new SftDisconect();
                            objsftDisconect.Dispose(sftp,2);
                        }
                        else
                        {
                            sftp.Dispose();
                        }
                        if (ConfigHelper.Config.IsSftpMonitor.Equals(1))
                        {
                            BL.ExecuteIUQuery("update sftpmonitorconfig set issftconnect=0,issftpprocess=0,issftdisconnect=0 where MonitoringID=6;", 2);
                        }
                    }
                }
            }

            catch (Exception e)
            {
                Common.WriteLog("UploadFile() error=" + e.ToString(), false, 1);
            }

            // True only after a confirmed remote copy. A missing SourcePath, a failed connection
            // or a failed check all give false, and the local file stays where it was.
            return isUploaded;
        }
    }
}
