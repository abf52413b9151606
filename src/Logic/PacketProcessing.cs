/*
 * Turns pending lane transactions from the database into a comma-separated toll file with a header
 * and a trailer. It encrypts that file, places the encrypted copy in a staging folder and archives
 * the plain file in a dated folder. It also copies the front and rear images of violation rows
 * into an unprocessed-image folder. Separate upload methods push staged files and collected images
 * over SFTP through one shared client, then move each uploaded file to a sent folder. A QC path
 * writes an XML transaction file into the same staging folder, so either upload method picks it
 * up.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TollXpertICD2._4Service.Helper;
using static TollXpertICD2._4Service.Helper.ConfigHelper; 

namespace TollXpertICD2._4Service.Logic
{
    /// <summary>
    /// Has no instance state: every member is static, so the busy flag and the SFTP client are
    /// shared by all callers and all runs.
    /// </summary>
    public class PacketProcessing
    {
        /// <summary>
        /// Set to true when a packet, QC or upload run starts. The packet, QC and upload methods
        /// set it back to false after their catch blocks, so it is cleared even when the run
        /// throws.
        /// </summary>
        public static bool IsPacketInProcess = false;
        /// <summary>
        /// A single SFTP client created once and reused by every upload method; each upload call
        /// goes through this same instance.
        /// </summary>
        public static NeonSftp objSftpUpload = new NeonSftp();
        /// <summary>
        /// Runs a database procedure that moves lane data into the tag tables. Success is judged
        /// only by whether the procedure returns at least one row; exceptions are logged and
        /// swallowed.
        /// </summary>
        public static void DataTransfer()
        {
            try
            {
                Common.WriteLog("Goint to data transfer.", true, LogSeverity.Info);
                Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
                keyValuePairs.Add("TransactionNo", "1");
                // The procedure is picked by the close-toll setting: "0" selects
                // USP_Fastag_DataTransfer_IU, and any other value selects the _SI_ variant. Both
                // get the same single TransactionNo parameter.
                DataSet dataSet = BL.GetDataTableByProcedure(keyValuePairs, (Config.IsCloseToll.Equals("0") ? "USP_Fastag_DataTransfer_IU" : "USP_Fastag_DataTransfer_SI_IU"));

                // An empty result set is logged as a procedure failure, but nothing is retried or
                // thrown.
                if (dataSet != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
                {
                    Common.WriteLog("Data transfer successs.", true, LogSeverity.Info);
                }
                else
                {
                    Common.WriteLog("Data transfer(). Error= procedure.", false, LogSeverity.Info);
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("DataTransfer(). Error=" + ex.ToString(), false, LogSeverity.Info);
            }
        }

        /// <summary>
        /// Create Transaction file 
        /// Encrypt Transaction file
        /// Move files in upload folder
        /// </summary>
        public static void CreateTransactionPackets()
        {
            // From here on the shared flag is raised until the final line of the method, which
            // runs after the catch block.
            IsPacketInProcess = true;
            try
            {
                Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
                string TransactionPacket = string.Empty;
                string HeaderLine = string.Empty;
                string Footerline = string.Empty;
                string BatchID = string.Empty;
                string TransHID = string.Empty;
                string onlyfileName = string.Empty;
                string FilePath = string.Empty;

                // Create Transaction File folder, if not available
                Common.CreateDirectory(FastagBank.TranFilePath);

                Dictionary<string, string> dictParm = new Dictionary<string, string>();
                dictParm.Add("PLAZAID", "1");
                DataTable dtTransactions = new DataTable();

                // Fetches the transactions to include in this file. If nothing is returned, the
                // table stays empty and no toll file is created, but the image copy and .gpg sweep
                // below still run.
                DataSet dsTransaction = BL.GetDataTableByProcedure(dictParm, "USP_Fastag_Transaction_Get");

                if (dsTransaction != null && dsTransaction.Tables.Count > 0)
                {
                    dtTransactions = dsTransaction.Tables[0];
                }

                if (dtTransactions != null && dtTransactions.Rows.Count > 0)
                {
                    DateTime dtIst = DateTime.Now;
                    Footerline = string.Empty;
                    // The name is SftpFolderName_HeaderFileElement_yyyyMMdd_HHmmss.tol, taken from
                    // one captured timestamp so that the name, the header time and the database
                    // record agree.
                    FilePath = FastagBank.TranFilePath + Config.Seperator + string.Format("{0}_{1}_{2:yyyyMMdd}_{3:HHmmss}.tol", FastagBank.SftpFolderName, FastagBank.HeaderFileElement, dtIst, dtIst);

                    onlyfileName = string.Format("{0}_{1}_{2:yyyyMMdd}_{3:HHmmss}.tol", FastagBank.SftpFolderName, FastagBank.HeaderFileElement, dtIst, dtIst);

                    FileStream fs = null;
                    // The file is only created when it doesn't exist yet. Two runs within the same
                    // second share a name, and the second run appends a full header-to-trailer
                    // block to the first file.
                    if (!File.Exists(FilePath))
                    {
                        using (fs = File.Create(FilePath))
                        {
                            Common.WriteLog("CreateTransactionPackets() Create blank Toll File. File Name = " + FilePath, true, LogSeverity.Info);
                        }
                    }
                    else
                    {
                        Common.WriteLog("CreateTransactionPackets() Already exist Toll File. File Name = " + FilePath, true, LogSeverity.Info);
                    }

                    int recordCount = dtTransactions.Rows.Count;
                    // A 12-digit yyMMddHHmmss stamp of the current time. It is written as the last
                    // header field and later stored as both the batch id and the header
                    // transaction id.
                    string HTransactionNumber = DateTime.Now.ToString("yyMMddHHmmss");

                    // Opened in append mode. No newline is written before the header, so the file
                    // starts directly with #HEADER, and every record line is preceded by its own
                    // newline.
                    fs = File.Open(FilePath, FileMode.Append);
                    // The using declaration also closes the file when a row throws below.
                    using StreamWriter writeFile = new StreamWriter(fs);
                    // For 37 rows the header reads #HEADER,<folder>,<element>,TOLL,<yyyy/MM/dd
                    // HH:mm:ss>,0000000037,0000000000,<stamp>. The count is zero-padded to ten
                    // digits and the amount field is fixed at ten zeros.
                    HeaderLine = string.Format("#HEADER,{0},{1},TOLL,{2},{3},{4},{5}", FastagBank.SftpFolderName, FastagBank.HeaderFileElement, dtIst.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.CreateSpecificCulture("en-US")), recordCount.ToString().PadLeft(10, '0'), "0000000000", HTransactionNumber);
                    // The trailer repeats the same padded count, e.g. #TRAILER,0000000037, so the
                    // header and trailer counts always match the rows written.
                    Footerline = "#TRAILER," + recordCount.ToString().PadLeft(10, '0');
                    writeFile.Write(HeaderLine);
                    foreach (DataRow RowItem in dtTransactions.Rows)
                    {
                        TransactionPacket = string.Empty;
                        // Only rows with IsViolation equal to 1 have their front and rear image
                        // names queued for copying after the file is finished. A front image name
                        // that appears again, such as a blank one, is queued once.
                        int violation = Convert.ToInt32(RowItem["IsViolation"]);
                        if (violation.Equals(1))
                        {
                            keyValuePairs.TryAdd(Convert.ToString(RowItem["FRIMAGENAME"]), Convert.ToString(RowItem["REARVIMAGENAME"]));
                        }

                        writeFile.Write(Environment.NewLine);
                        // Builds the seven common fields: tag transaction number, zone, lane,
                        // transaction time, violation flag, exemption flag and card id.
                        // ExemptionID > 0 becomes "1" and anything else "0". The format string
                        // ends with a comma, so the mode-specific fields can be appended directly.
                        TransactionPacket = string.Format("{0},{1},{2},{3},{4},{5},{6}," +
                            "", Convert.ToString(RowItem["FastagTransactionNumber"]),
                            FastagBank.TollZoneID, Convert.ToString(RowItem["LaneID"]),
                            Convert.ToDateTime(RowItem["TDateTime"]).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.CreateSpecificCulture("en-US")),
                            Convert.ToString(RowItem["IsViolation"]), Convert.ToInt32(RowItem["ExemptionID"]) > 0 ? "1" : "0",
                            Convert.ToString(RowItem["CardID"]));

                        // Close-toll "0" writes the P layout with empty entry fields. Any other
                        // value writes the D layout, which fills in the entry plaza, entry lane
                        // and entry timestamp.
                        if (Config.IsCloseToll.Equals("0"))
                        {
                            // A blank TagReadTime gives an empty field instead of a conversion
                            // error. Both image timestamps are written one second before the
                            // transaction time: a TDateTime of 10:15:30 gives 10:15:29. The last
                            // field repeats the unshifted TDateTime.
                            TransactionPacket = TransactionPacket + string.Format("{0},{1},{2},{3},{4},{5},{6},O,N,0,,,,,{7},0,,,{8},P,0,0,0,,,,,,,,,,",
                                    string.IsNullOrWhiteSpace(RowItem["TagReadTime"].ToString().Trim()).Equals(true) ? "" : Convert.ToDateTime(RowItem["TagReadTime"]).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.CreateSpecificCulture("en-US")),
                                    RowItem["TCClassID"],
                                    RowItem["AVCClassID"],
                                    RowItem["FRIMAGENAME"],
                                    Convert.ToDateTime(RowItem["TDateTime"]).AddSeconds(-1).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.CreateSpecificCulture("en-US")),
                                    RowItem["REARVIMAGENAME"],
                                    Convert.ToDateTime(RowItem["TDateTime"]).AddSeconds(-1).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.CreateSpecificCulture("en-US")),
                                    RowItem["VehicleNumber"],
                                    Convert.ToDateTime(RowItem["TDateTime"]).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.CreateSpecificCulture("en-US")));


                        }
                        else
                        {
                            // Same layout as above, except that EntryTxnts must hold a convertible
                            // date. A null or blank value there throws and aborts the file,
                            // leaving it without a trailer.
                            TransactionPacket = TransactionPacket + string.Format("{0},{1},{2},{3},{4},{5},{6},O,N,0,,,,,{7},0,{8},{9},{10},D,0,0,0,,,,,,,,,,",
                                    string.IsNullOrWhiteSpace(RowItem["TagReadTime"].ToString().Trim()).Equals(true) ? "" : Convert.ToDateTime(RowItem["TagReadTime"]).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.CreateSpecificCulture("en-US")),
                                    RowItem["TCClassID"],
                                    RowItem["AVCClassID"],
                                    RowItem["FRIMAGENAME"],
                                    Convert.ToDateTime(RowItem["TDateTime"]).AddSeconds(-1).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.CreateSpecificCulture("en-US")),
                                    RowItem["REARVIMAGENAME"],
                                    Convert.ToDateTime(RowItem["TDateTime"]).AddSeconds(-1).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.CreateSpecificCulture("en-US")),
                                    RowItem["VehicleNumber"],
                                    Convert.ToString(RowItem["EntryPlazaID"]), Convert.ToString(RowItem["EntryLaneID"]),
                                    Convert.ToDateTime(RowItem["EntryTxnts"]).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.CreateSpecificCulture("en-US")));


                        }
                        writeFile.Write(TransactionPacket);
                        // TransHID becomes a comma-separated list of lane transaction numbers,
                        // e.g. 101 then 102 gives "101,102". It is later spliced into the SQL IN
                        // list that marks these rows as transferred.
                        if (BatchID.Length > 0)
                        {
                            BatchID = BatchID + RowItem["FastagTransactionNumber"].ToString();
                            TransHID = TransHID + "," + RowItem["LaneTransactionNumber"].ToString();
                        }
                        else
                        {
                            BatchID = RowItem["FastagTransactionNumber"].ToString();
                            TransHID = TransHID + RowItem["LaneTransactionNumber"].ToString();
                        }
                    }
                    // Closes the last record line, writes the trailer and ends with a newline.
                    // Closing the writer flushes the buffered text before the file is encrypted.
                    writeFile.Write(Environment.NewLine);
                    writeFile.Write(Footerline);
                    writeFile.Write(Environment.NewLine);
                    writeFile.Close();
                    fs.Close();
                    Common.WriteLog("CreateTransactionPackets() Data Fill in " + FilePath + " Transaction Number=" + TransHID, true, LogSeverity.Info);
                    Common.WriteLog("File - " + onlyfileName + " Create Sucesfully. Transaction Count=" + recordCount.ToString(), true, LogSeverity.Info);

                    //File Encrypted

                    bool IsEncrypted = false;
                    string encFileName = "";
                    // GpgIntegType 1 uses the external GPG helper, which is expected to leave
                    // FilePath + ".gpg" next to the source. Any other value uses PgpIntegration,
                    // which returns the encrypted file's path.
                    if (Config.GpgIntegType == 1)
                    {
                        IsEncrypted = Common.EncryptFile(FilePath);
                        if (IsEncrypted)
                        {
                            encFileName = FilePath + ".gpg";
                        }
                    }
                    else
                    {
                        PgpIntegration pgpIntegration = new PgpIntegration();

                        Task<string> localFileName = pgpIntegration.EncryptFile(FilePath, 1);
                        // Blocks the thread until PGP encryption finishes, so the plain file is
                        // fully read before it is archived and deleted below.
                        localFileName.Wait();

                        var encrypedFileName = localFileName.Result;
                        // An empty returned name means encryption failed: the database is not
                        // updated and nothing is staged, but the plain file is still archived
                        // below.
                        if (encrypedFileName.Length > 0)
                        {
                            IsEncrypted = true;
                            encFileName = encrypedFileName;
                        }
                    }

                    if (IsEncrypted)
                    {
                        dictParm.Clear();
                        // Parameter names get an "@" prefix for every server type except
                        // MySQL.
                        var _psign = Config.ServerDbType == DbConnectionType.MySql ? "" : "@";
                        dictParm.Add(_psign + "PlazaID", FastagBank.PlazaID.ToString());
                        dictParm.Add(_psign + "BatchID", HTransactionNumber);
                        dictParm.Add(_psign + "TransHID", HTransactionNumber);
                        dictParm.Add(_psign + "OriginatingAgency", FastagBank.SftpFolderName);
                        dictParm.Add(_psign + "DestinationAgency", FastagBank.HeaderFileElement);
                        dictParm.Add(_psign + "FileType", ".toll");
                        dictParm.Add(_psign + "FileCreationDateTime", dtIst.ToString("yyyy-MM-dd HH:mm:ss"));
                        dictParm.Add(_psign + "RecordCount", recordCount.ToString());
                        dictParm.Add(_psign + "TotalAmount", "0");
                        dictParm.Add(_psign + "TransactionNumber", TransHID);
                        dictParm.Add(_psign + "FileName", onlyfileName);
                        int TransactionCount = 0;
                        // Records the file as a batch, then marks the included rows with
                        // IsTagTfd=1, whichever encryption succeeded. TransactionCount is
                        // overwritten by the update's result, so the log reports how many rows
                        // were marked.
                        TransactionCount = BL.ExecuteProcedure(dictParm, "USP_Fastag_Transaction_IU");
                        TransactionCount = BL.ExecuteIUQuery("update fasttagtransactionupload set IsTagTfd=1 WHERE HTransactionNumber in(" + TransHID + ");");
                        if (TransactionCount > 0)
                        {
                            Common.WriteLog("Transaction Update success. TransactionCount=" + TransactionCount.ToString(), true, LogSeverity.Info);
                        }
                        else
                        {
                            Common.WriteLog("Transaction Update failed. TransactionCount=" + TransactionCount.ToString(), true, LogSeverity.Info);
                        }

                        // Moves the encrypted file into the staging folder read by the upload
                        // methods. CopyTo without overwrite throws if a file with that name is
                        // already staged, and the outer catch then ends the run before archiving.
                        if (File.Exists(encFileName))
                        {
                            FileInfo file = new FileInfo(encFileName);
                            string destinationPath = FastagBank.TranencFilePath + Config.Seperator + file.Name;
                            file.CopyTo(destinationPath);
                            file.Delete();
                        }
                        else
                        {
                            Common.WriteLog("CreateTransactionPackets(). Encrypted file not found. " + encFileName, false, LogSeverity.Info);
                        }

                    }

                    // Archives the plain toll file under TranFilePath/dd-MM-yyyy. Overwrite is
                    // allowed here, so a same-named file from an earlier run is replaced.
                    if (File.Exists(FilePath))  //move transaction file to transaction file path
                    {
                        FileInfo file = new FileInfo(FilePath);
                        string destnTransPath = FastagBank.TranFilePath + Config.Seperator + DateTime.Now.ToString("dd-MM-yyyy");
                        if (!Directory.Exists(destnTransPath))
                        {
                            Common.CreateDirectory(destnTransPath);
                        }
                        file.CopyTo(destnTransPath + Config.Seperator + file.Name, true);
                        file.Delete();
                    }
                    BatchID = string.Empty;
                }
                // Images are copied only after the toll file is written and encrypted, so a
                // failure here can't affect the file or its database record.
                if (keyValuePairs.Count() > 0)
                {
                    foreach (KeyValuePair<string, string> item in keyValuePairs)
                    {
                        if (Config.IsNH2.Equals("0"))
                        {
                            // The first argument only decides which character offsets
                            // MoveViolationImage1 uses to parse the front image name. The raw
                            // front and rear names are the search terms.
                            MoveViolationImage1(item.Key.Replace("F.jpg", ""), item.Key, item.Value);
                        }
                        else
                        {
                            MoveViolationImageNH2(item.Key, item.Value);
                        }
                        // Waits one second between violations, so N violations add about N seconds
                        // to the run while the busy flag stays raised.
                        System.Threading.Thread.Sleep(1000);
                    }
                }
                try
                {
                    // move encrypted file to transaction archive folder
                    if (System.IO.Directory.Exists(FastagBank.TranFilePath))
                    {
                        // Sweeps any .gpg file still sitting in the transaction folder into
                        // staging, overwriting same-named files. Errors in this sweep are
                        // swallowed so they can't undo a file that was already created.
                        string[] txGpgFiles = System.IO.Directory.GetFiles(FastagBank.TranFilePath, "*.gpg");
                        if (txGpgFiles.Count() > 0)
                        {
                            foreach (var gpgfile in txGpgFiles)
                            {
                                FileInfo gfile = new FileInfo(gpgfile);
                                var destnTrans = FastagBank.TranencFilePath + Config.Seperator + gfile.Name;
                                gfile.CopyTo(destnTrans, true);
                                gfile.Delete();
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("CreateTransactionPackets(). Error=" + ex.ToString(), false, LogSeverity.Info);
            }
            // The catch blocks above always return here, so the flag is cleared on both success
            // and failure.
            System.Threading.Thread.Sleep(10);
            IsPacketInProcess = false;
        }

        /// <summary>
        /// Move Violation Image file from Source folder to Violation folder for upload
        /// </summary>
        /// <param name="CCHTRANSACTIONID"></param>
        /// <param name="FRImage"></param>
        /// <param name="RRImage"></param>
        public static void MoveViolationImage1(string CCHTRANSACTIONID, string FRImage, string RRImage)
        {
            // Shift, date and lane are read by fixed character positions in FRImage. A name
            // shorter than the offsets makes Substring throw, which the catch logs as a search
            // error.
            string ShiftDir = "";
            string TransDate = "";
            string LaneDir = "";
            try
            {
                // An 18-character first argument selects offsets 2, 4, 5, 7 and 9. Any other
                // length shifts all positions one character to the right.
                if (CCHTRANSACTIONID.Length == 18)
                {
                    ShiftDir = FRImage.Substring(4, 1);//Shift
                    // With the 18-length layout, positions 2–3 are the lane, 4 the shift, 5–6 the
                    // day, 7–8 the month and 9–10 the two-digit year. A name such as ..07 2 dd MM
                    // yy.. resolves to Lane07, Shift(2) and 20yy-MM-dd.
                    TransDate = "20" + FRImage.Substring(9, 2) + "-" + FRImage.Substring(7, 2) + "-" + FRImage.Substring(5, 2);
                    LaneDir = FRImage.Substring(2, 2);

                }
                else
                {
                    ShiftDir = FRImage.Substring(5, 1);//Shift
                    TransDate = "20" + FRImage.Substring(10, 2) + "-" + FRImage.Substring(8, 2) + "-" + FRImage.Substring(6, 2);
                    LaneDir = FRImage.Substring(3, 2);
                }

                // The configured image path is joined without a separator, so it must already end
                // with one. The result is
                // <path><project>/<plaza>/Snap/<date>/Lane<nn>/Shift(<n>)/.
                string Root = ConfigHelper.Config.TransactionImagePath + FastagBank.ProjectName + "/" + FastagBank.PlazaName + "/Snap/" + TransDate + "/Lane" + LaneDir + "/Shift(" + ShiftDir + ")/";

                bool IsFile = false;

                // A missing day, lane or shift folder returns at once, so the rear image isn't
                // searched either.
                if (!Directory.Exists(Root))
                {
                    Common.WriteLog("Image directory not found of this location =" + Root, true, LogSeverity.Error);
                    return;
                }

                IsFile = false;
                // Matches any file whose name contains the image name, searching all subfolders.
                // Every match is copied, not only the first.
                string[] imageFiles = System.IO.Directory.GetFiles(Root, "*" + FRImage + "*", System.IO.SearchOption.AllDirectories);
                if (imageFiles.Length > 0)
                {
                    IsFile = true;
                    foreach (string file in imageFiles)
                    {
                        /*FILE CPOY*/
                        FileInfo objFInfo = new FileInfo(file);

                        if (!Directory.Exists(FastagBank.LaneImageUnprocessFilepath))
                        {
                            Common.CreateDirectory(FastagBank.LaneImageUnprocessFilepath);
                        }
                        String destFile = Path.Combine(FastagBank.LaneImageUnprocessFilepath, objFInfo.Name);

                        // Copies rather than moves, so the source image stays in the lane folder.
                        // A same-named file already waiting for upload is overwritten.
                        objFInfo.CopyTo(destFile, true);

                        /*FILE COPY END*/
                    }
                }

                if (!IsFile)
                {
                    Common.WriteLog("SearchImage() " + FRImage + " Image not found. Loc=" + Root, true, LogSeverity.Error);
                }

                IsFile = false;
                // The rear image is searched under the same root, so front and rear images must
                // sit in the same shift folder.
                imageFiles = System.IO.Directory.GetFiles(Root, "*" + RRImage + "*", System.IO.SearchOption.AllDirectories);
                if (imageFiles.Length > 0)
                {
                    IsFile = true;
                    foreach (string file in imageFiles)
                    {
                        /*FILE CPOY*/
                        FileInfo objFInfo = new FileInfo(file);

                        if (!Directory.Exists(FastagBank.LaneImageUnprocessFilepath))
                        {
                            Common.CreateDirectory(FastagBank.LaneImageUnprocessFilepath);
                        }
                        String destFile = Path.Combine(FastagBank.LaneImageUnprocessFilepath, objFInfo.Name);


                        objFInfo.CopyTo(destFile, true);

                        /*FILE COPY END*/
                    }
                }

                if (!IsFile)
                {
                    Common.WriteLog("SearchImage() " + RRImage + " Image not found. Loc1=" + Root, true, LogSeverity.Error);
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("SearchImage() error=" + ex.Message, true, LogSeverity.Error);
            }
        }


        /// <summary>
        /// Move Violation Image file from Source folder to Violation folder for upload
        /// </summary>
        /// <param name="FRImage"></param>
        /// <param name="RRImage"></param>
        public static void MoveViolationImageNH2(string FRImage, string RRImage)
        {
            try
            {
                // Always uses the 18-length offsets: lane at 2–3, shift at 4, day at 5–6, month at
                // 7–8 and year at 9–10.
                string ShiftDir = FRImage.Substring(4, 1);//Shift
                string TransDate = "20" + FRImage.Substring(9, 2) + "-" + FRImage.Substring(7, 2) + "-" + FRImage.Substring(5, 2);
                string LaneDir = FRImage.Substring(2, 2);
                string year = "20" + FRImage.Substring(9, 2);
                string month = FRImage.Substring(7, 2);
                // Front images come from the LPICImage folder, nested by year and month before the
                // date folder. Unlike MoveViolationImage1, this path has no trailing separator.
                string Root = ConfigHelper.Config.TransactionImagePath + FastagBank.ProjectName + "/" + FastagBank.PlazaName + "/" + Config.LPICImage + "/" + year + "/" + month + "/" + TransDate + "/Lane" + LaneDir + "/Shift(" + ShiftDir + ")";

                bool IsFile = false;

                if (!System.IO.Directory.Exists(Root))
                {
                    Common.WriteLog("Image directory not found of this location =" + Root, true, LogSeverity.Error);
                    return;
                }

                IsFile = false;
                string[] imageFiles = System.IO.Directory.GetFiles(Root, "*" + FRImage + "*", System.IO.SearchOption.AllDirectories);
                if (imageFiles.Length > 0)
                {
                    IsFile = true;
                    foreach (string file in imageFiles)
                    {
                        /*FILE CPOY*/
                        FileInfo objFInfo = new FileInfo(file);

                        if (!Directory.Exists(FastagBank.LaneImageUnprocessFilepath))
                        {
                            Common.CreateDirectory(FastagBank.LaneImageUnprocessFilepath);
                        }
                        String destFile = Path.Combine(FastagBank.LaneImageUnprocessFilepath, objFInfo.Name);

                        objFInfo.CopyTo(destFile, true);

                        /*FILE COPY END*/
                    }
                }

                if (!IsFile)
                {
                    Common.WriteLog("MoveViolationImageNH2() " + FRImage + " Image not found. Loc=" + Root, true, LogSeverity.Error);
                }

                IsFile = false;
                // Rear images come from the ICSImage folder with the same date, lane and shift
                // layout. This folder isn't checked first; if it is missing, GetFiles throws and
                // the catch logs the error after the front images were already copied.
                Root = ConfigHelper.Config.TransactionImagePath + FastagBank.ProjectName + "/" + FastagBank.PlazaName + "/" + Config.ICSImage + "/" + year + "/" + month + "/" + TransDate + "/Lane" + LaneDir + "/Shift(" + ShiftDir + ")";
                imageFiles = System.IO.Directory.GetFiles(Root, "*" + RRImage + "*", System.IO.SearchOption.AllDirectories);
                if (imageFiles.Length > 0)
                {
                    IsFile = true;
                    foreach (string file in imageFiles)
                    {
                        /*FILE CPOY*/
                        FileInfo objFInfo = new FileInfo(file);

                        if (!Directory.Exists(FastagBank.LaneImageUnprocessFilepath))
                        {
                            Common.CreateDirectory(FastagBank.LaneImageUnprocessFilepath);
                        }
                        String destFile = Path.Combine(FastagBank.LaneImageUnprocessFilepath, objFInfo.Name);


                        objFInfo.CopyTo(destFile, true);

                        /*FILE COPY END*/
                    }
                }

                if (!IsFile)
                {
                    Common.WriteLog("MoveViolationImageNH2() " + RRImage + " Image not found. Loc1=" + Root, true, LogSeverity.Error);
                }


            }
            catch (Exception ex)
            {
                Common.WriteLog("MoveViolationImageNH2() error=" + ex.Message, true, LogSeverity.Error);
            }
        }

        /// <summary>
        /// Upload Created Packets
        /// </summary>
        /// <returns></returns>
        public static bool TransactionPacketsUpload()
        {
            IsPacketInProcess = true;
            bool uploadedStatus = false;
            try
            {
                // Uploaded files are moved into a per-day folder under the sent path, named
                // dd-MM-yyyy from the time the upload run starts.
                string destnTrans = FastagBank.TransentFilePath + Config.Seperator + DateTime.Now.ToString("dd-MM-yyyy");
                if (!Directory.Exists(FastagBank.TranencFilePath))
                {
                    Common.CreateDirectory(FastagBank.TranencFilePath);
                }
                if (!Directory.Exists(destnTrans))
                {
                    Common.CreateDirectory(destnTrans);
                }

                string remoteDirectory = Config.SftpTransactionsPath;
                var transFileCount = Directory.GetFiles(FastagBank.TranencFilePath).Length;

                if (transFileCount > 0)
                {
                    // Lists staged files recursively, but each one is moved into the flat dated
                    // folder by name only, so subfolder structure isn't kept.
                    string[] filePaths = System.IO.Directory.GetFiles(FastagBank.TranencFilePath, "*.*", System.IO.SearchOption.AllDirectories);

                    foreach (var item in filePaths)
                    {
                        System.IO.FileInfo fInfo = new System.IO.FileInfo(item);
                        bool uploaded = false;
                        if (Config.IsLinux)
                        {
                            uploaded = objSftpUpload.UploadFile(fInfo.FullName);
                        }
                        else
                        {
                            uploaded = objSftpUpload.UploadFile(fInfo.FullName);
                        }
                        // Only a successful upload moves the file. A failed upload leaves it
                        // staged, so the next run tries it again.
                        if (uploaded.Equals(true))
                        {
                            Common.WriteLog("Uploaded File Name -" + fInfo.FullName, true, LogSeverity.Info);
                            uploaded = false;
                            uploadedStatus = true;
                            string destinationFile = destnTrans + Config.Seperator + fInfo.Name;
                            Common.WriteLog("Going to sent file -" + destinationFile, true, LogSeverity.Info);
                            // MoveTo throws if the sent folder already holds a file with that
                            // name. The catch then logs the error and skips the remaining staged
                            // files for this run.
                            fInfo.MoveTo(destinationFile);
                            Common.WriteLog("sent file successfully -" + destinationFile, true, LogSeverity.Info);
                        }
                        // One-second pause between files, so a run over N staged files takes at
                        // least N seconds.
                        System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1));
                    }
                }

            }
            catch (Exception ex)
            {

                Common.WriteLog("TransactionPacketsUpload(). Error=" + ex.ToString(), false, LogSeverity.FatalErr);
            }
            IsPacketInProcess = false;
            return uploadedStatus;
        }

        /// <summary>
        /// Upload Transaction Image file to Remote directory
        /// </summary>
        /// <returns></returns>
        public static bool TransactionImageUpload()
        {
            IsPacketInProcess = true;
            bool uploadedStatus = false;
            try
            {
                var remoteDirectory = Config.SftpImagesPath;
                var ImageSource = FastagBank.LaneImageUnprocessFilepath;

                if (!Directory.Exists(ImageSource))
                {
                    Common.CreateDirectory(ImageSource);
                }
                bool status = false;
                if (Directory.GetFiles(ImageSource).Count() > 0)
                {
                    // The folder-level overload is used here, so the uploader receives the whole
                    // unprocessed-image folder and the remote images path rather than individual
                    // files.
                    if (Config.IsLinux)
                    {
                        status = objSftpUpload.UploadFile(ImageSource, remoteDirectory);
                    }
                    else
                    {
                        status = objSftpUpload.UploadFile(ImageSource, remoteDirectory);
                    }
                }
                uploadedStatus = status;
            }
            catch (Exception ex)
            {
                Common.WriteLog("TransactionImageUpload(). Error=" + ex.ToString(), false, LogSeverity.FatalErr);
            }
            System.Threading.Thread.Sleep(10);
            IsPacketInProcess = false;
            return uploadedStatus;
        }


        /// <summary>
        /// Move data from source folder to destination folder
        /// </summary>
        /// <param name="FilePath"></param>
        public static void ImageMove(string FilePath)
        {
            try
            {
                // Moves every file under the given folder into
                // LaneImageProcessFilePath/<date>/<parent folder name>/. Any error is logged and
                // stops the loop, leaving the remaining files in place.
                string[] FilePaths = System.IO.Directory.GetFiles(FilePath, "*.*", System.IO.SearchOption.AllDirectories);
                if (FilePaths.Length != 0)
                {
                    foreach (var item in FilePaths)
                    {
                        System.IO.FileInfo FInfo = new System.IO.FileInfo(item);
                        // The date folder comes from name positions 5–6, 7–8 and 9–10, giving
                        // dd-MM-20yy. Names shorter than 11 characters throw.
                        string dateFolder = FInfo.Name.Substring(5, 2) + "-" + FInfo.Name.Substring(7, 2) + "-20" + FInfo.Name.Substring(9, 2);

                        // The file's immediate parent folder name is kept beneath the date folder,
                        // so images from differently named source folders stay apart.
                        if (!Directory.Exists(Path.Combine(FastagBank.LaneImageProcessFilePath + Config.Seperator + dateFolder, FInfo.Directory.Name)))
                        {
                            Common.CreateDirectory(Path.Combine(FastagBank.LaneImageProcessFilePath + Config.Seperator + dateFolder, FInfo.Directory.Name));
                        }

                        string DestinationFile = Path.Combine(FastagBank.LaneImageProcessFilePath + Config.Seperator + dateFolder, FInfo.Directory.Name) + Config.Seperator + FInfo.Name;

                        // If the destination already exists, the source is deleted without
                        // copying, so the copy moved first is the one kept.
                        if (!File.Exists(DestinationFile))
                        {
                            FInfo.CopyTo(DestinationFile);
                            FInfo.Delete();
                        }
                        else
                        {
                            FInfo.Delete();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("ImageMove(). Error=" + ex.ToString(), false, LogSeverity.Error);
            }
        }

        /// <summary>
        /// Create QCT Toll transaction file
        /// Move files in upload folder
        /// </summary>
        public static void CreateQCTPackets(int OperationType)
        {
            IsPacketInProcess = true;
            try
            {
                //Create QCT folder if not available
                Common.CreateDirectory(FastagBank.TranencFilePath);

                // For PlazaID 7 the name is 00701_<yyyyMMddHHmmss>.xml when OperationType is 1, or
                // A00701_<...>.xml for any other type. The plaza id is left-padded to three
                // digits.
                string TollTransactionFileName = (OperationType.Equals(1) ? "" : "A") + FastagBank.PlazaID.ToString().PadLeft(3, '0') + "01_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xml";

                #region Lane transaction Upload
                Dictionary<string, string> dictParm = new Dictionary<string, string>();
                // The first call lists candidate rows for this operation type. TXNNumber and
                // TransactionNumber are only meaningful in the per-row marking calls below.
                dictParm.Add("OperationType", OperationType.ToString());
                dictParm.Add("TXNNumber", "");
                dictParm.Add("TransactionNumber", "0");
                DataSet dsLaneTransactions = BL.GetDataTableByProcedure(dictParm, "USP_QCT_Transaction_Get");

                if (dsLaneTransactions != null && dsLaneTransactions.Tables.Count > 0 && dsLaneTransactions.Tables[0].Rows.Count > 0)
                {
                    string LaneTransactions = "";
                    dsLaneTransactions.Tables[0].TableName = "LANE_TXN";
                    foreach (DataRow item in dsLaneTransactions.Tables[0].Rows)
                    {
                        // TXN_NO is "03" + TP_ID + LANE_ID + L or R + "MI" + the transaction time
                        // as yyyyMMddHHmmssffff. LaneDirectionID "1" gives L and any other value
                        // gives R; for example TP_ID 12, lane 05 and direction 1 give "031205LMI"
                        // followed by the 18-digit time.
                        item["TXN_NO"] = "03" + item["TP_ID"]?.ToString() + item["LANE_ID"]?.ToString() + (Convert.ToString(item["LaneDirectionID"]).Trim().Equals("1") ? "L" : "R") + "MI" + Convert.ToDateTime(item["TDateTime"]).ToString("yyyyMMddHHmmssffff");
                        Dictionary<string, string> dictParm2 = new Dictionary<string, string>();
                        // The same procedure is called per row with OperationType + 2 (1 becomes
                        // 3, 2 becomes 4) to store the generated TXN_NO against that lane
                        // transaction.
                        dictParm2.Add("OperationType", (OperationType + 2).ToString());
                        dictParm2.Add("TXNNumber", item["TXN_NO"].ToString());
                        dictParm2.Add("TransactionNumber", item["LaneTransactionNumber"].ToString());


                        DataSet ds = BL.GetDataTableByProcedure(dictParm2, "USP_QCT_Transaction_Get");
                        // A row counts as stored only when the first cell of the first returned
                        // row is "DONE". Other answers are logged and the row is left out of the
                        // XML.
                        if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows[0][0].ToString().Equals("DONE"))
                        {
                            // Builds a list with a leading comma, e.g. ",5001,5002". The comma is
                            // stripped with Substring(1) before the list is used.
                            LaneTransactions = LaneTransactions + "," + item["LaneTransactionNumber"].ToString();
                            Common.WriteLog("Data Fill in " + TollTransactionFileName + " Transaction Number=" + item["LaneTransactionNumber"].ToString(), true, LogSeverity.Info);
                            Common.WriteLog("Transaction Updated Successfully. Transaction Number = " + item["LaneTransactionNumber"].ToString(), true, LogSeverity.Info);
                        }
                        else
                        {
                            Common.WriteLog("Transaction Updatation failed. Transaction Number = " + item["LaneTransactionNumber"].ToString(), false, LogSeverity.Info);
                        }
                    }
                    // The XML is written when at least one row was confirmed, so the
                    // comma-prefixed list holds at least one number, for example ",123".
                    if (LaneTransactions.Length > 0)
                    {
                        // Keeps only the rows the procedure confirmed, by filtering the original
                        // table with an IN list of their lane transaction numbers.
                        DataRow[] rows = dsLaneTransactions.Tables[0].Select(" LaneTransactionNumber in (" + LaneTransactions.Substring(1) + ")");
                        if (rows.Length > 0)
                        {
                            DataTable dt = rows.CopyToDataTable();
                            dsLaneTransactions.Tables.Clear();
                            dsLaneTransactions.Tables.Add(dt);
                            dsLaneTransactions.Tables[0].TableName = "LANE_TXN";
                            // Removes the first three columns of the returned table, so they don't
                            // appear in the XML. The column order coming back from the procedure
                            // therefore decides what gets dropped.
                            dsLaneTransactions.Tables[0].Columns.RemoveAt(0);
                            dsLaneTransactions.Tables[0].AcceptChanges();
                            dsLaneTransactions.Tables[0].Columns.RemoveAt(0);
                            dsLaneTransactions.Tables[0].AcceptChanges();
                            dsLaneTransactions.Tables[0].Columns.RemoveAt(0);
                            dsLaneTransactions.Tables[0].AcceptChanges();
                            // Writes the data set as XML, with each row as a LANE_TXN element. The
                            // file goes into the same staging folder that both upload methods
                            // scan.
                            dsLaneTransactions.WriteXml(FastagBank.TranencFilePath + Config.Seperator + TollTransactionFileName);
                            Common.WriteLog("Total Transaction Updated Successfully. Transaction Number = " + LaneTransactions.Substring(1), true, LogSeverity.Info);


                        }
                    }
                }
                #endregion

            }
            catch (Exception ex)
            {

                Common.WriteLog("CreateQCTPackets(). Error=" + ex.ToString(), false, LogSeverity.FatalErr);
            }
            System.Threading.Thread.Sleep(10);
            IsPacketInProcess = false;
        }
        /// <summary>
        /// Upload Created QC packets on FTP
        /// </summary>
        /// <returns></returns>
        public static bool TransactionQCTPacketsUpload()
        {
            IsPacketInProcess = true;
            bool uploadedStatus = false;
            try
            {
                if (!Directory.Exists(FastagBank.TranencFilePath))
                {
                    Common.CreateDirectory(FastagBank.TranencFilePath);
                }
                // Unlike the toll upload, QC files are moved straight into the sent folder, with
                // no dated subfolder.
                if (!Directory.Exists(FastagBank.TransentFilePath))
                {
                    Common.CreateDirectory(FastagBank.TransentFilePath);
                }
                string remoteDirectory = Config.QctSftpPath;
                var transFileCount = Directory.GetFiles(FastagBank.TranencFilePath).Length;

                if (transFileCount > 0)
                {
                    // Uploads everything staged, including toll .gpg files, because both kinds
                    // share the staging folder.
                    string[] filePaths = System.IO.Directory.GetFiles(FastagBank.TranencFilePath, "*.*", System.IO.SearchOption.AllDirectories);
                    foreach (var item in filePaths)
                    {
                        System.IO.FileInfo fInfo = new System.IO.FileInfo(item);
                        bool uploaded = false;
                        if (Config.IsLinux)
                        {
                            uploaded = objSftpUpload.UploadFile(fInfo.FullName);
                        }
                        else
                        {
                            uploaded = objSftpUpload.UploadFile(fInfo.FullName);
                        }
                        // A failed upload leaves the file staged for the next run. A name
                        // collision in the sent folder makes MoveTo throw, and the catch then
                        // stops the loop.
                        if (uploaded.Equals(true))
                        {
                            Common.WriteLog("Uploaded File Name -" + fInfo.FullName, true, LogSeverity.Info);
                            uploaded = false;
                            uploadedStatus = true;
                            string destinationFile = FastagBank.TransentFilePath + Config.Seperator + fInfo.Name;
                            Common.WriteLog("Going to sent file -" + destinationFile, true, LogSeverity.Info);
                            fInfo.MoveTo(destinationFile);
                            Common.WriteLog("sent file successfully -" + destinationFile, true, LogSeverity.Info);
                        }
                        // One-second pause between files, matching the toll upload.
                        System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1));
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("TransactionPacketsUpload(). Error=" + ex.ToString(), false, LogSeverity.FatalErr);
            }
            IsPacketInProcess = false;
            return uploadedStatus;
        }
    }
}
