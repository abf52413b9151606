/*
 * Builds toll transaction files from database rows, encrypts them, gathers violation images and
 * sends files and images to SFTP, moving each local file through a chain of folders as it goes.
 * CreateTransactionPackets writes a .tol file into TranFilePath, puts its encrypted copy in
 * TranencFilePath and copies violation images into LaneImageUnprocessFilepath, while
 * CreateQCTPackets writes XML straight into TranencFilePath. TransactionPacketsUpload and
 * TransactionQCTPacketsUpload both drain TranencFilePath and move each sent file under
 * TransentFilePath; TransactionImageUpload sends the unprocessed image folder, and ImageMove files
 * images into dated folders. The packet and upload methods raise the static IsPacketInProcess flag
 * on entry and clear it on exit, and the Linux uploads share one NeonSftp instance. Every public
 * method catches its own exceptions, so callers learn of failure only from the logs or a false
 * return.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using PgpCore;
using TollXpertICD2._4Service.Helper;
using static TollXpertICD2._4Service.Helper.ConfigHelper;

namespace TollXpertICD2._4Service.Logic
{
    public class PacketProcessing
    {
        /// <summary>
        /// One instance shared by every Linux upload in this class, for the life of the process;
        /// those calls pass only local paths, so the remote location is settled inside NeonSftp.
        /// </summary>
        public static NeonSftp objSftpUpload = new NeonSftp();
        /// <summary>
        /// Set to true on entry and false on exit by the two packet builders and the three upload
        /// methods. Each of them catches exceptions before the reset, so a failure does not leave
        /// the flag raised. Methods here only write it, never read it.
        /// </summary>
        public static bool IsPacketInProcess = false;

        /// <summary>
        /// This is used to transger tag reading data
        /// </summary>
        public static void DataTransfer()
        {
            try
            {
                // Runs a single stored procedure and reports through the log alone; nothing is
                // returned to the caller.
                Common.WriteLog("Goint to data transfer.", true, (int)LogType.GeneralFileApi);

                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("TransactionNo", "1");

                // IsCloseToll "0" picks the open-toll procedure and any other value picks the _SI_
                // variant. Success is judged only by the first table having rows, so an empty or
                // null result is logged as a failure.
                DataSet ds = BL.GetDataTableByProcedure(param, Config.IsCloseToll.Equals("0") ? "USP_Fastag_DataTransfer_IU" : "USP_Fastag_DataTransfer_SI_IU", (int)DbOperations.MasterDB);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    Common.WriteLog("Data transfer successs.", true, (int)LogType.GeneralFileApi);
                }
                else
                {
                    Common.WriteLog("Data transfer(). Error= procedure.", false, (int)LogType.GeneralFileApi);
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("DataTransfer(). Error=" + ex.ToString(), false, (int)LogType.GeneralFileApi);
            }
        }

        /// <summary>
        /// This is used to creating transactional file packets.
        /// </summary>
        public static void CreateTransactionPackets()
        {
            // Raised before the try so that the catch at the end, followed by the reset, always
            // clears it.
            IsPacketInProcess = true;
            try
            {
                // Front-to-rear image name pairs for violation rows. They are processed only after
                // the file, encryption and archive steps finish without an exception, since any
                // throw jumps to the outer catch.
                Dictionary<string, string> dicImages = new Dictionary<string, string>();
                string Details = string.Empty;
                string FileHeaderInfo = string.Empty;
                string FileTrailerInfo = string.Empty;
                string TransectionNo = string.Empty;
                string Lanel = string.Empty;

                string strFolderPath = string.Empty;




                // The folder must exist before File.Create below writes the blank file into it.
                Common.CreateDirectory(FastagBank.TranFilePath);

                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("PLAZAID", "1");

                DataTable objFastagTran = new DataTable();
                // PLAZAID is fixed at "1". With no rows, no file is written, but the .gpg sweep
                // near the end still runs.
                DataSet ds = BL.GetDataTableByProcedure(param, "USP_Fastag_Transaction_Get", (int)DbOperations.MasterDB);
                if (ds != null && ds.Tables.Count > 0)
                {
                    objFastagTran = ds.Tables[0];
                }


                if (objFastagTran != null && objFastagTran.Rows.Count > 0)
                {
                    DateTime dt1 = DateTime.Now;
                    strFolderPath = string.Empty;
                    // Example: SftpFolderName "ORG", HeaderFileElement "DST", at 2024-03-15
                    // 10:30:00 gives "ORG_DST_20240315_103000.tol". The same dt1 feeds the header
                    // time and the database FileCreationDateTime, so the name, header and record
                    // agree.
                    string strFileName = String.Format("{0}_{1}_{2:yyyyMMdd}_{3:HHmmss}.tol", FastagBank.SftpFolderName, FastagBank.HeaderFileElement, dt1, dt1);

                    strFolderPath = FastagBank.TranFilePath + Config.Seperator + strFileName;

                    System.IO.FileStream to = null; // to is used to create  file

                    // A blank file is created only when none exists; a file already present under
                    // the same second-level name is appended to, not replaced.
                    if (!System.IO.File.Exists(strFolderPath))
                    {
                        // Create a file to write to.
                        using (to = System.IO.File.Create(strFolderPath))
                        {
                            Common.WriteLog("CreateTransactionPackets() Create blank Toll File. File Name = " + strFolderPath, true, (int)LogType.GeneralFileApi);

                        }
                    }
                    else
                    {
                        Common.WriteLog("CreateTransactionPackets() Already exist Toll File. File Name = " + strFolderPath, true, (int)LogType.GeneralFileApi);
                    }

                    // Counts every row, violation or not; the same count goes into the header, the
                    // trailer and RecordCount.
                    int RowsCount = objFastagTran.Rows.Count;

                    string BatchID;


                    // Read from a second DateTime.Now call, so it can fall in a later second than
                    // dt1. Example: "240315103000".
                    BatchID = DateTime.Now.ToString("yyMMddHHmmss");

                    // Opened in Append mode; the using declaration below disposes the writer when
                    // the method leaves this block.
                    to = System.IO.File.Open(strFolderPath, System.IO.FileMode.Append);
                    // The using declaration also closes the file when a row throws below.
                    using System.IO.StreamWriter txtFile = new System.IO.StreamWriter(to); //txtFile is used to Writethe file

                    // With RowsCount 25 this writes "#HEADER,ORG,DST,TOLL,2024/03/15
                    // 10:30:00,0000000025,0000000000,240315103000". No newline follows it here;
                    // the newline written before each record separates the lines.
                    FileHeaderInfo = String.Format("#HEADER,{0},{1},TOLL,{2:yyyy/MM/dd HH:mm:ss},{3},{4},{5}",
                        FastagBank.SftpFolderName,
                        FastagBank.HeaderFileElement,
                         dt1,
                         RowsCount.ToString().PadLeft(10, '0'), //14 - TransactionCount
                         "0000000000",
                         BatchID
                         );
                    // For 25 rows: "#TRAILER,0000000025". Counts over ten digits are not padded
                    // and keep their full length.
                    FileTrailerInfo = "#TRAILER," + RowsCount.ToString().PadLeft(10, '0');

                    txtFile.Write(FileHeaderInfo);

                    // Each row becomes one comma-separated record line; its first seven fields are
                    // the transaction number, zone, lane, transaction time, violation flag,
                    // exemption flag and card.
                    foreach (DataRow dr in objFastagTran.Rows)
                    {
                        Details = string.Empty;

                        // only violation data
                        int i = Convert.ToInt32(dr["IsViolation"]);
                        // Only rows whose IsViolation converts to 1 queue images. TryAdd keeps the
                        // first rear name seen for a front name.
                        if (i.Equals(1))
                        {
                            // Front image name is the key and rear image name is the value. A
                            // repeated front name, such as a blank one, is queued once.
                            dicImages.TryAdd(Convert.ToString(dr["FRIMAGENAME"]), Convert.ToString(dr["REARVIMAGENAME"]));
                        }


                        // Written before each record rather than after, so the header line is
                        // closed and no blank line appears between records.
                        txtFile.Write(Environment.NewLine);
                        //File details information
                        Details = String.Format("{0},{1},{2},{3},{4},{5},{6},",
                            Convert.ToString(dr["FastagTransactionNumber"]), //1
                            FastagBank.TollZoneID,  //2
                            Convert.ToString(dr["LaneID"]), //3
                            Convert.ToDateTime(dr["TDateTime"]).ToString("yyyy/MM/dd HH:mm:ss"), //4
                            Convert.ToString(dr["IsViolation"]),  //5
                            Convert.ToInt32(dr["ExemptionID"]) > 0 ? "1" : "0", //6
                            Convert.ToString(dr["CardID"]));  //7

                        // IsCloseToll "0" writes the open-toll layout ending in type letter P; any
                        // other value writes the closed layout ending in D, which adds entry
                        // plaza, entry lane and entry time. Field 6 is "1" whenever ExemptionID is
                        // above zero.
                        if (Config.IsCloseToll.Equals("0"))
                        {
                            // A blank or whitespace TagReadTime gives an empty field 8. Fields 12
                            // and 14 are the transaction time less one second: 10:30:00 becomes
                            // 10:29:59.
                            Details = Details + String.Format("{0},{1},{2},{3},{4},{5},{6},O,N,0,,,,,{7},0,,,{8},P,0,0,0,,,,,,,,,,",
                          string.IsNullOrWhiteSpace(dr["TagReadTime"].ToString().Trim()) == true ? "" : Convert.ToDateTime(dr["TagReadTime"]).ToString("yyyy/MM/dd HH:mm:ss"),  //8
                          dr["TCClassID"],  //9
                          dr["AVCClassID"],  //10
                          dr["FRIMAGENAME"],  //11
                          Convert.ToDateTime(dr["TDateTime"]).AddSeconds(-1).ToString("yyyy/MM/dd HH:mm:ss"),  //12
                          dr["REARVIMAGENAME"],  //13
                          Convert.ToDateTime(dr["TDateTime"]).AddSeconds(-1).ToString("yyyy/MM/dd HH:mm:ss"), //14
                          dr["VehicleNumber"],  //15
                          Convert.ToDateTime(dr["TDateTime"]).ToString("yyyy/MM/dd HH:mm:ss")); //16
                        }
                        else
                        {
                            // EntryTxnts goes through Convert.ToDateTime, so each row in this
                            // layout needs a convertible entry time.
                            Details = Details + String.Format("{0},{1},{2},{3},{4},{5},{6},O,N,0,,,,,{7},0,{8},{9},{10},D,0,0,0,,,,,,,,,,",
                          string.IsNullOrWhiteSpace(dr["TagReadTime"].ToString().Trim()) == true ? "" : Convert.ToDateTime(dr["TagReadTime"]).ToString("yyyy/MM/dd HH:mm:ss"),  //8
                          dr["TCClassID"],  //9
                          dr["AVCClassID"],  //10
                          dr["FRIMAGENAME"],  //11
                          Convert.ToDateTime(dr["TDateTime"]).AddSeconds(-1).ToString("yyyy/MM/dd HH:mm:ss"),  //12
                          dr["REARVIMAGENAME"],  //13
                          Convert.ToDateTime(dr["TDateTime"]).AddSeconds(-1).ToString("yyyy/MM/dd HH:mm:ss"), //14
                          dr["VehicleNumber"],  //15
                          Convert.ToString(dr["EntryPlazaID"]),  //16
                          Convert.ToString(dr["EntryLaneID"]), //17
                          Convert.ToDateTime(dr["EntryTxnts"]).ToString("yyyy/MM/dd HH:mm:ss")); //18
                        }




                        // Each record ends with the run of empty trailing fields and a comma; the
                        // line break comes from the next write.
                        txtFile.Write(Details);

                        // TransectionNo collects LaneTransactionNumber values as "101,102,103" for
                        // the database record and the log. Lanel concatenates
                        // FastagTransactionNumber values with no separator and is read here only
                        // for its length.
                        if (Lanel.Length > 0)
                        {
                            Lanel += dr["FastagTransactionNumber"].ToString();
                            TransectionNo = TransectionNo + "," + dr["LaneTransactionNumber"].ToString();
                        }
                        else
                        {
                            Lanel = dr["FastagTransactionNumber"].ToString();
                            TransectionNo += dr["LaneTransactionNumber"].ToString();
                        }
                    }

                    // Puts the trailer on its own line and ends the file with a newline.
                    txtFile.Write(Environment.NewLine);
                    txtFile.Write(FileTrailerInfo);

                    txtFile.Write(Environment.NewLine);

                    // Closing the writer before encryption makes sure every record has reached the
                    // disk before the encrypter reads the file.
                    txtFile.Close();
                    to.Close();

                    Common.WriteLog("CreateTransactionPackets() Data Fill in " + strFolderPath + " Transaction Number=" + TransectionNo, true, (int)LogType.GeneralFileApi);
                    Common.WriteLog("File - " + strFileName + " Create Sucesfully. Transaction Count=" + RowsCount.ToString(), true, (int)LogType.GeneralFileApi);

                    //Enc. of toll file
                    {
                        bool blnSuccess = false;

                        {
                            string EncFolderName = "";

                            // The CON path calls Common.EncryptFile and takes the output to be the
                            // input path plus ".gpg". The other path runs PgpIntegration
                            // synchronously by blocking on Wait and uses the path it returns; an
                            // empty string means failure.
                            if (Config.GpgIntegType == (int)IntegrationType.CON)
                            {
                                blnSuccess = Common.EncryptFile(strFolderPath);
                                if (blnSuccess)
                                {
                                    EncFolderName = strFolderPath + ".gpg";
                                }
                            }
                            else
                            {
                                PgpIntegration objEncrypt = new PgpIntegration();
                                Task<string> tskFiles = objEncrypt.EncryptFile(strFolderPath, (int)LogType.GeneralFileApi);
                                tskFiles.Wait();
                                string EncryptedFile = tskFiles.Result;
                                // The batch is recorded in the database only on this
                                // PgpIntegration path.
                                if (EncryptedFile.Length > 0)
                                {
                                    blnSuccess = true;
                                    EncFolderName = EncryptedFile;

                                    param.Clear();
                                    // SQL parameter names get an "@" prefix unless the server is
                                    // MySql.
                                    string strPerfix = Config.ServerDbType == DbConnectionType.MySql ? "" : "@";
                                    param.Add(strPerfix + "PlazaID", FastagBank.PlazaID.ToString());
                                    param.Add(strPerfix + "BatchID", BatchID);
                                    param.Add(strPerfix + "TransHID", BatchID);
                                    param.Add(strPerfix + "OriginatingAgency", FastagBank.SftpFolderName);
                                    param.Add(strPerfix + "DestinationAgency", FastagBank.HeaderFileElement);
                                    param.Add(strPerfix + "FileType", ".toll");
                                    param.Add(strPerfix + "FileCreationDateTime", dt1.ToString("yyyy-MM-dd HH:mm:ss"));
                                    param.Add(strPerfix + "RecordCount", RowsCount.ToString());
                                    param.Add(strPerfix + "TotalAmount", "0");
                                    param.Add(strPerfix + "TransactionNumber", TransectionNo);
                                    param.Add(strPerfix + "FileName", strFileName);

                                    int RetVal = 0; //to get return value from database

                                    // A return above zero is logged as success. A failure is only
                                    // logged, and the file still moves on below.
                                    RetVal = BL.ExecuteProcedure(param, "USP_Fastag_Transaction_IU", (int)DbOperations.MasterDB);
                                    if (RetVal > 0)
                                    {
                                        Common.WriteLog("Transaction Update success. TransactionCount=" + RetVal.ToString(), true, (int)LogType.GeneralFileApi);
                                    }
                                    else
                                    {
                                        Common.WriteLog("Transaction Update failed. TransactionCount=" + RetVal.ToString(), true, (int)LogType.GeneralFileApi);
                                    }
                                }
                            }

                            // The encrypted file is copied to TranencFilePath without overwrite,
                            // then deleted. If a file of that name already exists there, CopyTo
                            // throws and the outer catch ends the run, skipping the archive and
                            // image steps.
                            if (blnSuccess)
                            {
                                if (System.IO.File.Exists(EncFolderName))
                                {
                                    System.IO.FileInfo enfilepath = new System.IO.FileInfo(EncFolderName);
                                    string destinationpath = (FastagBank.TranencFilePath + Config.Seperator + enfilepath.Name);
                                    enfilepath.CopyTo(destinationpath);
                                    enfilepath.Delete();
                                }
                                else
                                {
                                    Common.WriteLog("CreateTransactionPackets(). Encrypted file not found. " + EncFolderName, false, (int)LogType.GeneralFileApi);
                                }

                            }

                            //Move to sent directory
                            if (System.IO.File.Exists(strFolderPath))
                            {
                                // Runs whether or not encryption succeeded. The plain .tol is
                                // copied with overwrite into a dated archive folder under
                                // TranFilePath, then deleted.
                                System.IO.FileInfo file = new System.IO.FileInfo(strFolderPath);
                                // The folder name comes from a fresh DateTime.Now, e.g.
                                // "15-03-2024".
                                string destinationpath = (FastagBank.TranFilePath + Config.Seperator + DateTime.Now.ToString("dd-MM-yyyy"));
                                if (!System.IO.Directory.Exists(destinationpath))
                                {
                                    Common.CreateDirectory(destinationpath);
                                }

                                file.CopyTo(destinationpath + Config.Seperator + file.Name, true);
                                file.Delete();
                            }
                        }
                    }


                }

                // IsNH2 "0" searches the single Snap layout; any other value searches the NH2
                // layout with separate front and rear roots. A one-second pause follows each pair.
                if (dicImages.Count() > 0)
                {

                    foreach (var item in dicImages)
                    {
                        if (Config.IsNH2.Equals("0"))
                        {
                            MoveViolationImage1(Convert.ToString(item.Key), Convert.ToString(item.Value));
                        }
                        else
                        {
                            MoveViolationImageNH2(Convert.ToString(item.Key), Convert.ToString(item.Value));
                        }
                        System.Threading.Thread.Sleep(1000);
                    }

                }

                // Moves any .gpg left at the top level of TranFilePath into TranencFilePath with
                // overwrite, including files left by earlier runs. Errors here are swallowed
                // without logging.
                try
                {
                    // Move files to enc directory if file found
                    if (System.IO.Directory.Exists(FastagBank.TranFilePath))
                    {
                        string[] getfilename = System.IO.Directory.GetFiles(FastagBank.TranFilePath, "*.gpg");
                        if (getfilename.Count() > 0)
                        {
                            foreach (string item in getfilename)
                            {

                                System.IO.FileInfo file = new System.IO.FileInfo(item);
                                string destinationpath = (FastagBank.TranencFilePath + Config.Seperator + file.Name);
                                file.CopyTo(destinationpath, true);
                                file.Delete();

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
                // An exception anywhere above lands here, so later steps such as the image copies
                // are skipped for that run.
                Common.WriteLog("CreateTransactionPackets(). Error=" + ex.ToString(), false, (int)LogType.GeneralFileApi);
            }

            // Pauses briefly, then clears the flag whether or not the run succeeded.
            System.Threading.Thread.Sleep(10);
            IsPacketInProcess = false;
        }

        /// <summary>
        /// Folder parts are read from fixed positions in the front name: 2-3 lane, 4 shift, 5-6
        /// day, 7-8 month, 9-10 year. Example "XX031150324" gives lane "03", shift "1" and date
        /// "2024-03-15". The rear image is searched in the same folder. A name shorter than 11
        /// characters makes Substring throw, which is caught and logged, so nothing is copied for
        /// that pair.
        /// </summary>
        public static void MoveViolationImage1(string FRImage, string RRImage)
        {
            try
            {
                string shiftId = FRImage.Substring(4, 1);
                string dateFormation1 = "20" + FRImage.Substring(9, 2) + "-" + FRImage.Substring(7, 2) + "-" + FRImage.Substring(5, 2);
                string lanen = FRImage.Substring(2, 2);

                // Example: TransactionImagePath +
                // ProjectName/PlazaName/Snap/2024-03-15/Lane03/Shift(1)/.
                string folder1 = Config.TransactionImagePath + FastagBank.ProjectName + "/" + FastagBank.PlazaName + "/" + "Snap/" + dateFormation1 + "/Lane" + lanen + "/Shift(" + shiftId + ")/";

                bool isFound = false;

                // Validate Source Directory
                if (!System.IO.Directory.Exists(folder1))
                {
                    // A missing folder ends the method after logging, for both images of the pair.
                    Common.WriteLog("Image directory not found of this location =" + folder1, true, (int)LogType.GeneralImageMover);

                    return;
                }

                // Search Image From source path in all folder
                isFound = false;
                // Matches the name anywhere inside a file name and searches every subfolder. An
                // empty name gives the pattern "**", which matches every file in the tree.
                var files = System.IO.Directory.GetFiles(folder1, "*" + FRImage + "*", System.IO.SearchOption.AllDirectories);

                if (files.Length > 0) //
                {
                    isFound = true;
                    foreach (string file in files)
                    {
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(file);
                        if (!System.IO.Directory.Exists(FastagBank.LaneImageUnprocessFilepath))
                        {
                            Common.CreateDirectory(FastagBank.LaneImageUnprocessFilepath);
                        }
                        string destinationpath = System.IO.Path.Combine(FastagBank.LaneImageUnprocessFilepath, fileInfo.Name);

                        // Copies flatten the tree by file name with overwrite, so same-named files
                        // from different subfolders end up as one. Source files are left in place.
                        fileInfo.CopyTo(destinationpath, true);
                    }
                }

                if (!isFound)
                {
                    Common.WriteLog("SearchImage() " + FRImage + " Image not found. Loc=" + folder1, true, (int)LogType.GeneralImageMover);
                }

                // Search rear image from source path in all folder
                isFound = false;
                // Reuses the same folder, so the rear image is found only under the folder worked
                // out from the front name.
                files = System.IO.Directory.GetFiles(folder1, "*" + RRImage + "*", System.IO.SearchOption.AllDirectories);

                if (files.Length > 0)
                {
                    isFound = true;
                    foreach (string file in files)
                    {
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(file);
                        if (!System.IO.Directory.Exists(FastagBank.LaneImageUnprocessFilepath))
                        {
                            Common.CreateDirectory(FastagBank.LaneImageUnprocessFilepath);
                        }
                        string destinationpath = System.IO.Path.Combine(FastagBank.LaneImageUnprocessFilepath, fileInfo.Name);

                        fileInfo.CopyTo(destinationpath, true);
                    }
                }

                if (!isFound)
                {
                    Common.WriteLog("SearchImage() " + RRImage + " Image not found. Loc1=" + folder1, true, (int)LogType.GeneralImageMover);
                }

            }
            catch (Exception ex)
            {
                Common.WriteLog("SearchImage() error=" + ex.Message, true, (int)LogType.GeneralImageMover);
            }
        }

        /// <summary>
        /// Parses the front name exactly as MoveViolationImage1 does, but builds two roots. Front
        /// images come from the LPICImage subfolder and rear images from ICSImage, each with year
        /// and month levels above the dated folder.
        /// </summary>
        public static void MoveViolationImageNH2(string FRImage, string RRImage)
        {
            try
            {

                string shiftId = FRImage.Substring(4, 1);
                string dateFormation1 = "20" + FRImage.Substring(9, 2) + "-" + FRImage.Substring(7, 2) + "-" + FRImage.Substring(5, 2);
                string lanen = FRImage.Substring(2, 2);
                // Despite the name, this holds only the four-digit year, e.g. "2024"; mmdd holds
                // only the month, e.g. "03".
                string yyddmmdd = "20" + FRImage.Substring(9, 2);
                string mmdd = FRImage.Substring(7, 2);
                // Example: TransactionImagePath +
                // ProjectName/PlazaName/<LPICImage>/2024/03/2024-03-15/Lane03/Shift(1).
                string folder1 = Config.TransactionImagePath + FastagBank.ProjectName + "/" + FastagBank.PlazaName + "/" + Config.LPICImage + "/" + yyddmmdd + "/" + mmdd + "/" + dateFormation1 + "/Lane" + lanen + "/Shift(" + shiftId + ")";

                bool isFound = false;

                // Validate Source Directory
                if (!System.IO.Directory.Exists(folder1))
                {
                    Common.WriteLog("Image directory not found of this location =" + folder1, true, (int)LogType.GeneralImageMover);
                    // Only the front folder is checked. A missing rear folder makes GetFiles at
                    // 474 throw, which is caught and logged.
                    return;
                }

                // Search Image From source path in all folder
                isFound = false;
                var files = System.IO.Directory.GetFiles(folder1, "*" + FRImage + "*", System.IO.SearchOption.AllDirectories);

                if (files.Length > 0) //
                {
                    isFound = true;
                    foreach (string file in files)
                    {
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(file);
                        if (!System.IO.Directory.Exists(FastagBank.LaneImageUnprocessFilepath))
                        {
                            Common.CreateDirectory(FastagBank.LaneImageUnprocessFilepath);
                        }
                        string destinationpath = System.IO.Path.Combine(FastagBank.LaneImageUnprocessFilepath, fileInfo.Name);

                        fileInfo.CopyTo(destinationpath, true);
                    }
                }

                if (!isFound)
                {
                    Common.WriteLog("MoveViolationImageNH2() " + FRImage + " Image not found. Loc=" + folder1, true, (int)LogType.GeneralImageMover);
                }
                isFound = false;
                // The same date, lane and shift tail is placed under ICSImage for the rear image.
                folder1 = Config.TransactionImagePath + FastagBank.ProjectName + "/" + FastagBank.PlazaName + "/" + Config.ICSImage + "/" + yyddmmdd + "/" + mmdd + "/" + dateFormation1 + "/Lane" + lanen + "/Shift(" + shiftId + ")";
                files = System.IO.Directory.GetFiles(folder1, "*" + RRImage + "*", System.IO.SearchOption.AllDirectories);

                if (files.Length > 0) //
                {
                    isFound = true;
                    foreach (string file in files)
                    {
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(file);
                        if (!System.IO.Directory.Exists(FastagBank.LaneImageUnprocessFilepath))
                        {
                            Common.CreateDirectory(FastagBank.LaneImageUnprocessFilepath);
                        }
                        string destinationpath = System.IO.Path.Combine(FastagBank.LaneImageUnprocessFilepath, fileInfo.Name);

                        // Flattened copies with overwrite, as in the front-image loop; sources
                        // stay put.
                        fileInfo.CopyTo(destinationpath, true);
                    }
                }

                if (!isFound)
                {
                    Common.WriteLog("MoveViolationImageNH2() " + RRImage + " Image not found. Loc1=" + folder1, true, (int)LogType.GeneralImageMover);
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("MoveViolationImageNH2() error=" + ex.Message, true, (int)LogType.GeneralImageMover);
            }
        }

        /// <summary>
        /// This is used to upload Transactional packets.
        /// </summary>
        /// <returns></returns>
        public static bool TransactionPacketsUpload()
        {
            // Returns true when at least one file uploaded, even if others failed.
            IsPacketInProcess = true;

            bool blnSucess = false;
            try
            {
                // Sent files go into a folder named for today's date under TransentFilePath, e.g.
                // ".../15-03-2024".
                string Destinationpath = FastagBank.TransentFilePath + Config.Seperator + DateTime.Now.ToString("dd-MM-yyyy");

                if (!System.IO.Directory.Exists(FastagBank.TranencFilePath))
                    Common.CreateDirectory(FastagBank.TranencFilePath);
                if (!System.IO.Directory.Exists(Destinationpath))
                    Common.CreateDirectory(Destinationpath);



                // Used only on the non-Linux path; the Linux call passes no remote path.
                string SftpPath = Config.SftpTransactionsPath;
                {

                    // The check looks only at the top level, but the listing below also includes
                    // subfolders. Files that exist only in subfolders are therefore not sent.
                    if (System.IO.Directory.GetFiles(FastagBank.TranencFilePath).Count() > 0)
                    {
                        // This folder also receives the QCT XML files, so this method sends those
                        // too, to the transactions path.
                        var files = System.IO.Directory.GetFiles(FastagBank.TranencFilePath, "*.*", System.IO.SearchOption.AllDirectories);
                        foreach (var item in files)
                        {
                            System.IO.FileInfo fileInfo = new System.IO.FileInfo(item);
                            bool blnSuccess1 = false;
                            if (Config.IsLinux)
                            {
                                blnSuccess1 = objSftpUpload.UploadFile(fileInfo.FullName);
                            }
                            else
                            {
                                blnSuccess1 = SftpUploadDownload.UploadToSFTP(fileInfo.FullName, SftpPath, (int)LogType.GeneralFileApi);
                            }

                            // Only uploaded files are moved. A failed file stays in
                            // TranencFilePath and is tried again on the next call.
                            if (blnSuccess1.Equals(true))
                            {
                                Common.WriteLog("Uploaded File Name -" + fileInfo.FullName, true, (int)LogType.GeneralFileApi);

                                blnSuccess1 = false;
                                blnSucess = true;

                                var destinationfile = Destinationpath + Config.Seperator + fileInfo.Name;
                                Common.WriteLog("Going to sent file -" + destinationfile, true, (int)LogType.GeneralFileApi);

                                // MoveTo throws if the destination file exists. The outer catch
                                // then ends the loop, and the remaining files wait for a later
                                // call.
                                fileInfo.MoveTo(destinationfile);
                                Common.WriteLog("sent file successfully -" + destinationfile, true, (int)LogType.GeneralFileApi);

                            }

                            System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1));  // Wait one second before the next file.
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("TransactionPacketsUpload(). Error=" + ex.ToString(), false, (int)LogType.General);
            }
            IsPacketInProcess = false;
            return blnSucess;
        }

        /// <summary>
        /// Sends the whole unprocessed image folder in one call and returns that call's result; an
        /// empty folder returns false. Files are not moved or deleted here.
        /// </summary>
        public static bool TransactionImageUpload()
        {
            IsPacketInProcess = true;
            bool blnSucess = false;
            try
            {
                string SftpPath = Config.SftpImagesPath;
                string values = FastagBank.LaneImageUnprocessFilepath;
                if (!System.IO.Directory.Exists(values))
                {
                    Common.CreateDirectory(values);
                }

                bool blnSuccess = false;

                // Counts only top-level files when deciding whether to upload.
                if (System.IO.Directory.GetFiles(values).Count() > 0)
                {

                    if (Config.IsLinux)
                    {
                        // The whole folder is passed for upload at once, not file by file.
                        blnSuccess = objSftpUpload.UploadFile(values, SftpPath);
                    }
                    else
                    {
                        blnSuccess = SftpUploadDownload.UploadToSFTP(values, SftpPath, (int)LogType.GeneralFileApi);
                    }
                }
                blnSucess = blnSuccess;
            }
            catch (Exception ex)
            {
                Common.WriteLog("TransactionImageUpload(). Error=" + ex.ToString(), false, (int)LogType.General);
            }

            System.Threading.Thread.Sleep(10);
            IsPacketInProcess = false;
            return blnSucess;

        }

        /// <summary>
        /// Files every image under FilePath into LaneImageProcessFilePath/&lt;date&gt;/&lt;name of
        /// the image's parent folder&gt;. The date is read from characters 5-10 of the file name in
        /// day-month-year order. Example: "XX031150324.jpg" in folder "Lane03" goes to
        /// ".../15-03-2024/Lane03/XX031150324.jpg".
        /// </summary>
        public static void ImageMove(string FilePath)
        {
            try
            {
                var files = System.IO.Directory.GetFiles(FilePath, "*.*", System.IO.SearchOption.AllDirectories);

                if (files.Length > 0) //
                {

                    foreach (var file in files)
                    {
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(file);
                        // Names shorter than 11 characters make Substring throw, which stops the
                        // whole loop through the catch and leaves later files unmoved.
                        string dateFormation1 = fileInfo.Name.Substring(5, 2) + "-" + fileInfo.Name.Substring(7, 2) + "-20" + fileInfo.Name.Substring(9, 2);

                        if (!System.IO.Directory.Exists(System.IO.Path.Combine(FastagBank.LaneImageProcessFilePath + Config.Seperator + dateFormation1, fileInfo.Directory.Name)))
                        {
                            Common.CreateDirectory(System.IO.Path.Combine(FastagBank.LaneImageProcessFilePath + Config.Seperator + dateFormation1, fileInfo.Directory.Name));
                        }
                        // When the destination already has the file, the source is deleted without
                        // copying, so the existing copy is kept.
                        if (!System.IO.File.Exists(System.IO.Path.Combine(FastagBank.LaneImageProcessFilePath + Config.Seperator + dateFormation1, fileInfo.Directory.Name) + Config.Seperator + fileInfo.Name))
                        {
                            string destinationpath = System.IO.Path.Combine(FastagBank.LaneImageProcessFilePath + Config.Seperator + dateFormation1, fileInfo.Directory.Name) + Config.Seperator + fileInfo.Name;
                            fileInfo.CopyTo(destinationpath);
                            fileInfo.Delete();
                        }
                        else
                        {
                            fileInfo.Delete();
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("ImageMove(). Error=" + ex.ToString(), false, (int)LogType.General);
            }
        }

        /// <summary>
        /// QCT file creation
        /// </summary>
        /// <param name="OperationType"></param>
        public static void CreateQCTPackets(int OperationType)
        {
            IsPacketInProcess = true;
            try
            {


                // The XML goes straight into the folder the upload methods drain, with no separate
                // encryption step.
                Common.CreateDirectory(FastagBank.TranencFilePath);

                string fileName = (OperationType.Equals(1) ? "" : "A") + FastagBank.PlazaID.ToString().PadLeft(3, '0') + "01_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xml";

                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("OperationType", OperationType.ToString());
                param.Add("TXNNumber", "");
                param.Add("TransactionNumber", "0");

                // The first call lists candidate rows, with TXNNumber empty and TransactionNumber
                // "0".
                DataSet ds = BL.GetDataTableByProcedure(param, "USP_QCT_Transaction_Get", (int)DbOperations.MasterDB);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    string Values = "";

                    // Renamed so WriteXml emits one LANE_TXN element per row.
                    ds.Tables[0].TableName = "LANE_TXN";

                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        // Example: TP_ID "5", LANE_ID "2", direction "1" and time 2024-03-15
                        // 10:30:00.1234 give "0352LMI202403151030001234". Any direction other than
                        // "1" gives "R". The value is stored back into the row, so it appears in
                        // the XML.
                        dr["TXN_NO"] = "03" + dr["TP_ID"]?.ToString() + dr["LANE_ID"]?.ToString() + (Convert.ToString(dr["LaneDirectionID"]).Trim().Equals("1") ? "L" : "R") + "MI" + Convert.ToDateTime(dr["TDateTime"]).ToString("yyyyMMddHHmmssffff");

                        Dictionary<string, string> param1 = new Dictionary<string, string>();
                        // A per-row call with OperationType + 2 registers the TXN_NO. A first cell
                        // of "DONE" marks the row as accepted. A result table with no rows makes
                        // Rows[0] throw, ending the method through the catch with no XML written.
                        param1.Add("OperationType", (OperationType + 2).ToString());
                        param1.Add("TXNNumber", dr["TXN_NO"].ToString());
                        param1.Add("TransactionNumber", dr["LaneTransactionNumber"].ToString());
                        DataSet ds1 = BL.GetDataTableByProcedure(param1, "USP_QCT_Transaction_Get", (int)DbOperations.MasterDB);
                        if (ds1 != null && ds1.Tables.Count > 0 && ds1.Tables[0].Rows[0][0].ToString().Equals("DONE"))
                        {
                            Values = Values + "," + dr["LaneTransactionNumber"].ToString();

                            Common.WriteLog("Data Fill in " + fileName + " Transaction Number=" + dr["LaneTransactionNumber"].ToString(), true, (int)LogType.GeneralFileApi);
                            Common.WriteLog("Transaction Updated Successfully. Transaction Number = " + dr["LaneTransactionNumber"].ToString(), true, (int)LogType.GeneralFileApi);

                        }
                        else
                        {
                            Common.WriteLog("Transaction Updatation failed. Transaction Number = " + dr["LaneTransactionNumber"].ToString(), false, (int)LogType.GeneralFileApi);
                        }

                    }

                    // Values starts with a comma and holds a number for each row answered
                    // "DONE". Substring(1) below drops that leading comma.
                    if (Values.Length > 0)
                    {

                        // Builds a filter such as " LaneTransactionNumber in (101,102)" from the
                        // accepted numbers, inserted as they are.
                        var rows = ds.Tables[0].Select(" LaneTransactionNumber in (" + Values.ToString().Substring(1) + ")");
                        if (rows.Length > 0)
                        {
                            // The copy keeps only accepted rows, including the TXN_NO values set
                            // in the loop.
                            DataTable objDatatable = rows.CopyToDataTable();

                            ds.Tables.Clear();
                            ds.Tables.Add(objDatatable);

                            ds.Tables[0].TableName = "LANE_TXN";
                            // The three leading columns of the copied table are removed one at a
                            // time, so whatever columns the procedure returns first never reach
                            // the XML.
                            ds.Tables[0].Columns.RemoveAt(0);
                            ds.Tables[0].AcceptChanges();
                            ds.Tables[0].Columns.RemoveAt(0);
                            ds.Tables[0].AcceptChanges();
                            ds.Tables[0].Columns.RemoveAt(0);
                            ds.Tables[0].AcceptChanges();

                            // Written under the name built at the start, so its timestamp is the
                            // method's start time, not the write time.
                            ds.WriteXml(FastagBank.TranencFilePath + Config.Seperator + fileName);
                            Common.WriteLog("Total Transaction Updated Successfully. Transaction Number = " + Values.ToString().Substring(1), true, (int)LogType.GeneralFileApi);
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                Common.WriteLog("CreateQCTPackets(). Error=" + ex.ToString(), false, (int)LogType.General);
            }

            // Clears the flag after a short pause, whether or not a file was written.
            System.Threading.Thread.Sleep(10);
            IsPacketInProcess = false;
        }

        /// <summary>
        /// QCT file upload to sftp
        /// </summary>
        /// <returns></returns>
        public static bool TransactionQCTPacketsUpload()
        {
            // Works like TransactionPacketsUpload but sends to QctSftpPath and moves sent files
            // directly into TransentFilePath, with no dated subfolder. Because it drains the same
            // TranencFilePath, it also sends the encrypted toll files found there.
            IsPacketInProcess = true;
            bool blnSucess = false;
            try
            {
                // Both folders are created when missing, so the move after a successful upload has
                // a target.
                if (!System.IO.Directory.Exists(FastagBank.TranencFilePath))
                    Common.CreateDirectory(FastagBank.TranencFilePath);
                if (!System.IO.Directory.Exists(FastagBank.TransentFilePath))
                    Common.CreateDirectory(FastagBank.TransentFilePath);



                string SftpPath = Config.QctSftpPath;
                {
                    var getfileList = System.IO.Directory.GetFiles(FastagBank.TranencFilePath);
                    if (getfileList.Count() > 0)
                    {

                        var files = System.IO.Directory.GetFiles(FastagBank.TranencFilePath, "*.*", System.IO.SearchOption.AllDirectories);
                        foreach (var item in files)
                        {
                            System.IO.FileInfo fileInfo = new System.IO.FileInfo(item);
                            bool blnSuccess1 = false;
                            if (Config.IsLinux)
                            {
                                blnSuccess1 = objSftpUpload.UploadFile(fileInfo.FullName);
                            }
                            else
                            {
                                blnSuccess1 = SftpUploadDownload.UploadToSFTP(fileInfo.FullName, SftpPath, (int)LogType.GeneralFileApi);
                            }

                            // Failed files stay for the next call; a single success makes the
                            // method return true.
                            if (blnSuccess1.Equals(true))
                            {
                                Common.WriteLog("Uploaded File Name -" + fileInfo.FullName, true, (int)LogType.GeneralFileApi);

                                blnSuccess1 = false;
                                blnSucess = true;

                                var destinationfile = FastagBank.TransentFilePath + Config.Seperator + fileInfo.Name;
                                Common.WriteLog("Going to sent file -" + destinationfile, true, (int)LogType.GeneralFileApi);

                                // MoveTo throws if a file of that name was already sent. The catch
                                // then stops the loop and leaves the remaining files in place.
                                fileInfo.MoveTo(destinationfile);
                                Common.WriteLog("sent file successfully -" + destinationfile, true, (int)LogType.GeneralFileApi);

                            }

                            System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1));  // Wait one second before the next file.
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("TransactionPacketsUpload(). Error=" + ex.ToString(), false, (int)LogType.General);
            }
            IsPacketInProcess = false;
            return blnSucess;
        }

    }

}
