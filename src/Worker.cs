/*
 * Runs the service's jobs as long-lived background threads. ExecuteAsync first copies settings
 * into the shared ConfigHelper.Config and the worker's own flags. It then asks BL for the rest of
 * the configuration and starts only the jobs whose flag enables them. Each job loops forever,
 * counts one-minute sleeps to space out its work, and calls static PacketProcessing and
 * BlacklistProcessing methods or its own NeonSftp instance. Jobs share state only through those
 * static classes and ConfigHelper.Config, and exceptions inside a loop are caught so the thread
 * keeps running.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using System.Runtime.InteropServices;
using TollXpertICD2._4Service.Helper;
using System.Data;
using TollXpertICD2._4Service.Logic;

namespace TollXpertICD2._4Service
{
    public class Worker : BackgroundService
    {
        /// <summary>
        /// Feature switches read from configuration as text. Most are compared with "1", while
        /// BlacklistPacket and QCTDataSynch are parsed as numbers whose value also chooses what the
        /// job does.
        /// </summary>
        private string IsTransaction = "0";
        private string IsBlacklistInit = "0";
        private string QCTDataSynch = "0";
        private string IsBlacklist = "0";
        private string IsUploadFile = "0";
        private string IsRecon = "0";
        private string IsDiscount = "0";
        private Thread thTransPacket = null;
        private Thread thTransInit = null;
        private Thread thDiscountFile = null;
        private Thread thDiscountInint = null;
        private Thread thBlackPacket = null;
        private Thread thReconPacket = null;
        /// <summary>
        /// True only while BlacklistInit is inside UpdateInitFile; it is reset on success and on
        /// exception.
        /// </summary>
        private bool IsBlacklistInitInProcess = false;

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            try
            {
                // Must run first, because it fills ConfigHelper.Config and the flags that the
                // checks below and every job read.
                this.SetVariableValue();

                // No job starts unless this returns true.
                bool IsConfigGet = BL.GetConfiguration();

                Common.WriteLog("Service Started.", true, 0);

                if (IsConfigGet)
                {
                    // The flag is compared as text, and a key missing from configuration leaves
                    // it null, which turns the job off without stopping the later ones.
                    if ("1".Equals(this.IsTransaction))
                    {


                        thTransPacket = new Thread(this.TransactionPacket);
                        // Background threads never observe stoppingToken; ExecuteAsync returns
                        // right after starting them, and they end when the process exits.
                        thTransPacket.IsBackground = true;
                        thTransPacket.Start();
                    }

                    // Convert.ToInt32 turns a missing value into 0, so an absent key disables this
                    // job. Any positive value starts it, and the exact value later decides whether
                    // the diff file is applied.
                    if (Convert.ToInt32(IsBlacklist) > 0)
                    {
                        thBlackPacket = new Thread(this.BlacklistPacket);
                        thBlackPacket.IsBackground = true;
                        thBlackPacket.Start();
                    }

                    if ("1".Equals(this.IsBlacklistInit))
                    {
                        thTransInit = new Thread(this.BlacklistInit);
                        thTransInit.IsBackground = true;
                        thTransInit.Start();
                    }

                    if ("1".Equals(this.IsRecon))
                    {
                        thReconPacket = new Thread(this.ReconPacket);
                        thReconPacket.IsBackground = true;
                        thReconPacket.Start();
                    }

                    if ("1".Equals(this.IsDiscount))
                    {

                        thDiscountFile = new Thread(this.DownloadDiscountFile);
                        thDiscountFile.IsBackground = true;
                        thDiscountFile.Start();
                    }
                    // Values 1 to 3 choose which QCT packet types are built; see
                    // QCTDataSynchronization.
                    if (Convert.ToInt32(this.QCTDataSynch) > 0)
                    {
                        thReconPacket = new Thread(this.QCTDataSynchronization);
                        thReconPacket.IsBackground = true;
                        thReconPacket.Start();
                    }
                }
                else
                {
                    //Configuration not found.
                    Common.WriteLog("GetConfiguration() Congiguration not found.", false, 0);
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("(ExecuteAsync) = " + ex.ToString(), false, 0);
            }
        }


        /// <summary>
        /// Moves data on every pass and builds transaction packets every TransactionUploadTime
        /// passes. It uploads images on each pass and also uploads packets when IsTransactionUpload
        /// is positive.
        /// </summary>
        public void TransactionPacket()
        {
            // Starting the counter at the threshold makes the first pass build packets at once.
            int iPacketWaitTime = ConfigHelper.Config.TransactionUploadTime;
            while (true)
            {
                try
                {
                    Common.WriteLog("TransactionPacket wait minute = " + iPacketWaitTime.ToString(), true, 1);


                    PacketProcessing.DataTransfer();


                    // Example: with TransactionUploadTime 5 the counter goes 5 (build, reset to
                    // 0), then 1, 2, 3, 4, and builds again at 5. Packets are therefore built
                    // after every fifth one-minute wait plus the time the work takes.
                    if (iPacketWaitTime >= ConfigHelper.Config.TransactionUploadTime)
                    {
                        Common.WriteLog("Going to create toll file ", true, 1);
                        iPacketWaitTime = 0;
                        PacketProcessing.CreateTransactionPackets();
                    }
                    PacketProcessing.TransactionImageUpload();

                    Thread.Sleep(1000);

                    if (ConfigHelper.Config.IsTransactionUpload > 0)
                    {
                        Thread.Sleep(1000);
                        PacketProcessing.TransactionPacketsUpload();
                    }
                }
                catch (Exception ex)
                {
                    Common.WriteLog("TransactionPacket(thread method) " + ex.ToString(), false, 1);
                }

                // A zero interval switches to four-second passes, and because 0 >= 0 every pass
                // then builds packets.
                if (ConfigHelper.Config.TransactionUploadTime.Equals(0))
                {
                    Thread.Sleep(4 * 1000);
                }
                else
                {
                    Thread.Sleep(TimeSpan.FromMinutes(1));
                }

                // Counted even after an exception, so a failing pass still moves toward the next
                // build.
                iPacketWaitTime++;
            }
        }

        /// <summary>
        /// Every third pass downloads the blacklist with this thread's own NeonSftp and verifies it
        /// through the same instance. UpdateDiffFile runs on every pass, but only when the
        /// BlacklistPacket setting is exactly 1.
        /// </summary>
        public void BlacklistPacket()
        {


            NeonSftp objNeonSftp = new NeonSftp();
            // Starts at 3 so the first pass downloads immediately; after that it downloads about
            // every three minutes.
            int iBlacklistWaitTime = 3;
            while (true)
            {
                try
                {

                    Common.WriteLog("Blacklist Download wait minute = " + iBlacklistWaitTime.ToString(), true, 2);
                    if (iBlacklistWaitTime >= 3)
                    {
                            Common.WriteLog("Going to Download blacklist file ", true, 2);
                            iBlacklistWaitTime = 0;
                            objNeonSftp.DownloadBlacklist();
                            Thread.Sleep(3000);
                            BlacklistProcessing.VerifyBlacklistFile(objNeonSftp);
                    }
                    Thread.Sleep(1000);
                    // Values other than 1, for example 2, still download and verify but never
                    // apply the diff file.
                    if (Convert.ToInt32(IsBlacklist).Equals(1))
                    {
                        BlacklistProcessing.UpdateDiffFile();
                    }
                }
                catch (Exception ex)
                {
                    Common.WriteLog("BlacklistPacket(thread method) " + ex.ToString(), false, 2);
                }
                // The one-minute sleep is outside the try, so this loop waits even after an
                // exception.
                Thread.Sleep(TimeSpan.FromMinutes(1));
                iBlacklistWaitTime++;
            }
        }


        /// <summary>
        /// Checks once a minute whether BlacklistProcessing.DiscountdtInit lies in the past and, if
        /// so, calls UpdateInitFile. Whether this repeats depends on how BlacklistProcessing
        /// updates that value.
        /// </summary>
        public void BlacklistInit()
        {
            while (true)
            {
                try
                {
                    if (BlacklistProcessing.DiscountdtInit < System.DateTime.Now)
                    {
                        IsBlacklistInitInProcess = true;
                        BlacklistProcessing.UpdateInitFile();
                        IsBlacklistInitInProcess = false;
                    }

                }
                catch (Exception ex)
                {
                    IsBlacklistInitInProcess = false;
                    Common.WriteLog("BlacklistInit(thread method) " + ex.ToString(), false, 8);
                }

                Thread.Sleep(TimeSpan.FromMinutes(1));
            }
        }

        /// <summary>
        /// Follows the same three-pass cadence as the blacklist job. It downloads the discount
        /// file, verifies it through the same NeonSftp instance, then applies it with
        /// UpdateDiscFile, pausing three seconds between steps.
        /// </summary>
        public void DownloadDiscountFile()
        {

            NeonSftp objNeonSftp = new NeonSftp();
            // Starts at 3 so the first pass downloads at once.
            int iDiscountWaitTime = 3;
            while (true)
            {
                try
                {

                    Common.WriteLog("Discount Download wait minute = " + iDiscountWaitTime.ToString(), true, 9);
                    if (iDiscountWaitTime >= 3)
                    {
                            Common.WriteLog("Going to Download discount file ", true, 9);
                            iDiscountWaitTime = 0;
                            objNeonSftp.DownloadDiscountFile();
                            Thread.Sleep(3000);
                            BlacklistProcessing.VerifyDiscountFile(objNeonSftp);

                            Thread.Sleep(3000);
                            // Applied only after verification in the same pass; an exception in
                            // the download or the check skips it.
                            BlacklistProcessing.UpdateDiscFile();
                    }
                }
                catch (Exception ex)
                {
                    Common.WriteLog("DownloadDiscountFile(thread method) " + ex.ToString(), false, 9);
                }
                Thread.Sleep(TimeSpan.FromMinutes(1));
                iDiscountWaitTime++;
            }
        }

        /// <summary>
        /// Two counters share one loop: one keeps reconciliation downloads at least 20 passes
        /// apart, and iClearFile gates the removal of acknowledgement files.
        /// </summary>
        public void ReconPacket()
        {
            NeonSftp objNeonSftp = new NeonSftp();
            int iReconWaitTime = 20, iClearFile = 5;

            while (true)
            {
                try
                {
                    // The counter resets only when a download is attempted, so outside the
                    // configured hour it keeps rising and the hour check repeats every minute.
                    if (iReconWaitTime >= 20)
                    {
                        // ReconTime is an hour of the day and 0 means any hour, so midnight cannot
                        // be chosen alone. With ReconTime 14 and failing downloads, attempts come
                        // at about 14:00, 14:20 and 14:40; with 0 they come roughly every 20
                        // minutes all day.
                        if (DateTime.Now.Hour == ConfigHelper.Config.ReconTime || ConfigHelper.Config.ReconTime == 0)
                        {
                            iReconWaitTime = 0;
                            Common.WriteLog("Going to Download Reconciliation file ", true, 4);


                            bool isRecon = objNeonSftp.DownloadReconciliation();
                            if (isRecon)
                            {
                                // After a successful download the thread waits an hour, which
                                // carries it past the configured hour.
                                Thread.Sleep(TimeSpan.FromMinutes(60));
                            }
                            // Runs whether or not the download succeeded.
                            BlacklistProcessing.ReconciliationInsertion();
                        }
                    }
                    if (iClearFile >= 5)
                    {
                        iClearFile = 0;
                        // A path of five characters or fewer, including an empty one, turns
                        // deletion off.
                        if (ConfigHelper.Config.SftpFileAckPath.Length > 5)
                        {
                            objNeonSftp.DeleteAkcFile();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Common.WriteLog("ReconPacket(thread method) " + ex.ToString(), false, 4);
                }
                // The one-minute sleep is outside the try, so this loop waits even after an
                // exception.
                iReconWaitTime++;
                iClearFile++;
                Thread.Sleep(TimeSpan.FromMinutes(1));
            }
        }


        /// <summary>
        /// Polls once a second and works only on minutes divisible by five. It builds QCT packets
        /// of type 1, type 2 or both, depending on QCTDataSynch, and uploads them when IsUploadFile
        /// is 1.
        /// </summary>
        public void QCTDataSynchronization()
        {
            try
            {
                while (true)
                {
                    try
                    {

                        // Example: at 10:05 Minute % 5 is 0 and the work runs; from 10:06 to 10:09
                        // the loop only polls.
                        int Min = System.DateTime.Now.Minute % 5;
                        if (Min.Equals(0))
                        {
                            // QCTDataSynch 1 builds type 1, 2 builds type 2 and 3 builds both.
                            // Larger values start the thread but build nothing.
                            if (Convert.ToInt32(QCTDataSynch).Equals(1) || Convert.ToInt32(QCTDataSynch).Equals(3))
                            {
                                PacketProcessing.CreateQCTPackets(1);
                            }
                            Thread.Sleep(1000);
                            if (Convert.ToInt32(QCTDataSynch).Equals(2) || Convert.ToInt32(QCTDataSynch).Equals(3))
                            {
                                PacketProcessing.CreateQCTPackets(2);
                            }

                            if (Convert.ToInt32(IsUploadFile).Equals(1))
                            {
                                PacketProcessing.TransactionQCTPacketsUpload();
                            }
                            // The extra minute moves the clock past the current five-minute mark,
                            // so the same mark is not processed twice.
                            Thread.Sleep(TimeSpan.FromMinutes(1));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the work on a five-minute mark throws, so the extra minute moves
                        // past that mark here too.
                        Common.WriteLog("(QCTDataSynchronization) = " + ex.ToString(), false, 0);
                        Thread.Sleep(TimeSpan.FromMinutes(1));
                    }
                    Thread.Sleep(1000);
                }
            }
            catch (Exception ex)
            {
                // Reached only by exceptions outside the inner try, since the inner catch logs
                // the rest.
                Common.WriteLog("(QCTDataSynchronization) = " + ex.ToString(), false, 0);
            }
        }


        /// <summary>
        /// Copies settings from the host configuration into ConfigHelper.Config, FastagBank and
        /// this worker's flags, then checks the database, reads image folder names and loads the
        /// lane configuration. Keys are read in order. Any exception, such as Trim on a missing key
        /// or Convert.ToInt32 on non-numeric text, is logged and thrown on, so that no job starts
        /// with the later settings at their defaults.
        /// </summary>
        private void SetVariableValue()
        {
            try
            {
                // Detected here once; the path separator below repeats the same platform check.
                ConfigHelper.Config.IsLinux = RuntimeInformation.IsOSPlatform(OSPlatform.Linux);

                var serverDb = ConfigHelper.Config.Configuration.GetSection("ServerDb");
                // Type must be the integer value of a DbConnectionType member; the cast itself
                // accepts any integer.
                ConfigHelper.Config.ServerDbType = (ConfigHelper.DbConnectionType)Convert.ToInt32(serverDb.GetSection("Type").Value);

                ConfigHelper.Config.ServerConString = serverDb.GetSection("Connection").Value;

                var drive = ConfigHelper.Config.Configuration.GetSection("Drive");
                ConfigHelper.Config.Drive = drive.Value;
                this.IsRecon = ConfigHelper.Config.Configuration.GetSection("ReconPacket").Value;
                this.IsTransaction = ConfigHelper.Config.Configuration.GetSection("TransactionPacket").Value;

                ConfigHelper.Config.TransactionUploadTime = Convert.ToInt32(ConfigHelper.Config.Configuration.GetSection("TransactionUploadTime").Value);
                ConfigHelper.Config.IsTransactionUpload = Convert.ToInt32(ConfigHelper.Config.Configuration.GetSection("IsTransactionUpload").Value);

                this.IsBlacklistInit = ConfigHelper.Config.Configuration.GetSection("BlacklistInit").Value;
                this.QCTDataSynch = ConfigHelper.Config.Configuration.GetSection("QCTDataSynch").Value;

                ConfigHelper.Config.QctSftpPath = ConfigHelper.Config.Configuration.GetSection("QctSftpPath").Value;
                this.IsBlacklist = ConfigHelper.Config.Configuration.GetSection("BlacklistPacket").Value;
                this.IsUploadFile = ConfigHelper.Config.Configuration.GetSection("IsUploadFile").Value;

                ConfigHelper.Config.BlacklistSize = Convert.ToInt32(ConfigHelper.Config.Configuration.GetSection("BlacklistSize").Value.Trim());
                ConfigHelper.Config.SftpRootPath = ConfigHelper.Config.Configuration.GetSection("SftpRootPath").Value.Trim();

                FastagBank.BlacklistDownloadCommand = ConfigHelper.Config.Configuration.GetSection("BlacklistDownloadCommand").Value;
                FastagBank.ReconDownloadCommand = ConfigHelper.Config.Configuration.GetSection("ReconDownloadCommand").Value;

                ConfigHelper.Config.GpgIntegType = Convert.ToInt32(ConfigHelper.Config.Configuration.GetSection("GpgIntegType").Value);
                ConfigHelper.Config.Seperator = RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? "/" : "\\";

                // The configured connection string is a format template whose {0} and {1}
                // placeholders are filled here. An unescaped brace or a placeholder index above 1
                // makes string.Format throw.
                ConfigHelper.Config.ServerConString = string.Format(ConfigHelper.Config.ServerConString, "<db-user>", "<db-password>");

                ConfigHelper.Config.SftpBlacklistPath = ConfigHelper.Config.Configuration.GetSection("SftpBlacklistPath").Value;
                ConfigHelper.Config.SftpReconciliationPath = ConfigHelper.Config.Configuration.GetSection("SftpReconciliationPath").Value;
                ConfigHelper.Config.SftpImagesPath = ConfigHelper.Config.Configuration.GetSection("SftpImagesPath").Value;
                ConfigHelper.Config.SftpTransactionsPath = ConfigHelper.Config.Configuration.GetSection("SftpTransactionsPath").Value;

                ConfigHelper.Config.ProfilerImagePath = ConfigHelper.Config.Configuration.GetSection("ProfilerImagePath").Value.Trim();
                ConfigHelper.Config.TransactionImagePath = ConfigHelper.Config.Configuration.GetSection("TransactionImagePath").Value.Trim();

                ConfigHelper.Config.IsCloseToll = ConfigHelper.Config.Configuration.GetSection("IsCloseToll").Value.Trim();
                ConfigHelper.Config.SftpFileAckPath = ConfigHelper.Config.Configuration.GetSection("SftpFileAckPath").Value.Trim();
                ConfigHelper.Config.SftpImageAckPath = ConfigHelper.Config.Configuration.GetSection("SftpImageAckPath").Value.Trim();
                ConfigHelper.Config.IsNH2 = ConfigHelper.Config.Configuration.GetSection("IsNH2").Value.Trim();
                ConfigHelper.Config.ExportLaneWise = Convert.ToInt32(ConfigHelper.Config.Configuration.GetSection("ExportLaneWise").Value.Trim());

                ConfigHelper.Config.IsSftpDiscFocefully = Convert.ToInt32(ConfigHelper.Config.Configuration.GetSection("IsSftpDiscFocefully").Value.Trim());
                // InitProcessDays is filled from the InitProcessHours key.
                ConfigHelper.Config.InitProcessDays = Convert.ToInt32(ConfigHelper.Config.Configuration.GetSection("InitProcessHours").Value.Trim());
                ConfigHelper.Config.IsSftpMonitor = Convert.ToInt32(ConfigHelper.Config.Configuration.GetSection("IsSftpMonitor").Value.Trim());
                ConfigHelper.Config.ReconTime = Convert.ToInt32(ConfigHelper.Config.Configuration.GetSection("ReconTime").Value.Trim());
                this.IsDiscount = ConfigHelper.Config.Configuration.GetSection("IsDiscount").Value.Trim();

                ConfigHelper.Config.SftpDiscountPath = ConfigHelper.Config.Configuration.GetSection("SftpDiscountPath").Value;
                // Runs only after ServerDbType and ServerConString are set above.
                MySqlHelperDAL.CheckDbConnection();

                // Rows of this table type are matched by MTTTID to the LPIC and ICS image folder
                // names. Rows with other ids are ignored, and a missing row leaves that folder
                // name at its previous value.
                DataTable dttable = MySqlHelperDAL.GetDataTableByQuery("select MTTTID,ShortDesc from mtollxperttabletype where TypeID=39;", 0);

                if (dttable != null && dttable.Rows.Count > 0)
                {
                    foreach (DataRow drow in dttable.Rows)
                    {
                        switch (Convert.ToInt32(drow["MTTTID"]))
                        {
                            case (int)Common.PacketsImageFolder.LPIC:
                                ConfigHelper.Config.LPICImage = Convert.ToString(drow["ShortDesc"]);
                                break;
                            case (int)Common.PacketsImageFolder.ICS:
                                ConfigHelper.Config.ICSImage = Convert.ToString(drow["ShortDesc"]);
                                break;
                        }
                    }
                }
                else
                {
                    Common.WriteLog("(SetVariableValue) = Image folder name not found in mtollxperttabletype", false, 0);
                }

                // Called last, once the database settings and image folder names are in place.
                ConfigHelper.Config.GetLaneConfiguration();
            }
            catch (Exception ex)
            {
                Common.WriteLog("(SetVariableValue) = " + ex.ToString(), false, 0);
                throw;
            }
        }
    }
}
