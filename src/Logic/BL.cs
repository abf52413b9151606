/*
 * Routes the service's database calls to a helper chosen by the configured server database type,
 * and loads one bank configuration row into static settings. Each wrapper switches on
 * ConfigHelper.Config.ServerDbType and passes its arguments unchanged to the matching
 * MySqlHelperDAL method. The SqlServer and default branches call nothing, so the caller gets the
 * fresh empty table or set, 0, or false. GetConfiguration builds on GetDataTableByQuery: it copies
 * the first joined row into FastagBank and puts the configured drive in front of each path column.
 */
using System.Data;
using System.Collections.Generic;
using TollXpertICD2._4Service.Helper;
using System;

namespace TollXpertICD2._4Service.Logic
{
    /// <summary>
    /// Holds no fields of its own. The only state it touches is the ConfigHelper configuration it
    /// reads and the FastagBank values that GetConfiguration writes.
    /// </summary>
    public class BL
    {
        /// <summary>
        /// For MySql this returns the helper's table. For any other db type it returns an empty
        /// DataTable with no columns. This is the only wrapper without a try/catch, so a helper
        /// exception reaches the caller.
        /// </summary>
        public static DataTable GetDataTableByQuery(string query, int type = 0)
        {
            DataTable dt = new DataTable();

            switch (ConfigHelper.Config.ServerDbType)
            {
                case ConfigHelper.DbConnectionType.SqlServer:
                    break;
                case ConfigHelper.DbConnectionType.MySql:
                    dt = MySqlHelperDAL.GetDataTableByQuery(query, type);
                    break;
                default:
                    break;
            }
            return dt;
        }

        /// <summary>
        /// Returns a DataSet, not a table. It is the helper's result for MySql, and otherwise the
        /// empty set created below.
        /// </summary>
        public static DataSet GetDataTableByProcedure(Dictionary<string, string> prams, string ProcedureName, int type = 0)
        {
            DataSet ds = new DataSet();


            // The catch discards the exception without logging it. A failing procedure call
            // therefore looks the same to the caller as a non-MySql setting: both return an empty
            // DataSet.
            try
            {
                switch (ConfigHelper.Config.ServerDbType)
                {
                    case ConfigHelper.DbConnectionType.SqlServer:
                        break;
                    case ConfigHelper.DbConnectionType.MySql:
                        ds = MySqlHelperDAL.GetDataTableByProcedure(prams, ProcedureName, type);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {

            }
            return ds;
        }

        /// <summary>
        /// Returns the helper's integer for MySql and 0 otherwise. A helper exception also yields
        /// 0, so a returned 0 does not tell failure apart from a helper result of 0.
        /// </summary>
        public static int ExecuteProcedure(Dictionary<string, string> prams, string ProcedureName, int type = 0)
        {
            int result = 0;


            try
            {
                switch (ConfigHelper.Config.ServerDbType)
                {
                    case ConfigHelper.DbConnectionType.SqlServer:
                        break;
                    case ConfigHelper.DbConnectionType.MySql:
                        result = MySqlHelperDAL.ExecuteProcedure(prams, ProcedureName, type);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {

            }
            return result;
        }

        /// <summary>
        /// Forwards the statement text and type to the helper and returns its integer. It returns 0
        /// for non-MySql settings or when the helper throws, and that exception is dropped.
        /// </summary>
        public static int ExecuteIUQuery(string Query, int type = 0)
        {
            int i = 0;

            try
            {
                switch (ConfigHelper.Config.ServerDbType)
                {
                    case ConfigHelper.DbConnectionType.SqlServer:
                        break;
                    case ConfigHelper.DbConnectionType.MySql:
                        i = MySqlHelperDAL.ExecuteIUQuery(Query, type);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {

            }
            return i;
        }


        /// <summary>
        /// Returns true only when the query yields at least one row and every column below is read
        /// and converted without throwing. Any exception, including one from the query itself, is
        /// logged and the method returns false.
        /// </summary>
        public static bool GetConfiguration()
        {
            bool blnReturn = false;
            try
            {
                // The inner joins keep only plazas with IsSource=1 that also have an mfastagbank
                // row. mf.* supplies the bank columns read below, and the two aliases supply
                // ProjectName and PlazaName.
                DataTable dt = GetDataTableByQuery(@"select mf.*, m.ShortDescription as ProjectName, p.ShortDescription as PlazaName from mprojects m
inner join mplazas p on m.ProjectID=p.ProjectID and p.IsSource=1
inner join mfastagbank mf on p.PlazaID=mf.PlazaID;");

                // Only row 0 is used, and any further rows are ignored. A null or empty result
                // leaves FastagBank untouched and returns false.
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Integer columns use Convert.ToInt32, which throws on DBNull or non-numeric
                    // text. String columns use Convert.ToString, which turns DBNull into an empty
                    // string.
                    FastagBank.ProjectID = Convert.ToInt32(dt.Rows[0]["ProjectID"]);
                    FastagBank.PlazaID = Convert.ToInt32(dt.Rows[0]["PlazaID"]);
                    FastagBank.AcqBankID = Convert.ToInt32(dt.Rows[0]["AcqBankID"]);
                    FastagBank.TollZoneID = Convert.ToString(dt.Rows[0]["TollZoneID"]);
                    FastagBank.OrgID = Convert.ToString(dt.Rows[0]["OrgID"]);
                    FastagBank.BankName = Convert.ToString(dt.Rows[0]["BankName"]);
                    FastagBank.SftpAddress = Convert.ToString(dt.Rows[0]["SftpAddress"]);
                    // A DBNull or non-numeric PortNo throws here after the fields above are
                    // already assigned. FastagBank is then left partly updated while the method
                    // returns false.
                    FastagBank.PortNo = Convert.ToInt32(dt.Rows[0]["PortNo"]);
                    FastagBank.SftpUserName = Convert.ToString(dt.Rows[0]["SftpUserName"]);
                    FastagBank.SftpPwd = Convert.ToString(dt.Rows[0]["SftpPwd"]);
                    FastagBank.SshPrivateKeyPath = Convert.ToString(dt.Rows[0]["SshPrivateKeyPath"]);
                    FastagBank.SshPrivateKeyPassphrase = Convert.ToString(dt.Rows[0]["SshPrivateKeyPassphrase"]);
                    FastagBank.FingPrintKey = Convert.ToString(dt.Rows[0]["FingPrintKey"]);
                    FastagBank.SftpFolderName = Convert.ToString(dt.Rows[0]["SftpFolderName"]);
                    FastagBank.PublicKeyPath = Convert.ToString(dt.Rows[0]["PublicKeyPath"]);
                    FastagBank.BankSFTPPublicKey = Convert.ToString(dt.Rows[0]["BankSFTPPublicKey"]);
                    // Path columns are joined to ConfigHelper.Config.Drive by plain concatenation,
                    // with no separator added. For example, drive "D:" and column "\Tran" give
                    // "D:\Tran". An empty or null column leaves just the drive.
                    FastagBank.TranFilePath = ConfigHelper.Config.Drive + Convert.ToString(dt.Rows[0]["TranFilePath"]);
                    FastagBank.TranencFilePath = ConfigHelper.Config.Drive + Convert.ToString(dt.Rows[0]["TranencFilePath"]);
                    FastagBank.TransentFilePath = ConfigHelper.Config.Drive + Convert.ToString(dt.Rows[0]["TransentFilePath"]);
                    FastagBank.ReconFilePath = ConfigHelper.Config.Drive + Convert.ToString(dt.Rows[0]["ReconFilePath"]);
                    FastagBank.DecryptTreconFilePath = ConfigHelper.Config.Drive + Convert.ToString(dt.Rows[0]["DecryptTreconFilePath"]);
                    FastagBank.DecryptFinalReconfilep = ConfigHelper.Config.Drive + Convert.ToString(dt.Rows[0]["DecryptFinalReconfilep"]);
                    FastagBank.BlacklistFilepath = ConfigHelper.Config.Drive + Convert.ToString(dt.Rows[0]["BlacklistFilepath"]);
                    FastagBank.DecryptBlacklistFilepath = ConfigHelper.Config.Drive + Convert.ToString(dt.Rows[0]["DecryptBlacklistFilepath"]);
                    FastagBank.DecryptFinalblacklistFilePath = ConfigHelper.Config.Drive + Convert.ToString(dt.Rows[0]["DecryptFinalblacklistFilePath"]);
                    FastagBank.VioreconFilepath = ConfigHelper.Config.Drive + Convert.ToString(dt.Rows[0]["VioreconFilepath"]);
                    FastagBank.DecryptvioreconFilepath = ConfigHelper.Config.Drive + Convert.ToString(dt.Rows[0]["DecryptvioreconFilepath"]);
                    FastagBank.DecryptFinalVioReconFilePath = ConfigHelper.Config.Drive + Convert.ToString(dt.Rows[0]["DecryptFinalVioReconFilePath"]);
                    FastagBank.DiscountFilePath = ConfigHelper.Config.Drive + Convert.ToString(dt.Rows[0]["DiscountFilePath"]);
                    FastagBank.DecryptDiscountFilePath = ConfigHelper.Config.Drive + Convert.ToString(dt.Rows[0]["DecryptDiscountFilePath"]);
                    FastagBank.DecryptFinalDiscountFilePath = ConfigHelper.Config.Drive + Convert.ToString(dt.Rows[0]["DecryptFinalDiscountFilePath"]);
                    // This is the only path with a suffix: drive + column + Seperator + "Images".
                    // With drive "D:" and column "\Lane", the result is "D:\Lane" followed by the
                    // separator and "Images".
                    FastagBank.LaneImageUnprocessFilepath = ConfigHelper.Config.Drive + Convert.ToString(dt.Rows[0]["LaneImageUnprocessFilepath"]) + ConfigHelper.Config.Seperator + "Images";
                    FastagBank.LaneImageProcessFilePath = ConfigHelper.Config.Drive + Convert.ToString(dt.Rows[0]["LaneImageProcessFilePath"]);
                    FastagBank.PrivateKeypath = ConfigHelper.Config.Drive + Convert.ToString(dt.Rows[0]["PrivateKeypath"]);
                    // Stored as read, without the drive prefix that PrivateKeypath above receives.
                    FastagBank.PrivateKeypwd = Convert.ToString(dt.Rows[0]["PrivateKeypwd"]);

                    // These three are plain string values, not paths, so they get no drive prefix.
                    FastagBank.HeaderFileElement = Convert.ToString(dt.Rows[0]["HeaderFileElement"]);
                    FastagBank.AgencyCode = Convert.ToString(dt.Rows[0]["AgencyCode"]);
                    FastagBank.AcquirerID = Convert.ToString(dt.Rows[0]["AcquirerID"]);

                    // Key, certificate and violation paths get the same drive prefix as the file
                    // paths above.
                    FastagBank.BankAPIPublicKeyPath = ConfigHelper.Config.Drive + Convert.ToString(dt.Rows[0]["BankAPIPublicKeyPath"]);
                    FastagBank.RallelorAPIPublicKeyPath = ConfigHelper.Config.Drive + Convert.ToString(dt.Rows[0]["RallelorAPIPublicKeyPath"]);
                    FastagBank.RallelorAPIPrivateKeyPath = ConfigHelper.Config.Drive + Convert.ToString(dt.Rows[0]["RallelorAPIPrivateKeyPath"]);
                    FastagBank.SSLCertificatePath = ConfigHelper.Config.Drive + Convert.ToString(dt.Rows[0]["SSLCertificatePath"]);
                    FastagBank.SFTPViolationPath = ConfigHelper.Config.Drive + Convert.ToString(dt.Rows[0]["SFTPViolationPath"]);

                    // These come from the aliased ShortDescription columns of mprojects and
                    // mplazas, not from mf.*.
                    FastagBank.ProjectName = Convert.ToString(dt.Rows[0]["ProjectName"]);
                    FastagBank.PlazaName = Convert.ToString(dt.Rows[0]["PlazaName"]);

                    // Reached only after every assignment above has completed without throwing.
                    blnReturn = true;
                }
                GetDataTableByQuery(";");
            }
            catch (Exception ex)
            {
                // ex.ToString() records the exception type, message and stack trace after the
                // method name.
                Common.WriteLog("GetConfiguration() = " + ex.ToString(), false);
            }
            return blnReturn;
        }

        /// <summary>
        /// For MySql, forwards the file name and BLHID to the helper and returns its flag. It
        /// returns false for other db types, and also when the helper throws, in which case the
        /// exception is dropped.
        /// </summary>
        public static bool SaveInitFile(string Fname, Int64 BLHID)
        {
            bool blnRet = false;
            try
            {
                switch (ConfigHelper.Config.ServerDbType)
                {
                    case ConfigHelper.DbConnectionType.SqlServer:
                        break;
                    case ConfigHelper.DbConnectionType.MySql:
                        blnRet = MySqlHelperDAL.SaveInitFile(Fname, BLHID);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {
            }
            return blnRet;
        }

        /// <summary>
        /// Passes the whole DataTable to the helper unchanged. Like SaveInitFile, it returns false
        /// for non-MySql settings or a thrown exception.
        /// </summary>
        public static bool SaveOSIData(DataTable dt)
        {
            bool blnRet = false;
            try
            {
                switch (ConfigHelper.Config.ServerDbType)
                {
                    case ConfigHelper.DbConnectionType.SqlServer:
                        break;
                    case ConfigHelper.DbConnectionType.MySql:
                        blnRet = MySqlHelperDAL.SaveOSIData(dt);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {
            }
            return blnRet;
        }


        /// <summary>
        /// Hands the table to the helper's TollReconDiffFile. It returns false unless the MySql
        /// branch runs and the helper returns true.
        /// </summary>
        public static bool TollReconDiffFile(DataTable dt)
        {
            bool blnRet = false;
            try
            {
                switch (ConfigHelper.Config.ServerDbType)
                {
                    case ConfigHelper.DbConnectionType.SqlServer:
                        break;
                    case ConfigHelper.DbConnectionType.MySql:
                        blnRet = MySqlHelperDAL.TollReconDiffFile(dt);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {
            }
            return blnRet;
        }

        /// <summary>
        /// Same forwarding as SaveInitFile but to the helper's SaveDiffFile. A false result can
        /// mean the helper returned false, a non-MySql setting, or a caught exception.
        /// </summary>
        public static bool SaveDiffFile(string Fname, Int64 BLHID)
        {
            bool blnRet = false;
            try
            {
                switch (ConfigHelper.Config.ServerDbType)
                {
                    case ConfigHelper.DbConnectionType.SqlServer:
                        break;
                    case ConfigHelper.DbConnectionType.MySql:
                        blnRet = MySqlHelperDAL.SaveDiffFile(Fname, BLHID);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {
            }
            return blnRet;
        }
    }
}
