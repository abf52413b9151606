/*
 * Takes the blacklist, discount and reconciliation files that NeonSftp downloads through
 * decryption into the database. Verifying decrypts each downloaded .gpg the way the packet job
 * encrypts (gpg when GpgIntegType is 1, else PgpIntegration), then moves the plain copy to the
 * decrypt folder and the .gpg to the final folder. The update methods load each decrypted file
 * and move it to the final folder. A file that fails is logged and stays for the next pass.
 * Every method catches and logs its own exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using TollXpertICD2._4Service.Helper;

namespace TollXpertICD2._4Service.Logic
{
    public class BlacklistProcessing
    {
        /// <summary>
        /// When BlacklistInit next calls UpdateInitFile. It starts in the past, so the first pass
        /// loads at once, and each UpdateInitFile moves it InitProcessDays hours ahead.
        /// </summary>
        public static DateTime DiscountdtInit = DateTime.MinValue;

        /// <summary>
        /// Decrypts the downloaded blacklist files and removes the remote copy of each verified one.
        /// </summary>
        public static void VerifyBlacklistFile(NeonSftp objNeonSftp)
        {
            foreach (string FileName in VerifyFiles(FastagBank.BlacklistFilepath, FastagBank.DecryptBlacklistFilepath, FastagBank.DecryptFinalblacklistFilePath, 2))
            {
                objNeonSftp.DeleteFileFromSftp(FileName);
            }
        }

        public static void VerifyDiscountFile(NeonSftp objNeonSftp)
        {
            VerifyFiles(FastagBank.DiscountFilePath, FastagBank.DecryptDiscountFilePath, FastagBank.DecryptFinalDiscountFilePath, 9);
        }

        /// <summary>
        /// Loads every decrypted blacklist file that is not an init file into ihmclblacklisttagd.
        /// </summary>
        public static void UpdateDiffFile()
        {
            LoadFiles(FastagBank.DecryptBlacklistFilepath, FastagBank.DecryptFinalblacklistFilePath, false, 2, BL.SaveDiffFile);
        }

        /// <summary>
        /// Loads every decrypted blacklist file whose name contains INIT, in any case, into
        /// ihmclblacklistfinaltagdetailsinit.
        /// </summary>
        public static void UpdateInitFile()
        {
            LoadFiles(FastagBank.DecryptBlacklistFilepath, FastagBank.DecryptFinalblacklistFilePath, true, 8, BL.SaveInitFile);
            DiscountdtInit = DateTime.Now.AddHours(ConfigHelper.Config.InitProcessDays);
        }

        public static void UpdateDiscFile()
        {
            LoadFiles(FastagBank.DecryptDiscountFilePath, FastagBank.DecryptFinalDiscountFilePath, null, 9, MySqlHelperDAL.SaveDiscFile);
        }

        /// <summary>
        /// Decrypts a .gpg reconciliation file and takes any other file as it is, then loads each
        /// into ihmcltollreconciliationd.
        /// </summary>
        public static void ReconciliationInsertion()
        {
            // Verifying first creates the decrypt folder and leaves only the plain files sent as
            // they are beside the .gpg files.
            VerifyFiles(FastagBank.ReconFilePath, FastagBank.DecryptTreconFilePath, FastagBank.DecryptFinalReconfilep, 4);
            try
            {
                foreach (string FileName in Directory.GetFiles(FastagBank.ReconFilePath))
                {
                    if (!FileName.EndsWith(".gpg"))
                    {
                        File.Move(FileName, Path.Combine(FastagBank.DecryptTreconFilePath, Path.GetFileName(FileName)), true);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("ReconciliationInsertion(). Error=" + ex.ToString(), false, 4);
            }
            LoadFiles(FastagBank.DecryptTreconFilePath, FastagBank.DecryptFinalReconfilep, null, 4, SaveReconFile);
        }

        /// <summary>
        /// Decrypts each .gpg in Folder. Both decryptors leave the plain copy beside it without
        /// ".gpg", and a failed one can leave an empty or partial copy, so only a decryption that
        /// succeeded with a plain copy that is not empty counts. Returns the names of the verified
        /// .gpg files.
        /// </summary>
        private static List<string> VerifyFiles(string Folder, string DecryptFolder, string FinalFolder, int type)
        {
            List<string> Verified = new List<string>();
            try
            {
                Common.CreateDirectory(DecryptFolder);
                Common.CreateDirectory(FinalFolder);
                foreach (string GpgFile in Directory.GetFiles(Folder, "*.gpg"))
                {
                    bool IsDecrypted;
                    if (ConfigHelper.Config.GpgIntegType == 1)
                    {
                        IsDecrypted = Common.DecryptFile(GpgFile, type);
                    }
                    else
                    {
                        Task<string> task = new PgpIntegration().DecryptFile(GpgFile, type);
                        task.Wait();
                        IsDecrypted = task.Result.Length > 0;
                    }

                    FileInfo PlainFile = new FileInfo(GpgFile.Replace(".gpg", ""));
                    if (IsDecrypted && PlainFile.Exists && PlainFile.Length > 0)
                    {
                        PlainFile.MoveTo(Path.Combine(DecryptFolder, PlainFile.Name), true);
                        File.Move(GpgFile, Path.Combine(FinalFolder, Path.GetFileName(GpgFile)), true);
                        Verified.Add(Path.GetFileName(GpgFile));
                        Common.WriteLog("File verified. File Name=" + GpgFile, true, type);
                    }
                    else
                    {
                        if (PlainFile.Exists)
                        {
                            PlainFile.Delete();
                        }
                        Common.WriteLog("File not decrypted, left for the next pass. File Name=" + GpgFile, false, type);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("VerifyFiles(" + Folder + "). Error=" + ex.ToString(), false, type);
            }
            return Verified;
        }

        /// <summary>
        /// Loads each file of Folder with Save and moves it to FinalFolder. IsInit picks init files
        /// (true), every other file (false) or all of them (null). Each file gets its own id, the
        /// time as yyyyMMddHHmmss.
        /// </summary>
        private static void LoadFiles(string Folder, string FinalFolder, bool? IsInit, int type, Func<string, long, bool> Save)
        {
            try
            {
                Common.CreateDirectory(FinalFolder);
                foreach (string FileName in Directory.GetFiles(Folder))
                {
                    if (IsInit.HasValue && Path.GetFileName(FileName).ToUpper().Contains("INIT") != IsInit.Value)
                    {
                        continue;
                    }
                    long BLHID = Convert.ToInt64(DateTime.Now.ToString("yyyyMMddHHmmss"));
                    if (Save(FileName, BLHID))
                    {
                        File.Move(FileName, Path.Combine(FinalFolder, Path.GetFileName(FileName)), true);
                        Common.WriteLog("File loaded. BLHID=" + BLHID.ToString() + " File Name=" + FileName, true, type);
                    }
                    else
                    {
                        Common.WriteLog("File not loaded, left for the next pass. File Name=" + FileName, false, type);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("LoadFiles(" + Folder + "). Error=" + ex.ToString(), false, type);
            }
        }

        /// <summary>
        /// Builds one row a data line, the first and last lines being the header and the trailer,
        /// in the column order of ihmcltollreconciliationd.
        /// </summary>
        private static bool SaveReconFile(string FileName, long BatchID)
        {
            string[] Lines = File.ReadAllLines(FileName);
            DataTable dt = new DataTable();
            dt.Columns.Add("BatchID", typeof(Int64));
            dt.Columns.Add("FileName", typeof(string));
            dt.Columns.Add("RecordLine", typeof(string));
            for (int i = 1; i < Lines.Length - 1; i++)
            {
                dt.Rows.Add(BatchID, Path.GetFileName(FileName), Lines[i]);
            }
            return BL.TollReconDiffFile(dt);
        }
    }
}
