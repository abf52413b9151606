-- Tables and procedures that the service's jobs call. Loading it again changes nothing.

-- Start: the bank row comes from mprojects, mplazas (IsSource=1) and mfastagbank.
CREATE TABLE IF NOT EXISTS mprojects (
  ProjectID INT PRIMARY KEY,
  ShortDescription VARCHAR(100) NOT NULL
);

CREATE TABLE IF NOT EXISTS mplazas (
  PlazaID INT PRIMARY KEY,
  ProjectID INT NOT NULL,
  ShortDescription VARCHAR(100) NOT NULL,
  IsSource TINYINT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS mfastagbank (
  AcqBankID INT PRIMARY KEY,
  ProjectID INT NOT NULL,
  PlazaID INT NOT NULL,
  TollZoneID VARCHAR(50),
  OrgID VARCHAR(50),
  BankName VARCHAR(100),
  SftpAddress VARCHAR(100),
  PortNo INT NOT NULL,
  SftpUserName VARCHAR(100),
  SftpPwd VARCHAR(100),
  SshPrivateKeyPath VARCHAR(255),
  SshPrivateKeyPassphrase VARCHAR(100) NOT NULL DEFAULT '',
  FingPrintKey VARCHAR(255),
  SftpFolderName VARCHAR(100),
  PublicKeyPath VARCHAR(255),
  BankSFTPPublicKey VARCHAR(255),
  TranFilePath VARCHAR(255),
  TranencFilePath VARCHAR(255),
  TransentFilePath VARCHAR(255),
  ReconFilePath VARCHAR(255),
  DecryptTreconFilePath VARCHAR(255),
  DecryptFinalReconfilep VARCHAR(255),
  BlacklistFilepath VARCHAR(255),
  DecryptBlacklistFilepath VARCHAR(255),
  DecryptFinalblacklistFilePath VARCHAR(255),
  VioreconFilepath VARCHAR(255),
  DecryptvioreconFilepath VARCHAR(255),
  DecryptFinalVioReconFilePath VARCHAR(255),
  DiscountFilePath VARCHAR(255),
  DecryptDiscountFilePath VARCHAR(255),
  DecryptFinalDiscountFilePath VARCHAR(255),
  LaneImageUnprocessFilepath VARCHAR(255),
  LaneImageProcessFilePath VARCHAR(255),
  PrivateKeypath VARCHAR(255),
  PrivateKeypwd VARCHAR(100),
  HeaderFileElement VARCHAR(100),
  AgencyCode VARCHAR(50),
  AcquirerID VARCHAR(50),
  BankAPIPublicKeyPath VARCHAR(255),
  RallelorAPIPublicKeyPath VARCHAR(255),
  RallelorAPIPrivateKeyPath VARCHAR(255),
  SSLCertificatePath VARCHAR(255),
  SFTPViolationPath VARCHAR(255)
);

-- Image folder names: TypeID 39, MTTTID 1 (LPIC) and 2 (ICS).
CREATE TABLE IF NOT EXISTS mtollxperttabletype (
  TypeID INT NOT NULL,
  MTTTID INT NOT NULL,
  ShortDesc VARCHAR(100) NOT NULL,
  PRIMARY KEY (TypeID, MTTTID)
);
INSERT IGNORE INTO mtollxperttabletype (TypeID, MTTTID, ShortDesc) VALUES (39, 1, 'LPICImage'), (39, 2, 'ICSImage');

CREATE TABLE IF NOT EXISTS mlaneconfiguration (
  TollLaneID INT PRIMARY KEY,
  LaneTypeID INT NOT NULL
);

-- One row a NeonSftp call: 1 blacklist, 2 blacklist delete, 3 reconciliation, 4 ack delete,
-- 5 image upload, 6 file upload, 7 unused, 8 discount.
CREATE TABLE IF NOT EXISTS sftpmonitorconfig (
  MonitoringID INT PRIMARY KEY,
  issftconnect TINYINT NOT NULL DEFAULT 0,
  sftconnecttime DATETIME NULL,
  issftpprocess TINYINT NOT NULL DEFAULT 0,
  sftpprocesstime DATETIME NULL,
  issftdisconnect TINYINT NOT NULL DEFAULT 0,
  sftdisconnecttime DATETIME NULL,
  IsInitFileProcess TINYINT NOT NULL DEFAULT 0,
  InitFileProcesstime DATETIME NULL
);
INSERT IGNORE INTO sftpmonitorconfig (MonitoringID) VALUES (1), (2), (3), (4), (5), (6), (7), (8);

-- Blacklist, init, discount and reconciliation loads: columns in the order that the bulk copies
-- in MySqlHelperDAL send them.
CREATE TABLE IF NOT EXISTS ihmclblacklisttagd (
  TagID VARCHAR(64) NOT NULL,
  BLHID BIGINT NOT NULL,
  Status VARCHAR(8),
  EffectiveDate DATETIME,
  ReasonCode VARCHAR(16)
);

CREATE TABLE IF NOT EXISTS ihmclblacklistfinaltagdetailsinit (
  TagID VARCHAR(64) NOT NULL,
  Status VARCHAR(8),
  EffectiveDate DATETIME,
  ReasonCode VARCHAR(16),
  BLHID BIGINT NOT NULL,
  SynchTime DATETIME,
  UNIQUE KEY UK_TagID (TagID)
);

CREATE TABLE IF NOT EXISTS fastagdiscountfinaltagdetailsinit (
  TagID VARCHAR(64) NOT NULL,
  Status VARCHAR(8),
  EffectiveDate DATETIME,
  ValidUpTo DATETIME,
  ReasonCode VARCHAR(16),
  BLHID BIGINT NOT NULL,
  SynchTime DATETIME
);

CREATE TABLE IF NOT EXISTS ihmcltollreconciliationd (
  BatchID BIGINT NOT NULL,
  FileName VARCHAR(255) NOT NULL,
  RecordLine TEXT
);

-- Transactions: the lane side writes tlanetransaction; the packet job reads
-- fasttagtransactionupload and records each file in fasttagtransactionbatch.
CREATE TABLE IF NOT EXISTS tlanetransaction (
  LaneTransactionNumber BIGINT PRIMARY KEY,
  FastagTransactionNumber VARCHAR(50) NOT NULL,
  PlazaID INT NOT NULL,
  LaneID VARCHAR(10) NOT NULL,
  LaneDirectionID INT NOT NULL DEFAULT 1,
  TDateTime DATETIME(3) NOT NULL,
  IsViolation TINYINT NOT NULL DEFAULT 0,
  ExemptionID INT NOT NULL DEFAULT 0,
  CardID VARCHAR(50),
  TagReadTime DATETIME NULL,
  TCClassID VARCHAR(10),
  AVCClassID VARCHAR(10),
  FRIMAGENAME VARCHAR(100),
  REARVIMAGENAME VARCHAR(100),
  VehicleNumber VARCHAR(20),
  EntryPlazaID VARCHAR(10) NULL,
  EntryLaneID VARCHAR(10) NULL,
  EntryTxnts DATETIME NULL
);

CREATE TABLE IF NOT EXISTS fasttagtransactionupload (
  HTransactionNumber BIGINT PRIMARY KEY,
  FastagTransactionNumber VARCHAR(50) NOT NULL,
  PlazaID INT NOT NULL,
  LaneID VARCHAR(10) NOT NULL,
  TDateTime DATETIME(3) NOT NULL,
  IsViolation TINYINT NOT NULL DEFAULT 0,
  ExemptionID INT NOT NULL DEFAULT 0,
  CardID VARCHAR(50),
  TagReadTime DATETIME NULL,
  TCClassID VARCHAR(10),
  AVCClassID VARCHAR(10),
  FRIMAGENAME VARCHAR(100),
  REARVIMAGENAME VARCHAR(100),
  VehicleNumber VARCHAR(20),
  EntryPlazaID VARCHAR(10) NULL,
  EntryLaneID VARCHAR(10) NULL,
  EntryTxnts DATETIME NULL,
  IsTagTfd TINYINT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS fasttagtransactionbatch (
  PlazaID INT NOT NULL,
  BatchID VARCHAR(20) NOT NULL,
  TransHID VARCHAR(20) NOT NULL,
  OriginatingAgency VARCHAR(100),
  DestinationAgency VARCHAR(100),
  FileType VARCHAR(10),
  FileCreationDateTime DATETIME,
  RecordCount INT NOT NULL,
  TotalAmount DECIMAL(12,2) NOT NULL,
  TransactionNumber TEXT,
  FileName VARCHAR(255) NOT NULL
);

-- QCT numbers given to lane transactions, one a type; a number is given once a type.
CREATE TABLE IF NOT EXISTS qcttransaction (
  LaneTransactionNumber BIGINT NOT NULL,
  QCTType INT NOT NULL,
  TXNNumber VARCHAR(64) NOT NULL,
  PRIMARY KEY (LaneTransactionNumber, QCTType),
  UNIQUE KEY UK_TXNNumber (QCTType, TXNNumber)
);

DELIMITER //

CREATE OR REPLACE PROCEDURE USP_Fastag_DataTransfer_IU(IN TransactionNo VARCHAR(20))
BEGIN
  INSERT INTO fasttagtransactionupload (HTransactionNumber, FastagTransactionNumber, PlazaID, LaneID, TDateTime, IsViolation,
    ExemptionID, CardID, TagReadTime, TCClassID, AVCClassID, FRIMAGENAME, REARVIMAGENAME, VehicleNumber)
  SELECT l.LaneTransactionNumber, l.FastagTransactionNumber, l.PlazaID, l.LaneID, l.TDateTime, l.IsViolation,
    l.ExemptionID, l.CardID, l.TagReadTime, l.TCClassID, l.AVCClassID, l.FRIMAGENAME, l.REARVIMAGENAME, l.VehicleNumber
  FROM tlanetransaction l
  WHERE NOT EXISTS (SELECT 1 FROM fasttagtransactionupload u WHERE u.HTransactionNumber = l.LaneTransactionNumber);
  SELECT ROW_COUNT() AS MovedCount;
END//

CREATE OR REPLACE PROCEDURE USP_Fastag_DataTransfer_SI_IU(IN TransactionNo VARCHAR(20))
BEGIN
  INSERT INTO fasttagtransactionupload (HTransactionNumber, FastagTransactionNumber, PlazaID, LaneID, TDateTime, IsViolation,
    ExemptionID, CardID, TagReadTime, TCClassID, AVCClassID, FRIMAGENAME, REARVIMAGENAME, VehicleNumber,
    EntryPlazaID, EntryLaneID, EntryTxnts)
  SELECT l.LaneTransactionNumber, l.FastagTransactionNumber, l.PlazaID, l.LaneID, l.TDateTime, l.IsViolation,
    l.ExemptionID, l.CardID, l.TagReadTime, l.TCClassID, l.AVCClassID, l.FRIMAGENAME, l.REARVIMAGENAME, l.VehicleNumber,
    l.EntryPlazaID, l.EntryLaneID, l.EntryTxnts
  FROM tlanetransaction l
  WHERE NOT EXISTS (SELECT 1 FROM fasttagtransactionupload u WHERE u.HTransactionNumber = l.LaneTransactionNumber);
  SELECT ROW_COUNT() AS MovedCount;
END//

CREATE OR REPLACE PROCEDURE USP_Fastag_Transaction_Get(IN PLAZAID VARCHAR(20))
BEGIN
  SELECT FastagTransactionNumber, LaneID, TDateTime, IsViolation, ExemptionID, CardID, TagReadTime, TCClassID, AVCClassID,
    FRIMAGENAME, REARVIMAGENAME, VehicleNumber, EntryPlazaID, EntryLaneID, EntryTxnts,
    HTransactionNumber AS LaneTransactionNumber, HTransactionNumber
  FROM fasttagtransactionupload
  WHERE IsTagTfd = 0
  ORDER BY HTransactionNumber;
END//

CREATE OR REPLACE PROCEDURE USP_Fastag_Transaction_IU(IN PlazaID VARCHAR(20), IN BatchID VARCHAR(20), IN TransHID VARCHAR(20),
  IN OriginatingAgency VARCHAR(100), IN DestinationAgency VARCHAR(100), IN FileType VARCHAR(10),
  IN FileCreationDateTime VARCHAR(20), IN RecordCount VARCHAR(20), IN TotalAmount VARCHAR(20),
  IN TransactionNumber TEXT, IN FileName VARCHAR(255))
BEGIN
  INSERT INTO fasttagtransactionbatch (PlazaID, BatchID, TransHID, OriginatingAgency, DestinationAgency, FileType,
    FileCreationDateTime, RecordCount, TotalAmount, TransactionNumber, FileName)
  VALUES (PlazaID, BatchID, TransHID, OriginatingAgency, DestinationAgency, FileType,
    FileCreationDateTime, RecordCount, TotalAmount, TransactionNumber, FileName);
END//

-- 1 and 2 list the lane transactions that have no QCT number of that type; 3 and 4 store TXNNumber
-- for type OperationType - 2 and answer DONE, or DUPLICATE when that number is already given.
CREATE OR REPLACE PROCEDURE USP_QCT_Transaction_Get(IN OperationType INT, IN TXNNumber VARCHAR(64), IN TransactionNumber BIGINT)
BEGIN
  IF OperationType IN (1, 2) THEN
    SELECT LPAD(l.PlazaID, 2, '0') AS TP_ID, LPAD(l.LaneID, 2, '0') AS LANE_ID, l.LaneDirectionID, l.TDateTime,
      l.LaneTransactionNumber, CAST('' AS CHAR(64)) AS TXN_NO
    FROM tlanetransaction l
    WHERE NOT EXISTS (SELECT 1 FROM qcttransaction q WHERE q.LaneTransactionNumber = l.LaneTransactionNumber AND q.QCTType = OperationType)
    ORDER BY l.LaneTransactionNumber;
  ELSE
    INSERT IGNORE INTO qcttransaction (LaneTransactionNumber, QCTType, TXNNumber) VALUES (TransactionNumber, OperationType - 2, TXNNumber);
    SELECT IF(ROW_COUNT() > 0, 'DONE', 'DUPLICATE') AS Result;
  END IF;
END//

DELIMITER ;
