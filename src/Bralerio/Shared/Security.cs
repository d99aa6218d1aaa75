/*
 * Turns strings, streams and whole files into ciphertext and back using symmetric ciphers keyed
 * from caller-supplied text. Encrypt, Decrypt and their 64 aliases use DES with an 8-byte key from
 * GetByteKeys64, and the 256 methods use Rijndael with a 24-byte key from GetByteKeys256. Each
 * cipher uses one fixed IV field for every call. String methods encode UTF-8 text and exchange
 * Base64, and stream methods collect the whole result in a new MemoryStream. File methods open
 * paths through OpenFile and write that buffer out. The instance holds no state beyond its
 * constant fields, so decryption must use the same key text and the same method family as
 * encryption.
 */
using System;
using System.Text;
using System.Security;
using System.IO;
using System.Security.Cryptography;


namespace Bralerio.Shared
{
    internal class Security
    {

        #region | Private Variables
        /// <summary>
        /// Fixed 16-byte IV for Rijndael, matching its default 128-bit block; because it never
        /// changes, encrypting equal text under the same key text always yields the same output.
        /// </summary>
        private byte[] VECTOR_IV_256 = new byte[] { 0x77, 0x01, 0x1F, 0xC0, 0xE8, 0xF1, 0x39, 0x91,
                                                0x78, 0x3C, 0x39, 0x8D, 0x72, 0x87, 0x8B, 0xB6};

        /// <summary>
        /// Appended to the normalised key text in GetByteKeys256 to extend short keys; changing it
        /// changes every derived Rijndael key, so data already encrypted with the old value would
        /// no longer decrypt.
        /// </summary>
        private string SEED_KEY_BASE = "SEED_KEY_BASE_PLACEHOLDER";

        /// <summary>
        /// Fixed 8-byte IV for DES, whose block size is 8 bytes; shared by Encrypt and Decrypt.
        /// </summary>
        private byte[] VECTOR_IV_64 = new byte[] { 0xAA, 0xBB, 0xCC, 0xDD, 0xEE, 0xFF, 0x12, 0x78 };
        #endregion

        #region | Constructor

        internal Security()
        {
        }
        #endregion

        #region | Private Functions

        /// <summary>
        /// Builds the 24-byte (192-bit) Rijndael key by trimming and upper-casing the text,
        /// appending SEED_KEY_BASE, keeping 24 characters and UTF-8 encoding them, so " key " and
        /// "KEY" give the same bytes. A null key throws at Trim, and Substring throws
        /// ArgumentOutOfRangeException if the combined text is shorter than 24 characters.
        /// </summary>
        private byte[] GetByteKeys256(string strKey)
        {
            UTF8Encoding theCoding = null;
            byte[] retByte = null;

            try
            {
                theCoding = new UTF8Encoding();
                strKey = strKey.Trim().ToUpper();

                strKey += SEED_KEY_BASE;
                // For key text "ab" this keeps "AB" plus the first 22 characters of SEED_KEY_BASE;
                // key text of 24 or more characters is cut to its first 24 and the seed
                // contributes nothing.
                strKey = strKey.Substring(0, 24);

                retByte = theCoding.GetBytes(strKey);
                // Non-ASCII characters encode to several bytes each, so the array can exceed 24
                // bytes; resizing cuts it to exactly 24, a key length Rijndael accepts.
                Array.Resize(ref retByte, 24);
                return retByte;
            }
            catch
            {
                throw;
            }
            finally
            {
                theCoding = null;
            }
        }

        /// <summary>
        /// Builds the 8-byte DES key by trimming and upper-casing the text, padding it with spaces
        /// or cutting it to 8 characters, then UTF-8 encoding it. For example, "abc" becomes "ABC"
        /// plus five spaces, and "password1" becomes "PASSWORD". A null key throws at Trim.
        /// </summary>
        private byte[] GetByteKeys64(string strKey)
        {
            UTF8Encoding theCoding = null;
            byte[] retByte = null;

            try
            {
                theCoding = new UTF8Encoding();
                strKey = strKey.Trim().ToUpper();

                strKey = strKey.PadRight(8, ' ');
                strKey = strKey.Substring(0, 8);

                retByte = theCoding.GetBytes(strKey);
                // Multi-byte UTF-8 characters can push the array past 8 bytes; this trims it back
                // to the 8 bytes DES requires.
                Array.Resize(ref retByte, 8);
                return retByte;
            }
            catch
            {
                throw;
            }
            finally
            {
                theCoding = null;
            }
        }
        #endregion

        #region | DES Encryption Functions


        /// <summary>
        /// Same result as Encrypt (DES with the GetByteKeys64 key); Decrypt64 likewise forwards to
        /// Decrypt.
        /// </summary>
        internal string Encrypt64(string strKey, string strString)
        {
            try
            {
                return Encrypt(strKey, strString);
            }
            catch
            {
                throw;
            }
        }

        internal string Decrypt64(string strKey, string strString)
        {
            try
            {
                return Decrypt(strKey, strString);
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// Encrypts UTF-8 text with DES in the SymmetricAlgorithm defaults (CBC mode, PKCS7
        /// padding) and returns Base64. Padding always adds at least one byte, so output is whole
        /// 8-byte blocks. For example, "hello" (5 bytes) becomes 8 bytes and 12 Base64 characters,
        /// and an empty string still produces one full block.
        /// </summary>
        internal string Encrypt(string strKey, string strString)
        {
            UTF8Encoding theCoding = null;
            byte[] keys = null;
            byte[] inputa = null;
            MemoryStream memStream = null;
            CryptoStream crptStream = null;
            SymmetricAlgorithm algorithm = null;
            string retString = "";

            try
            {
                keys = GetByteKeys64(strKey);

                theCoding = new UTF8Encoding();
                inputa = theCoding.GetBytes(strString);

                memStream = new MemoryStream();

                algorithm = new DESCryptoServiceProvider();

                crptStream = new CryptoStream(memStream,
                    algorithm.CreateEncryptor(keys, VECTOR_IV_64), CryptoStreamMode.Write);

                crptStream.Write(inputa, 0, inputa.Length);
                // Writes the final padded block into memStream; without it ToArray would miss the
                // last block and the result could not be decrypted.
                crptStream.FlushFinalBlock();
                retString = Convert.ToBase64String(memStream.ToArray());

                return retString;
            }
            catch
            {
                throw;
            }
            finally
            {
                theCoding = null;
                keys = null;
                inputa = null;
                memStream = null;
                algorithm = null;
                crptStream = null;
            }
        }

        /// <summary>
        /// Reverses Encrypt: decodes Base64, decrypts with the same derived key and IV, then
        /// decodes the bytes as UTF-8. Invalid Base64 throws FormatException, and a wrong key
        /// usually surfaces as a CryptographicException from FlushFinalBlock when the padding check
        /// fails.
        /// </summary>
        internal string Decrypt(string strKey, string strString)
        {
            UTF8Encoding theCoding = null;
            byte[] keys = null;
            byte[] inputa;
            MemoryStream memStream = null;
            string retString = "";
            SymmetricAlgorithm algorithm = null;
            CryptoStream crptStream = null;

            try
            {
                keys = GetByteKeys64(strKey);

                theCoding = new UTF8Encoding();
                inputa = Convert.FromBase64String(strString);

                memStream = new MemoryStream();

                algorithm = new DESCryptoServiceProvider();
                crptStream = new CryptoStream(memStream,
                    algorithm.CreateDecryptor(keys, VECTOR_IV_64), CryptoStreamMode.Write);

                crptStream.Write(inputa, 0, inputa.Length);
                crptStream.FlushFinalBlock();
                retString = theCoding.GetString(memStream.ToArray());

                return retString;
            }
            catch
            {
                throw;
            }
            finally
            {
                theCoding = null;
                keys = null;
                inputa = null;
                memStream = null;
                algorithm = null;
                crptStream = null;
            }
        }


        #endregion

        #region | Rijndael Encryption Functions

        /// <summary>
        /// Rijndael counterpart of Encrypt using the 24-byte key and VECTOR_IV_256; with a 16-byte
        /// block, "hello" pads to 16 bytes and a 24-character Base64 string.
        /// </summary>
        internal string Encrypt256(string strKey, string strString)
        {
            UTF8Encoding theCoding = null;
            byte[] keys = null;
            byte[] inputa = null;
            MemoryStream memStream = null;
            CryptoStream crptStream = null;
            string retString = "";
            SymmetricAlgorithm algorithm = null;

            try
            {
                keys = GetByteKeys256(strKey);

                theCoding = new UTF8Encoding();
                inputa = theCoding.GetBytes(strString);

                memStream = new MemoryStream();

                algorithm = new RijndaelManaged();
                crptStream = new CryptoStream(memStream,
                    algorithm.CreateEncryptor(keys, VECTOR_IV_256), CryptoStreamMode.Write);

                crptStream.Write(inputa, 0, inputa.Length);
                crptStream.FlushFinalBlock();
                retString = Convert.ToBase64String(memStream.ToArray());

                return retString;
            }
            catch
            {
                throw;
            }
            finally
            {
                theCoding = null;
                keys = null;
                inputa = null;
                memStream = null;
                algorithm = null;
                crptStream = null;
            }
        }

        /// <summary>
        /// Reverses Encrypt256; the input must be Base64 produced from the same key text, otherwise
        /// it throws as Decrypt does.
        /// </summary>
        internal string Decrypt256(string strKey, string strString)
        {
            UTF8Encoding theCoding = null;
            byte[] keys = null;
            byte[] inputa;
            MemoryStream memStream = null;
            CryptoStream crptStream = null;
            string retString = "";
            SymmetricAlgorithm algorithm = null;

            try
            {
                keys = GetByteKeys256(strKey);
                theCoding = new UTF8Encoding();
                inputa = Convert.FromBase64String(strString);
                memStream = new MemoryStream();

                algorithm = new RijndaelManaged();
                crptStream = new CryptoStream(memStream,
                    algorithm.CreateDecryptor(keys, VECTOR_IV_256), CryptoStreamMode.Write);


                crptStream.Write(inputa, 0, inputa.Length);
                crptStream.FlushFinalBlock();
                retString = theCoding.GetString(memStream.ToArray());

                return retString;
            }
            catch
            {
                throw;
            }
            finally
            {
                theCoding = null;
                keys = null;
                inputa = null;
                memStream = null;
                algorithm = null;
                crptStream = null;
            }
        }


        /// <summary>
        /// Encrypts all of inputStream into a new MemoryStream. Position is reset to 0, so the
        /// stream must support seeking and wherever the caller left it is ignored. The returned
        /// stream is positioned at its end, so a reader must rewind it before calling Read;
        /// WriteTo, as the file methods use it, copies the whole buffer regardless. Neither stream
        /// is closed here.
        /// </summary>
        internal MemoryStream EncryptStream256(string strKey, Stream inputStream)
        {
            byte[] keys = null;
            MemoryStream memStream = null;
            byte[] inputa = null;
            int bytesRead = 0;
            SymmetricAlgorithm algorithm = null;
            CryptoStream crptStream = null;

            try
            {
                inputa = new byte[1000];
                keys = GetByteKeys256(strKey);
                memStream = new MemoryStream();

                algorithm = new RijndaelManaged();
                crptStream = new System.Security.Cryptography.CryptoStream(memStream,
                    algorithm.CreateEncryptor(keys, VECTOR_IV_256), System.Security.Cryptography.CryptoStreamMode.Write);

                inputStream.Position = 0;

                // Read can return fewer than 1000 bytes before the end, so only bytesRead bytes
                // are passed on; the loop ends when Read returns 0.
                while ((bytesRead = inputStream.Read(inputa, 0, 1000)) > 0)
                {
                    crptStream.Write(inputa, 0, bytesRead);
                }

                // Pads and writes the last block; only after this does memStream hold the complete
                // ciphertext.
                crptStream.FlushFinalBlock();
                memStream.Flush();

                return memStream;
            }
            catch
            {
                throw;
            }
            finally
            {
                keys = null;
                algorithm = null;
                crptStream = null;
                inputa = null;
            }
        }

        /// <summary>
        /// Decrypting counterpart of EncryptStream256 with the same seeking and position rules; a
        /// wrong key or a ciphertext length that is not a multiple of 16 bytes makes
        /// FlushFinalBlock throw CryptographicException.
        /// </summary>
        internal MemoryStream DecryptStream256(string strKey, Stream inputStream)
        {
            byte[] keys = null;
            byte[] inputa = null;
            int bytesRead = 0;
            CryptoStream crptStream = null;
            MemoryStream memStream = null;
            SymmetricAlgorithm algorithm = null;

            try
            {
                inputa = new byte[1000];
                keys = GetByteKeys256(strKey);

                memStream = new MemoryStream();
                algorithm = new RijndaelManaged();

                crptStream = new CryptoStream(memStream,
                    algorithm.CreateDecryptor(keys, VECTOR_IV_256), System.Security.Cryptography.CryptoStreamMode.Write);

                inputStream.Position = 0;
                while ((bytesRead = inputStream.Read(inputa, 0, 1000)) > 0)
                {
                    crptStream.Write(inputa, 0, bytesRead);
                }

                crptStream.FlushFinalBlock();
                memStream.Flush();

                return memStream;
            }
            catch
            {
                throw;
            }
            finally
            {
                algorithm = null;
                crptStream = null;
                keys = null;
                inputa = null;
            }
        }
        #endregion

        #region | File Operation Functions

        /// <summary>
        /// Returns an open FileStream that the caller must close. For FileMode.Open, a missing file
        /// is reported by a plain Exception before FileStream is tried; other modes leave creation
        /// or failure to FileStream, so FileMode.Create makes or truncates the file.
        /// </summary>
        internal Stream OpenFile(string fileName, FileMode fileMode, FileAccess fileAccess)
        {
            Stream fileStream = null;
            FileInfo fileInfo = null;

            try
            {
                fileInfo = new FileInfo(fileName);

                if (!(fileInfo.Exists) && fileMode == FileMode.Open)
                {
                    throw new Exception("System exception occured in Security. File does not exists.");
                }

                fileStream = new System.IO.FileStream(fileName, fileMode, fileAccess);

                return fileStream;
            }
            catch
            {
                throw;
            }
            finally
            {
                fileInfo = null;
            }
        }



        /// <summary>
        /// Encrypts one file into another through EncryptStream256, building the whole ciphertext
        /// in memory before writing it. The output is opened with FileMode.Create before encryption
        /// starts, so an existing output file is truncated even if encryption then throws.
        /// </summary>
        internal void EncryptFile256(string strKey, string fileNameInput, string fileNameOutput)
        {
            Stream fsInput = null;
            Stream fsOutput = null;
            MemoryStream memStream = null;

            try
            {
                fsInput = this.OpenFile(fileNameInput, FileMode.Open, FileAccess.Read);
                fsOutput = this.OpenFile(fileNameOutput, FileMode.Create, FileAccess.Write);

                memStream = this.EncryptStream256(strKey, fsInput);
                memStream.WriteTo(fsOutput);
            }
            catch
            {
                throw;
            }
            finally
            {
                // Each stream is closed only if it was opened, so handles are released on every
                // path, including when opening the output or encrypting fails.
                if (fsInput != null)
                    fsInput.Close();
                if (fsOutput != null)
                    fsOutput.Close();
                memStream = null;
            }
        }


        /// <summary>
        /// Same flow as EncryptFile256 but through DecryptStream256; a wrong key throws after the
        /// output file has already been created or truncated.
        /// </summary>
        internal void DecryptFile256(string strKey, string fileNameInput, string fileNameOutput)
        {
            Stream fsInput = null;
            Stream fsOutput = null;
            MemoryStream memStream = null;

            try
            {
                fsInput = OpenFile(fileNameInput, FileMode.Open, FileAccess.Read);
                fsOutput = OpenFile(fileNameOutput, FileMode.Create, FileAccess.Write);

                memStream = this.DecryptStream256(strKey, fsInput);
                memStream.WriteTo(fsOutput);
            }
            catch
            {
                throw;
            }
            finally
            {
                if (fsInput != null)
                    fsInput.Close();

                if (fsOutput != null)
                    fsOutput.Close();
                memStream = null;
            }
        }
        #endregion
    }
}
