/*
 * Encrypts a file in place with DES and decrypts such a file into an unmanaged UTF-16 string. Both
 * methods derive key and IV from the same ASCII key text, so a file written by EncryptFileMemory
 * reads back through DecryptFileMemory only with that key. Failures are passed to
 * generator.ErrorsWrite with a message from the inherited table and become a false return instead
 * of an exception.
 */
namespace RenneNix {
    using System;
    using System.IO;
    using System.Text;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Шифрование файлов lic и ключей
    /// </summary>
    public class CryptoFile : NCPImessages, ICryptoFile {

        /// <summary>
        /// Each instance has its own generator, used here only to report errors.
        /// </summary>
        private NCPIgenerator generator = new NCPIgenerator();

        /// <summary>
        /// Шифровать файл
        /// </summary>
        /// <param name="FileMEM">Файл lic</param>
        /// <param name="sKey">ключ</param>
        /// <returns>Успешность шифрования</returns>
        public bool EncryptFileMemory(string FileMEM, string sKey) {
            try {
                if (!File.Exists(FileMEM)) {
                    generator.ErrorsWrite(MethodBase.GetCurrentMethod().Name, GetMessage(2019) + FileMEM);
                    return false;
                }

                FileStream fsInput = new FileStream(FileMEM, FileMode.Open, FileAccess.ReadWrite);
                MemoryStream fsOutput = new MemoryStream();

                DESCryptoServiceProvider cspDES = new DESCryptoServiceProvider();
                // DES needs an 8-byte key and an 8-byte IV, so sKey must be exactly eight ASCII
                // characters. Any other length makes the assignment throw, and the method returns
                // false through the catch.
                cspDES.Key = ASCIIEncoding.ASCII.GetBytes(sKey);
                cspDES.IV = ASCIIEncoding.ASCII.GetBytes(sKey);

                ICryptoTransform encryptor = cspDES.CreateEncryptor();

                CryptoStream csEncryptor = new CryptoStream(fsOutput, encryptor, CryptoStreamMode.Write);

                // The whole file is read into one buffer before encryption, so the file must fit
                // in memory.
                byte[] bytes = new byte[fsInput.Length];

                fsInput.Read(bytes, 0, bytes.Length);
                csEncryptor.Write(bytes, 0, bytes.Length);

                //write the last data to encrypted file
                csEncryptor.FlushFinalBlock();

                // ToArray must come after FlushFinalBlock, or the padded last block is missing.
                // With the default PKCS7 padding, a 20-byte file becomes 24 bytes, and a 16-byte
                // file also becomes 24 because a full padding block is added.
                byte[] encrypted = fsOutput.ToArray();
                // Truncating first leaves the file holding exactly the ciphertext. Nothing marks
                // the file as encrypted, so a second call encrypts the ciphertext again.
                fsInput.SetLength(0);
                fsInput.Write(encrypted, 0, encrypted.Length);

                csEncryptor.Close();
                fsInput.Close();
                fsOutput.Close();
                return true;
            } catch (Exception ex) {
                generator.ErrorsWrite(MethodBase.GetCurrentMethod().Name, GetMessage(2021) + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Decrypt file and get pointer to him
        /// </summary>
        /// <param name="FileMEM">file</param>
        /// <param name="sKey">key</param>
        /// <param name="PtrStrMEM">Pointer</param>
        /// <returns>is success</returns>
        public bool DecryptFileMemory(string FileMEM, string sKey, ref IntPtr PtrStrMEM) {
            try {
                if (!File.Exists(FileMEM)) {
                    generator.ErrorsWrite(MethodBase.GetCurrentMethod().Name, GetMessage(2019) + FileMEM);
                    return false;
                }

                DESCryptoServiceProvider cspDES = new DESCryptoServiceProvider();
                cspDES.Key = ASCIIEncoding.ASCII.GetBytes(sKey);
                cspDES.IV = ASCIIEncoding.ASCII.GetBytes(sKey);

                FileStream fsInputEnc = new FileStream(FileMEM, FileMode.Open, FileAccess.Read);
                ICryptoTransform decryptor = cspDES.CreateDecryptor();
                CryptoStream csDecryptor = new CryptoStream(fsInputEnc, decryptor, CryptoStreamMode.Read);
                // StreamReader turns the decrypted bytes into text. With a wrong key, the padding
                // check at the end of the stream normally fails and throws, which gives false with
                // message 2023.
                string result = new StreamReader(csDecryptor).ReadToEnd();

                // StringToHGlobalUni allocates unmanaged memory that the caller owns and must
                // release with Marshal.FreeHGlobal. PtrStrMEM is set only after a complete
                // decrypt, so on failure it keeps the value the caller passed in.
                PtrStrMEM = Marshal.StringToHGlobalUni(result);
                csDecryptor.Close();
                return true;
            } catch (Exception ex) {
                generator.ErrorsWrite(MethodBase.GetCurrentMethod().Name, GetMessage(2023) + ex.Message);
                return false;
            }
        }
    }
}
