/*
 * Closes an SFTP client when IsSftpDiscFocefully is 1: NeonSftp hands every client to Dispose in
 * its finally blocks. A failure is logged under the caller's log type and never thrown.
 */
using Renci.SshNet;
using System;

namespace TollXpertICD2._4Service.Logic
{
    public class SftDisconect
    {
        public void Dispose(SftpClient sftp, int logType)
        {
            try
            {
                if (sftp.IsConnected)
                {
                    sftp.Disconnect();
                }
                sftp.Dispose();
            }
            catch (Exception ex)
            {
                Common.WriteLog("SftDisconect.Dispose() error=" + ex.ToString(), false, logType);
            }
        }
    }
}
