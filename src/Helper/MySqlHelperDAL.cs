/*
 * Loads tag files and tables into MySQL and runs general queries and stored procedures for the
 * rest of the service. The Save*File methods read a CSV file line by line and always drop its
 * first and last lines. They put each data line into a DataTable, or into a SQL value tuple, and
 * send the rows on in batches of ConfigHelper.Config.BlacklistSize. The private *BulkInert methods
 * send those batches with MySqlBulkCopy. SaveDiffFile can also write the change rows as one XML
 * file per lane through ExportToXml. Every public method catches its own exceptions, logs them
 * through Common.WriteLog with a numeric category, and returns false, -1 or an empty result
 * instead of throwing.
 */
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TollXpertICD2._4Service.Logic;

namespace TollXpertICD2._4Service.Helper
{
    public class MySqlHelperDAL
    {
        #region InitBlacklistSave
        /// <summary>
        /// Streams the file into ihmclblacklistfinaltagdetailsinit, sending a batch to
        /// InitBulkInert each time BlacklistSize rows have built up, and sends any remainder after
        /// the loop. IsSuccess only changes when a batch is sent. So a missing file returns false,
        /// and so does an existing file that has only the first and last lines. If any batch fails
        /// the method returns false at once; batches already sent stay in the table, because
        /// nothing here removes them.
        /// </summary>
        public static bool SaveInitFile(string Fname, long BLHID)
        {
            bool IsSuccess = false;
            try
            {
                FileInfo file = new FileInfo(Fname);
                if (file.Exists)
                {
                    // The file is read once just to count its lines, so the loop below can tell
                    // when it has reached the last line.
                    var TotalLines = File.ReadLines(Fname).Count();
                    int count = 0;
                    int TotalCount = 0;
                    string? input = null;
                    DataTable dt = new DataTable();
                    dt.Columns.Add("TagID", typeof(string));
                    dt.Columns.Add("Status", typeof(string));
                    dt.Columns.Add("EffectiveDate", typeof(string));
                    dt.Columns.Add("ReasonCode", typeof(string));
                    dt.Columns.Add("BLHID", typeof(Int64));
                    dt.Columns.Add("SynchTime", typeof(string));
                    DataRow dr;
                    // Taken once, so every row from this file carries the same SynchTime.
                    DateTime ExportDateTime = DateTime.Now;
                    bool skip = false;
                    int RecCounter = TotalLines;
                    using (StreamReader streamReader = new StreamReader(Fname))
                    {
                        Common.WriteLog("Start TagID inserting.. " + Fname, true, 8);
                        while ((input = streamReader.ReadLine()) != null)
                        {
                            RecCounter--;
                            if (skip && RecCounter > 0)
                            {
                                dr = dt.NewRow();
                                // Expected layout is TagID,Status,EffectiveDate,ReasonCode. A line
                                // with fewer than four fields throws here, and the catch then
                                // returns the current IsSuccess.
                                string[] parts = input.Split(',');
                                dr["TagID"] = parts[0];
                                dr["Status"] = parts[1];
                                // The date is parsed with the current culture and stored as text
                                // in MySQL datetime form, for example "2021-03-05 14:07:00".
                                dr["EffectiveDate"] = Convert.ToDateTime(parts[2]).ToString("yyyy-MM-dd HH:mm:ss");
                                dr["ReasonCode"] = parts[3];
                                dr["BLHID"] = BLHID;
                                dr["SynchTime"] = ExportDateTime.ToString("yyyy-MM-dd HH:mm:ss");
                                dt.Rows.Add(dr);
                                count++;
                                TotalCount++;
                            }
                            skip = true;

                            // The batch check runs on every line, including the skipped ones, but
                            // count only grows on data lines. With BlacklistSize 1000 and 2500
                            // data lines, batches of 1000 and 1000 are sent here and the last 500
                            // go in the block after the loop.
                            if (count.Equals(ConfigHelper.Config.BlacklistSize))
                            {
                                // The async bulk copy is waited on synchronously, so this method
                                // blocks its thread until each batch finishes.
                                Task <bool> task = InitBulkInert(dt);
                                task.Wait();
                                IsSuccess = task.Result;
                                // InitBulkInert already clears the table when it succeeds;
                                // clearing here also empties it after a failure before returning.
                                dt.Clear();
                                count = 0;
                                if (IsSuccess.Equals(false))
                                {
                                    return false;
                                }
                                Common.WriteLog("Total Inserted count = " + TotalCount.ToString(), true, 8);
                            }
                        }
                    }
                    // Sends the rows left over from the last partial batch. When the row count is
                    // an exact multiple of BlacklistSize nothing is left and this block is
                    // skipped.
                    if (dt.Rows.Count > 0)
                    {
                        Task<bool> task = InitBulkInert(dt);
                        task.Wait();
                        IsSuccess = task.Result;
                        dt.Clear();
                        if (IsSuccess.Equals(false))
                        {
                            return false;
                        }
                        Common.WriteLog("Final Total Inserted count = " + TotalCount.ToString(), true, 8);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("SaveInitFile(). Error=" + ex.ToString(), false, 8);
            }
            return IsSuccess;
        }
        /// <summary>
        /// Works like SaveInitFile, but for discount files sent through DiscBulkInert into
        /// fastagdiscountfinaltagdetailsinit. It uses a wider line layout and adds a ValidUpTo
        /// column. The first and last lines are dropped and rows are sent in batches of
        /// BlacklistSize, in the same way as above.
        /// </summary>
        public static bool SaveDiscFile(string Fname, long BLHID)
        {
            bool IsSuccess = false;
            try
            {
                string EffectiveDateTime = "";
                string TimeValidUpTo = "";
                FileInfo file = new FileInfo(Fname);
                if (file.Exists)
                {
                    var TotalLines = File.ReadLines(Fname).Count();
                    int count = 0;
                    int TotalCount = 0;
                    string? input = null;
                    // Column order here must match the destination table, because DiscBulkInert
                    // sets no column mappings.
                    DataTable dt = new DataTable();
                    dt.Columns.Add("TagID", typeof(string));
                    dt.Columns.Add("Status", typeof(string));
                    dt.Columns.Add("EffectiveDate", typeof(string));
                    dt.Columns.Add("ValidUpTo", typeof(string));
                    dt.Columns.Add("ReasonCode", typeof(string));
                    dt.Columns.Add("BLHID", typeof(Int64));
                    dt.Columns.Add("SynchTime", typeof(string));
                    DataRow dr;
                    DateTime ExportDateTime = DateTime.Now;
                    bool skip = false;
                    int RecCounter = TotalLines;
                    using (StreamReader streamReader = new StreamReader(Fname))
                    {
                        Common.WriteLog("Start Discount TagID inserting.. " + Fname, true, 8);
                        while ((input = streamReader.ReadLine()) != null)
                        {
                            RecCounter--;
                            if (skip && RecCounter > 0)
                            {
                                dr = dt.NewRow();
                                string[] parts = input.Split(',');
                                EffectiveDateTime = parts[4];
                                TimeValidUpTo = parts[5];
                                if (parts[4].Length.Equals(18))
                                {
                                    EffectiveDateTime = parts[4].Substring(0, 10) + " " + parts[4].Substring(10);
                                }
                                if (parts[5].Length.Equals(18))
                                {
                                    TimeValidUpTo = parts[5].Substring(0, 10) + " " + parts[5].Substring(10);
                                }
                                // Fields are picked by position from a wider line: index 1 is the
                                // tag, 4 and 5 are the effective and valid-up-to dates, 6 is the
                                // reason code and 8 is the status. A line with fewer than nine
                                // fields throws.
                                dr["TagID"] = parts[1];
                                dr["Status"] = parts[8];
                                // The dates, rebuilt above when they came as 18 characters, are
                                // parsed with the current culture and written back as
                                // "yyyy-MM-dd HH:mm:ss".
                                dr["EffectiveDate"] = Convert.ToDateTime(EffectiveDateTime).ToString("yyyy-MM-dd HH:mm:ss");
                                dr["ValidUpTo"] = Convert.ToDateTime(TimeValidUpTo).ToString("yyyy-MM-dd HH:mm:ss");
                                dr["ReasonCode"] = parts[6];
                                dr["BLHID"] = BLHID;
                                dr["SynchTime"] = ExportDateTime.ToString("yyyy-MM-dd HH:mm:ss");
                                dt.Rows.Add(dr);
                                count++;
                                TotalCount++;
                            }
                            skip = true;

                            // Same batch trigger as SaveInitFile: when BlacklistSize rows have
                            // built up they are sent to DiscBulkInert, and the method returns
                            // false if the send fails.
                            if (count.Equals(ConfigHelper.Config.BlacklistSize))
                            {
                                Task<bool> task = DiscBulkInert(dt);
                                task.Wait();
                                IsSuccess = task.Result;
                                dt.Clear();
                                count = 0;
                                if (IsSuccess.Equals(false))
                                {
                                    return false;
                                }
                                Common.WriteLog("Total Discount Inserted count = " + TotalCount.ToString(), true, 8);
                            }
                        }
                    }
                    if (dt.Rows.Count > 0)
                    {
                        Task<bool> task = DiscBulkInert(dt);
                        task.Wait();
                        IsSuccess = task.Result;
                        dt.Clear();
                        if (IsSuccess.Equals(false))
                        {
                            return false;
                        }
                        Common.WriteLog("Final Total Discount Inserted count = " + TotalCount.ToString(), true, 8);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("SaveInitFile(). Error=" + ex.ToString(), false, 8);
            }
            return IsSuccess;
        }
        /// <summary>
        /// Does the same job as SaveInitFile but builds INSERT statement text instead of a
        /// DataTable. Each data line becomes an escaped value tuple, and each batch of
        /// BlacklistSize tuples is sent to BulkToMySQL. The first and last lines are dropped in the
        /// same way, and the results follow the same rules for a missing file, an empty file and a
        /// failed batch.
        /// </summary>
        public static bool SaveInitFileQuery(string Fname, long BLHID)
        {
            bool IsSuccess = false;
            try
            {
                FileInfo file = new FileInfo(Fname);
                if (file.Exists)
                {
                    var TotalLines = File.ReadLines(Fname).Count();
                    int count = 0;
                    int TotalCount = 0;
                    string? input = null;

                    List<string> valuesList = new List<string>();

                    DateTime ExportDateTime = DateTime.Now;
                    bool skip = false;
                    int RecCounter = TotalLines;
                    // Read the text file
                    using (StreamReader streamReader = new StreamReader(Fname))
                    {
                        Common.WriteLog("Start TagID inserting.. " + Fname, true, 2);
                        while ((input = streamReader.ReadLine()) != null)
                        {
                            RecCounter--;
                            if (skip && RecCounter > 0)
                            {
                                string[] parts = input.Split(',');
                                // Every value, BLHID included, is escaped with
                                // MySqlHelper.EscapeString and quoted. This lets file text sit
                                // inside the SQL string, and leaves MySQL to convert the text to
                                // each column's type.
                                valuesList.Add(string.Format(@"('{0}','{1}','{2}','{3}','{4}','{5}')",
                                    MySqlHelper.EscapeString(parts[0]),
                                    MySqlHelper.EscapeString(parts[1]),
                                    MySqlHelper.EscapeString(Convert.ToDateTime(parts[2]).ToString("yyyy-MM-dd HH:mm:ss")),
                                    MySqlHelper.EscapeString(parts[3]),
                                    MySqlHelper.EscapeString(BLHID.ToString()),
                                    MySqlHelper.EscapeString(ExportDateTime.ToString("yyyy-MM-dd HH:mm:ss"))
                                ));
                                count++;
                                TotalCount++;
                            }
                            skip = true;
                            if (count.Equals(ConfigHelper.Config.BlacklistSize))
                            {
                                // BulkToMySQL joins the whole list into one INSERT statement, so
                                // the list is cleared only after it returns.
                                IsSuccess = BulkToMySQL(valuesList);
                                count = 0;
                                valuesList.Clear();
                                if (IsSuccess.Equals(false))
                                {
                                    return false;
                                }
                                Common.WriteLog("Total Inserted count = " + TotalCount.ToString(), true, 2);
                            }
                        }
                    }
                    if (valuesList.Count > 0)
                    {
                        IsSuccess = BulkToMySQL(valuesList);
                        valuesList.Clear();
                        if (IsSuccess.Equals(false))
                        {
                            return false;
                        }
                        Common.WriteLog("Final Total Inserted count = " + TotalCount.ToString(), true, 2);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("SaveInitFile(). Error=" + ex.ToString(), false, 2);
            }
            return IsSuccess;
        }
        /// <summary>
        /// Joins the value tuples with commas behind a fixed INSERT IGNORE header into one
        /// statement and runs it on a new connection. Rows that MySQL ignores, for example
        /// duplicate keys, do not count as failure. Callers only pass non-empty lists; an empty
        /// list would leave nothing after VALUES. Returns true only when ExecuteNonQuery completes.
        /// </summary>
        public static bool BulkToMySQL(List<string> Rows)
        {
            bool IsSuccess = false;
            try
            {
                // The column list fixes the order of the six values in each tuple built by
                // SaveInitFileQuery.
                StringBuilder sCommand = new StringBuilder(@"INSERT ignore INTO ihmclblacklistfinaltagdetailsinit (TagID, Status,EffectiveDate,ReasonCode,BLHID,SynchTime) VALUES ");
                using (MySqlConnection connection = new MySqlConnection(ConfigHelper.Config.ServerConString))
                {

                    sCommand.Append(string.Join(",", Rows));
                    sCommand.Append(";");
                    // The inner catch logs open and execute errors under its own tag, so the outer
                    // catch only sees failures while building the command text.
                    try
                    {
                        connection.Open();
                        using (MySqlCommand comd = new MySqlCommand(sCommand.ToString(), connection))
                        {
                            comd.CommandType = CommandType.Text;
                            comd.ExecuteNonQuery();
                            IsSuccess = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Common.WriteLog("BulkToMySQL(1). Error=" + ex.ToString(), false, 2);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("BulkToMySQL(). Error=" + ex.ToString(), false, 2);
            }
            finally
            {
                // Runs in finally, so FastagBank.InitInsertionType is set to 1 after every call,
                // whether or not the insert succeeded.
                FastagBank.InitInsertionType = 1;
            }
            return IsSuccess;
        }
        #endregion
        #region DiffBlacklistSave
        /// <summary>
        /// Loads a blacklist change file into ihmclblacklisttagd in one bulk copy, with no
        /// batching, so every data line is kept in memory. The same lines also fill a second table
        /// that ExportToXml writes for each lane when ExportLaneWise is 1. The first and last lines
        /// are dropped as in SaveInitFile. Unlike the init loaders, a file with no data lines
        /// returns true. A missing file still returns false.
        /// </summary>
        public static bool SaveDiffFile(string Fname, long BLHID)
        {
            bool IsSuccess = false;
            try
            {
                FileInfo file = new FileInfo(Fname);
                if (file.Exists)
                {
                    var TotalLines = File.ReadLines(Fname).Count();
                    int count = 0;
                    int TotalCount = 0;
                    string? input = null;
                    // Row shape for the ihmclblacklisttagd bulk copy. The order TagID, BLHID,
                    // Status, EffectiveDate, ReasonCode must match the table, because no column
                    // mappings are set.
                    DataTable dt = new DataTable();
                    dt.Columns.Add("TagID", typeof(string));
                    dt.Columns.Add("BLHID", typeof(Int64));
                    dt.Columns.Add("Status", typeof(string));
                    dt.Columns.Add("EffectiveDate", typeof(string));
                    dt.Columns.Add("ReasonCode", typeof(string));

                    // Row shape for the lane XML. These columns become the element names in the
                    // exported file.
                    DataTable dt2 = new DataTable();
                    dt2.Columns.Add("FasTagRHID", typeof(Int64));
                    dt2.Columns.Add("TagID", typeof(string));
                    dt2.Columns.Add("Status", typeof(string));
                    dt2.Columns.Add("ReasonCode", typeof(string));
                    dt2.Columns.Add("UpdatedTime", typeof(string));
                    DataRow dr, dr2;


                    bool skip = false;
                    int RecCounter = TotalLines;
                    // Read the text file
                    using (StreamReader streamReader = new StreamReader(Fname))
                    {
                        Common.WriteLog("Start TagID inserting.. " + Fname, true, 2);
                        while ((input = streamReader.ReadLine()) != null)
                        {
                            RecCounter--;
                            if (skip && RecCounter > 0)
                            {
                                dr = dt.NewRow();
                                string[] parts = input.Split(',');
                                dr["TagID"] = parts[0];
                                dr["BLHID"] = BLHID;
                                dr["Status"] = parts[1];
                                dr["EffectiveDate"] = Convert.ToDateTime(parts[2]).ToString("yyyy-MM-dd HH:mm:ss");
                                dr["ReasonCode"] = parts[3];
                                dt.Rows.Add(dr);

                                dr2 = dt2.NewRow();
                                dr2["FasTagRHID"] = BLHID;
                                dr2["TagID"] = parts[0];
                                // Status is turned into a flag: "A" or "a" gives "1", and any
                                // other value gives "0".
                                dr2["Status"] = parts[1].ToUpper().Equals("A") ? "1" : "0";
                                dr2["ReasonCode"] = parts[3];
                                // The file's effective date is used as UpdatedTime in the lane
                                // export.
                                dr2["UpdatedTime"] = Convert.ToDateTime(parts[2]).ToString("yyyy-MM-dd HH:mm:ss");
                                dt2.Rows.Add(dr2);

                                count++;
                                TotalCount++;
                            }
                            skip = true;
                        }
                    }
                    if (dt.Rows.Count > 0)
                    {
                        if (dt2.Rows.Count > 0)
                        {
                            // The XML export runs before the database insert, so lane files are
                            // written even if the insert below then fails. ExportToXml catches its
                            // own errors, so a failed export does not stop the insert.
                            if (ConfigHelper.Config.ExportLaneWise.Equals(1))
                            {
                                // The XML is named from the source file's name with its extension,
                                // so "x.csv" becomes "x.csv.xml".
                                ExportToXml(dt2, new FileInfo(Fname).Name);
                            }
                        }
                        var ch = DiffBulkInert(dt);
                        ch.Wait();
                        if (ch.Result)
                        {
                            Common.WriteLog("Total Inserted count = " + TotalCount.ToString(), true, 2);
                        }
                        else
                        {
                            Common.WriteLog("Blacklist Insertion failed.", false, 2);
                        }
                        dt.Clear();
                        dt2.Clear();
                        count = 0;
                        // The method's result is the insert result only; the XML export plays no
                        // part in it.
                        IsSuccess = ch.Result;
                    }
                    else
                    {
                        Common.WriteLog("Tags not found in file.", true, 2);
                        IsSuccess = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("SaveDiffFile(). Error=" + ex.ToString(), false, 2);
            }
            return IsSuccess;
        }
        /// <summary>
        /// Opens a connection with AllowLoadLocalInfile switched on, which MySqlBulkCopy needs, and
        /// copies the table into ihmclblacklisttagd. The option is added straight onto
        /// ServerConString, so that string must already end with a separator. On success the table
        /// is cleared; on error it is logged, left as it was, and false is returned.
        /// </summary>
        private static async Task<bool> DiffBulkInert(DataTable dataTable)
        {
            bool IsSuccess = false;
            try
            {
                using (MySqlConnection connection = new MySqlConnection(ConfigHelper.Config.ServerConString + @"AllowLoadLocalInfile = True"))
                {
                    await connection.OpenAsync();
                    var bulkCopy = new MySqlBulkCopy(connection);
                    bulkCopy.DestinationTableName = "ihmclblacklisttagd";
                    await bulkCopy.WriteToServerAsync(dataTable);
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
        #endregion
        #region Reconcilation
        /// <summary>
        /// Sends a reconciliation table that the caller has already built to
        /// ihmcltollreconciliationd in one bulk copy. An empty table returns false without touching
        /// the database. The table is always empty afterwards.
        /// </summary>
        public static bool TollReconDiffFile(DataTable dt)
        {
            bool IsSuccess = false;
            try
            {
                if (dt.Rows.Count > 0)
                {
                    // The row count is read before the insert, because ReconBulkInert clears the
                    // table when it succeeds.
                    int TotalCount = dt.Rows.Count;
                    var ch = ReconBulkInert(dt);
                    ch.Wait();
                    Common.WriteLog("Reconciliation Total Inserted count = " + TotalCount.ToString(), true, 4);
                    dt.Clear();
                    IsSuccess = ch.Result;
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("TollReconDiffFile(). Error=" + ex.ToString(), false, 2);
            }
            return IsSuccess;
        }
        /// <summary>
        /// Same bulk-copy pattern as DiffBulkInert, with ihmcltollreconciliationd as the
        /// destination and log category 4.
        /// </summary>
        private static async Task<bool> ReconBulkInert(DataTable dataTable)
        {
            bool IsSuccess = false;
            try
            {
                using (MySqlConnection connection = new MySqlConnection(ConfigHelper.Config.ServerConString + @"AllowLoadLocalInfile = True"))
                {
                    await connection.OpenAsync();
                    var bulkCopy = new MySqlBulkCopy(connection);
                    bulkCopy.DestinationTableName = "ihmcltollreconciliationd";
                    await bulkCopy.WriteToServerAsync(dataTable);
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
        #endregion
        #region Bulk Insert In MySQL
        /// <summary>
        /// Bulk-copies one batch into ihmclblacklistfinaltagdetailsinit on a new connection with
        /// local infile allowed. The DataTable's column order must match the table's columns. On
        /// success the batch is cleared and true is returned.
        /// </summary>
        private static async Task<bool> InitBulkInert(DataTable dataTable)
        {
            bool IsSuccess = false;
            try
            {
                using (MySqlConnection connection = new MySqlConnection(ConfigHelper.Config.ServerConString + @"AllowLoadLocalInfile = True"))
                {
                    await connection.OpenAsync();
                    var bulkCopy = new MySqlBulkCopy(connection);
                    bulkCopy.DestinationTableName = "ihmclblacklistfinaltagdetailsinit";
                    await bulkCopy.WriteToServerAsync(dataTable);
                    IsSuccess = true;
                    dataTable.Clear();
                }
            }
            catch(Exception ex)
            {
                // An exception whose text reports rows copied to this table still counts as a
                // success. The batch is cleared so the caller goes on, and the exception is
                // logged. Any other exception returns false and leaves the batch in place.
                if(ex.ToString().Contains("rows were copied to ihmclblacklistfinaltagdetailsinit"))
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
        /// <summary>
        /// The same logic as InitBulkInert, including the handling of a rows-copied exception, for
        /// fastagdiscountfinaltagdetailsinit.
        /// </summary>
        private static async Task<bool> DiscBulkInert(DataTable dataTable)
        {
            bool IsSuccess = false;
            try
            {
                using (MySqlConnection connection = new MySqlConnection(ConfigHelper.Config.ServerConString + @"AllowLoadLocalInfile = True"))
                {
                    await connection.OpenAsync();
                    var bulkCopy = new MySqlBulkCopy(connection);
                    bulkCopy.DestinationTableName = "fastagdiscountfinaltagdetailsinit";
                    await bulkCopy.WriteToServerAsync(dataTable);
                    IsSuccess = true;
                    dataTable.Clear();
                }
            }
            catch (Exception ex)
            {
                if (ex.ToString().Contains("rows were copied to fastagdiscountfinaltagdetailsinit"))
                {
                    IsSuccess = true;
                    dataTable.Clear();
                    Common.WriteLog("DiscBulkInert. Error=" + ex.ToString(), false, 8);
                }
                else
                {
                    Common.WriteLog("DiscBulkInert. Error=" + ex.ToString(), false, 8);
                }
            }
            return IsSuccess;
        }
        #endregion
        #region Generic Data Fetching Methods
        /// <summary>
        /// Runs a text query and fills a new DataTable. The data adapter opens and closes the
        /// connection itself. On error it logs under the given category and returns the table as it
        /// stands, which can be empty or partly filled, so callers cannot tell a failure from an
        /// empty result.
        /// </summary>
        public static DataTable GetDataTableByQuery(string query, int type = 0)
        {
            DataTable dt = new DataTable();
            try
            {
                using (MySqlConnection conn = new MySqlConnection(ConfigHelper.Config.ServerConString))
                {
                    using (MySqlCommand cmd = new MySqlCommand(query, conn))
                    {
                        cmd.CommandType = CommandType.Text;
                        using (MySqlDataAdapter sda = new MySqlDataAdapter(cmd))
                        {
                            sda.Fill(dt);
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
        /// Blocks the calling thread until a connection to ServerConString can be opened, trying
        /// every 2 seconds with no limit on the number of tries. Errors are swallowed, and only the
        /// final success is logged.
        /// </summary>
        public static void CheckDbConnection()
        {
            while (true)
            {
                try
                {
                    using (MySqlConnection conn = new MySqlConnection(ConfigHelper.Config.ServerConString))
                    {
                        conn.Open();
                        conn.Close();
                        break;
                    }
                }
                catch
                {
                    
                }
                Thread.Sleep(2000);
            }
            Common.WriteLog("Checking mysql connection....OK", true, 0);
        }

        /// <summary>
        /// Calls a stored procedure with every dictionary entry added as a string parameter under
        /// its key as given. It returns one DataTable per result set in the DataSet. A null or
        /// empty dictionary calls the procedure with no parameters. On error it logs the procedure
        /// name and returns the DataSet as it stands.
        /// </summary>
        public static DataSet GetDataTableByProcedure(Dictionary<string, string> prams, string ProcedureName, int type = 0)
        {
            DataSet ds = new DataSet();
            try
            {
                using (MySqlConnection conn = new MySqlConnection(ConfigHelper.Config.ServerConString))
                {
                    using (MySqlCommand cmd = new MySqlCommand(ProcedureName, conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        if (prams != null && prams.Count > 0)
                        {
                            foreach (var pram in prams)
                            {
                                cmd.Parameters.AddWithValue(pram.Key, pram.Value);
                            }
                        }

                        using (MySqlDataAdapter sda = new MySqlDataAdapter(cmd))
                        {
                            sda.Fill(ds);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("GetDataTable(Proc Name(" + ProcedureName + ")) Error=" + ex.ToString(), false, type);
            }
            return ds;
        }
        /// <summary>
        /// Runs a stored procedure without reading results and returns the row count from
        /// ExecuteNonQuery. It returns -1 if anything throws; the error is logged under the given
        /// category. Parameters are added as strings, in the same way as in
        /// GetDataTableByProcedure.
        /// </summary>
        public static int ExecuteProcedure(Dictionary<string, string> prams, string ProcedureName, int type = 0)
        {
            int result = -1;
            try
            {
                using (MySqlConnection conn = new MySqlConnection(ConfigHelper.Config.ServerConString))
                {
                    using (MySqlCommand cmd = new MySqlCommand(ProcedureName, conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        if (prams != null && prams.Count > 0)
                        {
                            foreach (var pram in prams)
                            {
                                cmd.Parameters.AddWithValue(pram.Key, pram.Value);
                            }
                        }
                        if (conn.State == ConnectionState.Closed)
                        {
                            conn.Open();
                        }
                        result = cmd.ExecuteNonQuery();
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("ExecuteProcedure(" + ProcedureName + "). Error=" + ex.ToString(), false, type);
            }
            return result;
        }
        /// <summary>
        /// Runs an insert, update or other non-query text command and returns the affected row
        /// count, or -1 after a logged error. The full query text goes into the error log.
        /// </summary>
        public static int ExecuteIUQuery(string Query, int type = 0)
        {
            int result = -1;
            try
            {
                using (MySqlConnection conn = new MySqlConnection(ConfigHelper.Config.ServerConString))
                {
                    using (MySqlCommand cmd = new MySqlCommand(Query, conn))
                    {
                        cmd.CommandType = CommandType.Text;
                        if (conn.State == ConnectionState.Closed)
                        {
                            conn.Open();
                        }
                        result = cmd.ExecuteNonQuery();
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("ExecuteIUQuery(Query=" + Query + "). Error=" + ex.ToString(), false, type);
            }
            return result;
        }

        #region OSI Save
        /// <summary>
        /// Bulk-copies transaction rows built by the caller into ositransactiondetails by waiting
        /// on OSIData. The table is always cleared, and the bulk-copy result is returned.
        /// </summary>
        public static bool SaveOSIData(DataTable dt)
        {
            bool IsSuccess = false;
            try
            {
                var ch = OSIData(dt);
                ch.Wait();
                IsSuccess = ch.Result;
                dt.Clear();
                if (IsSuccess.Equals(false))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("SaveOSIData(). Error=" + ex.ToString(), false, 5);
            }
            return IsSuccess;
        }
        /// <summary>
        /// Same bulk-copy pattern as the other *BulkInert methods, with ositransactiondetails as
        /// the destination and log category 5.
        /// </summary>
        private static async Task<bool> OSIData(DataTable dataTable)
        {
            bool IsSuccess = false;
            try
            {
                using (MySqlConnection connection = new MySqlConnection(ConfigHelper.Config.ServerConString + @"AllowLoadLocalInfile = True"))
                {
                    await connection.OpenAsync();
                    var bulkCopy = new MySqlBulkCopy(connection);
                    bulkCopy.DestinationTableName = "ositransactiondetails";
                    await bulkCopy.WriteToServerAsync(dataTable);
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

        #region OSI lAne wise
        /// <summary>
        /// Writes the table as XML once, to the first lane's folder, and then copies that file to
        /// every other lane's folder, so all lanes get identical content. The lane list is loaded
        /// on demand if it is missing. Any exception stops the remaining lanes and only its message
        /// is logged.
        /// </summary>
        private static void ExportToXml(DataTable dt, string msgid)
        {
            try
            {
                DataSet ds = new DataSet();
                // The table is added to a new DataSet so WriteXml writes it with a DataSet root
                // element.
                ds.Tables.Add(dt);
                if (ConfigHelper.Config.dtLanes == null || ConfigHelper.Config.dtLanes.Rows.Count.Equals(0))
                {
                    ConfigHelper.Config.GetLaneConfiguration();
                }
                string Fpath = ConfigHelper.Config.Drive + "TollXpert" + ConfigHelper.Config.Seperator + "BlacklistFilesForLane" + ConfigHelper.Config.Seperator;
                if (ConfigHelper.Config.dtLanes != null && ConfigHelper.Config.dtLanes.Rows.Count > 0)
                {
                    string BaseFolderLane = "";
                    foreach (DataRow dr in ConfigHelper.Config.dtLanes.Rows)
                    {
                        // The base path already ends with Seperator and another one is added
                        // before "Lane", followed by the first column of the lane row.
                        string halfFilepah = Fpath + ConfigHelper.Config.Seperator + @"Lane" + dr[0].ToString();
                        if (!Directory.Exists(halfFilepah))
                        {
                            Common.CreateDirectory(halfFilepah);
                        }

                        // BaseFolderLane stays empty until the first file is written. After that
                        // it holds that file's full path, so every later lane takes the copy
                        // branch.
                        if (BaseFolderLane.Length < 5)
                        {
                            string FilePath = halfFilepah + ConfigHelper.Config.Seperator + msgid + ".xml";
                            ds.WriteXml(FilePath);
                            BaseFolderLane = FilePath;
                            Common.WriteLog("Export To Xml FileName : - " + BaseFolderLane, true, 7);

                        }
                        else
                        {
                            string FilePath = halfFilepah + ConfigHelper.Config.Seperator + msgid + ".xml";
                            FileInfo fileInfo = new FileInfo(BaseFolderLane);
                            // Overwrites any file of the same name already in the lane folder.
                            fileInfo.CopyTo(FilePath, true);
                            Common.WriteLog("Export To Xml FileName : - " + FilePath, true, 7);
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

        #endregion
    }
}
