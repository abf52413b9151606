-- Sample bank row for a local start: project, source plaza, bank with the local SFTP server
-- (127.0.0.1:2299, made by scripts/services.sh) and folders relative to the Drive in appsettings.
REPLACE INTO mprojects (ProjectID, ShortDescription) VALUES (1, 'Highway');
REPLACE INTO mplazas (PlazaID, ProjectID, ShortDescription, IsSource) VALUES (1, 1, 'PlazaOne', 1);
REPLACE INTO mlaneconfiguration (TollLaneID, LaneTypeID) VALUES (1, 1), (2, 3), (3, 2);
REPLACE INTO mfastagbank (AcqBankID, ProjectID, PlazaID, TollZoneID, OrgID, BankName, SftpAddress, PortNo, SftpUserName, SftpPwd,
  SshPrivateKeyPath, SshPrivateKeyPassphrase, FingPrintKey, SftpFolderName, PublicKeyPath, BankSFTPPublicKey,
  TranFilePath, TranencFilePath, TransentFilePath, ReconFilePath, DecryptTreconFilePath, DecryptFinalReconfilep,
  BlacklistFilepath, DecryptBlacklistFilepath, DecryptFinalblacklistFilePath,
  VioreconFilepath, DecryptvioreconFilepath, DecryptFinalVioReconFilePath,
  DiscountFilePath, DecryptDiscountFilePath, DecryptFinalDiscountFilePath,
  LaneImageUnprocessFilepath, LaneImageProcessFilePath, PrivateKeypath, PrivateKeypwd,
  HeaderFileElement, AgencyCode, AcquirerID, BankAPIPublicKeyPath, RallelorAPIPublicKeyPath, RallelorAPIPrivateKeyPath,
  SSLCertificatePath, SFTPViolationPath)
VALUES (1, 1, 1, 'TZ01', 'ORG01', 'Sample Bank', '127.0.0.1', 2299, 'tollsftp', 'TollSftp2026',
  '', '', '', 'PLAZA01', 'bank@tollxpert.local', '/srv/tollxpert/Keys/bank_public.asc',
  'Files/Transaction', 'Files/TransactionEnc', 'Files/TransactionSent', 'Files/Recon', 'Files/ReconDecrypt', 'Files/ReconFinal',
  'Files/Blacklist', 'Files/BlacklistDecrypt', 'Files/BlacklistFinal',
  'Files/VioRecon', 'Files/VioReconDecrypt', 'Files/VioReconFinal',
  'Files/Discount', 'Files/DiscountDecrypt', 'Files/DiscountFinal',
  'Files/LaneImage', 'Files/LaneImageProcessed', 'Keys/bank_private.asc', '',
  'BANK01', 'AG01', 'ACQ01', 'Keys/bank_api_public.asc', 'Keys/api_public.asc', 'Keys/api_private.asc',
  'Keys/ssl.pem', 'Files/Violation');
