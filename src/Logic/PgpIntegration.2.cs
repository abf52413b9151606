/*
 * Encrypts and decrypts files with OpenPGP through PgpCore, using key file paths and a passphrase
 * held in FastagBank static fields. Each method writes its output file beside the input and
 * returns that output path. On a missing key file or any exception, it logs under the given type
 * and returns an empty string.
 */
using PgpCore;
using System;
using System.IO;
using System.Threading.Tasks;
using TollXpertICD2._4Service.Helper;

namespace TollXpertICD2._4Service.Logic
{
    public class PgpIntegration
    {
        /// <summary>
        /// Encrypts with the bank's public key into FileName plus '.gpg', so 'T1.csv' produces
        /// 'T1.csv.gpg'. The input file is left in place.
        /// </summary>
        public async Task<string> EncryptFile(string FileName, int type = 0)
        {
            try
            {
                if (File.Exists(FastagBank.BankSFTPPublicKey).Equals(false))
                {
                    Common.WriteLog("Public key not found on location. File=" + FastagBank.BankSFTPPublicKey, false, type);
                    return "";
                }

                string EncryptFileName = FileName + ".gpg";
                FileInfo PublicKey = new FileInfo(FastagBank.BankSFTPPublicKey);
                EncryptionKeys encryptionKeys = new EncryptionKeys(PublicKey);      //Encrypt Using Public Key
                FileInfo FilePath = new FileInfo(FileName);
                FileInfo EncFilePath = new FileInfo(EncryptFileName);
                PGP pgp = new PGP(encryptionKeys);
                await pgp.EncryptFileAsync(FilePath, EncFilePath);
                Common.WriteLog("Encrypt file successfully. FileName=" + FileName, true, type);
                return EncryptFileName;
            }
            catch (Exception ex)
            {
                Common.WriteLog("EncryptFile(). Error=" + ex.ToString() + " FileName=" + FileName, false, type);
            }
            return "";
        }

        /// <summary>
        /// Decrypts with the private key and its passphrase. The output name is the input name with
        /// every '.gpg' removed, so 'R1.csv.gpg' produces 'R1.csv'.
        /// </summary>
        public async Task<string> DecryptFile(string FileName, int type = 0)
        {
            try
            {
                if (File.Exists(FastagBank.PrivateKeypath).Equals(false))
                {
                    Common.WriteLog("Private key not found on location. File=" + FastagBank.PrivateKeypath, false, type);
                    return "";
                }

                string DecryptFileName = FileName.Replace(@".gpg", "");
                FileInfo privateKey = new FileInfo(FastagBank.PrivateKeypath);
                EncryptionKeys encryptionKeys = new EncryptionKeys(privateKey, FastagBank.PrivateKeypwd);       //Decrypt Using Private Key

                FileInfo FilePath = new FileInfo(FileName);
                FileInfo DecFilePath = new FileInfo(DecryptFileName);
                PGP pgp = new PGP(encryptionKeys);
                await pgp.DecryptFileAsync(FilePath, DecFilePath);
                Common.WriteLog("Decrypt file successfully. FileName=" + FileName, true, type);
                return DecryptFileName;
            }
            catch (Exception ex)
            {
                Common.WriteLog("DecryptFile(). Error=" + ex.ToString() + " FileName=" + FileName, false, type);
            }
            return "";
        }
    }
}
