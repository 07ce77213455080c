/*
 * Encrypts and decrypts text, streams and files with symmetric ciphers keyed from a caller's
 * passphrase. Encrypt, Decrypt and their 64 wrappers use DES with an 8-byte key from
 * GetByteKeys64. Encrypt256, Decrypt256 and the stream and file methods use Rijndael with a
 * 24-byte key from GetByteKeys256. Each call builds a new cipher and writes through a CryptoStream
 * into a MemoryStream. Text results travel as Base64. The IVs are fixed fields, so data decrypts
 * only through the matching pair with the same key.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Bralerio.Shared
{
    /// <summary>
    /// 	<para>Contains methods to encrypt/decrypt and file encryption/decryption.</para>
    /// </summary>
    internal class Security
    {

        #region "Private Fields"

        /// <summary>
        /// Sixteen bytes, the IV length Rijndael needs at its default 128-bit block. Every 256
        /// method shares it, so the same key and input always give the same ciphertext.
        /// </summary>
        private byte[] VECTOR_IV_256 = new byte[] {0x77, 0x01, 0x1F, 0xC0, 0xE8,
         0xF1, 0x39, 0x91, 0x78, 0x3C, 0x39, 0x8D, 0x72, 0x87,
         0x8B, 0xB6};

        /// <summary>
        /// Appended after the caller's key in GetByteKeys256 to fill out 24 characters when the key
        /// is shorter.
        /// </summary>
        private string SEED_KEY_BASE = "REPLACE_WITH_SEED_KEY_24";

        private byte[] VECTOR_IV_64 = new byte[] {0xAA, 0xBB, 0xCC, 0xDD, 0xEE, 0xFF, 0x12, 0x78};


        #endregion

        #region "Constructors"
        /// <summary>
        /// 	<para> Constructor for Security class. </para>
        /// </summary>
        internal Security()
        {
        }
        #endregion

        #region "Private Methods"

        /// <summary>
        /// Builds the Rijndael key from the first 24 characters of the trimmed, upper-cased key
        /// followed by SEED_KEY_BASE, encoded as UTF-8. For "abc" that is "ABC" plus the seed's
        /// first 21 characters. A key of 24 or more characters uses none of the seed. " abc " and
        /// "ABC" give the same key. A null key throws at Trim. Non-ASCII characters change the byte
        /// count from 24, and Rijndael accepts only 16, 24 or 32 bytes.
        /// </summary>
        private byte[] GetByteKeys256(string strKey)
        {
            UTF8Encoding objUTF8Encoding = null;
            byte[] byteSecurityKey = null;

            try
            {
                objUTF8Encoding = new UTF8Encoding();

                //by default, the key is made in UPPER CASE
                strKey = strKey.Trim().ToUpper();

                //Concatenating seed key base to make the key obscure
                strKey = strKey + this.SEED_KEY_BASE;

                // 24 is the fixed length of the key
                strKey = strKey.Substring(0, 24);

                byteSecurityKey = objUTF8Encoding.GetBytes(strKey);
                return byteSecurityKey;
            }
            catch
            {
                throw;
            }
            finally
            {
                objUTF8Encoding = null;
            }
        }

        /// <summary>
        /// Builds the DES key by trimming, upper-casing, space-padding to 8 characters and cutting
        /// to 8. "key" becomes "KEY" plus five spaces, and "password1" becomes "PASSWORD", so keys
        /// that differ only in case or after the eighth character encrypt alike. Non-ASCII
        /// characters give more than the 8 bytes DES accepts.
        /// </summary>
        private byte[] GetByteKeys64(string strKey)
        {
            UTF8Encoding objUTF8Encoding = null;
            byte[] byteSecurityKey = null;

            try
            {
                objUTF8Encoding = new UTF8Encoding();

                //by default, the key is made in UPPER CASE
                strKey = strKey.Trim().ToUpper();

                //PadRight fills up with spaces if the source string is not yet up to 8 characters
                strKey = strKey.PadRight(8, ' ');

                // 8 is the fixed length of the key
                strKey = strKey.Substring(0, 8);

                byteSecurityKey = objUTF8Encoding.GetBytes(strKey);

                return byteSecurityKey;
            }
            catch
            {
                throw;
            }
            finally
            {
                objUTF8Encoding = null;
            }
        }
        #endregion

        #region "Internal Methods"

        /// <summary>
        /// Same cipher and key as Encrypt, so Encrypt64 output decrypts with Decrypt or Decrypt64.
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
        /// Encodes the text as UTF-8 and encrypts it with DES using the SymmetricAlgorithm
        /// defaults, CBC with PKCS7 padding, then returns Base64. An empty string still yields one
        /// padded 8-byte block, which is 12 Base64 characters. A null string throws in GetBytes.
        /// </summary>
        internal string Encrypt(string strKey, string strString)
        {


            UTF8Encoding objUTF8Encoding = null;
            byte[] byteSecurityKey = null;

            byte[] inputByteArray = null;

            System.IO.MemoryStream mStream = null;
            CryptoStream cStream = null;

            SymmetricAlgorithm objSymm = null;


            string strEncryptedString = "";
            try
            {
                byteSecurityKey = GetByteKeys64(strKey);

                objUTF8Encoding = new UTF8Encoding();
                inputByteArray = objUTF8Encoding.GetBytes(strString);

                mStream = new MemoryStream();

                objSymm = new DESCryptoServiceProvider();

                cStream = new CryptoStream(mStream, objSymm.CreateEncryptor(byteSecurityKey, VECTOR_IV_64), CryptoStreamMode.Write);

                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                // Writes the last padded block into mStream; reading mStream before this would
                // miss that block.
                cStream.FlushFinalBlock();

                strEncryptedString = System.Convert.ToBase64String(mStream.ToArray());

                return strEncryptedString;
            }
            catch
            {
                throw;
            }
            finally
            {
                objUTF8Encoding = null;
                byteSecurityKey = null;
                inputByteArray = null;

                mStream = null;
                objSymm = null;

                cStream = null;
            }
        }

        /// <summary>
        /// Reverses Encrypt: Base64 to bytes, DES decryption with the same derived key and IV, then
        /// UTF-8 to text. Non-Base64 input throws FormatException. A wrong key or altered data
        /// usually fails the padding check at FlushFinalBlock with a CryptographicException, but
        /// can instead return garbled text.
        /// </summary>
        internal string Decrypt(string strKey, string strString)
        {

            UTF8Encoding objUTF8Encoding = null;
            byte[] byteSecurityKey = null;

            byte[] inputByteArray = null;
            MemoryStream mStream = null;

            string strDecryptString = "";
            SymmetricAlgorithm objSymm = null;
            CryptoStream cStream = null;

            try
            {
                byteSecurityKey = GetByteKeys64(strKey);

                objUTF8Encoding = new UTF8Encoding();

                inputByteArray = Convert.FromBase64String(strString);

                mStream = new MemoryStream();

                objSymm = new DESCryptoServiceProvider();

                cStream = new CryptoStream(mStream, objSymm.CreateDecryptor(byteSecurityKey, VECTOR_IV_64), CryptoStreamMode.Write);

                cStream.Write(inputByteArray, 0, inputByteArray.Length);

                cStream.FlushFinalBlock();

                strDecryptString = objUTF8Encoding.GetString(mStream.ToArray());
                return strDecryptString;
            }
            catch
            {
                throw;
            }
            finally
            {

                objUTF8Encoding = null;
                byteSecurityKey = null;
                inputByteArray = null;

                mStream = null;

                objSymm = null;
                cStream = null;
            }
        }



        /// <summary>
        /// Rijndael counterpart of Encrypt with a 16-byte block, so the ciphertext is the input
        /// padded up to the next multiple of 16 above it. A 20-byte text gives 32 bytes, or 44
        /// Base64 characters.
        /// </summary>
        internal string Encrypt256(string strKey, string strString)
        {
            UTF8Encoding objUTF8Encoding = null;
            byte[] byteSecurityKey = null;

            byte[] inputByteArray = null;

            System.IO.MemoryStream mStream = null;
            CryptoStream cStream = null;

            string strEncryptedString = "";

            SymmetricAlgorithm objSymm = null;

            try
            {
                byteSecurityKey = GetByteKeys256(strKey);

                objUTF8Encoding = new UTF8Encoding();
                inputByteArray = objUTF8Encoding.GetBytes(strString);

                mStream = new MemoryStream();

                objSymm = new RijndaelManaged();

                cStream = new CryptoStream(mStream, objSymm.CreateEncryptor(byteSecurityKey, VECTOR_IV_256), CryptoStreamMode.Write);

                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();

                strEncryptedString = System.Convert.ToBase64String(mStream.ToArray());

                return strEncryptedString;
            }
            catch
            {
                throw;
            }
            finally
            {
                objUTF8Encoding = null;
                byteSecurityKey = null;
                inputByteArray = null;

                mStream = null;
                objSymm = null;

                cStream = null;

            }
        }


        /// <summary>
        /// Reverses Encrypt256; bad Base64, a wrong key or altered data fail as in Decrypt.
        /// </summary>
        internal string Decrypt256(string strKey, string strString)
        {


            UTF8Encoding objUTF8Encoding = null;
            byte[] byteSecurityKey = null;

            byte[] inputByteArray = null;
            MemoryStream mStream = null;

            CryptoStream cStream = null;

            string strDecryptString = "";
            SymmetricAlgorithm objSymm = null;

            try
            {
                byteSecurityKey = GetByteKeys256(strKey);

                objUTF8Encoding = new UTF8Encoding();

                inputByteArray = Convert.FromBase64String(strString);

                mStream = new MemoryStream();

                objSymm = new RijndaelManaged();

                cStream = new CryptoStream(mStream, objSymm.CreateDecryptor(byteSecurityKey, VECTOR_IV_256), CryptoStreamMode.Write);

                cStream.Write(inputByteArray, 0, inputByteArray.Length);

                cStream.FlushFinalBlock();

                strDecryptString = objUTF8Encoding.GetString(mStream.ToArray());
                return strDecryptString;
            }
            catch
            {
                throw;
            }
            finally
            {

                objUTF8Encoding = null;
                byteSecurityKey = null;
                inputByteArray = null;

                mStream = null;

                objSymm = null;

                cStream = null;
            }
        }


        #endregion

        #region "Stream Operations"

        /// <summary>
        /// Rewinds the input to position 0 and encrypts all of it in 1000-byte reads, so the stream
        /// must be seekable and earlier-read bytes are included. The returned MemoryStream is left
        /// at its end, so readers must reset Position first; WriteTo, used by EncryptFile256,
        /// ignores position. The input stays open for the caller.
        /// </summary>
        internal MemoryStream EncryptStream256(string strKey, System.IO.Stream inputStream)
        {
            byte[] byteSecurityKey = null;

            MemoryStream mStream = null;
            byte[] buffer = null;

            int bytesRead = 0;

            SymmetricAlgorithm objSymm = null;

            CryptoStream cStream = null;


            try
            {
                buffer = new byte[1000];
                byteSecurityKey = GetByteKeys256(strKey);

                mStream = new MemoryStream();

                objSymm = new RijndaelManaged();

                cStream = new CryptoStream(mStream, objSymm.CreateEncryptor(byteSecurityKey, VECTOR_IV_256), CryptoStreamMode.Write);

                inputStream.Position = 0;

                while ((bytesRead = inputStream.Read(buffer, 0, 1000)) > 0)
                {
                    cStream.Write(buffer, 0, bytesRead);
                }

                // cStream is left undisposed because disposing a CryptoStream also closes mStream,
                // which is returned.
                cStream.FlushFinalBlock();

                mStream.Flush();


                return mStream;
            }
            catch
            {
                throw;
            }
            finally
            {
                byteSecurityKey = null;

                objSymm = null;
                cStream = null;

                buffer = null;
            }
        }

        /// <summary>
        /// Mirrors EncryptStream256 with the decryptor, with the same rewinding and an
        /// end-positioned result. A wrong key or truncated input usually throws a
        /// CryptographicException at FlushFinalBlock.
        /// </summary>
        internal MemoryStream DecryptStream256(string strKey, System.IO.Stream inputStream)
        {
            byte[] byteSecurityKey = null;

            byte[] buffer = null;
            int bytesRead = 0;

            CryptoStream cStream = null;

            MemoryStream mStream = null;

            SymmetricAlgorithm objSymm = null;

            try
            {
                buffer = new byte[1000];
                byteSecurityKey = GetByteKeys256(strKey);

                mStream = new MemoryStream();

                objSymm = new RijndaelManaged();

                cStream = new CryptoStream(mStream, objSymm.CreateDecryptor(byteSecurityKey, VECTOR_IV_256), CryptoStreamMode.Write);

                inputStream.Position = 0;

                while ((bytesRead = inputStream.Read(buffer, 0, 1000)) > 0)
                {
                    cStream.Write(buffer, 0, bytesRead);
                }

                cStream.FlushFinalBlock();

                mStream.Flush();

                return mStream;
            }
            catch
            {
                throw;
            }
            finally
            {
                objSymm = null;

                cStream = null;

                byteSecurityKey = null;

                buffer = null;
            }
        }

        #endregion

        #region "File Operations"

        /// <summary>
        /// For FileMode.Open, a missing file raises a plain Exception with its own message instead
        /// of FileStream's FileNotFoundException. Other modes go straight to FileStream, so Create
        /// makes or truncates the file. The caller must close the returned stream.
        /// </summary>
        internal Stream OpenFile(string fileName, FileMode fileMode, FileAccess fileAccess)
        {

            Stream fileStream = null;
            FileInfo objFile = null;

            try
            {
                objFile = new FileInfo(fileName);

                if (!(objFile.Exists) && fileMode == FileMode.Open)
                {
                    throw (new Exception("System exception occured in Security. File does not exists."));
                }

                fileStream = new FileStream(fileName, fileMode, fileAccess);

                return fileStream;

            }
            catch
            {
                throw;
            }
            finally
            {
                objFile = null;
            }
        }


        /// <summary>
        /// The input opens first, so a missing input throws before the output is touched. The
        /// output is then created or truncated, and the whole encrypted result is buffered in
        /// memory before being copied out. Both files close in finally.
        /// </summary>
        internal void EncryptFile256(string strKey, string fileNameInput, string fileNameOutput)
        {
            Stream inputStreamFile = null;
            Stream outputStreamFile = null;

            MemoryStream encryptedMemoryStream = null;

            try
            {

                inputStreamFile = OpenFile(fileNameInput, FileMode.Open, FileAccess.Read);
                outputStreamFile = OpenFile(fileNameOutput, FileMode.Create, FileAccess.Write);

                encryptedMemoryStream = EncryptStream256(strKey, inputStreamFile);
                encryptedMemoryStream.WriteTo(outputStreamFile);
            }
            catch
            {
                throw;
            }
            finally
            {
                inputStreamFile?.Close();
                outputStreamFile?.Close();

                encryptedMemoryStream = null;
            }
        }

        /// <summary>
        /// The output is created before decryption runs, so if DecryptStream256 throws, an empty
        /// output file remains and any earlier content is lost.
        /// </summary>
        internal void DecryptFile256(string strKey, string fileNameInput, string fileNameOutput)
        {
            Stream inputStreamFile = null;
            Stream outputStreamFile = null;

            MemoryStream decryptedMemoryStream = null;

            try
            {
                inputStreamFile = OpenFile(fileNameInput, FileMode.Open, FileAccess.Read);
                outputStreamFile = OpenFile(fileNameOutput, FileMode.Create, FileAccess.Write);

                decryptedMemoryStream = DecryptStream256(strKey, inputStreamFile);
                decryptedMemoryStream.WriteTo(outputStreamFile);
            }
            catch
            {
                throw;
            }
            finally
            {
                inputStreamFile?.Close();
                outputStreamFile?.Close();
                decryptedMemoryStream = null;
            }
        }

        #endregion 

    }
}
