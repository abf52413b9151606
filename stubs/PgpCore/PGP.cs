/*
 * Stand-in for the PgpCore package, which the NuGet registry here does not serve. It holds only the
 * members that PgpIntegration calls and does real OpenPGP by handing on to BouncyCastle: a file
 * encrypted to a public key that gpg exported decrypts with `gpg -d`, and a file that `gpg -e`
 * made decrypts with the private key that gpg exported.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Security;

namespace PgpCore
{
    /// <summary>
    /// The key side of an operation: a public key file (armored or binary) to encrypt to, or a
    /// private key file and its passphrase to decrypt with.
    /// </summary>
    public class EncryptionKeys
    {
        internal PgpPublicKey PublicKey { get; }
        internal PgpSecretKeyRingBundle SecretKeys { get; }
        internal string PassPhrase { get; }

        public EncryptionKeys(FileInfo publicKey)
        {
            using (Stream input = PgpUtilities.GetDecoderStream(publicKey.OpenRead()))
            {
                var keys = new PgpPublicKeyRingBundle(input).GetKeyRings().SelectMany(ring => ring.GetPublicKeys()).ToList();
                // gpg puts the encryption key in a subkey; the primary key is the fallback.
                PublicKey = keys.FirstOrDefault(k => k.IsEncryptionKey && !k.IsMasterKey) ?? keys.FirstOrDefault(k => k.IsEncryptionKey)
                    ?? throw new PgpException("No encryption key found in " + publicKey.FullName);
            }
        }

        public EncryptionKeys(FileInfo privateKey, string passPhrase)
        {
            using (Stream input = PgpUtilities.GetDecoderStream(privateKey.OpenRead()))
            {
                SecretKeys = new PgpSecretKeyRingBundle(input);
            }
            PassPhrase = passPhrase ?? "";
        }
    }

    public class PGP
    {
        private readonly EncryptionKeys keys;

        public PGP(EncryptionKeys encryptionKeys)
        {
            keys = encryptionKeys;
        }

        /// <summary>
        /// Writes input as a compressed literal packet named name, encrypted with AES-256 to the
        /// public key, armored when armor is true.
        /// </summary>
        public async Task EncryptFileAsync(FileInfo inputFile, FileInfo outputFile, bool armor = true, bool withIntegrityCheck = true, string name = "name")
        {
            byte[] data = await File.ReadAllBytesAsync(inputFile.FullName);
            using (Stream fileStream = File.Create(outputFile.FullName))
            using (Stream output = armor ? new ArmoredOutputStream(fileStream) : fileStream)
            {
                var encryptor = new PgpEncryptedDataGenerator(SymmetricKeyAlgorithmTag.Aes256, withIntegrityCheck, new SecureRandom());
                encryptor.AddMethod(keys.PublicKey);
                using (Stream encrypted = encryptor.Open(output, new byte[1 << 16]))
                {
                    var compressor = new PgpCompressedDataGenerator(CompressionAlgorithmTag.Zip);
                    using (Stream compressed = compressor.Open(encrypted))
                    {
                        var literal = new PgpLiteralDataGenerator();
                        using (Stream plain = literal.Open(compressed, PgpLiteralData.Binary, name, data.Length, inputFile.LastWriteTimeUtc))
                        {
                            plain.Write(data, 0, data.Length);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decrypts input with the first secret key that matches a recipient and writes the literal
        /// data to output. A failed integrity check throws.
        /// </summary>
        public async Task DecryptFileAsync(FileInfo inputFile, FileInfo outputFile)
        {
            using (Stream input = PgpUtilities.GetDecoderStream(inputFile.OpenRead()))
            {
                PgpEncryptedDataList encryptedList = NextOf<PgpEncryptedDataList>(new PgpObjectFactory(input))
                    ?? throw new PgpException("No encrypted data found in " + inputFile.FullName);
                foreach (PgpPublicKeyEncryptedData encrypted in encryptedList.GetEncryptedDataObjects().OfType<PgpPublicKeyEncryptedData>())
                {
                    PgpSecretKey secretKey = keys.SecretKeys.GetSecretKey(encrypted.KeyId);
                    if (secretKey == null)
                    {
                        continue;
                    }
                    PgpPrivateKey privateKey = secretKey.ExtractPrivateKey(keys.PassPhrase.ToCharArray());
                    using (Stream clear = encrypted.GetDataStream(privateKey))
                    {
                        var factory = new PgpObjectFactory(clear);
                        PgpObject message = factory.NextPgpObject();
                        if (message is PgpCompressedData compressed)
                        {
                            factory = new PgpObjectFactory(compressed.GetDataStream());
                            message = factory.NextPgpObject();
                        }
                        PgpLiteralData literal = message as PgpLiteralData ?? NextOf<PgpLiteralData>(factory)
                            ?? throw new PgpException("Encrypted message holds no literal data.");
                        using (Stream output = File.Create(outputFile.FullName))
                        {
                            await literal.GetInputStream().CopyToAsync(output);
                        }
                    }
                    if (encrypted.IsIntegrityProtected() && !encrypted.Verify())
                    {
                        throw new PgpException("Integrity check failed for " + inputFile.FullName);
                    }
                    return;
                }
                throw new PgpException("No private key found for " + inputFile.FullName);
            }
        }

        /// <summary>
        /// Skips packets such as a marker or a one-pass signature until one of type T comes.
        /// </summary>
        private static T NextOf<T>(PgpObjectFactory factory) where T : PgpObject
        {
            PgpObject next;
            while ((next = factory.NextPgpObject()) != null)
            {
                if (next is T found)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
