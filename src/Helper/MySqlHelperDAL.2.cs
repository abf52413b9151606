/*
 * Loads blacklist files (initial and differential), reconciliation rows and OSI rows into MySQL,
 * and offers generic query and stored-procedure helpers, all built on the connection string in
 * ConfigHelper.Config.ServerConString. The file savers read a file line by line, skip its first
 * and last lines, and split each remaining line on commas. They gather the rows into a DataTable
 * or a list of SQL value groups, which go to the database through MySqlBulkCopy wrappers or one
 * multi-row INSERT IGNORE. Each synchronous wrapper blocks on its async copy task with Wait and
 * returns that task's bool. Errors are caught and written through Common.WriteLog with a numeric
 * type, so callers get false, 0 or an empty table rather than an exception. SaveDiffFile can also
 * export the parsed rows as XML into one folder per lane listed in ConfigHelper.Config.dtLanes.
 */
using Microsoft.Extensions.Configuration;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using TollXpertICD2._4Service.Logic;

namespace TollXpertICD2._4Service.Helper
{
    /// <summary>
    /// Static helpers with no shared connection: each call opens and disposes its own
    /// MySqlConnection, so calls do not depend on each other's connection state.
    /// </summary>
    public class MySqlHelperDAL
    {
        #region Init And Diff File

        /// <summary>
        /// Loads an initial blacklist file into ihmclblacklistfinaltagdetailsinit by bulk copy, in
        /// batches of ConfigHelper.Config.BlacklistSize rows. Returns false when the file does not
        /// exist, holds no data lines, or any batch copy fails. Rows from batches copied before a
        /// failure stay in the table.
        /// </summary>
        public static bool SaveInitFile(string Fname, long BLHID)
        {
            bool issuccess = false;
            try
            {
                if (new FileInfo(Fname).Exists)
                {
                    // The whole file is read once here just to count lines, so the loop below can
                    // recognise the last line.
                    int count = File.ReadLines(Fname).Count();
                    int icount = 0;
                    int inserted = 0;
                    string line = "";
                    // Columns are added in the same order as the index assignments below: TagID,
                    // Status, EffectiveDate, ReasonCode, BLHID, SynchTime.
                    DataTable dataTable = new DataTable();
                    dataTable.Columns.Add("TagID", typeof(string));
                    dataTable.Columns.Add("Status", typeof(string));
                    dataTable.Columns.Add("EffectiveDate", typeof(string));
                    dataTable.Columns.Add("ReasonCode", typeof(string));
                    dataTable.Columns.Add("BLHID", typeof(long));
                    dataTable.Columns.Add("SynchTime", typeof(string));

                    DataRow dataRow;
                    // One timestamp, taken before reading starts, is stamped on every row of this
                    // file, so all batches share the same SynchTime.
                    DateTime synchTime = DateTime.Now;
                    bool first = false;
                    int loop = count;
                    using (StreamReader file = new StreamReader(Fname))
                    {
                        Common.WriteLog("Start TagID inserting.. " + Fname, true, 8);
                        while ((line = file.ReadLine()) != null)
                        {
                            loop--;
                            if (first && loop > 0)
                            {
                                dataRow = dataTable.NewRow();
                                // Each kept line needs at least four comma-separated fields, and
                                // field 3 must parse as a date; otherwise the exception ends the
                                // whole load in the catch below.
                                string[] valueVarr = line.Split(',');
                                dataRow[0] = valueVarr[0];
                                dataRow[1] = valueVarr[1];
                                // The date is parsed with the current culture and stored as text
                                // in the 'yyyy-MM-dd HH:mm:ss' form MySQL accepts for datetime
                                // values.
                                dataRow[2] = Convert.ToDateTime(valueVarr[2]).ToString("yyyy-MM-dd HH:mm:ss");
                                dataRow[3] = valueVarr[3];
                                dataRow[4] = BLHID;
                                dataRow[5] = synchTime.ToString("yyyy-MM-dd HH:mm:ss");
                                dataTable.Rows.Add(dataRow);
                                icount++;
                                inserted++;
                            }
                            first = true;
                            // The batch is flushed once it reaches BlacklistSize rows. For
                            // example, with a size of 1000 and 2500 data lines, two batches of
                            // 1000 are copied here and the last 500 after the loop.
                            if (icount.Equals(ConfigHelper.Config.BlacklistSize))
                            {
                                var inert = InitBulkInert(dataTable);
                                // Wait blocks this thread until the async bulk copy finishes, so
                                // reading Result afterwards does not block again.
                                inert.Wait();
                                issuccess = inert.Result;
                                // Clearing the table and resetting icount start the next batch
                                // from zero. InitBulkInert clears the table itself only on
                                // success.
                                dataTable.Clear();
                                icount = 0;
                                if (issuccess.Equals(false))
                                {
                                    return false;
                                }
                                Common.WriteLog("Total Inserted count = " + inserted.ToString(), true, 8);
                            }
                        }
                    }
                    // Flushes the remainder that is smaller than BlacklistSize. If the data lines
                    // were an exact multiple of the size, nothing is left and issuccess keeps the
                    // last batch's result.
                    if (dataTable.Rows.Count > 0)
                    {
                        var inert = InitBulkInert(dataTable);
                        inert.Wait();
                        issuccess = inert.Result;
                        dataTable.Clear();
                        if (issuccess.Equals(false))
                        {
                            return false;
                        }
                        Common.WriteLog("Final Total Inserted count = " + inserted.ToString(), true, 8);
                    }
                }
            }
            catch (Exception ex)
            {
                // Parse, file and copy exceptions all land here and are logged under type 8; the
                // method then returns whatever issuccess held.
                Common.WriteLog("SaveInitFile(). Error=" + ex.ToString(), false, 8);
            }
            return issuccess;
        }

        /// <summary>
        /// Same file parsing and batching as SaveInitFile, but each row becomes an escaped, quoted
        /// SQL value group, and each batch is sent by BulkToMySQL as one INSERT IGNORE statement.
        /// Logs under type 2.
        /// </summary>
        public static bool SaveInitFileQuery(string Fname, long BLHID)
        {
            bool issuccess = false;
            try
            {
                if (new FileInfo(Fname).Exists)
                {
                    int count = File.ReadLines(Fname).Count();
                    int icount = 0;
                    int inserted = 0;
                    string line = "";
                    List<string> datainsert = new List<string>();

                    DateTime synchTime = DateTime.Now;
                    bool first = false;
                    int loop = count;

                    using (StreamReader file = new StreamReader(Fname))
                    {
                        Common.WriteLog("Start TagID inserting.. " + Fname, true, 2);
                        while ((line = file.ReadLine()) != null)
                        {
                            loop--;
                            if (first && loop > 0)
                            {
                                string[] valueVarr = line.Split(',');
                                // Every field, including BLHID and the timestamps, is passed
                                // through MySqlHelper.EscapeString and wrapped in quotes. This
                                // produces groups shaped like
                                // ('tag','status','date','reason','blhid','synch') in the column
                                // order BulkToMySQL lists.
                                datainsert.Add(string.Format("('{0}','{1}','{2}','{3}','{4}','{5}')",
                                    MySqlHelper.EscapeString(valueVarr[0]), MySqlHelper.EscapeString(valueVarr[1]),
                                    MySqlHelper.EscapeString(Convert.ToDateTime(valueVarr[2]).ToString("yyyy-MM-dd HH:mm:ss")), MySqlHelper.EscapeString(valueVarr[3]),
                                    MySqlHelper.EscapeString(BLHID.ToString()), MySqlHelper.EscapeString(synchTime.ToString("yyyy-MM-dd HH:mm:ss"))));
                                icount++;
                                inserted++;
                            }
                            first = true;
                            if (icount.Equals(ConfigHelper.Config.BlacklistSize))
                            {
                                // A false result stops reading and returns false. Rows from
                                // earlier batches remain inserted.
                                issuccess = BulkToMySQL(datainsert);
                                icount = 0;
                                datainsert.Clear();
                                if (issuccess.Equals(false))
                                {
                                    return false;
                                }
                                Common.WriteLog("Total Inserted count = " + inserted.ToString(), true, 2);
                            }
                        }
                    }
                    if (datainsert.Count > 0)
                    {
                        issuccess = BulkToMySQL(datainsert);
                        datainsert.Clear();
                        if (issuccess.Equals(false))
                        {
                            return false;
                        }
                        Common.WriteLog("Final Total Inserted count = " + inserted.ToString(), true, 2);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("SaveInitFile(). Error=" + ex.ToString(), false, 2);
            }
            return issuccess;
        }

        /// <summary>
        /// Joins the given value groups into a single INSERT IGNORE into
        /// ihmclblacklistfinaltagdetailsinit, so MySQL skips rows that collide with a unique key
        /// instead of failing the statement. Each entry must already be a complete '(...)' group in
        /// column order. Returns true only if ExecuteNonQuery completes.
        /// </summary>
        public static bool BulkToMySQL(List<string> Rows)
        {
            bool issuccess = false;
            try
            {
                StringBuilder sCommand = new StringBuilder("INSERT ignore INTO ihmclblacklistfinaltagdetailsinit (TagID, Status,EffectiveDate,ReasonCode,BLHID,SynchTime) VALUES ");

                using (MySqlConnection Conn = new MySqlConnection(ConfigHelper.Config.ServerConString))
                {
                    // The whole batch becomes one statement, so its size grows with BlacklistSize
                    // and must fit within the server's max_allowed_packet.
                    sCommand.Append(string.Join(",", Rows));
                    sCommand.Append(";");
                    try
                    {
                        Conn.Open();
                        using (MySqlCommand myCmd = new MySqlCommand(sCommand.ToString(), Conn))
                        {
                            myCmd.CommandType = CommandType.Text;
                            myCmd.ExecuteNonQuery();
                            issuccess = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Open and execute failures are logged with the (1) tag and leave
                        // issuccess false. The outer catch covers failures in building the
                        // connection.
                        Common.WriteLog("BulkToMySQL(1). Error=" + ex.ToString(), false, 2);
                    }
                    finally
                    {
                        Conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("BulkToMySQL(). Error=" + ex.ToString(), false, 2);
            }
            finally
            {
                // Runs after every call, whether the insert succeeded or failed, and sets the
                // shared FastagBank.InitInsertionType flag to 1.
                FastagBank.InitInsertionType = 1;
            }
            return issuccess;
        }

        /// <summary>
        /// Loads a differential blacklist file into ihmclblacklisttagd with one bulk copy of all
        /// its data lines; no BlacklistSize batching is applied. Unlike SaveInitFile, a file with
        /// no data lines returns true.
        /// </summary>
        public static bool SaveDiffFile(string Fname, long BLHID)
        {
            bool issuccess = false;
            try
            {
                if (new FileInfo(Fname).Exists)
                {
                    int count = File.ReadLines(Fname).Count();
                    int icount = 0;
                    int inserted = 0;
                    string line = "";
                    // Column order for this bulk copy is TagID, BLHID, Status, EffectiveDate,
                    // ReasonCode, which differs from the init table.
                    DataTable dataTable = new DataTable();
                    dataTable.Columns.Add("TagID", typeof(string));
                    dataTable.Columns.Add("BLHID", typeof(long));
                    dataTable.Columns.Add("Status", typeof(string));
                    dataTable.Columns.Add("EffectiveDate", typeof(string));
                    dataTable.Columns.Add("ReasonCode", typeof(string));

                    // A second table holds the same rows reshaped for the lane XML export; it is
                    // not written to the database.
                    DataTable dataTable2 = new DataTable();
                    dataTable2.Columns.Add("FasTagRHID", typeof(long));
                    dataTable2.Columns.Add("TagID", typeof(string));
                    dataTable2.Columns.Add("Status", typeof(string));
                    dataTable2.Columns.Add("ReasonCode", typeof(string));
                    dataTable2.Columns.Add("UpdatedTime", typeof(string));

                    DataRow dataRow, dataRow2;
                    bool first = false;
                    int loop = count;

                    using (StreamReader file = new StreamReader(Fname))
                    {
                        Common.WriteLog("Start TagID inserting.. " + Fname, true, 2);
                        while ((line = file.ReadLine()) != null)
                        {
                            loop--;
                            if (first && loop > 0)
                            {
                                dataRow = dataTable.NewRow();
                                string[] valueVarr = line.Split(',');
                                dataRow[0] = valueVarr[0];
                                dataRow[1] = BLHID;
                                dataRow[2] = valueVarr[1];
                                dataRow[3] = Convert.ToDateTime(valueVarr[2]).ToString("yyyy-MM-dd HH:mm:ss");
                                dataRow[4] = valueVarr[3];
                                dataTable.Rows.Add(dataRow);


                                dataRow2 = dataTable2.NewRow();
                                dataRow2[0] = Convert.ToInt64(BLHID);
                                dataRow2[1] = valueVarr[0];
                                // A Status of 'A', in any letter case, becomes '1'; every other
                                // value becomes '0'.
                                dataRow2[2] = (valueVarr[1].ToUpper().Equals("A") ? "1" : "0");
                                dataRow2[3] = valueVarr[3];
                                dataRow2[4] = Convert.ToDateTime(valueVarr[2]).ToString("yyyy-MM-dd HH:mm:ss");
                                dataTable2.Rows.Add(dataRow2);

                                icount++;
                                inserted++;
                            }
                            first = true;                          
                        }
                    }
                    if (dataTable.Rows.Count > 0)
                    {
                        if (dataTable2.Rows.Count > 0)
                        {
                            // The XML export runs before the database copy, so it happens
                            // regardless of the copy's outcome, and only when ExportLaneWise is 1.
                            // The XML is named after the source file.
                            if (ConfigHelper.Config.ExportLaneWise.Equals(1))
                            {
                                ExportToXml(dataTable2, new FileInfo(Fname).Name);
                            }
                        }
                        // DiffBulkInert clears dataTable on success; the Clear calls below also
                        // empty both tables after a failure.
                        var inert = DiffBulkInert(dataTable);
                        inert.Wait();
                        if (inert.Result)
                        {
                            Common.WriteLog("Total Inserted count = " + inserted.ToString(), true, 2);
                        }
                        else
                        {
                            Common.WriteLog("Blacklist Insertion failed.", false, 2);
                        }
                        dataTable.Clear();
                        dataTable2.Clear();
                        icount = 0;
                        // The result reflects only the bulk copy; XML files already exported stay
                        // in place even when the copy failed.
                        issuccess = inert.Result;
                    }
                    else
                    {
                        Common.WriteLog("Tags not found in file.", true, 2);
                        issuccess = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("SaveDiffFile(). Error=" + ex.ToString(), false, 2);
            }
            return issuccess;
        }

        /// <summary>
        /// Bulk copies the rows into ihmclblacklisttagd on a new connection with
        /// AllowLoadLocalInfile appended, which MySqlBulkCopy needs because it loads data through
        /// LOAD DATA LOCAL INFILE. The option is appended directly, so ServerConString must end
        /// with ';' for it to parse. Returns true and clears the table only when WriteToServerAsync
        /// completes; any exception is logged and gives false.
        /// </summary>
        private static async Task<bool> DiffBulkInert(DataTable dataTable)
        {
            bool IsSuccess = false;
            try
            {
                using (MySqlConnection connection = new MySqlConnection(ConfigHelper.Config.ServerConString + "AllowLoadLocalInfile = True"))
                {
                    await connection.OpenAsync();
                    var msbc = new MySqlBulkCopy(connection);
                    msbc.DestinationTableName = "ihmclblacklisttagd";
                    await msbc.WriteToServerAsync(dataTable);
                    IsSuccess = true;
                    dataTable.Clear();
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("DiffBulkInert. Error=" + ex.ToString(), false, 2);
            }
            return IsSuccess;
        }

        /// <summary>
        /// Bulk copies a reconciliation table that the caller has already built into
        /// ihmcltollreconciliationd. An empty or null table, or a failed copy, gives false. The
        /// logged count is the number of rows attempted, taken before the result is checked, and dt
        /// is emptied either way.
        /// </summary>
        public static bool TollReconDiffFile(DataTable dt)
        {
            bool issuccess = false;
            try
            {
                if (dt.Rows.Count > 0)
                {
                    int inserted = dt.Rows.Count;
                    var inert = ReconBulkInert(dt);
                    inert.Wait();
                    Common.WriteLog("Reconciliation Total Inserted count = " + inserted.ToString(), true, 4);
                    dt.Clear();
                    issuccess = inert.Result;
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("TollReconDiffFile(). Error=" + ex.ToString(), false, 2);
            }
            return issuccess;
        }

        /// <summary>
        /// Same bulk-copy pattern as DiffBulkInert, targeting ihmcltollreconciliationd and logging
        /// under type 4.
        /// </summary>
        private static async Task<bool> ReconBulkInert(DataTable dataTable)
        {
            bool IsSuccess = false;
            try
            {
                using (MySqlConnection connection = new MySqlConnection(ConfigHelper.Config.ServerConString + "AllowLoadLocalInfile = True"))
                {
                    await connection.OpenAsync();
                    var msbc = new MySqlBulkCopy(connection);
                    msbc.DestinationTableName = "ihmcltollreconciliationd";
                    await msbc.WriteToServerAsync(dataTable);
                    IsSuccess = true;
                    dataTable.Clear();
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("ReconBulkInert. Error=" + ex.ToString(), false, 4);
            }
            return IsSuccess;
        }

        /// <summary>
        /// Same bulk-copy pattern as DiffBulkInert, targeting ihmclblacklistfinaltagdetailsinit and
        /// logging under type 8.
        /// </summary>
        private static async Task<bool> InitBulkInert(DataTable dataTable)
        {
            bool IsSuccess = false;
            try
            {
                using (MySqlConnection connection = new MySqlConnection(ConfigHelper.Config.ServerConString + "AllowLoadLocalInfile = True"))
                {
                    await connection.OpenAsync();
                    var msbc = new MySqlBulkCopy(connection);
                    msbc.DestinationTableName = "ihmclblacklistfinaltagdetailsinit";
                    await msbc.WriteToServerAsync(dataTable);
                    IsSuccess = true;
                    dataTable.Clear();
                }
            }
            catch (Exception ex)
            {
                // An exception whose text contains this phrase still counts as success: the table
                // is cleared and true is returned, with the exception logged. Any other exception
                // gives false.
                if (ex.ToString().Contains("rows were copied to ihmclblacklistfinaltagdetailsinit"))
                {
                    IsSuccess = true;
                    dataTable.Clear();
                    Common.WriteLog("InitBulkInert. Error=" + ex.ToString(), false, 8);
                }
                else
                {
                    Common.WriteLog("InitBulkInert. Error=" + ex.ToString(), false, 8);
                }
            }
            return IsSuccess;
        }
        #endregion

        #region Database Operations
        /// <summary>
        /// Runs a text query and fills a new DataTable; the data adapter opens and closes the
        /// connection itself. On any error it logs under the given type and returns the empty
        /// table, which looks the same as a query that found no rows.
        /// </summary>
        public static DataTable GetDataTableByQuery(string query, int type = 0)
        {
            DataTable dt = new DataTable();
            try
            {
                using (MySqlConnection Conn = new MySqlConnection(ConfigHelper.Config.ServerConString))
                {
                    using (MySqlCommand myCmd = new MySqlCommand(query, Conn))
                    {
                        myCmd.CommandType = CommandType.Text;
                        using (MySqlDataAdapter da = new MySqlDataAdapter(myCmd))
                        {
                            da.Fill(dt);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("GetDataTable. Error=" + ex.ToString(), false, type);
            }
            return dt;
        }

        /// <summary>
        /// Calls a stored procedure, adding each dictionary entry as a string parameter named by
        /// its key; a null or empty dictionary sends no parameters. The DataSet gets one table per
        /// result set and is left empty after an error.
        /// </summary>
        public static DataSet GetDataTableByProcedure(Dictionary<string, string> prams, string ProcedureName, int type = 0)
        {
            DataSet dt = new DataSet();
            try
            {
                using (MySqlConnection Conn = new MySqlConnection(ConfigHelper.Config.ServerConString))
                {
                    using (MySqlCommand myCmd = new MySqlCommand(ProcedureName, Conn))
                    {
                        myCmd.CommandType = CommandType.StoredProcedure;
                        if (prams != null && prams.Count > 0)
                        {
                            foreach (KeyValuePair<string, string> par in prams)
                            {
                                myCmd.Parameters.AddWithValue(par.Key, par.Value);
                            }
                        }
                        using (MySqlDataAdapter da = new MySqlDataAdapter(myCmd))
                        {
                            da.Fill(dt);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("GetDataTable(Proc Name(" + ProcedureName + ")) Error=" + ex.ToString(), false, type);
            }
            return dt;
        }

        /// <summary>
        /// Runs a stored procedure for its side effects and returns the count from ExecuteNonQuery.
        /// It returns 0 when any step throws, so a 0 alone does not tell a failure from a call that
        /// changed nothing.
        /// </summary>
        public static int ExecuteProcedure(Dictionary<string, string> prams, string ProcedureName, int type = 0)
        {
            int i = 0;
            try
            {
                using (MySqlConnection Conn = new MySqlConnection(ConfigHelper.Config.ServerConString))
                {
                    using (MySqlCommand myCmd = new MySqlCommand(ProcedureName, Conn))
                    {
                        myCmd.CommandType = CommandType.StoredProcedure;
                        if (prams != null && prams.Count > 0)
                        {
                            foreach (KeyValuePair<string, string> par in prams)
                            {
                                myCmd.Parameters.AddWithValue(par.Key, par.Value);
                            }
                        }
                        // The connection is new and therefore closed here; if ExecuteNonQuery
                        // throws, the using block's Dispose closes it.
                        if (Conn.State == ConnectionState.Closed)
                        {
                            Conn.Open();
                        }
                        i = myCmd.ExecuteNonQuery();
                        if (Conn.State == ConnectionState.Open)
                        {
                            Conn.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("ExecuteProcedure(" + ProcedureName + "). Error=" + ex.ToString(), false, type);
            }
            return i;
        }

        /// <summary>
        /// Executes a complete SQL statement exactly as the caller built it, including any quoting.
        /// Returns the affected row count, or 0 on error, logged under the given type.
        /// </summary>
        public static int ExecuteIUQuery(string Query, int type = 0)
        {
            int i = 0;
            try
            {
                using (MySqlConnection Conn = new MySqlConnection(ConfigHelper.Config.ServerConString))
                {
                    using (MySqlCommand myCmd = new MySqlCommand(Query, Conn))
                    {
                        myCmd.CommandType = CommandType.Text;

                        if (Conn.State == ConnectionState.Closed)
                        {
                            Conn.Open();
                        }
                        i = myCmd.ExecuteNonQuery();
                        if (Conn.State == ConnectionState.Open)
                        {
                            Conn.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("ExecuteIUQuery(). Error=" + ex.ToString(), false, type);
            }
            return i;
        }
        #endregion

        #region OSI
        /// <summary>
        /// Bulk copies OSI transaction rows into ositransactiondetails, then clears dt whether or
        /// not the copy succeeded. Copy errors are logged inside OSIData, so this catch only sees
        /// failures while waiting on the task.
        /// </summary>
        public static bool SaveOSIData(DataTable dt)
        {
            bool issuccess = false;
            try
            {
                var inert = OSIData(dt);
                inert.Wait();
                issuccess = inert.Result;
                dt.Clear();
                if (issuccess.Equals(false))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("SaveOSIData(). Error=" + ex.ToString(), false, 5);
            }
            return issuccess;
        }

        /// <summary>
        /// Same bulk-copy pattern as DiffBulkInert, targeting ositransactiondetails and logging
        /// under type 5.
        /// </summary>
        private static async Task<bool> OSIData(DataTable dataTable)
        {
            bool IsSuccess = false;
            try
            {
                using (MySqlConnection connection = new MySqlConnection(ConfigHelper.Config.ServerConString + "AllowLoadLocalInfile = True"))
                {
                    await connection.OpenAsync();
                    var msbc = new MySqlBulkCopy(connection);
                    msbc.DestinationTableName = "ositransactiondetails";
                    await msbc.WriteToServerAsync(dataTable);
                    IsSuccess = true;
                    dataTable.Clear();
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("OSIDataBulkInert. Error=" + ex.ToString(), false, 5);
            }
            return IsSuccess;
        }
        #endregion

        #region ExportToXml
        /// <summary>
        /// Writes the rows as XML once, into the first lane's folder, then copies that file into
        /// every other lane folder, so each lane gets identical content named msgid plus '.xml'
        /// (for example 'file.csv' becomes 'file.csv.xml'). An error stops the loop and only its
        /// message is logged, under type 7.
        /// </summary>
        private static void ExportToXml(DataTable dt, string msgid)
        {
            try
            {
                DataSet ds = new DataSet();
                // Putting dt in a new DataSet makes WriteXml emit it as a table inside a DataSet
                // root element. A table that already belongs to another DataSet throws here.
                ds.Tables.Add(dt);
                // The lane list is loaded into the shared static ConfigHelper.Config.dtLanes on
                // first use, and reloaded on each call while it is still empty. If no lanes are
                // found, no XML is written.
                if (ConfigHelper.Config.dtLanes == null || ConfigHelper.Config.dtLanes.Rows.Count.Equals(0))
                {
                    ConfigHelper.Config.GetLaneConfiguration();
                }
                string DirName = (ConfigHelper.Config.Drive + "TollXpert" + ConfigHelper.Config.Seperator + "BlacklistFiles" + ConfigHelper.Config.Seperator);
                if (ConfigHelper.Config.dtLanes != null && ConfigHelper.Config.dtLanes.Rows.Count > 0)
                {
                    string Path = "";
                    foreach (DataRow dr in ConfigHelper.Config.dtLanes.Rows)
                    {
                        // Each lane folder is named 'Lane' followed by that row's TollLaneID, and
                        // is created when absent.
                        string DirPath = DirName + ConfigHelper.Config.Seperator + "Lane" + dr[0].ToString();
                        if (!Directory.Exists(DirPath))
                        {
                            Common.CreateDirectory(DirPath);
                        }
                        // Path starts empty, so the first lane takes this branch and writes the
                        // XML. After that, Path holds the full file path, which is longer than 5
                        // characters, so later lanes copy that file and overwrite any existing
                        // one.
                        if (Path.Length < 5)
                        {
                            String xmlFilePath = DirPath + ConfigHelper.Config.Seperator + msgid + ".xml";
                            ds.WriteXml(xmlFilePath);
                            Path = xmlFilePath;
                            Common.WriteLog("Export To Xml FileName : - " + Path, true, 7);
                        }
                        else
                        {
                            string filename = (DirPath + ConfigHelper.Config.Seperator + msgid + ".xml");
                            FileInfo fi = new FileInfo(Path);
                            fi.CopyTo(filename, true);
                            Common.WriteLog("Export To Xml FileName : - " + filename, true, 7);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("ExportToXml()" + ex.Message, false, 7);
            }
        }
        #endregion
    }
}
