/*
 * Saves and restores UPDD calibration by copying tbupdd.ini between the driver's folder and a
 * screencals folder on z: or d:. It runs tbcalib.exe either to calibrate or, after a restore, with
 * /reload. SaveSettings and LoadSettings catch no exceptions, so copy or start failures reach the
 * caller.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;

namespace ViperMenuLauncher_winform
{
    /// <summary>
    /// This Controller Class will implement the features and behavior for the UPDD Device Driver
    /// </summary>
    public class TouchBase : TouchScreen
    {
        private const string settingsDir = "C:\\Program Files\\UPDD\\";
        private const string settingsFile = "tbupdd.ini";
        private const string calibrationApp = "tbcalib.exe";
        private string savedSettingsDir;

        public TouchBase()
        {

            // Uses the z: folder when that drive exists, otherwise the d: folder, and creates the
            // chosen folder if it is absent.
            if (System.IO.Directory.Exists("z:\\\\"))
            {
                savedSettingsDir = "z:\\\\screencals\\";
            }
            else
            {
                savedSettingsDir = "d:\\\\viper\\\\bin\\\\screencals\\\\";
            }

            if (!System.IO.File.Exists(savedSettingsDir))
            {
                System.IO.Directory.CreateDirectory(savedSettingsDir);
            }
        }

        public void SaveSettings()
        {
            // Overwrites any earlier saved copy.
            File.Copy(TouchBase.settingsDir + TouchBase.settingsFile, savedSettingsDir + TouchBase.settingsFile, true);
        }

        public void LoadSettings()
        {
            // Does nothing when no saved copy exists.
            if (File.Exists(savedSettingsDir + TouchBase.settingsFile))
            {
                File.Copy(savedSettingsDir + TouchBase.settingsFile, TouchBase.settingsDir + TouchBase.settingsFile, true);

                // Waits at most 6000 ms (6 seconds) for the reload, then returns even if tbcalib
                // is still running.
                using (Process cal = Process.Start(TouchBase.settingsDir + TouchBase.calibrationApp, "/reload"))
                    cal.WaitForExit(6000);
            }
        }

        public Boolean Calibrate()
        {
            using (Process cal = new Process())
            {
                cal.StartInfo.FileName = TouchBase.settingsDir + TouchBase.calibrationApp;
                Boolean retVal;
                try
                {
                    // Start throws Win32Exception when the executable is missing; that becomes
                    // false plus a message. On success the method blocks until calibration exits.
                    retVal = cal.Start();
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    // The calibration program is missing or cannot be started
                    retVal = false;
                }

                if (retVal)
                {
                    cal.WaitForExit();
                }
                else
                {
                    MessageBox.Show("Failed launching calibration.  Continuing to start Viper.....");
                }

                return retVal;
            }
        }
    }
}
