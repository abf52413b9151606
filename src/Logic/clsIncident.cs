/*
 * Carries the outcome of one file operation as plain settable properties: the operation name,
 * success flag, remarks, IPMID, file name and extension, and the file's creation, download and
 * upload times.
 */
using System;

namespace TollXpertICD2._4Service.Logic
{
    public class clsIncident
    {
        public string OperationName { get; set; }

        public string Remarks { get; set; }

        public Int32 IPMID { get; set; }

        public bool OperationStatus { get; set; }

        public DateTime FileCreationDate { get; set; }

        public DateTime FileDownloadDate { get; set; }

        public DateTime FileUploadDate { get; set; }

        public string FileName { get; set; }

        public string FileExtension { get; set; }
    }
}
