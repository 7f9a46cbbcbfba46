/*
 * Writes a T as JSON encrypted with Rijndael, using a key and IV from Rfc2898DeriveBytes built on
 * PASSWORD and a random 16-byte salt kept in a file under persistentDataPath. DoSave and DoLoad
 * both get that salt from GetEncryptionKey, which creates the file on first use. A save reads back
 * correctly only while the same salt file exists; a new salt derives a different key, and
 * decryption then no longer yields the saved JSON.
 */
using System.Security.Cryptography;
using System.Text;
using System.IO;
using UnityEngine;
using System;

namespace quarefen.saver
{
    public class EncryptedJsonFileSaver<T> : FileSaver<T> where T : new()
    {
        private static string PASSWORD = "ENCRYPTION_PASSWORD_PLACEHOLDER";
        private static string KEY_FILENAME = "fluffyfall.crkey";

        public EncryptedJsonFileSaver()
        {
        }

        private string KeyPath { get { return Path.Combine(Application.persistentDataPath, KEY_FILENAME); } }

        /// <summary>
        /// Reads the salt file if present; otherwise writes 16 new random bytes from a Guid. These
        /// bytes serve as the derivation salt, not as the key itself.
        /// </summary>
        private byte[] GetEncryptionKey()
        {
            byte[] encryptionKey = null;
            if (File.Exists(KeyPath))
            {
                encryptionKey = File.ReadAllBytes(KeyPath);
            }
            else
            {
                encryptionKey = Guid.NewGuid().ToByteArray();
                File.WriteAllBytes(KeyPath, encryptionKey);
            }
            return encryptionKey;
        }

        /// <summary>
        /// Copies array1 to the start of the result and array2 right after it, so {1,2} and {3}
        /// give {1,2,3}.
        /// </summary>
        private byte[] Concat(byte[] array1, byte[] array2)
        {
            byte[] concated = new byte[array1.Length + array2.Length];
            
            int i;
            for (i = 0; i < array1.Length; i++)
            {
                concated[i] = array1[i];
            }

            for (int j = 0; j < array2.Length; j++)
            {
                // After the first loop, i equals array1.Length, the offset where array2 begins.
                concated[i + j] = array2[j];
            }

            return concated;
        }

        protected override void DoSave(MonoBehaviour sceneObject, T data, string filepath, Action<bool> callback)
        {
            Kilogger.Info("ENCRYPTERD SAVER :: SAVING TO FILE : " + filepath);
            // The JSON is built before the try, so an exception from ToJson reaches the caller
            // without invoking the callback.
            string jsonString = JsonUtility.ToJson(data);
            bool success = false;

            try
            {
                var encryptionKey = GetEncryptionKey();
                Rfc2898DeriveBytes aesPassword = new Rfc2898DeriveBytes(PASSWORD, encryptionKey);

                RijndaelManaged aes = new RijndaelManaged();
                // Successive GetBytes calls continue one derived byte stream. The key is therefore
                // the first KeySize/8 bytes (32 with Rijndael's default 256-bit key) and the IV
                // the next BlockSize/8 bytes (16 for a 128-bit block). DoLoad must take them in
                // the same order to get the same pair.
                aes.Key = aesPassword.GetBytes(aes.KeySize / 8);
                aes.IV = aesPassword.GetBytes(aes.BlockSize / 8);

                // The usings close innermost first. Disposing the writer flushes it, and the
                // CryptoStream then writes the final padded block before the file closes.
                using (var fileStream = File.Create(filepath))
                    using (var cryptoTransform = aes.CreateEncryptor(aes.Key, aes.IV))
                        using (var cryptoStream = new CryptoStream(fileStream, cryptoTransform, CryptoStreamMode.Write))
                            using (var streamWriter = new StreamWriter(cryptoStream))
                        {
                            streamWriter.Write(jsonString);
                        }

                success = true;
            }
            catch (Exception e)
            {
                Kilogger.Warn(e);
                Kilogger.Info("ENCRYPTED SAVER :: PREVIOUS EXCEPTION WAS CATCHED");
            }
            finally
            {
                callback(success);
            }
        }

        protected override void DoLoad(MonoBehaviour sceneObject, string filepath, Action<bool, T> callback)
        {
            Kilogger.Info("ENCRYPTED LOADER :: LOADING FROM FILE : " + filepath);
            T data = new T();
            bool success = false;

            try
            {
                var encryptionKey = GetEncryptionKey();
                Rfc2898DeriveBytes aesPassword = new Rfc2898DeriveBytes(PASSWORD, encryptionKey);
                RijndaelManaged aes = new RijndaelManaged();
                aes.Key = aesPassword.GetBytes(aes.KeySize / 8);
                aes.IV = aesPassword.GetBytes(aes.BlockSize / 8);

                // The reader decodes UTF-8, which matches StreamWriter's default encoding used
                // when saving.
                using (var fileStream = File.OpenRead(filepath))
                    using (var cryptoTransform = aes.CreateDecryptor(aes.Key, aes.IV))
                        using (var cryptoStream = new CryptoStream(fileStream, cryptoTransform, CryptoStreamMode.Read))
                            using (var streamReader = new StreamReader(cryptoStream, Encoding.UTF8))
                        {
                            //LOAD THE DATA
                            data = JsonUtility.FromJson<T>(streamReader.ReadToEnd());
                        }

                if (data == null)
                {
                    throw new Exception("Filesave was empty");
                }
                success = true;

            }
            catch (Exception e)
            {
                Kilogger.Warn(e);
                Kilogger.Info("ENCRYPTED LOADER :: PREVIOUS EXCEPTION WAS CATCHED");
            }
            finally
            {
                // Runs once on every path. On failure, data is the fresh T unless parsing returned
                // null.
                callback(success, data);
            }
        }
    }
}
