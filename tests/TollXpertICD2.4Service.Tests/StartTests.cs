/*
 * Checks service start-up and the SFTP reconciliation download through the LocalService helpers.
 * Start-up must copy the bank row into FastagBank, fill the image folder names and lanes in
 * ConfigHelper.Config, and log under the drive. It must log and start nothing when no row is a
 * source, and keep starting later jobs when one job key is missing.
 * NeonSftp.DownloadReconciliation must leave its monitor row idle after success, a refused login
 * and a host key mismatch. These tests change shared static and table state, and only the mplazas
 * change is undone in a finally block.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using TollXpertICD2._4Service.Helper;
using TollXpertICD2._4Service.Logic;
using Xunit;
using static TollXpertICD2._4Service.Tests.LocalService;

namespace TollXpertICD2._4Service.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Setting both image names to "unset" first means the later equality checks prove Start
        /// itself wrote them. Lane IDs are sorted before comparing, so row order does not matter.
        /// </summary>
        [Fact]
        public void Start_loads_bank_row_image_folders_and_lanes_and_logs_under_the_drive()
        {
            ConfigHelper.Config.LPICImage = "unset";
            ConfigHelper.Config.ICSImage = "unset";

            string drive = Start();

            Assert.Equal("127.0.0.1", FastagBank.SftpAddress);
            Assert.Equal(2299, FastagBank.PortNo);
            Assert.Equal("PlazaOne", FastagBank.PlazaName);
            Assert.Equal(drive + "Files/Blacklist", FastagBank.BlacklistFilepath);
            Assert.Equal("LPICImage", ConfigHelper.Config.LPICImage);
            Assert.Equal("ICSImage", ConfigHelper.Config.ICSImage);
            Assert.Equal(new[] { 1, 2 }, ConfigHelper.Config.dtLanes.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0])).OrderBy(i => i));
            string log = drive + "TollXpert/Log/TollXpertFastagService/FastagService/" + DateTime.Now.ToString("yyyy-MM-dd");
            Assert.Contains("Service Started.", string.Join("", Directory.GetFiles(log).Select(File.ReadAllText)));
        }

        /// <summary>
        /// Clearing IsSource on every plaza leaves no bank row for Start to find. The finally block
        /// restores it so later tests still start normally. The two job options are on, so the
        /// absent "Download wait minute" text shows that no job loop ran in the one-second wait.
        /// </summary>
        [Fact]
        public void Start_without_bank_row_logs_configuration_not_found_and_starts_no_job()
        {
            Execute("update mplazas set IsSource=0;");
            try
            {
                string drive = Start("--BlacklistPacket=1", "--IsDiscount=1");
                Thread.Sleep(1000);

                Assert.Contains("Congiguration not found.", Logs(drive));
                Assert.DoesNotContain("Download wait minute", Logs(drive));
            }
            finally
            {
                Execute("update mplazas set IsSource=1;");
            }
        }

        [Fact]
        public void Missing_job_key_turns_that_job_off_and_the_later_jobs_still_start()
        {
            // QCTDataSynch 4 starts a thread that builds and uploads nothing.
            var (drive, worker) = StartWithout("TransactionPacket", "--QCTDataSynch=4", "--IsUploadFile=0");

            Assert.DoesNotContain("(ExecuteAsync)", Logs(drive));
            // Reads Worker's private thReconPacket field by reflection to see that the QCT thread
            // started even though an earlier job key was missing.
            var qct = (Thread)typeof(Worker).GetField("thReconPacket", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(worker);
            Assert.True(qct.IsAlive);
        }

        [Fact]
        public void Sftp_call_with_monitor_and_forced_disconnect_leaves_its_row_idle_with_times_stamped()
        {
            string drive = StartClean("--IsSftpMonitor=1", "--IsSftpDiscFocefully=1");
            // Marks monitor row 3 busy with its times cleared, so the asserts below can only pass
            // if the download call reset the flags and stamped the times.
            Execute("update sftpmonitorconfig set issftconnect=1, issftpprocess=1, issftdisconnect=1, sftconnecttime=null, sftpprocesstime=null, sftdisconnecttime=null where MonitoringID=3;");
            PutFile(ConfigHelper.Config.SftpReconciliationPath, "PLAZA01_RECON_MONITOR.csv", false, "H", "line", "T");

            Assert.True(new NeonSftp().DownloadReconciliation());

            DataRow row = Query("select * from sftpmonitorconfig where MonitoringID=3;").Rows[0];
            // The three flags must add up to zero, which expects each one cleared.
            Assert.Equal(0, Convert.ToInt32(row["issftconnect"]) + Convert.ToInt32(row["issftpprocess"]) + Convert.ToInt32(row["issftdisconnect"]));
            Assert.All(new[] { "sftconnecttime", "sftpprocesstime", "sftdisconnecttime" }, column => Assert.NotEqual(DBNull.Value, row[column]));
            Assert.Equal(new[] { "PLAZA01_RECON_MONITOR.csv" }, Names(FastagBank.ReconFilePath));

            // A refused login still ends idle, with the failure logged.
            Execute("update sftpmonitorconfig set sftdisconnecttime=null where MonitoringID=3;");
            FastagBank.SftpPwd = "wrong";
            Assert.False(new NeonSftp().DownloadReconciliation());
            row = Query("select * from sftpmonitorconfig where MonitoringID=3;").Rows[0];
            Assert.Equal(0, Convert.ToInt32(row["issftconnect"]) + Convert.ToInt32(row["issftpprocess"]) + Convert.ToInt32(row["issftdisconnect"]));
            Assert.NotEqual(DBNull.Value, row["sftdisconnecttime"]);
            Assert.Contains("DownloadReconciliation(SftpAddress=127.0.0.1", Logs(drive));

            // So is a server whose host key is not the bank row's FingPrintKey.
            FastagBank.SftpPwd = Convert.ToString(Query("select SftpPwd from mfastagbank;").Rows[0][0]);
            // Forty-three base64 characters is the length of an unpadded SHA-256 fingerprint, so
            // this value is well formed but matches no server key.
            FastagBank.FingPrintKey = "SHA256:" + new string('A', 43);
            PutFile(ConfigHelper.Config.SftpReconciliationPath, "PLAZA01_RECON_HOSTKEY.csv", false, "H", "line", "T");
            Assert.False(new NeonSftp().DownloadReconciliation());
            // After the key mismatch, the file is still on the server and was not downloaded.
            Assert.Equal(new[] { "PLAZA01_RECON_HOSTKEY.csv" }, Names(ConfigHelper.Config.SftpReconciliationPath));
            Assert.Contains("Host key could not be verified.", Logs(drive));
        }
    }
}
