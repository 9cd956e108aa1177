/*
 * Holds user credentials, a schedule (day, hour and interval) and a list of ignored patch names in
 * memory, and moves them to and from one settings key in the 32-bit view of HKEY_LOCAL_MACHINE.
 * Fields start with defaults, and a load replaces a field only when its value exists in the
 * registry. Each save opens the key for writing, or creates it when it is absent, writes its
 * values and closes it. Save errors are swallowed, so callers get no signal. PasswordUtility turns
 * strings into Base64 text through AESEncryption with a key and IV built in code and back;
 * PatchesInfo pairs a patch name with an install date.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Text;

namespace dalviLia
{
    public class UserSettings : IUserSettings
    {
        /// <summary>
        /// Value names under the settings key; the credentials, schedule and ignored list all share
        /// the one key at PathTodalviLia.
        /// </summary>
        const string REGKEY_userName = "UserName";
        const string REGKEY_userPassword = "UserPassword";

        /// <summary>
        /// Relative to HKEY_LOCAL_MACHINE; every method opens it through RegistryView.Registry32,
        /// so on 64-bit Windows it resolves under WOW6432Node.
        /// </summary>
        const string PathTodalviLia = @"SOFTWARE\BelneLia\ixreRio Update Agent\Settings";
        const string REGKEY_dalviLiaPath = "ixreRioPatchDownloaderPath";
        const string REGKEY_DayScheduled = "DayScheduled";
        const string REGKEY_Hour = "Hour";
        const string REGKEY_Interval = "Interval";
        const string REGKEY_IgnoredPatches = "IgnoredPatches";
        private string _userName = string.Empty;
        private string _userPassword = string.Empty;
        /// <summary>
        /// Defaults stay in place until GetServiceSettings finds a stored value; a missing value
        /// never resets a field.
        /// </summary>
        private string _day = "Friday";
        private int _hour = 18;
        private string _interval = "Weekly";
        private List<string> _ignorePatchesList = new List<string>();
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public string UserPassword
        {
            get { return _userPassword; }
            set { _userPassword = value; }
        }

        public string DaySchedule
        {
            get { return _day; }
            set { _day = value; }
        }

        public int Hour
        {
            get { return _hour; }
            set { _hour = value; }
        }

        public string Interval
        {
            get { return _interval; }
            set { _interval = value; }
        }

        public List<string> IgnorePatchesList
        {
            get { return _ignorePatchesList; }
            set { _ignorePatchesList = value; }
        }

        /// <summary>
        /// Reads only UserName and UserPassword, converting whatever type is stored with ToString.
        /// Unlike the other loaders it has no try, so a registry exception reaches the caller.
        /// </summary>
        public void GetUserSettings()
        {
            RegistryKey localMachine32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            RegistryKey settingsKey = null;
            settingsKey = localMachine32.OpenSubKey(PathTodalviLia);
            if (settingsKey != null)
            {
                var storedValue = settingsKey.GetValue(REGKEY_userName);
                if (storedValue !=null)
                    UserName = storedValue.ToString();
                storedValue = settingsKey.GetValue(REGKEY_userPassword);
                if (storedValue != null)
                    UserPassword = storedValue.ToString();
                settingsKey.Close();
            }
        }

        /// <summary>
        /// Writing under HKEY_LOCAL_MACHINE usually needs elevated rights. Without them, opening or
        /// creating the key throws, the catch swallows it, and nothing is saved.
        /// </summary>
        public void SaveUserSettings()
        {
            try
            {
                RegistryKey localMachine32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                RegistryKey settingsKey = null;
                settingsKey = localMachine32.OpenSubKey(PathTodalviLia, true);
                if (settingsKey != null)
                {
                    settingsKey.SetValue(REGKEY_userName, UserName);
                    settingsKey.SetValue(REGKEY_userPassword, UserPassword);
                }
                else
                {
                    // CreateSubKey also creates any missing parent keys along the path.
                    settingsKey = localMachine32.CreateSubKey(PathTodalviLia, RegistryKeyPermissionCheck.Default);
                    if (settingsKey != null)
                    {
                        settingsKey.SetValue(REGKEY_userName, UserName);
                        settingsKey.SetValue(REGKEY_userPassword, UserPassword);
                    }
                }
                if (settingsKey != null)
                    settingsKey.Close();
            }
            catch (Exception)
            {

            }
        }

        public void SaveServiceSettings()
        {
            try
            {
                RegistryKey localMachine32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                RegistryKey settingsKey = null;
                // Absolute location of the assembly running this code, stored under the downloader
                // path value.
                string exePath = System.IO.Path.GetFullPath(System.Reflection.Assembly.GetExecutingAssembly().Location);
                
                settingsKey = localMachine32.OpenSubKey(PathTodalviLia, true);
                if (settingsKey != null)
                {
                    settingsKey.SetValue(REGKEY_dalviLiaPath, exePath);
                    settingsKey.SetValue(REGKEY_DayScheduled, DaySchedule);
                    // Hour is an int, so SetValue stores it as a DWORD; GetServiceSettings reads
                    // it back with ToString and int.Parse.
                    settingsKey.SetValue(REGKEY_Hour, Hour);
                    settingsKey.SetValue(REGKEY_Interval, Interval);
                }
                else
                {
                    settingsKey = localMachine32.CreateSubKey(PathTodalviLia, RegistryKeyPermissionCheck.Default);
                    if (settingsKey != null)
                    {
                        settingsKey.SetValue(REGKEY_dalviLiaPath, exePath);
                        settingsKey.SetValue(REGKEY_DayScheduled, DaySchedule);
                        settingsKey.SetValue(REGKEY_Hour, Hour);
                        settingsKey.SetValue(REGKEY_Interval, Interval);
                    }
                }
                if (settingsKey != null)
                    settingsKey.Close();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Loads day, hour and interval in that order, then the ignored list. If the stored Hour
        /// cannot be parsed, for example the string "six", int.Parse throws. The catch then ends
        /// the load, so Interval and the ignored list are not read and the key is left unclosed.
        /// </summary>
        public void GetServiceSettings()
        {
            try
            {
                RegistryKey localMachine32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                RegistryKey settingsKey = null;
                settingsKey = localMachine32.OpenSubKey(PathTodalviLia);
                if (settingsKey != null)
                {
                    var storedValue = settingsKey.GetValue(REGKEY_DayScheduled);
                    if (storedValue != null)
                        DaySchedule = storedValue.ToString();
                    storedValue = settingsKey.GetValue(REGKEY_Hour);
                    if (storedValue != null)
                        Hour = int.Parse(storedValue.ToString());
                    storedValue = settingsKey.GetValue(REGKEY_Interval);
                    if (storedValue != null)
                        Interval = storedValue.ToString();
                    settingsKey.Close();
                }
                // Runs even when the settings key is absent, because GetIngnoredPatchesList opens
                // the key again itself.
                GetIngnoredPatchesList();
            }
            catch (Exception ex)
            {
                ex.Message.ToString();
            }
        }

        /// <summary>
        /// Each entry is followed by ';', so ["A","B"] is stored as "A;B;". An empty list is stored
        /// as "", which clears any earlier stored value. An entry containing ';' comes back as two
        /// entries.
        /// </summary>
        public void SaveIngnoredPatchesList()
        {
            try
            {
                string ignoredPatchList = "";
                foreach (var s in IgnorePatchesList)
                {
                    ignoredPatchList += s + ";";
                }
                RegistryKey localMachine32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                RegistryKey settingsKey = null;
                settingsKey = localMachine32.OpenSubKey(PathTodalviLia, true);
                if (settingsKey != null)
                {
                    settingsKey.SetValue(REGKEY_IgnoredPatches, ignoredPatchList);
                }
                else
                {
                    settingsKey = localMachine32.CreateSubKey(PathTodalviLia, RegistryKeyPermissionCheck.Default);
                    if (settingsKey != null)
                    {
                        settingsKey.SetValue(REGKEY_IgnoredPatches, ignoredPatchList);
                    }
                }
                if (settingsKey != null)
                    settingsKey.Close();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// A non-empty stored value replaces IgnorePatchesList with a new list. Any reference to
        /// the old list no longer sees what the properties hold.
        /// </summary>
        public void GetIngnoredPatchesList()
        {
            try
            {
                RegistryKey localMachine32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                RegistryKey settingsKey = null;
                settingsKey = localMachine32.OpenSubKey(PathTodalviLia);
                if (settingsKey != null)
                {
                    var storedValue = settingsKey.GetValue(REGKEY_IgnoredPatches);
                    if (storedValue != null)
                    {
                        string storedList = storedValue.ToString();
                        // Empty entries are dropped, so "A;B;" loads as ["A","B"].
                        // An empty stored string leaves the current list unchanged.
                        if (storedList != "")
                            IgnorePatchesList = storedList.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    }
                    settingsKey.Close();
                }
            }
            catch (Exception ex)
            {
                ex.Message.ToString();
            }
        }
    }
  
   

    /// <summary>
    /// Encrypt takes the UTF-8 bytes, runs them through AESEncryption with the built key and IV,
    /// and returns Base64. Decrypt undoes those steps in reverse order. The key and IV are the same
    /// on every call, so text produced on one run can be decrypted on a later one.
    /// </summary>
    internal class PasswordUtility
    {

        public string Encrypt(string pw)
        {
            AESEncryption aes = new AESEncryption();
            UTF8Encoding encoder = new UTF8Encoding();

            // A null pw makes GetBytes throw ArgumentNullException before any encryption happens.
            return Convert.ToBase64String(aes.Encrypt(encoder.GetBytes(pw), GetKey(), GetIV()));
        }
        public string Decrypt(string pw)
        {
            AESEncryption aes = new AESEncryption();

            // Input must be valid Base64, or Convert.FromBase64String throws FormatException.
            var encryptedBytes = Convert.FromBase64String(pw);

            return System.Text.Encoding.UTF8.GetString(aes.Decrypt(encryptedBytes, GetKey(), GetIV()));
        }
        /// <summary>
        /// Byte i is i*3, so byte 10 is 30. The largest, byte 31, is 93, which fits a byte without
        /// wrapping.
        /// </summary>
        private byte[] GetKey()
        {
            byte[] key = new byte[32];
            for (int i = 0; i < 32; i++)
            {
                key[i] = (byte)(i * 3);
            }
            return key;
        }
        /// <summary>
        /// Byte i is i*2, giving 0, 2, … 30 across the 16 bytes.
        /// </summary>
        private byte[] GetIV()
        {
            byte[] iv = new byte[16];
            for (int i = 0; i < 16; i++)
            {
                iv[i] = (byte)(i * 2);
            }
            return iv;
        }
    }
    /// <summary>
    /// Both the name and the install date are kept as plain strings, and no date parsing happens
    /// here.
    /// </summary>
    public class PatchesInfo
    {
        public string pPatchName { get; set; }
        public string pPatchInstallDate { get; set; }
    }
}
