/*
 * Saves and restores touch-screen calibration by copying the values of three tsharcp Parameters
 * registry keys to and from three INI files. It also runs hwincal.exe to calibrate or to reapply
 * them. The constructor picks the z: folder when that drive exists, otherwise the d: folder. Keys
 * map to files by position: CurrentControlSet to screencal0, ControlSet001 to screencal1 and
 * ControlSet002 to screencal2. SaveSettings writes each value as "kind:text" and LoadSettings
 * strips that prefix off again, so the two formats must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;

namespace ViperMenuLauncher_winform
{
    /// <summary>
    /// This Controller Class will implement the features and behavior for the Hampshire TSHARC Device Driver
    /// </summary>
    class Hampshire : TouchScreen
    {
        #region CONSTANTS

        /// <summary>
        /// The screencal0..2 paths repeat these directories, so changing a directory means changing
        /// its three file constants too.
        /// </summary>
        private const string PRIMARY_SCREEN_CAL_DIR = "z:\\screencals\\";

        private const string PRIMARY_SCREEN_CAL_0 = "z:\\screencals\\screencal0.ini";
        private const string PRIMARY_SCREEN_CAL_1 = "z:\\screencals\\screencal1.ini";
        private const string PRIMARY_SCREEN_CAL_2 = "z:\\screencals\\screencal2.ini";

        private const string SECONDARY_SCREEN_CAL_DIR = "d:\\viper\\bin\\screencals\\";

        private const string SECONDARY_SCREEN_CAL_0 = "d:\\viper\\bin\\screencals\\screencal0.ini";
        private const string SECONDARY_SCREEN_CAL_1 = "d:\\viper\\bin\\screencals\\screencal1.ini";
        private const string SECONDARY_SCREEN_CAL_2 = "d:\\viper\\bin\\screencals\\screencal2.ini";

        private const string CURRENT_CONTROL_SET = "SYSTEM\\CurrentControlSet\\Services\\tsharcp\\Parameters";
        private const string CONTROL_SET_001 = "SYSTEM\\ControlSet001\\Services\\tsharcp\\Parameters";
        private const string CONTROL_SET_002 = "SYSTEM\\ControlSet002\\Services\\tsharcp\\Parameters";

        private const string SCREEN_CAL_APP = "C:\\Program Files\\tsharc\\hwincal.exe";
        private const string SCREEN_CAL_APP_PARAM = "-kick";

        #endregion

        /// <summary>
        /// Replaced on each SaveRegistryToINI call, so after SaveSettings it refers to the
        /// screencal2 file.
        /// </summary>
        public IniFile screenCalIni;
        private string screenCalDir;

        private string screenCal0;
        private string screenCal1;
        private string screenCal2;
       

        public Hampshire()
        {
            if (System.IO.Directory.Exists("z:\\"))
            {
                screenCalDir = Hampshire.PRIMARY_SCREEN_CAL_DIR;

                screenCal0   = Hampshire.PRIMARY_SCREEN_CAL_0;
                screenCal1   = Hampshire.PRIMARY_SCREEN_CAL_1;
                screenCal2   = Hampshire.PRIMARY_SCREEN_CAL_2;
            }
            else
            {
                screenCalDir = Hampshire.SECONDARY_SCREEN_CAL_DIR;

                screenCal0   = Hampshire.SECONDARY_SCREEN_CAL_0;
                screenCal1   = Hampshire.SECONDARY_SCREEN_CAL_1;
                screenCal2   = Hampshire.SECONDARY_SCREEN_CAL_2;
            }

            // File.Exists returns false for a directory path, so CreateDirectory runs on every
            // construction. It does nothing when the directory already exists.
            if (!System.IO.File.Exists(screenCalDir))
            {
                System.IO.Directory.CreateDirectory(screenCalDir);
            }
        }

        /// <summary>
        /// Restores only value names already present in the registry key, looking each one up in
        /// the INI section named after the key path. Kinds other than Binary, String and DWord are
        /// left as they are.
        /// </summary>
        private void LoadRegistryFromINI(String regKey, String iniPath)
        {
            IniFile screenCal = new IniFile(iniPath);
            RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine;
            string keyValue = string.Empty;
            

            // The variable is reassigned to the writable subkey, which the using block disposes.
            // If the key is missing, OpenSubKey returns null and GetValueNames throws;
            // LoadSettings catches that.
            using (registryKey = registryKey.OpenSubKey(regKey, true))
            {
                Microsoft.Win32.RegistryValueKind regKind;

                string [] valueNames = registryKey.GetValueNames();
            
                foreach (string name in valueNames)
                {
                    regKind = registryKey.GetValueKind(name);

                    switch (regKind)
                    {
                        case RegistryValueKind.Binary:                        
                            keyValue = screenCal.IniReadValue(regKey, name);
                            // Removes the 7-character "binary:" prefix written by
                            // SaveRegistryToINI. For "binary:0a,ff" this leaves "0a,ff", which is
                            // parsed as hex into bytes 0x0A and 0xFF.
                            keyValue = keyValue.Remove(0, 7);

                            string[] stringBytes = keyValue.Split(',');

                            byte[] realBytes = new byte[stringBytes.Length];

                            for (int i = 0; i < stringBytes.Length; i++)
                            {
                                realBytes[i] = Convert.ToByte(stringBytes[i],16);
                            }
                            registryKey.SetValue(name, realBytes, RegistryValueKind.Binary);

                            break;
                        case RegistryValueKind.String:                        
                            keyValue = screenCal.IniReadValue(regKey, name);
                            // "string:" is also 7 characters long.
                            keyValue = keyValue.Remove(0, 7);

                            registryKey.SetValue(name, keyValue, RegistryValueKind.String);

                            break;
                        case RegistryValueKind.DWord:
                            keyValue = screenCal.IniReadValue(regKey, name);
                            // "dword:" is 6 characters. The rest is parsed as decimal to match the
                            // ToString output on save, so "dword:300" becomes 300.
                            keyValue = keyValue.Remove(0, 6);  

                            int value = Convert.ToInt32(keyValue);

                            registryKey.SetValue(name, value, RegistryValueKind.DWord);

                            break;                     
                    }
                                
                }
            }
        }

        private void SaveRegistryToINI(String regKey, String iniPath)
        {
            // Writes every value in the key into the INI section named after the key path,
            // whatever the value's kind.
            screenCalIni = new IniFile(iniPath);
            RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine;
            string value = string.Empty;
            string valueType = string.Empty;

            using (registryKey = registryKey.OpenSubKey(regKey, true))
            {
                string[] valueNames = registryKey.GetValueNames();

                Microsoft.Win32.RegistryValueKind regKind;

                foreach (string valueName in valueNames)
                {
                    regKind = registryKey.GetValueKind(valueName);

                    // The lowercased kind name, such as "binary", "string" or "dword", becomes the
                    // prefix whose length LoadRegistryFromINI removes.
                    valueType = regKind.ToString().ToLower();

                    switch (regKind)
                    {

                        case Microsoft.Win32.RegistryValueKind.Binary:
                            value = string.Empty;
                            byte[] bytes = (byte[])registryKey.GetValue(valueName);

                            for (int i = 0; i < bytes.Length; i++)
                            {
                                if (i != 0)
                                    value += ",";

                                // Each byte becomes two lowercase hex digits joined by commas, so
                                // {0x0A, 0xFF} becomes "0a,ff".
                                value += string.Format("{0:x2}", bytes[i]);
                            }

                            screenCalIni.IniWriteValue(regKey, valueName, valueType + ":" + value);

                            break;
                        default:
                            // Non-binary kinds are stored as their ToString text, so a DWord of
                            // 300 becomes "dword:300".
                            value = registryKey.GetValue(valueName).ToString();

                            screenCalIni.IniWriteValue(regKey, valueName, valueType + ":" + value);

                            break;
                    }

                }
            }
        }

        public void SaveSettings()
        {
            try
            {
                // An exception in any call skips the remaining ones and shows a single message, so
                // the later files keep their older contents.
                SaveRegistryToINI(Hampshire.CURRENT_CONTROL_SET, screenCal0);
                SaveRegistryToINI(Hampshire.CONTROL_SET_001, screenCal1);
                SaveRegistryToINI(Hampshire.CONTROL_SET_002, screenCal2);
            }
            catch (Exception exc)
            {
                MessageBox.Show("The screen calibration could not be saved, please restart Viper and try screen calibration again.\r\nError Message: " + exc.Message, "Error");
            }
        }

        public void LoadSettings()
        {
            try
            {
                // Restores only when all three files exist. Otherwise the registry is left
                // untouched and nothing is shown.
                if (File.Exists(screenCal0) && File.Exists(screenCal1) && File.Exists(screenCal2))
                {
                    LoadRegistryFromINI(Hampshire.CURRENT_CONTROL_SET, screenCal0);
                    LoadRegistryFromINI(Hampshire.CONTROL_SET_001, screenCal1);
                    LoadRegistryFromINI(Hampshire.CONTROL_SET_002, screenCal2);

                    // hwincal.exe is started with -kick without waiting. If the program is
                    // missing, the registry values are still written.
                    if (File.Exists(Hampshire.SCREEN_CAL_APP))
                    {
                        Process.Start(Hampshire.SCREEN_CAL_APP, Hampshire.SCREEN_CAL_APP_PARAM);
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("The screen calibration could not be loaded, factory default will be used.\r\nError Message: " + exc.Message, "Error");
            }
        }

        public Boolean Calibrate()
        {
            using (Process cal = new Process())
            {
                cal.StartInfo.FileName = Hampshire.SCREEN_CAL_APP;
                // Runs calibration with -q4 and blocks until it exits. Returns false, after
                // showing a message, when the program could not be started.
                cal.StartInfo.Arguments = "-q4";    
                Boolean retVal;
                try
                {
                    retVal = cal.Start();
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    // hwincal.exe is missing or cannot be started
                    retVal = false;
                }

                if (retVal)
                {
                    cal.WaitForExit();
                }
                else
                {
                    MessageBox.Show("Failed launching hwincal.exe.  Continuing to start Viper.....");
                }
                return retVal;
            }
        }
    }
}
