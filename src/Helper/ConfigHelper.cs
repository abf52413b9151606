/*
 * Holds process-wide service settings as static members of the nested Config class, so any code
 * can read them without an instance. It also loads the toll lanes of the needed types from the
 * database into a shared table. Members with initializers keep those defaults until other code
 * assigns them, and the rest start null or zero.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Data;
using TollXpertICD2._4Service.Logic;
namespace TollXpertICD2._4Service.Helper
{
    public class ConfigHelper
    {

        public class Config
        {
            /// <summary>
            /// Stays null until GetLaneConfiguration succeeds, and each successful call replaces
            /// the whole table with one TollLaneID column.
            /// </summary>
            public static DataTable dtLanes;
            public static IConfiguration Configuration { get; set; }
            public static string LocalConString { get; set; }
            public static string ServerConString { get; set; }
            public static DbConnectionType ServerDbType { get; set; }
            /// <summary>
            /// Some on/off style settings are strings that default to "0" while others are ints
            /// that default to 0, so match the declared type when assigning or comparing.
            /// </summary>
            public static string IsCloseToll = "0";
            public static   int TransactionUploadTime = 0;          
            public static   int IsTransactionUpload = 0;
            public static string Seperator { get; set; }
            public static string Drive { get; set; }
            public static string SftpFileAckPath = "0";
            public static string SftpImageAckPath = "0";
            public static string IsNH2 = "0";
            public static int BlacklistSize { get; set; }
            public static string SftpRootPath { get; set; }
            public static string LPICImage = "LPICImage";
            public static string ICSImage = "ICSImage";
            public static string QctSftpPath { get; set; }
            public static int GpgIntegType { get; set; }
            public static int UniqueTagInit = 0;
            public static int IsSftpDiscFocefully = 0;
            public static bool IsLinux { get; set; }
            public static int InitProcessDays = 0;
            public static int IsSftpMonitor = 0; 
            public static int ReconTime = 6;
            public static string SftpTransactionsPath { get; set; }
            public static string SftpImagesPath { get; set; }
            public static string SftpReconciliationPath { get; set; }
            public static string SftpBlacklistPath { get; set; }
            public static string SftpDiscountPath { get; set; }
            public static string TransactionImagePath { get; set; }
            public static string ProfilerImagePath { get; set; }
            public static int ExportLaneWise { get; set; }

            /// <summary>
            /// Keeps only lanes whose LaneTypeID is 1 or 3. On a query error only the message is
            /// logged, and dtLanes keeps its previous value, which is null if no load has
            /// succeeded.
            /// </summary>
            public static void GetLaneConfiguration()
            {
                try
                {
                    dtLanes = MySqlHelperDAL.GetDataTableByQuery("select TollLaneID from mlaneconfiguration where LaneTypeID in (1,3);", 0);

                }
                catch (Exception e)
                {
                    Common.WriteLog("GetLaneConfiguration()" + e.Message, false, 0);
                }
            }
        }

        /// <summary>
        /// None is the first member, so an unassigned ServerDbType reads as None.
        /// </summary>
        public enum DbConnectionType
        {
            None,
            SqlServer,
            MySql,
            Oracle,
            Postgres,
            Other
        }

        /// <summary>
        /// The class has no instance state because every setting is static.
        /// </summary>
        public ConfigHelper()
        { }

    }
}
