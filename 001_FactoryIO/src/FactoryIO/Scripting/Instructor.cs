/*
 * Keeps the instructor's lock settings and password, writes them to XML with the password
 * DES-encrypted and Base64-encoded, and restores them when that XML is read. Lock, Unlock, a
 * successful TryUnlock and Deserialize all apply their changes through DoLockUnlock. DoLockUnlock
 * recomputes the flags and raises OnPermissionsChanged, passing whether the change came from
 * loading.
 */
using System;
using System.Xml;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using UnityEngine;

namespace FactoryIO.Scripting
{
    public class Instructor : MonoBehaviour
    {
        public Console Console { get; private set; }
        public string Password { get; private set; }
        public bool IsLocked { get; private set; }
        public bool LockCurrentParts { get; private set; }
        public bool RunModeOnly { get; private set; }
        public bool RunModeOnlyOnSave { get; private set; }
        public bool HideFailures { get; private set; }
        public FioEvent<Instructor, bool> OnPermissionsChanged = new FioEvent<Instructor, bool>();

        /// <summary>
        /// These eight ASCII bytes match the DES key and block size and serve as both key and IV.
        /// </summary>
        private readonly byte[] _keyIV = Encoding.ASCII.GetBytes("CHANGEME");

        private void Awake()
        {
            Console = GetComponent<Console>();
        }

        private string Encrypt(string originalString)
        {
            // A null or empty password becomes an empty attribute, which Deserialize then skips
            // without decrypting.
            if (string.IsNullOrEmpty(originalString))
                return String.Empty;

            var cryptoProvider = new DESCryptoServiceProvider();
            var memoryStream = new MemoryStream();
            var cryptoStream = new CryptoStream(memoryStream, cryptoProvider.CreateEncryptor(_keyIV, _keyIV), CryptoStreamMode.Write);
            StreamWriter writer = new StreamWriter(cryptoStream);

            writer.Write(originalString);
            // writer.Flush pushes the text into the crypto stream before FlushFinalBlock pads and
            // writes the last block; GetBuffer can be longer than the data, so only Length bytes
            // are encoded.
            writer.Flush();
            cryptoStream.FlushFinalBlock();
            writer.Flush();

            return Convert.ToBase64String(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);
        }

        private string Decrypt(string encryptedString)
        {
            if (string.IsNullOrEmpty(encryptedString))
                return String.Empty;

            var cryptoProvider = new DESCryptoServiceProvider();
            // Invalid Base64 throws here, and bad padding can throw while reading; Deserialize
            // catches both.
            var memoryStream = new MemoryStream(Convert.FromBase64String(encryptedString));
            var cryptoStream = new CryptoStream(memoryStream, cryptoProvider.CreateDecryptor(_keyIV, _keyIV), CryptoStreamMode.Read);
            StreamReader reader = new StreamReader((Stream)cryptoStream);

            return reader.ReadToEnd();
        }

        private void DoLockUnlock(bool lockCurrentParts, bool runModeOnlyOnSave, bool hideFailures, bool onOpen)
        {
            LockCurrentParts = lockCurrentParts;
            RunModeOnlyOnSave = runModeOnlyOnSave;
            // Run-mode-only takes effect only on load: Lock(pw, false, true, false) sets
            // RunModeOnlyOnSave but leaves RunModeOnly false until the saved settings are read
            // back with onOpen true.
            RunModeOnly = runModeOnlyOnSave && onOpen;
            HideFailures = hideFailures;
            // Any single restriction marks the instructor as locked.
            IsLocked = LockCurrentParts || RunModeOnly || runModeOnlyOnSave || HideFailures;
            OnPermissionsChanged?.Invoke(this, onOpen);
        }

        public void Lock(string password, bool lockCurrentParts, bool runModeOnly, bool hideFailures)
        {
            // An existing lock keeps its password; Unlock or TryUnlock must come first.
            if (IsLocked)
                return;

            Password = password;
            DoLockUnlock(lockCurrentParts, runModeOnly, hideFailures, false);
        }

        public void Unlock()
        {
            Password = null;
            DoLockUnlock(false, false, false, false);
        }

        public bool TryUnlock(string password)
        {
            if (!IsLocked)
                return true;

            // Plain ordinal string comparison with the stored password.
            bool success = Password == password;
            if (success)
                Unlock();
            return success;
        }

        public void Serialize(XmlWriter writer)
        {
            writer.WriteStartElement("Instructor");
            writer.WriteAttributeString("Password", Encrypt(Password));
            writer.WriteAttributeString("LockCurrentParts", LockCurrentParts.ToString());
            // Either run-mode flag is stored in one attribute, which Deserialize passes as
            // runModeOnlyOnSave with onOpen true, setting both flags.
            writer.WriteAttributeString("RunModeOnly", (RunModeOnly || RunModeOnlyOnSave).ToString());
            writer.WriteAttributeString("HideFailures", HideFailures.ToString());
            writer.WriteEndElement();
        }

        public bool Deserialize(XmlNode rootNode)
        {
            XmlNode root = rootNode.SelectSingleNode("Instructor");
            if (root == null)
                return false;
            try
            {
                // A missing attribute makes the indexer return null and this line throw, which the
                // catch turns into false.
                string password = root.Attributes["Password"].Value;
                // An empty password attribute leaves Password as it was.
                if (!string.IsNullOrEmpty(password))
                    Password = Decrypt(password);
                bool lockCurrentParts = Boolean.Parse(root.Attributes["LockCurrentParts"].Value);
                bool runModeOnly  = Boolean.Parse(root.Attributes["RunModeOnly"].Value);
                bool hideFailures = Boolean.Parse(root.Attributes["HideFailures"].Value);
                DoLockUnlock(lockCurrentParts, runModeOnly, hideFailures, true);
            }
            catch (Exception ex)
            {
                string msg = $"Error loading instructor settings. Exception: {ex}";
                Debug.Log(msg);
                Console.WriteError(msg);
                return false;
            }
            return true;
        }
    }
}
