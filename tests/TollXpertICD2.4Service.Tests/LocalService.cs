/*
 * Test helpers: starts the program as a user would (Program.CreateHostBuilder with command-line
 * settings over appsettings.json) on a fresh Drive against the local MariaDB and SFTP server that
 * scripts/services.sh starts, and reads back what the jobs leave. The classes share static state
 * (ConfigHelper.Config, FastagBank), so the tests run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using TollXpertICD2._4Service;
using TollXpertICD2._4Service.Helper;
using TollXpertICD2._4Service.Logic;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TollXpertICD2._4Service.Tests
{
    public static class LocalService
    {
        public const string BankKey = "bank@tollxpert.local";
        private const string SampleDrive = "/srv/tollxpert/";

        private static readonly string[] JobsOff =
        {
            "--TransactionPacket=0", "--BlacklistPacket=0", "--BlacklistInit=0", "--ReconPacket=0", "--IsDiscount=0", "--QCTDataSynch=0"
        };

        private static readonly string[] DataTables =
        {
            "ihmclblacklisttagd", "ihmclblacklistfinaltagdetailsinit", "fastagdiscountfinaltagdetailsinit", "ihmcltollreconciliationd",
            "tlanetransaction", "fasttagtransactionupload", "fasttagtransactionbatch", "qcttransaction"
        };

        /// <summary>
        /// Runs the service's start with every job off on a new Drive and returns the Drive. The
        /// settings given come after the defaults, so they win.
        /// </summary>
        public static string Start(params string[] settings)
        {
            return StartWorker(AppContext.BaseDirectory, JobsOff, settings).Drive;
        }

        /// <summary>
        /// Start with the key left out of appsettings.json and of the jobs switched off; returns
        /// the Drive and the started Worker.
        /// </summary>
        public static (string Drive, Worker Worker) StartWithout(string key, params string[] settings)
        {
            string contentRoot = Directory.CreateTempSubdirectory("tollxpert-settings").FullName;
            var json = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))).AsObject();
            json.Remove(key);
            File.WriteAllText(Path.Combine(contentRoot, "appsettings.json"), json.ToJsonString());
            return StartWorker(contentRoot, JobsOff.Where(job => !job.StartsWith("--" + key + "=")), settings);
        }

        private static (string Drive, Worker Worker) StartWorker(string contentRoot, IEnumerable<string> jobsOff, string[] settings)
        {
            string drive = Path.Combine(Path.GetTempPath(), "tollxpert-tests", Guid.NewGuid().ToString("N")) + "/";
            var args = new List<string> { "--contentRoot=" + contentRoot, "--Drive=" + drive, "--TransactionImagePath=" + drive + "LaneImages/" };
            args.AddRange(jobsOff);
            args.AddRange(settings);
            using (IHost host = Program.CreateHostBuilder(args.ToArray()).Build())
            {
                host.Start();
                Worker worker = host.Services.GetServices<IHostedService>().OfType<Worker>().Single();
                Assert.True(worker.ExecuteTask.Wait(TimeSpan.FromSeconds(60)), "the start did not finish");
                host.StopAsync().Wait();
                return (drive, worker);
            }
        }

        /// <summary>
        /// Start plus what scripts/services.sh makes for the sample Drive: the bank row's local
        /// folders and the private key; the data tables and remote folders are emptied.
        /// </summary>
        public static string StartClean(params string[] settings)
        {
            string drive = Start(settings);
            foreach (string folder in new[] { FastagBank.TranFilePath, FastagBank.TranencFilePath, FastagBank.TransentFilePath, FastagBank.ReconFilePath,
                FastagBank.DecryptTreconFilePath, FastagBank.DecryptFinalReconfilep, FastagBank.BlacklistFilepath, FastagBank.DecryptBlacklistFilepath,
                FastagBank.DecryptFinalblacklistFilePath, FastagBank.DiscountFilePath, FastagBank.DecryptDiscountFilePath,
                FastagBank.DecryptFinalDiscountFilePath, FastagBank.LaneImageUnprocessFilepath, FastagBank.LaneImageProcessFilePath })
            {
                Directory.CreateDirectory(folder);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(FastagBank.PrivateKeypath));
            File.Copy(FastagBank.PrivateKeypath.Replace(drive, SampleDrive), FastagBank.PrivateKeypath, true);
            foreach (string table in DataTables)
            {
                Execute("delete from " + table + ";");
            }
            foreach (string remote in new[] { ConfigHelper.Config.SftpBlacklistPath, ConfigHelper.Config.SftpDiscountPath, ConfigHelper.Config.SftpReconciliationPath,
                ConfigHelper.Config.SftpTransactionsPath, ConfigHelper.Config.SftpImagesPath, ConfigHelper.Config.SftpFileAckPath, ConfigHelper.Config.SftpImageAckPath })
            {
                foreach (string file in Directory.GetFiles(remote))
                {
                    File.Delete(file);
                }
            }
            return drive;
        }

        public static string Logs(string drive)
        {
            string folder = drive + "TollXpert/Log";
            return Directory.Exists(folder)
                ? string.Join("\n", Directory.GetFiles(folder, "*.txt", SearchOption.AllDirectories).Select(File.ReadAllText))
                : "";
        }

        public static DataTable Query(string sql)
        {
            return MySqlHelperDAL.GetDataTableByQuery(sql);
        }

        public static void Execute(string sql)
        {
            Assert.True(MySqlHelperDAL.ExecuteIUQuery(sql) >= 0, sql);
        }

        /// <summary>
        /// Writes lines to a file in folder and, when encrypt is set, encrypts it with gpg for the
        /// bank key into name + ".gpg" instead.
        /// </summary>
        public static string PutFile(string folder, string name, bool encrypt, params string[] lines)
        {
            string plain = Path.Combine(Path.GetTempPath(), name);
            File.WriteAllLines(plain, lines);
            string target = Path.Combine(folder, name + (encrypt ? ".gpg" : ""));
            if (encrypt)
            {
                Gpg("--batch", "--yes", "-e", "-r", BankKey, "-o", target, plain);
                File.Delete(plain);
            }
            else
            {
                File.Move(plain, target, true);
            }
            return target;
        }

        public static string Gpg(params string[] args)
        {
            var start = new ProcessStartInfo("gpg") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            using (Process gpg = Process.Start(start))
            {
                string output = gpg.StandardOutput.ReadToEnd();
                gpg.StandardError.ReadToEnd();
                gpg.WaitForExit();
                Assert.Equal(0, gpg.ExitCode);
                return output;
            }
        }

        public static string[] Names(string folder)
        {
            return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n).ToArray() : new string[0];
        }
    }
}
