/*
 * These tests drive the launcher form, Form1, in this process and reach its private timer and
 * touch-screen object through reflection. The constructor moves the current directory to a new
 * temporary folder and points WINDOWS_STUB_LOG at a log file there. Dispose undoes both after each
 * test. Tests set up files or registry keys, create a form to pick a touch-screen object, call its
 * SaveSettings, LoadSettings or Calibrate, and check files, registry values or the stub log.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    // The launcher's Windows paths are names in the current folder under Mono, so each test runs in a
    // folder that stands for the device's drive.
    public class LauncherTests : IDisposable
    {
        /// <summary>
        /// Includes non-public members so that private fields such as touchScreen and calMsgTimer
        /// can be read.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// The three registry control sets, whose index matches the number in the ini file name, as
        /// screencal2.ini holds ControlSet002.
        /// </summary>
        private static readonly string[] ControlSets = { "CurrentControlSet", "ControlSet001", "ControlSet002" };
        /// <summary>
        /// Captured before the constructor changes the current directory, so Dispose can restore
        /// it.
        /// </summary>
        private readonly string previousDirectory = Environment.CurrentDirectory;
        private readonly string stubLog;

        public LauncherTests()
        {
            Environment.CurrentDirectory = Broker.TempDirectory();
            // Taken after the directory change, so the log path points into this test's folder.
            stubLog = Path.GetFullPath("windows-stub.log");
            Environment.SetEnvironmentVariable("WINDOWS_STUB_LOG", stubLog);
        }

        public void Dispose()
        {
            // Environment variables apply to the whole process, so the variable is cleared before
            // the next test.
            Environment.SetEnvironmentVariable("WINDOWS_STUB_LOG", null);
            Environment.CurrentDirectory = previousDirectory;
        }

        private static object TouchScreen(Form form)
        {
            // The form decides in its constructor which touch-screen class to use. Tests read that
            // choice from the private field and dispose the form.
            return form.GetType().GetField("touchScreen", Any).GetValue(form);
        }

        private static void Call(object touchScreen, string method)
        {
            try
            {
                touchScreen.GetType().GetMethod(method).Invoke(touchScreen, null);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrowing the inner exception lets callers assert on the launcher's own
                // exception type, such as Win32Exception, not on the reflection wrapper.
                throw ex.InnerException;
            }
        }

        [Fact]
        public void LauncherLoadsAndCountsDownFromFive()
        {
            using (var form = new ViperMenuLauncher_winform.Form1())
            {
                form.Show();
                Control countDown = form.Controls.Find("CountDownLabel", true).Single();
                Assert.Equal("5", countDown.Text);
                // Showing the form must bring it to the foreground, which the stub records as a
                // log line starting with "SetForegroundWindow".
                Assert.Contains(File.ReadAllLines(stubLog), line => line.StartsWith("SetForegroundWindow"));
                // DoEvents inside the wait pumps messages so the form's timer can tick. The count
                // must drop from 5 to 3 within the limit of 5 given to WaitFor.
                Assert.True(Broker.WaitFor(() => { Application.DoEvents(); return countDown.Text == "3"; }, 5));
                ((Timer)form.GetType().GetField("calMsgTimer", Any).GetValue(form)).Stop();
            }
        }

        [Fact]
        public void HampshireCalibrationIsSavedToIniFilesAndLoadedBackIntoTheRegistry()
        {
            // With this folder present the form chooses the Hampshire touch screen. The
            // calibration test deletes it to get TouchBase instead.
            Directory.CreateDirectory(@"C:\Program Files\tsharc\");
            try
            {
                // Each control set gets values that differ by i, so the ini contents show which
                // set was saved there. For set 2 the values are bytes 0a,ff,02, Mode "kick2" and
                // Rotation 92.
                for (int i = 0; i < 3; i++)
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\" + ControlSets[i] + @"\Services\tsharcp\Parameters"))
                    {
                        key.SetValue("Calibration", new byte[] { 0x0a, 0xff, (byte)i }, RegistryValueKind.Binary);
                        key.SetValue("Mode", "kick" + i, RegistryValueKind.String);
                        key.SetValue("Rotation", 90 + i, RegistryValueKind.DWord);
                    }
                object hampshire;
                using (var form = new ViperMenuLauncher_winform.Form1())
                    hampshire = TouchScreen(form);
                Assert.Equal("Hampshire", hampshire.GetType().Name);
                Call(hampshire, "SaveSettings");
                string ini = File.ReadAllText(@"d:\viper\bin\screencals\screencal2.ini");
                Assert.Contains(@"[SYSTEM\ControlSet002\Services\tsharcp\Parameters]", ini);
                Assert.Contains("Calibration=binary:0a,ff,02", ini);
                Assert.Contains("Mode=string:kick2", ini);
                Assert.Contains("Rotation=dword:92", ini);

                // Every set is overwritten with other values, so only a real reload from the ini
                // files can bring the checked values back.
                foreach (string set in ControlSets)
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\" + set + @"\Services\tsharcp\Parameters", true))
                    {
                        key.SetValue("Calibration", new byte[] { 0 }, RegistryValueKind.Binary);
                        key.SetValue("Mode", "lost", RegistryValueKind.String);
                        key.SetValue("Rotation", 0, RegistryValueKind.DWord);
                    }
                Call(hampshire, "LoadSettings");
                for (int i = 0; i < 3; i++)
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\" + ControlSets[i] + @"\Services\tsharcp\Parameters"))
                    {
                        // Each set must get its own values back, not those of another set.
                        Assert.Equal(new byte[] { 0x0a, 0xff, (byte)i }, (byte[])key.GetValue("Calibration"));
                        Assert.Equal("kick" + i, key.GetValue("Mode"));
                        Assert.Equal(90 + i, key.GetValue("Rotation"));
                    }
            }
            finally
            {
                foreach (string set in ControlSets)
                    Registry.LocalMachine.DeleteSubKeyTree(@"SYSTEM\" + set + @"\Services\tsharcp", false);
            }
        }

        [Fact]
        public void CalibrationToolThatCannotStartGivesFalse()
        {
            Directory.CreateDirectory(@"C:\Program Files\tsharc\");
            object hampshire;
            using (var form = new ViperMenuLauncher_winform.Form1())
                hampshire = TouchScreen(form);
            // Removing the folder makes the next form choose TouchBase, so both touch-screen types
            // are covered.
            Directory.Delete(@"C:\Program Files\tsharc\");
            object touchBase;
            using (var form = new ViperMenuLauncher_winform.Form1())
                touchBase = TouchScreen(form);
            // Each failure is told in a message box, closed here as a user would.
            var closer = new Timer { Interval = 200 };
            // Closes any open message box by its form class name on each tick, so Calibrate can
            // return.
            closer.Tick += (sender, e) => Application.OpenForms.Cast<Form>().Where(open => open.GetType().Name == "MessageBoxForm").ToList().ForEach(open => open.Close());
            closer.Start();
            try
            {
                foreach (object touchScreen in new[] { hampshire, touchBase })
                    Assert.False((bool)touchScreen.GetType().GetMethod("Calibrate").Invoke(touchScreen, null));
            }
            finally { closer.Stop(); }
        }

        [Fact]
        public void TouchBaseCopiesItsSettingsOutAndBack()
        {
            // The driver's ini name is a plain file in the current folder. The test checks that
            // SaveSettings copies it to the screencals path and LoadSettings copies it back.
            File.WriteAllText(@"C:\Program Files\UPDD\tbupdd.ini", "calibrated");
            object touchBase;
            using (var form = new ViperMenuLauncher_winform.Form1())
                touchBase = TouchScreen(form);
            Assert.Equal("TouchBase", touchBase.GetType().Name);
            Call(touchBase, "SaveSettings");
            // The saved copy must hold the text written before SaveSettings.
            Assert.Equal("calibrated", File.ReadAllText(@"d:\\viper\\bin\\screencals\\tbupdd.ini"));

            File.WriteAllText(@"C:\Program Files\UPDD\tbupdd.ini", "factory");
            // The copy back is followed by starting the driver's tool at its drive-letter path, which cannot run here.
            Assert.Throws<Win32Exception>(() => Call(touchBase, "LoadSettings"));
            // The copy back happens before the exception, so the driver's file again says
            // "calibrated".
            Assert.Equal("calibrated", File.ReadAllText(@"C:\Program Files\UPDD\tbupdd.ini"));
        }
    }
}
