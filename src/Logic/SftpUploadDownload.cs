/*
 * Declares three static SFTP transfer methods; each returns false without using its arguments and
 * without touching any file or server.
 */
using TollXpertICD2._4Service.Helper;

namespace TollXpertICD2._4Service.Logic
{
    public class SftpUploadDownload
    {
        public static bool DownloadFromSFTP(string remotepath, string localpath, int type)
        {
            bool res = false;
            return res;
        }

        public static bool UploadToSFTP(string SourcePath, string DestinationPath, int type)
        {
            bool res = false;
            return res;
        }

        public static bool DownloadToSFTPUsingCommand(string remotepath, string localpath, int type)
        {
            bool res = false;
            return res;
        }
    }
}
