/*
 * Holds the bank connection and plaza settings as process-wide static properties, which every
 * caller shares without locking. NeonSftp reads the SFTP address, port, user, password and key
 * fields and the local blacklist and reconciliation folders. Common.EncryptFile reads
 * PublicKeyPath. These must be filled before any transfer or encryption runs, because an unset
 * string stays null.
 */
using System;

namespace TollXpertICD2._4Service.Logic
{
    public static class FastagBank
    {
        public static int ProjectID { get; set; }
        public static int PlazaID { get; set; }
        public static int AcqBankID { get; set; }
        public static string TollZoneID { get; set; }
        public static string OrgID { get; set; }
        public static string BankName { get; set; }
        public static string SftpAddress { get; set; }
        public static Int32 PortNo { get; set; }
        public static string SftpUserName { get; set; }
        public static string SftpPwd { get; set; }
        public static string SshPrivateKeyPath { get; set; }
        /// <summary>
        /// NeonSftp.DownloadBlacklist reads its Length, so a null value makes that call fail and
        /// log an error. A value longer than 2 characters switches that call to password plus
        /// private-key login using SshPrivateKeyPath.
        /// </summary>
        public static string SshPrivateKeyPassphrase { get; set; }
        public static string FingPrintKey { get; set; }
        public static string SftpFolderName { get; set; }
        /// <summary>
        /// Common.EncryptFile passes this, shell-quoted, to gpg as the -r recipient.
        /// </summary>
        public static string PublicKeyPath { get; set; }
        public static string BankSFTPPublicKey { get; set; }

        public static string BlacklistDownloadCommand = "";
        public static string ReconDownloadCommand = "";

        //Define All File Path

        public static string TranFilePath { get; set; }
        public static string TranencFilePath { get; set; }
        public static string TransentFilePath { get; set; }
        /// <summary>
        /// DownloadReconciliation creates this folder chain when it is missing, and downloads land
        /// here under their remote names.
        /// </summary>
        public static string ReconFilePath { get; set; }
        public static string DecryptTreconFilePath { get; set; }
        public static string DecryptFinalReconfilep { get; set; }

        /// <summary>
        /// DownloadBlacklist writes here without creating the folder, so it must already exist;
        /// otherwise the first file fails and the run stops.
        /// </summary>
        public static string BlacklistFilepath { get; set; }
        public static string DecryptBlacklistFilepath { get; set; }
        public static string DecryptFinalblacklistFilePath { get; set; }

        public static string VioreconFilepath { get; set; }
        public static string DecryptvioreconFilepath { get; set; }
        public static string DecryptFinalVioReconFilePath { get; set; }

        public static string DiscountFilePath { get; set; }
        public static string DecryptDiscountFilePath { get; set; }
        public static string DecryptFinalDiscountFilePath { get; set; }

        public static string LaneImageUnprocessFilepath { get; set; }
        public static string LaneImageProcessFilePath { get; set; }
        public static string PrivateKeypath { get; set; }
        public static string PrivateKeypwd { get; set; }
        public static string HeaderFileElement { get; set; }
        public static string AgencyCode { get; set; }
        public static string AcquirerID { get; set; }
        public static string BankAPIPublicKeyPath { get; set; }
        public static string RallelorAPIPublicKeyPath { get; set; }
        public static string RallelorAPIPrivateKeyPath { get; set; }
        public static string SSLCertificatePath { get; set; }
        public static string SFTPViolationPath { get; set; }

        public static string ProjectName { get; set; }
        public static string PlazaName { get; set; }

        public static int InitInsertionType = 1;
    }
}
