/*
 * Runs a hosted service that loads settings into the shared ConfigHelper.Config and its own flag
 * fields, then starts up to five background threads for transaction packets, blacklist download,
 * blacklist init, reconciliation and QCT synchronization. Each thread loops forever, catching and
 * logging its own exceptions and pacing itself with Thread.Sleep and per-loop minute counters. The
 * flags and ConfigHelper.Config values are read by the loops while they run, so SetVariableValue
 * must finish first. If loading throws, or BL.GetConfiguration returns false, no thread starts.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using TollXpertICD2._4Service.Helper;
using TollXpertICD2._4Service.Logic;

namespace TollXpertICD2._4Service
{
    public class Worker : BackgroundService
    {
        private Thread thTransPacket;
        private Thread thTransInit;
        private Thread thBlackPacket;
        private Thread thReconPacket;


        /// <summary>
        /// Raw config strings. The "0" defaults hold only until SetVariableValue overwrites them,
        /// after which a missing key leaves null.
        /// </summary>
        private string IsTransaction = "0";
        private string IsBlacklistInit = "0";
        private string QCTDataSynch = "0";
        private string IsBlacklist = "0";
        private string IsUploadFile = "0";
        private string IsRecon = "0";


        /// <summary>
        /// Nothing here is awaited: the method returns as soon as the threads are started, and the
        /// jobs go on running on those threads.
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            try
            {
                // SetVariableValue rethrows on failure, so the catch below logs the error a second
                // time and returns before any thread starts.
                SetVariableValue();
                bool isConfig = BL.GetConfiguration();

                if (isConfig)
                {
                    // "1".Equals keeps a flag left null by a missing key from stopping the later
                    // jobs.
                    if ("1".Equals(IsTransaction))
                    {
                        thTransPacket = new Thread(TransactionPacket);
                        // A background thread does not keep the process alive, so these loops end
                        // when the host process exits.
                        thTransPacket.IsBackground = true;
                        thTransPacket.Start();
                    }
                    // Any numeric value above 0 starts the blacklist thread, but only 1 enables
                    // diff updates inside it. A non-numeric value throws into the outer catch, so
                    // the jobs after this point do not start, while the transaction thread already
                    // running keeps going.
                    if (Convert.ToInt32(IsBlacklist) > 0)
                    {
                        thBlackPacket = new Thread(BlacklistPacket);
                        thBlackPacket.IsBackground = true;
                        thBlackPacket.Start();
                    }
                    if ("1".Equals(IsBlacklistInit))
                    {
                        thTransInit = new Thread(BlacklistInit);
                        thTransInit.IsBackground = true;
                        thTransInit.Start();
                    }
                    if ("1".Equals(IsRecon))
                    {
                        thReconPacket = new Thread(ReconPacket);
                        thReconPacket.IsBackground = true;
                        thReconPacket.Start();
                    }
                    // Values 1, 2 and 3 choose which QCT packet types are built. Any other
                    // positive value still starts the thread.
                    if(Convert.ToInt32(QCTDataSynch) > 0)
                    {
                        thReconPacket = new Thread(QCTDataSynchronization);
                        thReconPacket.IsBackground = true;
                        thReconPacket.Start();
                    }

                }
                else
                {
                    Logic.Common.WriteLog("GetConfiguration() Congiguration not found.", false, 0);
                }
            }
            catch (Exception ex)
            {
                Logic.Common.WriteLog("(ExecuteAsync) = " + ex.ToString(), false, 0);
            }
        }

        public void TransactionPacket()
        {
            // Starting the counter at TransactionUploadTime makes the first pass create packets at
            // once.
            int WaiNumOfMinute = ConfigHelper.Config.TransactionUploadTime;
            while (true)
            {
                try
                {
                    Logic.Common.WriteLog("TransactionPacket wait minute = " + WaiNumOfMinute.ToString(), true, LogType.Transaction);
                    PacketProcessing.DataTransfer();
                    // With TransactionUploadTime 10, packets are created on the first pass and
                    // then again on every tenth pass, each pass lasting at least a minute. With 0
                    // the test is always true, so every pass creates packets.
                    if (WaiNumOfMinute >= ConfigHelper.Config.TransactionUploadTime)
                    {
                        Logic.Common.WriteLog("Going to create toll file ", true, LogType.Transaction);
                        // The counter is reset before CreateTransactionPackets runs, so if that
                        // call throws, the next attempt still waits a full interval.
                        WaiNumOfMinute = 0;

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
                    Logic.Common.WriteLog("TransactionPacket(thread method) " + ex.ToString(), false, LogType.Transaction);
                }

                // An upload time of 0 switches the loop to a 4-second pace. Any other value gives
                // one pass per minute plus the time the work takes.
                if (ConfigHelper.Config.TransactionUploadTime.Equals(0))
                {
                    Thread.Sleep(4000);
                }
                else { Thread.Sleep(TimeSpan.FromMinutes(1)); }
                WaiNumOfMinute = WaiNumOfMinute + 1;
            }
        }

        public void BlacklistPacket()
        {
            NeonSftp neonSftp = new NeonSftp();

            // Starting at 3 makes the first pass download at once. After that a download follows
            // every third pass, roughly every three minutes.
            int WaiNumOfMinute = 3;
            while (true)
            {
                try
                {
                    Logic.Common.WriteLog("Blacklist Download wait minute = " + WaiNumOfMinute.ToString(), true, LogType.Blacklist);

                    if (WaiNumOfMinute >= 3)
                    {
                        Logic.Common.WriteLog("Going to Download blacklist file ", true, LogType.Blacklist);
                        WaiNumOfMinute = 0;
                        neonSftp.DownloadBlacklist();
                        // The pause between the download and the verification separates the two
                        // steps by a few seconds.
                        Thread.Sleep(3000);
                        BlacklistProcessing.VerifyBlacklistFile(neonSftp);
                    }

                    Thread.Sleep(1000);
                    // The thread also runs for flag values above 1, but then it only downloads and
                    // verifies, and never updates the diff file.
                    if (Convert.ToInt32(IsBlacklist).Equals(1))
                    {
                        BlacklistProcessing.UpdateDiffFile();
                    }
                }
                catch (Exception ex)
                {
                    Logic.Common.WriteLog("BlacklistPacket(thread method) " + ex.ToString(), false, LogType.Blacklist);
                }
                Thread.Sleep(TimeSpan.FromMinutes(1));

                WaiNumOfMinute = WaiNumOfMinute + 1;
            }
        }

        public void BlacklistInit()
        {
            int WaiNumOfMinute = 5;
            while (true)
            {
                try
                {
                    // UpdateInitFile runs on any one-minute check where BlacklistProcessing.dtInit
                    // is already past. Whether it repeats depends on dtInit, which this loop never
                    // changes itself.
                    if (BlacklistProcessing.dtInit < DateTime.Now)
                    {
                        BlacklistProcessing.UpdateInitFile();
                        WaiNumOfMinute = 0;
                    }
                }
                catch (Exception ex)
                {
                    Logic.Common.WriteLog("BlacklistInit(thread method) " + ex.ToString(), false, 0);
                }
                Thread.Sleep(TimeSpan.FromMinutes(1));
            }

        }

        /// <summary>
        /// Recon download runs on the first pass and then every 20 minutes, and the ack-delete
        /// branch on the first pass and then every 5 minutes.
        /// </summary>
        public void ReconPacket()
        {
            NeonSftp neonSftp = new NeonSftp();
            int WaiNumOfMinute = 20;
            int WaiNumOfDelMin = 5;
            while (true)
            {
                try
                {
                    if (WaiNumOfMinute >= 20)
                    {
                        // The counter is reset before the download, so a failed download or
                        // insertion is retried only after the full 20 minutes.
                        WaiNumOfMinute = 0;
                        Logic.Common.WriteLog("Going to Download Reconciliation file ", true, LogType.Reconciliation);
                        neonSftp.DownloadReconciliation();
                        BlacklistProcessing.ReconciliationInsertion();
                    }
                    if (WaiNumOfDelMin >= 5)
                    {
                        WaiNumOfDelMin = 0;
                        // A trimmed ack path of five characters or fewer, including an empty one,
                        // turns off the ack-file deletion.
                        if (ConfigHelper.Config.SftpFileAckPath.Length > 5)
                        {
                            neonSftp.DeleteAkcFile();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logic.Common.WriteLog("ReconPacket(thread method) " + ex.ToString(), false, LogType.Reconciliation);
                }
                // The counters advance after the catch, so a pass that throws still counts toward
                // both intervals.
                WaiNumOfMinute = WaiNumOfMinute + 1;
                WaiNumOfDelMin = WaiNumOfDelMin + 1;
                Thread.Sleep(TimeSpan.FromMinutes(1));
            }
        }

        public void QCTDataSynchronization()
        {
            try
            {
                while (true)
                {
                    try
                    {
                      
                        // The job runs on clock minutes that are multiples of five. At 10:15 the
                        // remainder is 0 and the work runs; at 10:16 it is 1, so the loop only
                        // sleeps a second and checks again.
                        int MinutesOfDayRemaining = Convert.ToInt32(DateTime.Now.Minute % 5);
                        if (MinutesOfDayRemaining.Equals(0)) // Every 5 Min.
                        {
                            // Flag 1 builds type 1 packets, 2 builds type 2, and 3 builds both.
                            // The flag was already converted once before this thread started, so
                            // it parses here.
                            if (Convert.ToInt32(QCTDataSynch).Equals(1) || Convert.ToInt32(QCTDataSynch).Equals(3))
                            {
                                PacketProcessing.CreateQCTPackets(1);
                            }
                            Thread.Sleep(1000);
                            if (Convert.ToInt32(QCTDataSynch).Equals(2) || Convert.ToInt32(QCTDataSynch).Equals(3))
                            {
                                PacketProcessing.CreateQCTPackets(2);
                            }
                            // A missing IsUploadFile key converts to 0, so the upload is skipped.
                            if (Convert.ToInt32(IsUploadFile).Equals(1))
                            { // For Transaction Data
                                PacketProcessing.TransactionQCTPacketsUpload();
                            }
                            // The extra minute moves the clock past the current five-minute mark
                            // so the same mark is not handled twice.
                            Thread.Sleep(TimeSpan.FromMinutes(1));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the work on a five-minute mark throws, so the extra minute moves
                        // past that mark here too.
                        Logic.Common.WriteLog("(QCTDataSynchronization) = " + ex.ToString(), false, 0);
                        Thread.Sleep(TimeSpan.FromMinutes(1));
                    }
                    Thread.Sleep(1000);
                }
            }
            catch (Exception ex)
            {
                // Reached only if something escapes the inner catch. The loop then ends and this
                // job is not restarted.
                Logic.Common.WriteLog("(QCTDataSynchronization) = " + ex.ToString(), false, 0);
            }
        }



        /// <summary>
        /// Reads every setting into ConfigHelper.Config and the flags. Any missing key that is
        /// trimmed or converted throws, and the catch logs it and throws on, so that no job starts
        /// with the settings after the failing key at their defaults.
        /// </summary>
        private void SetVariableValue()
        {
            try
            {
                // This flag and Seperator below both come from the same Linux check, so they
                // always agree.
                ConfigHelper.Config.IsLinux = RuntimeInformation.IsOSPlatform(OSPlatform.Linux);

                var section = ConfigHelper.Config.Configuration.GetSection("ServerDb");
                // A missing Type converts to 0 before the cast, which gives the enum's zero value.
                ConfigHelper.Config.ServerDbType = (ConfigHelper.DbConnectionType)Convert.ToInt32(section.GetSection("Type").Value);
                ConfigHelper.Config.ServerConString = section.GetSection("Connection").Value;

                var dirSection = ConfigHelper.Config.Configuration.GetSection("Drive");
                ConfigHelper.Config.Drive = (dirSection).Value;

                IsRecon = ConfigHelper.Config.Configuration.GetSection("ReconPacket").Value;
                IsTransaction = ConfigHelper.Config.Configuration.GetSection("TransactionPacket").Value;
                ConfigHelper.Config.TransactionUploadTime = Convert.ToInt32(ConfigHelper.Config.Configuration.GetSection("TransactionUploadTime").Value);
                ConfigHelper.Config.IsTransactionUpload = Convert.ToInt32(ConfigHelper.Config.Configuration.GetSection("IsTransactionUpload").Value);
                IsBlacklistInit = ConfigHelper.Config.Configuration.GetSection("BlacklistInit").Value;
                QCTDataSynch = ConfigHelper.Config.Configuration.GetSection("QCTDataSynch").Value; 

                ConfigHelper.Config.QctSftpPath = ConfigHelper.Config.Configuration.GetSection("QctSftpPath").Value; 

                IsBlacklist = ConfigHelper.Config.Configuration.GetSection("BlacklistPacket").Value;
                IsUploadFile = ConfigHelper.Config.Configuration.GetSection("IsUploadFile").Value;
                // Values that are trimmed here must be present, because Trim on a missing key
                // throws. Values that are only read can stay null.
                ConfigHelper.Config.BlacklistSize = Convert.ToInt32(ConfigHelper.Config.Configuration.GetSection("BlacklistSize").Value.Trim());
                ConfigHelper.Config.SftpRootPath = ConfigHelper.Config.Configuration.GetSection("SftpRootPath").Value.Trim();
                Logic.FastagBank.BlacklistDownloadCommand = ConfigHelper.Config.Configuration.GetSection("BlacklistDownloadCommand").Value;
                Logic.FastagBank.ReconDownloadCommand = ConfigHelper.Config.Configuration.GetSection("ReconDownloadCommand").Value;


                ConfigHelper.Config.GpgIntegType = Convert.ToInt32(ConfigHelper.Config.Configuration.GetSection("GpgIntegType").Value);
                ConfigHelper.Config.Seperator = (RuntimeInformation.IsOSPlatform(OSPlatform.Linux) == true) ? "/" : "\\";
                // The stored connection string is used as a format pattern whose {0} and {1}
                // receive the user and password values. A pattern without placeholders comes back
                // unchanged, while stray braces throw a FormatException.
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
                ConfigHelper.Config.InitProcessDays = Convert.ToInt32(ConfigHelper.Config.Configuration.GetSection("InitProcessDays").Value.Trim());
                
                // The ShortDesc values of MTTTID 1 and 2 give the two image folder names, and
                // other IDs are ignored. If an ID appears more than once, the last row wins. With
                // no rows, both names keep their earlier values and only a log line records it.
                DataTable dataTable = MySqlHelperDAL.GetDataTableByQuery("select MTTTID,ShortDesc from mtollxperttabletype where TypeID=39;", 0);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    foreach (DataRow dr in dataTable.Rows)
                    {
                        switch (Convert.ToInt32(dr["MTTTID"]))
                        {
                            case 1:
                                ConfigHelper.Config.LPICImage = Convert.ToString(dr["ShortDesc"]);
                                break;
                            case 2:
                                ConfigHelper.Config.ICSImage = Convert.ToString(dr["ShortDesc"]);
                                break;
                            default:
                                break;
                        }
                    }
                }
                else
                {
                    Logic.Common.WriteLog("(SetVariableValue) = Image folder name not found in mtollxperttabletype", false, 0);
                }
                // Lane configuration is loaded last, after every setting above has been set.
                ConfigHelper.Config.GetLaneConfiguration();
            }
            catch (Exception ex)
            {
                Logic.Common.WriteLog("(SetVariableValue) = " + ex.ToString(), false, 0);
                // Rethrowing hands the failure to ExecuteAsync, which then starts no jobs.
                throw;
            }
        }
    }
}
