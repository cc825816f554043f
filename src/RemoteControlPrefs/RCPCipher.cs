using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using RemoteControlPrefs;
using UnityEngine;

namespace RemoteControlPrefs
{
    public class RCPCipher
    {
        private static string defaultPassword = "YOUR_DEFAULT_PASSWORD";
        private static string customPassword;
        private static string internalPassword = "YOUR_INTERNAL_PASSWORD";

        private static string ActivePassword()
        {
            // A null password means it has not been loaded yet. An empty string means the file is
            // missing or empty; that result is cached, so the file is not read again and the
            // default password is used.
            if (customPassword == null) customPassword = LoadPasswordFile();
            if (!string.IsNullOrEmpty(customPassword)) return customPassword;
            return defaultPassword;
        }

        public static void ReloadP()
        {
            // Clears the cache so the next encrypt or decrypt reads the password file again.
            customPassword = null;
        }

        /// <summary>
        /// Reads the file directly and skips the cache, so it can differ from the password
        /// currently in use.
        /// </summary>
        public static string EditorP()
        {
            return LoadPasswordFile();
        }

        private static string LoadPasswordFile()
        {
            // Our Local Data File
            TextAsset dataAsset = (TextAsset)Resources.Load("RCPrefsDataP");
            if (dataAsset == null) return string.Empty;
            // Strips the marker text and newlines so that only the password text remains.
            string pString = dataAsset.text.Replace("*!RCPU!*", string.Empty);
            if (pString == null) return string.Empty;
            return pString.Replace("\n", string.Empty);
        }

        #region Encrypt
        //Encrypts value, returns arbitrary string that is base64 encoded
        public static string EncryptInternal(string value)
        {
            // The internal password is separate from the active one. Values from EncryptInternal
            // decrypt only through DecryptInternal.
            return EncryptString(value, internalPassword);
        }
        
        //Encrypts value, returns arbitrary string that is base64 encoded
        public static string Encrypt(string value)
        {
            return EncryptString(value, ActivePassword());
        }

        public static string EncryptString(string inputText, string password)
        {
            // Create an Encrypted Salt using our password
            RijndaelManaged RijndaelCipher = new RijndaelManaged();
            // Spaces become '^' here and '^' becomes a space after decryption, so an input
            // containing '^' comes back with spaces. For example, "a^b" decrypts as "a b".
            byte[] PlainText = Encoding.Unicode.GetBytes(inputText.Replace(" ", "^"));
            // Note Salt should be at least 8 chars, that is why pass length is appended.
            byte[] Salt = Encoding.ASCII.GetBytes("AJTHKI0" + password.Length.ToString() + "J4I8RT");
            Rfc2898DeriveBytes SecretKey = new Rfc2898DeriveBytes(password, Salt, 5);

            // Use the Encrypted Salt to create our AES Cryptographer
            using (ICryptoTransform AESCrypto = RijndaelCipher.CreateEncryptor(SecretKey.GetBytes(32), SecretKey.GetBytes(16)))
            {
                using (MemoryStream memStream = new System.IO.MemoryStream())
                {
                    using (CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(memStream, AESCrypto, CryptoStreamMode.Write))
                    {
                        // Write to CryptoStream to create the Encrypted Bytes
                        cryptoStream.Write(PlainText, 0, PlainText.Length);
                        // This writes the final padded block. It must come before ToArray or the
                        // last block is lost.
                        cryptoStream.FlushFinalBlock();

                        // return base 64 encoded final value
                        return Convert.ToBase64String(memStream.ToArray());
                    }   
                }
            }
        }
        #endregion

        #region Decrypt
        public static string Decrypt(string value)
        {
            string returnString = DecryptString(value, ActivePassword());
            return returnString;
        }

        public static string DecryptInternal(string value)
        {
            string returnString = DecryptString(value, internalPassword);
            return returnString;
        }

        public static string DecryptString(string inputText, string password)
        {
            // Create an Encrypted Salt using our password
            RijndaelManaged RijndaelCipher = new RijndaelManaged();

            // Convert our encrypted data from a Base 64 string to an actual array of bytes
            byte[] encryptedData = null;
            
            // Input that is not base64 gives null without a warning.
            try { encryptedData = Convert.FromBase64String(inputText); }
            catch { return null; }
            
            // Note Salt should be at least 8 chars, that is why password length is appended.
            byte[] Salt = Encoding.ASCII.GetBytes("AJTHKI0" + password.Length.ToString() + "J4I8RT");
            Rfc2898DeriveBytes SecretKey = new Rfc2898DeriveBytes(password, Salt, 5);

            try
            {
                // Decrypt our bytes
                using (ICryptoTransform AESCrypto = RijndaelCipher.CreateDecryptor(SecretKey.GetBytes(32), SecretKey.GetBytes(16)))
                {
                    using (MemoryStream memStream = new System.IO.MemoryStream(encryptedData))
                    {
                        using (CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(memStream, AESCrypto, CryptoStreamMode.Read))
                        {
                            // Padded plaintext is never longer than its ciphertext, so this buffer
                            // is large enough.
                            byte[] decryptedData = new byte[encryptedData.Length];
                            int decryptedLength = cryptoStream.Read(decryptedData, 0, decryptedData.Length);
                            // Return our final decrypted data
                            return Encoding.Unicode.GetString(decryptedData, 0, decryptedLength).Replace("^", " ");
                        }
                    }
                }
            }
            catch(Exception e) 
            {
                // This happens when a value was encrypted using a different password.
                UnityEngine.Debug.LogWarning("Pref Set Cannot be Decrypted, Did you change the Encryption Password?");
                // Callers get null both for bad base64 and for a key or padding mismatch.
                return null;
            }
        }
        #endregion

        public static bool IsEncryptedString(string strValue)
        {
            return IsEncryptedString(strValue, ActivePassword());
        }

        /// <summary>
        /// True only when the input is base64 and decrypts under this password without throwing.
        /// </summary>
        private static bool IsEncryptedString(string inputText, string password)
        {
            // Create an Encrypted Salt using our password
            RijndaelManaged RijndaelCipher = new RijndaelManaged();

            // Convert our encrypted data from a Base 64 string to an actual array of bytes
            byte[] encryptedData = null;

            try { encryptedData = Convert.FromBase64String(inputText); }
            catch { return false; }

            // Note Salt should be at least 8 chars, that is why password length is appended.
            byte[] Salt = Encoding.ASCII.GetBytes("AJTHKI0" + password.Length.ToString() + "J4I8RT");
            Rfc2898DeriveBytes SecretKey = new Rfc2898DeriveBytes(password, Salt, 5);

            bool isValid = true;

            try
            {
                // Decrypt our bytes
                using (ICryptoTransform AESCrypto = RijndaelCipher.CreateDecryptor(SecretKey.GetBytes(32), SecretKey.GetBytes(16)))
                {
                    using (MemoryStream memStream = new System.IO.MemoryStream(encryptedData))
                    {
                        using (CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(memStream, AESCrypto, CryptoStreamMode.Read))
                        {
                            byte[] decryptedData = new byte[encryptedData.Length];
                            cryptoStream.Read(decryptedData, 0, decryptedData.Length);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // This is not able to be decrypted.
                isValid = false;
            }
            return isValid;
        }
    }
}
