using Microsoft.Extensions.Configuration;
using System;
using System.Data;
using TollXpertICD2._4Service.Logic;

namespace TollXpertICD2._4Service.Helper
{
    public class ConfigHelper
    {
        /// <summary>
        /// Class defines various required config variables for TollXpert
        /// </summary>
        public class Config
        {
            /// <summary>
            /// Gets or sets the configuration settings of TollXpert
            /// </summary>
            /// <value>
            /// The configuration.
            /// </value>
            public static IConfiguration Configuration { get; set; }

            /// <summary>
            /// Gets or sets the local connection string for TollXpert database
            /// </summary>
            /// <value>
            /// The local con string.
            /// </value>
            public static string LocalConString { get; set; }

            /// <summary>
            /// Gets or sets the server connection string for TollXpert database
            /// </summary>
            /// <value>
            /// The server con string.
            /// </value>
            public static string ServerConString { get; set; }

            /// <summary>
            /// Gets or sets the server type of the database used for TollXpert database
            /// </summary>
            /// <value>
            /// The type of the server database.
            /// </value>
            public static DbConnectionType ServerDbType { get; set; }

            public static int TransactionUploadTime = 0;

            public static int IsTransactionUpload = 0;

            /// <summary>
            /// These flags are held as strings, with "0" as the default.
            /// </summary>
            public static string IsCloseToll = "0";

            public static string SftpFileAckPath = "0";

            public static string SftpImageAckPath = "0";

            public static string IsNH2 = "0";

            public static string LPICImage = "LPICImage";

            public static string ICSImage = "ICSImage";


            public static string Seperator { get; set; }

            public static string Drive { get; set; }

            public static int BlacklistSize { get; set; }

            public static string SftpRootPath { get; set; }

            public static string QctSftpPath { get; set; }

            public static int GpgIntegType { get; set; }

            public static int UniqueTagInit = 0;

            public static int IsSftpDiscFocefully = 0;

            public static bool IsLinux { get; set; }

            public static int InitProcessDays = 0;

            public static string SftpTransactionsPath { get; set; }

            public static string SftpImagesPath { get; set; }

            public static string SftpReconciliationPath { get; set; }

            public static string SftpBlacklistPath { get; set; }

            public static string TransactionImagePath { get; set; }

            public static string ProfilerImagePath { get; set; }

            public static int ExportLaneWise { get; set; }

            public static DataTable dtLanes;

            /// <summary>
            /// Loads the lane IDs that ExportToXml writes per-lane XML files for. Only lanes with
            /// LaneTypeID 1 are selected.
            /// </summary>
            public static void GetLaneConfiguration()
            {
                try
                {
                    // GetDataTableByQuery returns an empty table on error, so a failed query
                    // leaves dtLanes empty. ExportToXml then retries this load on its next call.
                    dtLanes = MySqlHelperDAL.GetDataTableByQuery("select TollLaneID from mlaneconfiguration where LaneTypeID=1;");
                }
                catch (Exception e)
                {
                    Common.WriteLog("GetLaneConfiguration()" + e.Message);
                }
            }
        }

        /// <summary>
        /// Numeric values are explicit, so a setting stored as a number maps to the same member
        /// even if members are reordered.
        /// </summary>
        public enum DbConnectionType
        {
            None = 0,
            SqlServer = 1,
            MySql = 2,
            Oracle = 3,
            Postgres = 4,
            Other = 5
        }
    }
}
