/*
 * Tests PackageManager.Form1 inside a fresh temporary folder made the current directory, so the
 * form's Windows-style paths resolve inside it. Each test builds zip packages with a manifest in
 * the inbox. It then drives the form through ProcessInbox or by passing message numbers to
 * HandleMessage, and checks which files land under the data folder and whether the inbox is
 * emptied. Posted messages are read back from the log file named by WINDOWS_STUB_LOG. A sleeping
 * process named zulu gives those posts a target. The last test launches start.sh and inspects the
 * X display with xwininfo.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    // PackageManager's Windows paths are names in the current folder under Mono, so each test runs in a
    // folder that stands for the device's drive, with PackageUtility.exe where UnzipPackage starts it.
    public class PackageManagerTests : IDisposable
    {
        /// <summary>
        /// Package writes archives into Inbox. Data is where accepted packages are expected, and it
        /// must stay empty when every package is refused.
        /// </summary>
        private const string Inbox = @"c:\viper\MailBox\Inbox", Data = @"c:\viper\data";
        /// <summary>
        /// Saved so Dispose can put the working directory back for later tests in the same process.
        /// </summary>
        private readonly string previousDirectory = Environment.CurrentDirectory;
        private readonly string drive = Broker.TempDirectory();
        /// <summary>
        /// Path of the log whose lines Posted returns. It is set in the constructor and exported
        /// through WINDOWS_STUB_LOG.
        /// </summary>
        private readonly string stubLog;

        public PackageManagerTests()
        {
            // This must come first: every relative and c:\ path below resolves inside drive from
            // here on.
            Environment.CurrentDirectory = drive;
            // Mono looks the program up under its whole Windows name, then runs it from the path with slashes.
            string utility = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PackageUtility.exe");
            File.Copy(utility, @"c:\viper\Wireless\PackageUtility.exe");
            Directory.CreateDirectory("c:/viper/Wireless");
            File.Copy(utility, "c:/viper/Wireless/PackageUtility.exe");
            // Only the copy under the whole Windows name is made executable. WaitForExit makes
            // sure the mode is set before a test can start the utility.
            Process.Start(new ProcessStartInfo("chmod", @"+x ""c:\viper\Wireless\PackageUtility.exe""") { UseShellExecute = false }).WaitForExit();
            Directory.CreateDirectory(Inbox);
            // Data is created up front so the refused-packages test can assert it is still empty
            // rather than absent.
            Directory.CreateDirectory(Data);
            stubLog = Path.Combine(drive, "windows-stub.log");
            // The variable is process-wide, so Dispose clears it again.
            Environment.SetEnvironmentVariable("WINDOWS_STUB_LOG", stubLog);
        }

        /// <summary>
        /// Restores the environment and working directory. The temporary folder itself is left in
        /// place.
        /// </summary>
        public void Dispose()
        {
            Environment.SetEnvironmentVariable("WINDOWS_STUB_LOG", null);
            Environment.CurrentDirectory = previousDirectory;
        }

        /// <summary>
        /// A null manifest gives an archive with no manifest.txt. Every other entry's content is
        /// just its own name, so no entry is empty.
        /// </summary>
        private static void Package(string name, string manifest, params string[] files)
        {
            using (ZipArchive zip = ZipFile.Open(Path.Combine(Inbox, name), ZipArchiveMode.Create))
            {
                if (manifest != null)
                    using (var writer = new StreamWriter(zip.CreateEntry("manifest.txt").Open()))
                        writer.Write(manifest);
                foreach (string file in files)
                    using (var writer = new StreamWriter(zip.CreateEntry(file).Open()))
                        writer.Write(file);
            }
        }

        /// <summary>
        /// The form is disposed even when the action throws, including on a failed assertion inside
        /// it.
        /// </summary>
        private static void Run(Action<PackageManager.Form1> action)
        {
            using (var form = new PackageManager.Form1())
                action(form);
        }

        /// <summary>
        /// An empty array when the stub never wrote, so Assert.Empty works when nothing was posted.
        /// </summary>
        private string[] Posted()
        {
            return File.Exists(stubLog) ? File.ReadAllLines(stubLog) : new string[0];
        }

        [Fact]
        public void VraPackageLandsLowercasedInItsDestination()
        {
            // The mixed-case names are expected to arrive lowercased, for example Field.shp as
            // field.shp. The test also expects notes.txt to stay behind and the inbox to be
            // emptied.
            Package("field.vra.zip", "PackageType=VRA\r\nDestination=c:\\viper\\data\\rxMaps\r\n", "Field.shp", "Field.shx", "Field.dbf", "Field.id", "notes.txt");
            Run(form => form.ProcessInbox());
            foreach (string name in new[] { "field.shp", "field.shx", "field.dbf", "field.id" })
                Assert.True(File.Exists(@"c:\viper\data\rxMaps\" + name), name);
            Assert.False(File.Exists(@"c:\viper\data\rxMaps\notes.txt"));
            Assert.Empty(Directory.GetFileSystemEntries(Inbox));
        }

        /// <summary>
        /// Only Msg is set, so HWnd, WParam and LParam stay zero.
        /// </summary>
        private static void Message(PackageManager.Form1 form, int msg)
        {
            var message = new Message { Msg = msg };
            form.HandleMessage(ref message);
        }

        // A running process named zulu, the display program that PackageManager posts to.
        private Process StartZulu()
        {
            // /bin/sleep copied under the name zulu so a lookup by process name finds it. The
            // argument 60 keeps it alive through the test, and callers kill it in finally.
            File.Copy("/bin/sleep", Path.Combine(drive, "zulu"));
            return Process.Start(new ProcessStartInfo(Path.Combine(drive, "zulu"), "60") { UseShellExecute = false });
        }

        [Fact]
        public void AgxPackageLandsInRecommendationsAndItsCountIsPostedToZulu()
        {
            // The manifest names rxMaps, yet the test expects the files under recommendations and
            // rxMaps never to be created.
            Package("job.zip", "PackageType=AGX\r\nDestination=c:\\viper\\data\\rxMaps\r\n", "Job.shp", "Job.shx", "Job.dbf", "Job.rec", "Job.id", "readme.txt");
            Process zulu = StartZulu();
            try
            {
                Run(form => Message(form, 0xAE00));
            }
            finally { zulu.Kill(); }
            foreach (string name in new[] { "Job.shp", "Job.shx", "Job.dbf", "Job.rec", "Job.id" })
                Assert.True(File.Exists(@"c:\viper\data\recommendations\" + name), name);
            Assert.False(File.Exists(@"c:\viper\data\recommendations\readme.txt"));
            Assert.False(Directory.Exists(@"c:\viper\data\rxMaps"));
            // Exactly one line is logged: a post of 0xEE00 with wParam 1, the value the test name
            // calls the count.
            Assert.Equal(new[] { "PostMessage hwnd=0 msg=0xEE00 wParam=1 lParam=0" }, Posted());
        }

        [Fact]
        public void RefusedPackagesMoveNothingAndTheInboxIsEmptied()
        {
            string rx = "Destination=c:\\viper\\data\\rxMaps\r\n";
            // Each archive is refused for a different reason: no manifest, a lowercase type, d
            // lacking its .shx, and a destination outside the data folder.
            Package("nomanifest.zip", null, "a.shp", "a.shx", "a.dbf");
            Package("lowercase.zip", "PackageType=vra\r\n" + rx, "b.shp", "b.shx", "b.dbf");
            Package("incomplete.zip", "PackageType=VRA\r\n" + rx, "c.shp", "c.shx", "c.dbf", "d.shp", "d.dbf");
            // c:\viper\database begins with the text c:\viper\data, so the test requires the
            // destination to be matched as a folder, not by string prefix.
            Package("outside.zip", "PackageType=VRA\r\nDestination=c:\\viper\\database\r\n", "e.shp", "e.shx", "e.dbf");
            File.WriteAllText(Path.Combine(Inbox, "bad.zip"), "not an archive");
            File.WriteAllText(Path.Combine(Inbox, "field.shp"), "not a package");
            // The Windows paths are names in the current folder, so any file written to a new c:\
            // path would appear in this listing.
            string[] before = Directory.GetFileSystemEntries(".");
            Run(form => form.ProcessInbox());
            Assert.Equal(before, Directory.GetFileSystemEntries("."));
            Assert.Empty(Directory.GetFileSystemEntries(Inbox));
            Assert.Empty(Directory.GetFileSystemEntries(Data));
        }

        [Fact]
        public void InboxMessagesRunTheInboxAndPostToZuluOnlyWhenAsked()
        {
            Package("field.zip", "PackageType=VRA\r\nDestination=c:\\viper\\data\\rxMaps\r\n", "f.shp", "f.shx", "f.dbf");
            Process zulu = StartZulu();
            try
            {
                Run(form =>
                {
                    Message(form, 0xAE00);
                    Assert.True(File.Exists(@"c:\viper\data\rxMaps\f.shp"));
                    // Running the inbox with a VRA package posts nothing. Only 0xFD00 later
                    // produces the post, with wParam 0.
                    Assert.Empty(Posted());
                    Message(form, 0x0400);
                    Assert.Empty(Posted());
                    Message(form, 0xFD00);
                });
            }
            finally { zulu.Kill(); }
            Assert.Equal(new[] { "PostMessage hwnd=0 msg=0xEE00 wParam=0 lParam=0" }, Posted());
        }

        [Fact]
        public void StartCommandShowsOnePackageManagerWindowAndLogsItsStart()
        {
            string program = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../PackageManager"));
            string log = Path.Combine(program, "bin/Debug/net48/PackageManager.log");
            // The earlier size lets the wait below consider only text this run appends.
            long logged = File.Exists(log) ? new FileInfo(log).Length : 0;
            Process started = Process.Start(new ProcessStartInfo(Path.Combine(program, "start.sh"), Path.Combine(drive, "device")) { UseShellExecute = false });
            try
            {
                Assert.True(Broker.WaitFor(() => File.Exists(log) && new FileInfo(log).Length > logged && ReadFrom(log, logged).Contains("START PACKAGE MANAGER")));
                // Xvfb has no window manager to minimize it. A handle recreated in Load would leave a second window.
                Assert.True(Broker.WaitFor(() => XWindowInfo("-name PackageManager").Contains("IsViewable")));
                // Matching the quoted name counts only windows named exactly PackageManager.
                Assert.Single(XWindowInfo("-root -tree").Split('\n'), line => line.Contains("\"PackageManager\""));
            }
            finally { started.Kill(); }
        }

        /// <summary>
        /// FileShare.ReadWrite lets the test read while the running program still holds the log
        /// open for writing.
        /// </summary>
        private static string ReadFrom(string path, long offset)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(offset, SeekOrigin.Begin);
                return new StreamReader(stream).ReadToEnd();
            }
        }

        private static string XWindowInfo(string arguments)
        {
            var info = Process.Start(new ProcessStartInfo("xwininfo", arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // Standard output is read to the end before WaitForExit, so a full pipe cannot block
            // the child. Standard error is redirected so its messages stay out of the test output.
            string output = info.StandardOutput.ReadToEnd();
            info.WaitForExit();
            return output;
        }
    }
}
