/*
 * Exercises the FASTag packet pipeline against a local database and drive by inserting rows into
 * tlanetransaction and then calling the PacketProcessing steps in order. DataTransfer and
 * CreateTransactionPackets come first, then the upload methods, which work on the files those
 * steps left behind. The tests check the plain toll file, the staged encrypted copy, the upload
 * and batch tables, and where each file ends up after upload. Each test starts with StartClean,
 * passing option overrides in command-line form.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using TollXpertICD2._4Service.Helper;
using TollXpertICD2._4Service.Logic;
using Xunit;
using static TollXpertICD2._4Service.Tests.LocalService;

namespace TollXpertICD2._4Service.Tests
{
    public class PacketTests
    {
        /// <summary>
        /// Builds the insert by string concatenation, so time and image names must not contain
        /// quotes. IsViolation is 1 only when a front image name is given. The same time fills
        /// TDateTime, TagReadTime and EntryTxnts. The vehicle number takes the last four digits of
        /// the transaction number: 2612180102 % 10000 is 102, giving "MH01AB102".
        /// </summary>
        private static void InsertLaneTransaction(long number, string time, string frontImage = "", string rearImage = "")
        {
            Execute("insert into tlanetransaction (LaneTransactionNumber, FastagTransactionNumber, PlazaID, LaneID, LaneDirectionID, TDateTime, IsViolation, "
                + "CardID, TagReadTime, TCClassID, AVCClassID, FRIMAGENAME, REARVIMAGENAME, VehicleNumber, EntryPlazaID, EntryLaneID, EntryTxnts) values ("
                + number + ", 'FT" + number + "', 1, '01', 1, '" + time + "', " + (frontImage.Length > 0 ? 1 : 0) + ", 'TAG" + number + "', '" + time
                + "', '4', '5', '" + frontImage + "', '" + rearImage + "', 'MH01AB" + (number % 10000) + "', '05', '02', '" + time + "');");
        }

        /// <summary>
        /// The four cases cover both GpgIntegType values with the defaults, then IsCloseToll and
        /// IsNH2 each switched on alone.
        /// </summary>
        [Theory]
        [InlineData(2, "0", "0")]
        [InlineData(1, "0", "0")]
        [InlineData(2, "1", "0")]
        [InlineData(2, "0", "1")]
        public void Transaction_pass_builds_encrypts_records_and_uploads_the_toll_file_and_violation_images(int gpgIntegType, string isCloseToll, string isNH2)
        {
            string drive = StartClean("--GpgIntegType=" + gpgIntegType, "--IsCloseToll=" + isCloseToll, "--IsNH2=" + isNH2);
            DateTime now = DateTime.Now;
            string time = now.ToString("yyyy-MM-dd HH:mm:ss");
            string image = "XX011" + now.ToString("ddMMyy") + "1015300";
            InsertLaneTransaction(2612180101, time);
            InsertLaneTransaction(2612180102, time, image + "F.jpg", image + "R.jpg");
            InsertLaneTransaction(2612180103, time);
            string images = drive + "LaneImages/Highway/PlazaOne/";
            string day = now.ToString("yyyy-MM-dd") + "/Lane01/Shift(1)/";
            // With IsNH2 "0", front and rear images share one Snap folder for the day. Otherwise
            // the front image goes under LPICImage and the rear under ICSImage, each with an extra
            // year/month level above the day, lane and shift folders.
            string front = isNH2 == "0" ? images + "Snap/" + day : images + "LPICImage/" + now.ToString("yyyy/MM/") + day;
            string rear = isNH2 == "0" ? front : images + "ICSImage/" + now.ToString("yyyy/MM/") + day;
            PutFile(Directory.CreateDirectory(front).FullName, image + "F.jpg", false, "front");
            PutFile(Directory.CreateDirectory(rear).FullName, image + "R.jpg", false, "rear");

            PacketProcessing.DataTransfer();
            PacketProcessing.CreateTransactionPackets();

            // Exactly one .tol file must exist in the folder named for today in dd-MM-yyyy form.
            // Its header carries the record count 3, and the trailer sits at index 4 because the
            // three records fill indexes 1 to 3.
            string[] toll = File.ReadAllLines(Directory.GetFiles(FastagBank.TranFilePath + "/" + now.ToString("dd-MM-yyyy"), "*.tol").Single());
            Assert.StartsWith("#HEADER,PLAZA01,BANK01,TOLL,", toll[0]);
            Assert.Contains(",0000000003,0000000000,", toll[0]);
            Assert.Equal("#TRAILER,0000000003", toll[4]);
            // The expected text is the same for all three records. With IsCloseToll "0", the entry
            // plaza and lane fields are empty and the marker is P. With "1", they carry the
            // inserted 05 and 02 and the marker is D. In both cases the time shows with slashes.
            Assert.All(toll.Skip(1).Take(3), line => Assert.Contains(isCloseToll == "0" ? ",0,,," + time.Replace('-', '/') + ",P,0," : ",0,05,02," + time.Replace('-', '/') + ",D,0,", line));
            string staged = Directory.GetFiles(FastagBank.TranencFilePath).Single();
            // Decrypting the one staged file must give back the toll lines exactly, each ending in
            // "\n", including the last.
            Assert.Equal(string.Join("\n", toll) + "\n", Gpg("--batch", "-d", staged));
            Assert.Equal(3, Convert.ToInt32(Query("select count(*) from fasttagtransactionupload where IsTagTfd=1;").Rows[0][0]));
            // One batch row covers all three transactions, with their numbers comma-joined in
            // insertion order.
            DataRow batch = Query("select * from fasttagtransactionbatch;").Rows.Cast<DataRow>().Single();
            Assert.Equal(3, Convert.ToInt32(batch["RecordCount"]));
            Assert.Equal("2612180101,2612180102,2612180103", batch["TransactionNumber"]);

            // The image upload runs before the packet upload. Afterwards both violation images are
            // on the SFTP images path, and the staged file has moved to the dated sent folder,
            // leaving the encrypted folder empty.
            PacketProcessing.TransactionImageUpload();
            PacketProcessing.TransactionPacketsUpload();

            Assert.Equal(new[] { image + "F.jpg", image + "R.jpg" }, Names(ConfigHelper.Config.SftpImagesPath));
            Assert.Equal(new[] { Path.GetFileName(staged) }, Names(ConfigHelper.Config.SftpTransactionsPath));
            Assert.Equal(new[] { Path.GetFileName(staged) }, Names(FastagBank.TransentFilePath + "/" + now.ToString("dd-MM-yyyy")));
            Assert.Empty(Names(FastagBank.TranencFilePath));
        }

        /// <summary>
        /// Both rows name the same front and rear images, and no image files are written to disk.
        /// The toll file must still close with a trailer count of 2, both rows must be flagged, and
        /// exactly one staged file must exist.
        /// </summary>
        [Fact]
        public void Violation_rows_sharing_a_front_image_name_still_make_a_whole_recorded_file()
        {
            StartClean("--GpgIntegType=1");
            string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string image = "XX011" + DateTime.Now.ToString("ddMMyy") + "1015300";
            InsertLaneTransaction(2612180301, time, image + "F.jpg", image + "R.jpg");
            InsertLaneTransaction(2612180302, time, image + "F.jpg", image + "R.jpg");

            PacketProcessing.DataTransfer();
            PacketProcessing.CreateTransactionPackets();

            string[] toll = File.ReadAllLines(Directory.GetFiles(FastagBank.TranFilePath + "/" + DateTime.Now.ToString("dd-MM-yyyy"), "*.tol").Single());
            Assert.Equal("#TRAILER,0000000002", toll.Last());
            Assert.Equal(2, Convert.ToInt32(Query("select count(*) from fasttagtransactionupload where IsTagTfd=1;").Rows[0][0]));
            Assert.Single(Names(FastagBank.TranencFilePath));
        }

        /// <summary>
        /// Rows 201 and 202 share one TDateTime, and the test expects 202 in neither file.
        /// IsPacketInProcess must be false once the first call returns.
        /// </summary>
        [Fact]
        public void Qct_files_hold_only_rows_stored_as_done_and_are_uploaded()
        {
            StartClean();
            InsertLaneTransaction(201, "2026-12-18 10:00:00.123");
            InsertLaneTransaction(202, "2026-12-18 10:00:00.123");
            InsertLaneTransaction(203, "2026-12-18 10:05:00.456");

            PacketProcessing.CreateQCTPackets(1);
            Assert.False(PacketProcessing.IsPacketInProcess);
            Thread.Sleep(1100);
            PacketProcessing.CreateQCTPackets(2);

            string[] files = Names(FastagBank.TranencFilePath);
            Assert.Equal(2, files.Length);
            Assert.StartsWith("00101_", files[0]);
            Assert.StartsWith("A00101_", files[1]);
            foreach (string file in files)
            {
                var xml = new DataSet();
                xml.ReadXml(Path.Combine(FastagBank.TranencFilePath, file));
                // The LANE_TXN table must have exactly these three columns, in this order.
                Assert.Equal(new[] { "TDateTime", "LaneTransactionNumber", "TXN_NO" }, xml.Tables["LANE_TXN"].Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Equal(new[] { "201|030101LMI202612181000001230", "203|030101LMI202612181005004560" },
                    xml.Tables["LANE_TXN"].Rows.Cast<DataRow>().Select(r => r["LaneTransactionNumber"] + "|" + r["TXN_NO"]));
            }

            // After upload, both QCT files appear in the sent folder and on the SFTP transactions
            // path, and none stays in the encrypted folder.
            PacketProcessing.TransactionQCTPacketsUpload();

            Assert.Equal(files, Names(FastagBank.TransentFilePath));
            Assert.Equal(files, Names(ConfigHelper.Config.SftpTransactionsPath));
            Assert.Empty(Names(FastagBank.TranencFilePath));
        }
    }
}
