/*
 * Drives the blacklist, discount, reconciliation and acknowledgement paths end to end against the
 * local database and SFTP folders. Each test calls StartClean for a fresh Drive with every job
 * off, places files with PutFile, then runs the steps in a fixed order: download, verify, then
 * load. Results are read back from tables through Query and Tags and from folders through Names.
 * Both helpers sort their results, so no check depends on database or directory order. FastagBank
 * and BlacklistProcessing.DiscountdtInit are static and survive between tests, which the
 * assembly-wide attribute keeps from running in parallel.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using TollXpertICD2._4Service.Helper;
using TollXpertICD2._4Service.Logic;
using Xunit;
using static TollXpertICD2._4Service.Tests.LocalService;

namespace TollXpertICD2._4Service.Tests
{
    public class BlacklistTests
    {
        /// <summary>
        /// Computed once, when the class is first used, so every tag line in these tests carries
        /// the same timestamp.
        /// </summary>
        private static readonly string Now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        /// <summary>
        /// Returns the first column of every row as text, sorted, so assertions compare tag sets
        /// regardless of insert order.
        /// </summary>
        private static string[] Tags(string sql)
        {
            return Query(sql).Rows.Cast<DataRow>().Select(r => Convert.ToString(r[0])).OrderBy(t => t).ToArray();
        }

        [Fact]
        public void Blacklist_change_and_init_files_are_downloaded_decrypted_and_loaded()
        {
            // ExportLaneWise=1 is the setting behind the per-lane XML files read below, and
            // InitProcessHours=6 is the one behind the delay asserted at the end.
            string drive = StartClean("--GpgIntegType=2", "--ExportLaneWise=1", "--InitProcessHours=6");
            PutFile(ConfigHelper.Config.SftpBlacklistPath, "PLAZA01_BL_DIFF_0001.csv", true,
                "HEADER", "TAG0001,B," + Now + ",01", "TAG0002,A," + Now + ",02", "TAG0003,B," + Now + ",03", "TRAILER,3");
            // The mixed-case Init in this name is still picked up by UpdateInitFile, which
            // upper-cases the name before looking for INIT, and it is skipped by UpdateDiffFile.
            PutFile(ConfigHelper.Config.SftpBlacklistPath, "PLAZA01_BL_Init_0001.csv", true,
                "HEADER", "TAG1001,B," + Now + ",01", "TAG1002,B," + Now + ",04", "TRAILER,2");
            BlacklistProcessing.DiscountdtInit = DateTime.MinValue;

            NeonSftp sftp = new NeonSftp();
            sftp.DownloadBlacklist();
            BlacklistProcessing.VerifyBlacklistFile(sftp);
            BlacklistProcessing.UpdateDiffFile();
            BlacklistProcessing.UpdateInitFile();

            Assert.Equal(new[] { "TAG0001", "TAG0002", "TAG0003" }, Tags("select TagID from ihmclblacklisttagd;"));
            Assert.Equal(new[] { "TAG1001", "TAG1002" }, Tags("select TagID from ihmclblacklistfinaltagdetailsinit;"));
            Assert.Empty(Directory.GetFiles(ConfigHelper.Config.SftpBlacklistPath));
            Assert.Empty(Names(FastagBank.DecryptBlacklistFilepath));
            // Each file appears twice: VerifyFiles moves the .gpg here after decrypting it, and
            // LoadFiles moves the plain copy here after a successful save.
            Assert.Equal(new[] { "PLAZA01_BL_DIFF_0001.csv", "PLAZA01_BL_DIFF_0001.csv.gpg", "PLAZA01_BL_Init_0001.csv", "PLAZA01_BL_Init_0001.csv.gpg" },
                Names(FastagBank.DecryptFinalblacklistFilePath));
            foreach (string lane in new[] { "Lane1", "Lane2" })
            {
                // Each lane gets its own XML of the change file, and the check looks in each for
                // TAG0003, the last data line.
                string xml = File.ReadAllText(drive + "TollXpert/BlacklistFilesForLane/" + lane + "/PLAZA01_BL_DIFF_0001.csv.xml");
                Assert.Contains("<TagID>TAG0003</TagID>", xml);
            }
            // UpdateInitFile sets the next init run to now plus the configured hours, and the
            // lower bound allows up to six minutes between that call and this check.
            Assert.InRange(BlacklistProcessing.DiscountdtInit, DateTime.Now.AddHours(5.9), DateTime.Now.AddHours(6));
        }

        [Fact]
        public void Discount_file_with_18_character_dates_is_loaded()
        {
            StartClean("--GpgIntegType=1");
            // The first line packs date and time into 18 characters with no space, such as
            // 2026-12-1810:15:30, yet the expected rows store it as 2026-12-18 10:15:30, like the
            // spaced form on the second line.
            PutFile(ConfigHelper.Config.SftpDiscountPath, "PLAZA01_DISC_0001.csv", true,
                "HEADER", "1,TAG2001,x,y,2026-12-1810:15:30,2027-01-1810:15:30,05,z,A", "2,TAG2002,x,y,2026-12-18 11:00:00,2027-02-01 00:00:00,06,z,B", "TRAILER");

            NeonSftp sftp = new NeonSftp();
            sftp.DownloadDiscountFile();
            BlacklistProcessing.VerifyDiscountFile(sftp);
            BlacklistProcessing.UpdateDiscFile();

            DataTable rows = Query("select TagID, Status, date_format(EffectiveDate,'%Y-%m-%d %T') e, date_format(ValidUpTo,'%Y-%m-%d %T') v, ReasonCode from fastagdiscountfinaltagdetailsinit order by TagID;");
            // Per the expected values, the tag is the second field, the dates are the fifth and
            // sixth, the reason code is the seventh and the status is the last.
            Assert.Equal(new object[] { "TAG2001", "A", "2026-12-18 10:15:30", "2027-01-18 10:15:30", "05" }, rows.Rows[0].ItemArray);
            Assert.Equal(new object[] { "TAG2002", "B", "2026-12-18 11:00:00", "2027-02-01 00:00:00", "06" }, rows.Rows[1].ItemArray);
            Assert.Equal(new[] { "PLAZA01_DISC_0001.csv", "PLAZA01_DISC_0001.csv.gpg" }, Names(FastagBank.DecryptFinalDiscountFilePath));
        }

        [Fact]
        public void Reconciliation_files_plain_and_encrypted_are_loaded_line_by_line()
        {
            StartClean("--GpgIntegType=1");
            PutFile(ConfigHelper.Config.SftpReconciliationPath, "PLAZA01_RECON_0001.csv", true, "HEADER", "R1,100,OK", "R2,200,FAIL", "TRAILER");
            // This file is sent unencrypted, so ReconciliationInsertion moves it into the decrypt
            // folder as it is instead of decrypting it.
            PutFile(ConfigHelper.Config.SftpReconciliationPath, "PLAZA01_RECON_0002.csv", false, "HEADER", "R3,300,OK", "TRAILER");

            Assert.True(new NeonSftp().DownloadReconciliation());
            BlacklistProcessing.ReconciliationInsertion();

            DataTable rows = Query("select FileName, RecordLine from ihmcltollreconciliationd order by RecordLine;");
            // HEADER and TRAILER never appear, because SaveReconFile skips the first and the last
            // line of each file.
            Assert.Equal(new[] { "PLAZA01_RECON_0001.csv|R1,100,OK", "PLAZA01_RECON_0001.csv|R2,200,FAIL", "PLAZA01_RECON_0002.csv|R3,300,OK" },
                rows.Rows.Cast<DataRow>().Select(r => r[0] + "|" + r[1]));
            // Only the encrypted file leaves a .gpg in the final folder; the plain one arrives
            // there once.
            Assert.Equal(new[] { "PLAZA01_RECON_0001.csv", "PLAZA01_RECON_0001.csv.gpg", "PLAZA01_RECON_0002.csv" }, Names(FastagBank.DecryptFinalReconfilep));
            Assert.Empty(Names(FastagBank.ReconFilePath));
        }

        [Fact]
        public void Ack_clean_up_removes_long_named_ack_files_and_images()
        {
            StartClean();
            PutFile(ConfigHelper.Config.SftpFileAckPath, "PLAZA01_ACK_0001.csv", false, "ack");
            PutFile(ConfigHelper.Config.SftpImageAckPath, "PLAZA01_IMG_ACK_0001.jpg", false, "ack");
            // The clean-up keeps this short-named image, as the last assertion shows, while both
            // longer ack names are removed.
            PutFile(ConfigHelper.Config.SftpImageAckPath, "short.jpg", false, "kept");

            new NeonSftp().DeleteAkcFile();

            Assert.Empty(Names(ConfigHelper.Config.SftpFileAckPath));
            Assert.Equal(new[] { "short.jpg" }, Names(ConfigHelper.Config.SftpImageAckPath));
        }

        /// <summary>
        /// Covers a garbage file through the gpg branch (1) and through the PgpIntegration branch
        /// (2), and a real but truncated message through gpg.
        /// </summary>
        [Theory]
        [InlineData(1, false)]
        [InlineData(2, false)]
        [InlineData(1, true)]
        public void File_that_does_not_decrypt_stays_and_loads_nothing(int gpgIntegType, bool truncated)
        {
            string drive = StartClean("--GpgIntegType=" + gpgIntegType);
            string bad = Path.Combine(FastagBank.BlacklistFilepath, "PLAZA01_BL_DIFF_BAD.csv.gpg");
            File.WriteAllText(bad, "not an OpenPGP message");
            if (truncated)
            {
                // Uncompressed, so the first half decrypts to lines of tags before the data ends.
                string plain = Path.Combine(Path.GetTempPath(), "PLAZA01_BL_DIFF_BAD.csv");
                File.WriteAllLines(plain, Enumerable.Range(1, 2000).Select(i => "TAG" + i.ToString("D6") + ",B," + Now + ",01").Prepend("HEADER").Append("TRAILER,2000"));
                Gpg("--batch", "--yes", "--compress-algo", "none", "-e", "-r", BankKey, "-o", bad, plain);
                File.Delete(plain);
                byte[] encrypted = File.ReadAllBytes(bad);
                // Keeping half the bytes lets decryption emit some plaintext before it fails.
                // VerifyFiles must then reject the file on the failed result, even though a
                // non-empty plain copy exists, and delete that copy.
                File.WriteAllBytes(bad, encrypted.Take(encrypted.Length / 2).ToArray());
            }

            BlacklistProcessing.VerifyBlacklistFile(new NeonSftp());
            BlacklistProcessing.UpdateDiffFile();

            // The bad .gpg stays in the download folder for the next pass, and no partial copy
            // reaches the decrypt folder, the final folder or the table.
            Assert.Equal(new[] { "PLAZA01_BL_DIFF_BAD.csv.gpg" }, Names(FastagBank.BlacklistFilepath));
            Assert.Empty(Names(FastagBank.DecryptBlacklistFilepath));
            Assert.Empty(Names(FastagBank.DecryptFinalblacklistFilePath));
            Assert.Equal(0, Convert.ToInt32(Query("select count(*) from ihmclblacklisttagd;").Rows[0][0]));
            Assert.Contains("File not decrypted, left for the next pass.", Logs(drive));
        }

        [Fact]
        public void Downloads_replace_a_longer_local_copy_and_pass_over_subfolders()
        {
            StartClean();
            // A key with a passphrase takes the blacklist and discount downloads through their
            // password and key branch.
            FastagBank.SshPrivateKeyPath = FastagBank.BlacklistFilepath + "/../sftp_key";
            FastagBank.SshPrivateKeyPassphrase = "KeyPhrase";
            var keygen = System.Diagnostics.Process.Start("ssh-keygen", new[] { "-q", "-m", "PEM", "-t", "rsa", "-N", "KeyPhrase", "-f", FastagBank.SshPrivateKeyPath });
            // Waits so the key file exists before the first download reads it.
            keygen.WaitForExit();
            // A subfolder inside the remote reconciliation folder, which the downloads must pass
            // over.
            string folder = Directory.CreateDirectory(Path.Combine(ConfigHelper.Config.SftpReconciliationPath, "PLAZA01_RECON_FOLDER")).FullName;
            try
            {
                var downloads = new (string Remote, string Local, string Name, Action Download)[]
                {
                    (ConfigHelper.Config.SftpBlacklistPath, FastagBank.BlacklistFilepath, "PLAZA01_BL_DIFF_0002.csv.gpg", () => new NeonSftp().DownloadBlacklist()),
                    (ConfigHelper.Config.SftpDiscountPath, FastagBank.DiscountFilePath, "PLAZA01_DISC_0002.csv.gpg", () => new NeonSftp().DownloadDiscountFile()),
                    (ConfigHelper.Config.SftpReconciliationPath, FastagBank.ReconFilePath, "PLAZA01_RECON_0003.csv", () => new NeonSftp().DownloadReconciliation()),
                };
                foreach (var download in downloads)
                {
                    PutFile(download.Local, download.Name, false, "an older and longer copy of the same file");
                    PutFile(download.Remote, download.Name, false, "new");

                    download.Download();

                    Assert.Equal(new[] { download.Name }, Names(download.Local));
                    // Comparing the whole text catches a download written over the longer old file
                    // without truncating it, which would keep its tail; WriteAllLines supplies the
                    // trailing newline.
                    Assert.Equal("new\n", File.ReadAllText(Path.Combine(download.Local, download.Name)));
                    Assert.Empty(Names(download.Remote));
                }
            }
            finally
            {
                // StartClean deletes only files, so the subfolder is removed here to keep it out
                // of later tests.
                Directory.Delete(folder);
            }
        }

        [Fact]
        public void Header_and_trailer_only_change_file_is_done_but_init_file_stays()
        {
            StartClean("--GpgIntegType=2");
            // Placed straight in the local download folder, so no download runs, and
            // VerifyBlacklistFile decrypts them as usual.
            PutFile(FastagBank.BlacklistFilepath, "PLAZA01_BL_DIFF_EMPTY.csv", true, "HEADER", "TRAILER,0");
            PutFile(FastagBank.BlacklistFilepath, "PLAZA01_BL_INIT_EMPTY.csv", true, "HEADER", "TRAILER,0");

            BlacklistProcessing.VerifyBlacklistFile(new NeonSftp());
            BlacklistProcessing.UpdateDiffFile();
            BlacklistProcessing.UpdateInitFile();

            // LoadFiles leaves a file in the decrypt folder only when the save returns false or
            // throws. So the init file staying here, while the change file reaches the final
            // folder, means an empty change file is accepted and an empty init file is not.
            Assert.Equal(new[] { "PLAZA01_BL_INIT_EMPTY.csv" }, Names(FastagBank.DecryptBlacklistFilepath));
            Assert.Contains("PLAZA01_BL_DIFF_EMPTY.csv", Names(FastagBank.DecryptFinalblacklistFilePath));
            Assert.Equal(0, Convert.ToInt32(Query("select (select count(*) from ihmclblacklisttagd) + (select count(*) from ihmclblacklistfinaltagdetailsinit);").Rows[0][0]));
        }
    }
}
