/*
 * These tests run the menu program in a separate mono process through MenuHost, once per Run call,
 * from a per-test folder. The folder holds MenuHost's build output, a viper3_menu.xml written by
 * Menu, and shell scripts made by Program. Run sends commands on standard input and collects one
 * state line per command. Scripts append their arguments to a ".ran" file, which Ran reads to see
 * what was launched. ProgNumToLaunch reads back what the menu saved in the XML between runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace Tests
{
    // Each menu runs in a process of its own (MenuHost), from a folder that holds the program, its
    // viper3_menu.xml and stands for the device's drive. The programs it lists are scripts that write down their arguments.
    public class MenuTests
    {
        /// <summary>
        /// Each xUnit test gets a new instance, and so a fresh folder.
        /// </summary>
        private readonly string folder = Broker.TempDirectory();

        public MenuTests()
        {
            // MenuHost's build output is found relative to the test assembly's folder and copied
            // whole, so "mono MenuHost.exe" runs with this folder as its working directory.
            string host = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../MenuHost/bin/Debug/net48"));
            foreach (string file in Directory.GetFiles(host))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        }

        private string Program(string name)
        {
            string path = Path.Combine(folder, name);
            // Each run appends one line holding its arguments to "<path>.ran". A script that runs
            // twice therefore leaves two lines.
            File.WriteAllText(path, "#!/bin/sh\necho \"$@\" >> \"" + path + ".ran\"\n");
            // The script is made executable so it can be started like a program, even under a name
            // such as "dimmer.exe".
            Process.Start(new ProcessStartInfo("chmod", "+x " + path) { UseShellExecute = false }).WaitForExit();
            return path;
        }

        private string[] Ran(string program)
        {
            // Waits up to 5 for the file, because a launched program may finish after the menu has
            // closed. A program that never ran yields an empty array.
            Broker.WaitFor(() => File.Exists(program + ".ran"), 5);
            return File.Exists(program + ".ran") ? File.ReadAllLines(program + ".ran") : new string[0];
        }

        // Laid out as the shipped viper3_menu.xml is: the menu's reader steps over the white space between records.
        private static string Record(int number, string title, string path, string parameters = "")
        {
            return string.Format("\n    <Program>\n      <ProgNum>{0}</ProgNum>\n      <ProgTitle>{1}</ProgTitle>\n      <ProgPath>{2}</ProgPath>\n      <Parameters>{3}</Parameters>\n    </Program>", number, title, path, parameters);
        }

        private void Menu(int progNumToLaunch, IEnumerable<string> records)
        {
            // The value written for ProgNumToLaunch comes first into the XML. Tests pass -1 when
            // nothing is remembered, and the menu is then shown.
            File.WriteAllText(Path.Combine(folder, "viper3_menu.xml"),
                "<ViperMenu>\n  <Programs>" + string.Concat(records) + "\n  </Programs>\n  <ProgNumToLaunch>" + progNumToLaunch + "</ProgNumToLaunch>\n</ViperMenu>\n");
        }

        private int ProgNumToLaunch()
        {
            var doc = new XmlDocument();
            doc.Load(Path.Combine(folder, "viper3_menu.xml"));
            return int.Parse(doc.SelectSingleNode("/ViperMenu/ProgNumToLaunch").InnerText);
        }

        // The menu's state after start and after each command: "menuPage1=titles;...;next=..;prev=..;tab=..", or
        // "closed". A step is a command for MenuHost, or an action to take before the next command.
        private string[] Run(string arguments, params object[] steps)
        {
            // arguments is passed after MenuHost.exe, as in "displayProgramList". Standard input
            // and output are redirected so commands and states pass through pipes.
            var start = new ProcessStartInfo("mono", "MenuHost.exe " + arguments)
            {
                WorkingDirectory = folder, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            };
            // Stub calls made by the child process go to a log in the test folder, which the F11
            // test reads.
            start.EnvironmentVariables["WINDOWS_STUB_LOG"] = Path.Combine(folder, "windows-stub.log");
            var states = new List<string>();
            using (Process host = Process.Start(start))
            {
                // MenuHost prints the state once before reading any command.
                states.Add(host.StandardOutput.ReadLine());
                foreach (object step in steps)
                {
                    // An Action runs between commands, for example to add or remove a file. It
                    // produces no state line.
                    var action = step as Action;
                    if (action != null)
                    {
                        action();
                        continue;
                    }
                    host.StandardInput.WriteLine(step);
                    host.StandardInput.Flush();
                    states.Add(host.StandardOutput.ReadLine());
                }
                // Closing standard input makes MenuHost's ReadLine return null, which ends its
                // loop. The process must then exit within 30 seconds.
                host.StandardInput.Close();
                Assert.True(host.WaitForExit(30000));
            }
            return states.ToArray();
        }

        private static string Titles(string prefix, int from, int count)
        {
            // For example, ("P", 10, 3) gives "P10,P11,P12".
            return string.Join(",", Enumerable.Range(from, count).Select(i => prefix + i));
        }

        [Fact]
        public void MenuShowsOneButtonPerValidProgramTenToAPage()
        {
            string program = Program("app.sh");
            // P0 to P34 are 35 valid programs. The records inserted below have a number out of
            // range, a negative number, an empty title, or a missing program file. None of them
            // may appear, not even those whose ProgNum 5 or 6 repeats a valid one.
            var records = Enumerable.Range(0, 35).Select(i => Record(i, "P" + i, program)).ToList();
            records.Insert(3, Record(40, "TooHigh", program));
            records.Insert(7, Record(-2, "Negative", program));
            records.Insert(12, Record(5, "", program));
            records.Insert(20, Record(6, "Missing", Path.Combine(folder, "missing.sh")));
            // Only one of these two shows, depending on C:\ID.txt. Without the file "OmniSeed
            // Monitor" shows; with "6123" in it "LanvaDor Seed" shows. Either way it follows P34
            // on page 4.
            records.Add(Record(35, "LanvaDor Seed", program));
            records.Add(Record(36, "OmniSeed Monitor", program));
            Menu(-1, records);

            // The 35 valid programs fill the pages ten at a time: 10, 10, 10 and 5.
            string pages = "menuPage1=" + Titles("P", 0, 10) + ";menuPage2=" + Titles("P", 10, 10) + ";menuPage3=" + Titles("P", 20, 10) + ";menuPage4=" + Titles("P", 30, 5);
            Assert.Equal(new[] { pages + ",OmniSeed Monitor;next=True;prev=False;tab=menuPage1" }, Run(""));
            File.WriteAllText(Path.Combine(folder, @"C:\ID.txt"), "6123\n");
            Assert.Equal(new[] { pages + ",LanvaDor Seed;next=True;prev=False;tab=menuPage1" }, Run(""));
        }

        [Fact]
        public void ClickedProgramStartsWithItsParametersAndIsRememberedForTheNextStart()
        {
            string recorder = Program("recorder.sh"), dimmer = Program("dimmer.exe");
            // ProgNum 0 is dropped (its program is missing) and takes no slot, so the remembered ProgNum 1 is slot 0.
            var records = new[] { Record(0, "Missing", Path.Combine(folder, "missing.sh")), Record(1, "Recorder", recorder, "-log field1"), Record(2, "Dimmer", dimmer, "No Dialog") };
            Menu(-1, records);

            // Clicking the first slot starts Recorder with its Parameters text as arguments,
            // closes the menu and saves ProgNum 1 to launch next time.
            Assert.Equal(new[] { "menuPage1=Recorder,Dimmer;menuPage2=;menuPage3=;menuPage4=;next=False;prev=False;tab=menuPage1", "closed" }, Run("", "click progBtn0"));
            Assert.Equal(new[] { "-log field1" }, Ran(recorder));
            Assert.Equal(1, ProgNumToLaunch());

            // With ProgNum 1 saved, the next start launches Recorder at once without showing the
            // menu. Recorder's log then gets a second line.
            Assert.Equal(new[] { "closed" }, Run(""));
            Assert.True(Broker.WaitFor(() => Ran(recorder).Length == 2, 5));

            // "displayProgramList" shows the menu even with a program saved, resets the saved
            // number to -1 and launches nothing.
            Assert.Equal(new[] { "menuPage1=Recorder,Dimmer;menuPage2=;menuPage3=;menuPage4=;next=False;prev=False;tab=menuPage1" }, Run("displayProgramList"));
            Assert.Equal(-1, ProgNumToLaunch());
            Assert.Equal(2, Ran(recorder).Length);

            Menu(2, records);
            // Launching from the menu by a click also resets the saved number to -1.
            Assert.Equal("closed", Run("displayProgramList", "click progBtn1").Last());
            Assert.Equal(new[] { "No Dialog" }, Ran(dimmer));
            Assert.Equal(-1, ProgNumToLaunch());
        }

        [Fact]
        public void NextAndPrevMoveBetweenTheFilledPages()
        {
            string program = Program("app.sh");
            Menu(-1, Enumerable.Range(0, 12).Select(i => Record(i, "P" + i, program)));
            // Twelve programs fill pages 1 and 2. The second Next stays on page 2 because pages 3
            // and 4 are empty.
            string[] states = Run("", "click nextPageButton", "click nextPageButton", "click prevPageButton");
            // Only the part after the page titles is compared, starting at "next=".
            Assert.Equal(new[] { "next=True;prev=False;tab=menuPage1", "next=False;prev=True;tab=menuPage2", "next=False;prev=True;tab=menuPage2", "next=True;prev=False;tab=menuPage1" },
                states.Select(s => s.Substring(s.IndexOf(";next=") + 1)));
        }

        [Fact]
        public void F11PowersTheDeviceDown()
        {
            Menu(-1, new[] { Record(0, "App", Program("app.sh")) });
            // F11 goes through ProcessDialogKey in the host, and the stub logs the power-off call.
            Run("", "key F11");
            Assert.Contains("ShutdownWindows_PowerOff", File.ReadAllLines(Path.Combine(folder, "windows-stub.log")));
        }

        [Fact]
        public void DeviceArrivalAndRemovalRebuildTheButtons()
        {
            // usb.sh does not exist at start, so the USB record is dropped until the script is
            // copied in.
            string program = Program("app.sh"), usb = Path.Combine(folder, "usb.sh");
            Menu(-1, Enumerable.Range(0, 12).Select(i => Record(i, "P" + i, program)).Concat(new[] { Record(12, "USB", usb) }));
            string twelve = "menuPage1=" + Titles("P", 0, 10) + ";menuPage2=P10,P11;menuPage3=;menuPage4=;next=True;prev=False;tab=menuPage1";
            string thirteen = "menuPage1=" + Titles("P", 0, 10) + ";menuPage2=P10,P11,USB;menuPage3=;menuPage4=;next=True;prev=False;tab=menuPage1";
            // A removal while page 2 is shown starts the rebuilt menu on page 1.
            string thirteenOnPage2 = thirteen.Replace("next=True;prev=False;tab=menuPage1", "next=False;prev=True;tab=menuPage2");
            // The device-change messages carry the hex wParam 8000 after the copy and 8004 after
            // the deletion. Each one rebuilds the buttons from the XML against the files present
            // at that moment.
            Assert.Equal(new[] { twelve, thirteen, thirteenOnPage2, twelve },
                Run("", (Action)(() => File.Copy(program, usb)), "devicechange 8000", "click nextPageButton", (Action)(() => File.Delete(usb)), "devicechange 8004"));
        }
    }
}
