/*
 * Encrypts outgoing files with the bank's public key and decrypts incoming files with the private
 * key and its passphrase, both taken from the FastagBank settings. Each method first checks that
 * its key file exists, derives the output path from the input path, runs the PgpCore operation,
 * and logs the result with the caller's type. It returns the output path, or an empty string on
 * any failure, so callers must check for an empty result.
 */
using PgpCore;
using System;
using System.IO;
using System.Threading.Tasks;
using TollXpertICD2._4Service.Helper;
using static TollXpertICD2._4Service.Helper.ConfigHelper;

namespace TollXpertICD2._4Service.Logic
{
    public class PgpIntegration
    {
        /// <summary>
        /// This function is used to encrypt file.
        /// </summary>
        public async Task<string> EncryptFile(string FileName, int type = 0)
        {
            try
            {
                // A missing key file ends the call with an empty result before any output file is
                // created.
                if (!System.IO.File.Exists(FastagBank.BankSFTPPublicKey))
                {
                    Common.WriteLog($"Public key not found on location. File={FastagBank.BankSFTPPublicKey}", false, type);
                    return "";
                }

                // The output sits beside the input with .gpg appended, so report.csv becomes
                // report.csv.gpg.
                string EncryptFileName = FileName + ".gpg";

                FileInfo PublicKeyPath = new FileInfo(FastagBank.BankSFTPPublicKey);
                EncryptionKeys encryptionKeys = new EncryptionKeys(PublicKeyPath);
                FileInfo unencryptedFileInfo = new FileInfo(FileName);
                FileInfo encryptedFileInfo = new FileInfo(EncryptFileName);

                PGP pgp = new PGP(encryptionKeys);
                await pgp.EncryptFileAsync(unencryptedFileInfo, encryptedFileInfo, true, true, "name");
                Common.WriteLog($"Encrypt file successfully. FileName={FileName}", true, type);
                return EncryptFileName;
            }
            catch (Exception ex)
            {
                // Any exception, such as an unreadable key or input file, is logged with its full
                // details and falls through to the empty result below.
                Common.WriteLog($"EncryptFile(). Error={ex.ToString()} FileName={FileName}", false, type);
            }
            return "";
        }
        /// <summary>
        /// This function is used to decrypt file.
        /// </summary>
        public async Task<string> DecryptFile(string FileName, int type = 0)
        {
            try
            {
                if (!System.IO.File.Exists(FastagBank.PrivateKeypath))
                {
                    Common.WriteLog($"Private key not found on location. File={FastagBank.PrivateKeypath}", false, type);
                    return "";
                }
                // Replace removes every ".gpg" in the path, not just the suffix, so
                // ack.gpg.csv.gpg becomes ack.csv.
                string DecryptFileName = FileName.Replace(".gpg", "");                

                FileInfo PrivateKeyPath = new FileInfo(FastagBank.PrivateKeypath);
                EncryptionKeys decryptionKeys = new EncryptionKeys(PrivateKeyPath, FastagBank.PrivateKeypwd);
                FileInfo encryptedFileInfo = new FileInfo(FileName);
                FileInfo decryptedFileInfo = new FileInfo(DecryptFileName);

                PGP pgp = new PGP(decryptionKeys);
                await pgp.DecryptFileAsync(encryptedFileInfo, decryptedFileInfo);

                Common.WriteLog($"Decrypt file successfully. FileName={FileName}", true, type);
                return DecryptFileName;
            }
            catch (Exception ex)
            {
                // A wrong passphrase or a corrupt input ends here, and the caller gets an empty
                // string instead of a path.
                Common.WriteLog($"DecryptFile(). Error={ex.ToString()} FileName={FileName}", false, type);
            }

            return "";
        }
    }
}
