/*
 * Runs as a full-screen touch launcher that lists the programs named in viper3_menu.xml, or starts
 * the remembered one straight away. mainAppForm_Load starts helper processes, reads device ID
 * files, fills programsToLaunch through loadXmlProgramInfo, and then either launches the program
 * whose ProgNum is stored in ProgNumToLaunch or shows the menu. Clicking a program button starts it,
 * writes its ProgNum back to the XML for the next start, and closes the menu. Once the menu is
 * shown, COM1 is opened so that ST10 power-button and ignition messages can power the device down.
 * Device arrival and removal messages rebuild the buttons from the XML.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics; //needed for Process.Start()
using System.IO; //for File & TextReader classes
using System.Xml; //for XML classes - Required to modify Program_List ini
using System.Xml.XPath; //for XPath Navigator classes
using System.Threading;
using System.Runtime.InteropServices; //required for DllImport
using System.IO.Ports;       //for Serial Ports
using RavenDotNet;   //Raven HDLC C# code.



namespace Viper3_Menu2
{
    public partial class mainAppForm : Form
    {

        /// <summary>
        /// Set once in the constructor to Hampshire or TouchBase, then used only by the calibrate
        /// button.
        /// </summary>
        private ViperMenuLauncher_winform.TouchScreen touchScreen;

        #region Global Variables

        /// <summary>
        /// Holds every file in the startup folder that matches this exact name, so it has zero or
        /// one entry. Every reader and writer uses element 0, and loadXmlProgramInfo closes the
        /// form when the array is empty.
        /// </summary>
        static string[] xmlIniFileName = Directory.GetFiles(Application.StartupPath, "viper3_menu.xml");
        /// <summary>
        /// Equals four tab pages times buttons_per_page. ProgNum values outside 0..39 make
        /// loadXmlProgramInfo drop the entry.
        /// </summary>
        static int max_program_buttons = 40;
        static int buttons_per_page = 10;
        /// <summary>
        /// Number of the tab page the next created button goes on. It starts at 1 and goes up by
        /// one after every tenth button, so it also sets how far the Next button can move.
        /// </summary>
        static int pageCount = 1;
        /// <summary>
        /// Number of the page on screen (1-based). Tab selection builds its name as "menuPage" +
        /// currentPage, so it must stay between 1 and pageCount.
        /// </summary>
        static int currentPage = 1;
        /// <summary>
        /// First button's Y position on its page; each later button is placed buttonHeight + 3
        /// pixels lower.
        /// </summary>
        static int buttonsStartYPos = 60;
        static int buttonHeight = 41;
        static int buttonWidth = 441;
        /// <summary>
        /// Slots are filled in the order Program elements appear in the XML, not by their ProgNum.
        /// A program's slot index is also built into its button name, which is how a click finds
        /// the slot again.
        /// </summary>
        static GlobalInfo.progInfo[] programsToLaunch = new GlobalInfo.progInfo[max_program_buttons];

        /// <summary>
        /// Slot index recovered from the clicked button's name in myProgBtn_Click.
        /// </summary>
        static int selectedProgIndex = -1;
        /// <summary>
        /// Becomes true when the menu must stay visible, either from the displayProgramList
        /// argument or because ProgNumToLaunch is -1.
        /// </summary>
        static bool displayProgramList = false;

        /// <summary>
        /// Value of the ProgNumToLaunch element; -1 means show the menu. Any other value is the
        /// ProgNum of the program to launch, found in the slot that holds it.
        /// </summary>
        static int xmlIniFileProgNumToLaunch = -1;

        /// <summary>
        /// Installer paths checked on drives E, F and G; the matching flags below are set only by
        /// checkDrivesForInstaller.
        /// </summary>
        static string eInstallerPath = "e:\\startup\\installer.exe";
        static string fInstallerPath = "f:\\startup\\installer.exe";
        static string gInstallerPath = "g:\\startup\\installer.exe";
        /// <summary>
        /// Read by deleteStartupDirs, so checkDrivesForInstaller must run first to set them.
        /// </summary>
        static bool eStartUpInstallerExists = false;
        static bool fStartUpInstallerExists = false;
        static bool gStartUpInstallerExists = false;

        /// <summary>
        /// Created once by openSerialPort and kept for the life of the form. myProgBtn_Click closes
        /// it before starting another program.
        /// </summary>
        static SerialPort sPort = null;

        /// <summary>
        /// PPPMonitor is started only when both of these files exist and zulu.ini asks for it.
        /// </summary>
        static string pppMonitorPath = "D:\\Viper\\Bin\\PPPMonitor.exe";
        static string zuluIniPath = "D:\\Viper\\Bin\\zulu.ini";
        static string transportManagerPath = "D:\\Viper\\Wireless\\TransportManager.exe";
        static string packageManagerPath = "D:\\Viper\\Wireless\\PackageManager.exe";

        /// <summary>
        /// True when the first line of C:\ID.txt starts with "9". It chooses the logo.
        /// </summary>
        private bool isValleMex;

        /// <summary>
        /// True when the first line of C:\ID.txt starts with "6". It chooses the logo and decides
        /// whether titles containing "LanvaDor" or "OmniSeed" get buttons.
        /// </summary>
        private bool isLanvaDor;

        /// <summary>
        /// True when C:\OSID.txt starts with "2" or "02". On such hardware, an Installer.exe must
        /// have file major version 2 before it can be launched.
        /// </summary>
        private bool newHardware;

        /// <summary>
        /// Standard Windows device-change message and its wParam event codes, checked in WndProc.
        /// </summary>
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEQUERYREMOVE = 0x8001;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        /// <summary>
        /// Kept as fields so the calibration and power-down handlers can create and show these
        /// forms.
        /// </summary>
        public WaitForm waitMsgForm = null;
        public PowerDownForm powerDownMsgForm = null;
        #endregion

        /// <summary>
        /// Native exports called by name. ShutdownWindows_PowerOff is used by every power-down
        /// path: F11, the serial messages, and a COM port that will not close.
        /// </summary>
        [DllImport("ShutdownWindows.dll")]
        public static extern void ShutdownWindows_PowerOff();

        [DllImport("ewfComm.dll")]
        public static extern int EWF_CommitToCdrive();

        /// <summary>
        /// Standard User32 call, used to bring the menu in front of other windows when the list is
        /// shown.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern int SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Exports from RasWrapper.dll that take a phone-book entry name; only RasClose is called,
        /// with "PPPLinkCOM4".
        /// </summary>
        [DllImport("RasWrapper.dll")]
        public static extern bool IsOpen(string phoneBookEntryName);

        [DllImport("RasWrapper.dll")]
        public static extern void RasClose(string phoneBookEntryName);

        /// <summary>
        /// Picks the touch-screen type from the presence of the tsharc install folder, before any
        /// handler can use it.
        /// </summary>
        public mainAppForm()
        {
            InitializeComponent();
            // A trailing backslash on a folder path still matches an existing directory in
            // Directory.Exists.
            if (Directory.Exists(@"C:\Program Files\tsharc\"))
                touchScreen = new ViperMenuLauncher_winform.Hampshire();
            else
                touchScreen = new ViperMenuLauncher_winform.TouchBase();
        }

        /// <summary>
        /// Startup sequence. The steps run in this order: optional startup-folder deletion,
        /// PPPMonitor handling, ID and OS checks, wireless managers, clearing the slots, reading
        /// the XML, then choosing between auto-launch and showing the menu. Flags such as isLanvaDor
        /// and newHardware must be set before loadXmlProgramInfo, because it reads them while
        /// building buttons.
        /// </summary>
        private void mainAppForm_Load(object sender, EventArgs e)
        {
            // Delete start up directories if user wanted it to
            string[] args = System.Environment.GetCommandLineArgs();

            // The argument check uses Contains, so any argument with "deleteStartup" anywhere
            // inside it matches.
            foreach (string s1 in args)
            {
                if (s1.Contains("deleteStartup"))
                {
                    // checkDrivesForInstaller both answers the question and sets the per-drive
                    // flags that deleteStartupDirs reads next.
                    if (checkDrivesForInstaller() == true)
                        deleteStartupDirs();

                    //no need to keep looking
                    break;
                }
            }

            // PPPMonitor handling happens only when both the monitor executable and zulu.ini
            // exist; otherwise neither branch runs.
            if (File.Exists(pppMonitorPath) && File.Exists(zuluIniPath))
            {
                bool startPPPMonitor = false;
                // The whole ini file is read as text, and the setting is found by plain substring
                // match rather than by key parsing.
                StreamReader zuluIni = new StreamReader(zuluIniPath);
                string zNavStr = zuluIni.ReadToEnd();
                zuluIni.Close();

                if (zNavStr.Contains("viper.gps.type=autoSteer"))
                {
                    startPPPMonitor = true;
                }


                if (startPPPMonitor)
                {
                    // Starts PPPMonitor only if no process with that name is already running, so
                    // relaunching the menu does not start a second copy.
                    Process[] pppMonProcess = Process.GetProcessesByName("PPPMonitor");

                    if (pppMonProcess.Length <= 0)
                    {

                        Process pppMonitor = new Process();
                        pppMonitor.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        pppMonitor.StartInfo.FileName = pppMonitorPath;
                        // The arguments are passed to PPPMonitor unchanged.
                        pppMonitor.StartInfo.Arguments = "useDefault PPPLinkCOM4 10.10.10.10";

                        bool success = pppMonitor.Start();

                        if (success == false)
                        {
                            MessageBox.Show("The PPP Monitor process could not be started.", "PPP Monitor Error");
                        }
                    }
                }
                else //need to terminate the PPPmonitor process to prevent dialer from immediately redial
                {
                    // When the setting is absent, PPPMonitor is killed first and then the
                    // "PPPLinkCOM4" entry is closed through RasClose.
                    TerminateProgram("PPPMonitor");
                    RasClose("PPPLinkCOM4"); //lock the modem
                }
            }

            // Check the device ID

            if (File.Exists(@"C:\ID.txt"))
            {
                // Only the first character of the first line matters: "9" sets isValleMex and "6"
                // sets isLanvaDor, so at most one flag is true.
                StreamReader sr = new StreamReader(@"C:\ID.txt");
                string id = sr.ReadLine();

                if (id != null)
                {
                    isValleMex = id.StartsWith("9");
                    isLanvaDor = id.StartsWith("6");
                }
                sr.Close();
            }

            //Check for 2.x hardware.
            if (File.Exists(@"C:\OSID.txt"))
            {
                // Only the start of the first line is checked, so "2.1.0" and "02.1.0" both count
                // as newer hardware.
                using (StreamReader sr = new StreamReader(@"C:\OSID.txt"))
                {
                    String line = sr.ReadLine();
                    newHardware = line != null && (line.StartsWith("2") || line.StartsWith("02"));
                }
            }
            
            // Starting the transport and package manager

            if (File.Exists(transportManagerPath) && File.Exists(packageManagerPath) && CheckWirelessCapable())
            {
                // Each manager is started only when no process of that name exists yet, so both
                // checks are done separately.
                Process transportManager = new Process();
                transportManager.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                transportManager.StartInfo.FileName = transportManagerPath;
                Process[] pname = Process.GetProcessesByName("TransportManager");
                if (pname.GetLength(0) == 0)
                {
                    transportManager.Start();
                }

                Process packageManager = new Process();
                packageManager.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                packageManager.StartInfo.FileName = packageManagerPath;
                pname = Process.GetProcessesByName("PackageManager"); 
                if (pname.GetLength(0) == 0)
                {
                    packageManager.Start();
                }
            }


            // Gives every slot known empty values before parsing. loadXmlProgramInfo only
            // overwrites the slots it reaches, and entries that are never filled keep progNum -1
            // and no button.
            for (int i = 0; i < programsToLaunch.Length; i++)
            {
                programsToLaunch[i] = new GlobalInfo.progInfo();
                programsToLaunch[i].commandLineParams = "";
                programsToLaunch[i].progNum = -1;
                programsToLaunch[i].progPath = "";
                programsToLaunch[i].progTitle = "";
                programsToLaunch[i].progButton = null;
                programsToLaunch[i].exeExists = false;
            }

            // Must run before the displayProgramList check and the auto-launch below, because it
            // sets xmlIniFileProgNumToLaunch.
            loadXmlProgramInfo();

            // With no XML file the loader has closed the form, so there is nothing more to load.
            if (xmlIniFileName.Length == 0)
                return;


            // Check for the displayProgramList argument
            foreach (string s1 in args)
            {
                // When this argument is present, ProgNumToLaunch in the file is reset to -1, so
                // the next start also shows the menu. The value already read stays in memory, but
                // displayProgramList now skips the auto-launch.
                if (s1.Contains("displayProgramList"))
                { //user has specficied its ok to display menu
                    displayProgramList = true;

                    //reset the progNum to launch to -1
                    //modify viper3_menu.xml file
                    XmlDocument doc = new XmlDocument();
                    // Walks a fixed node path: the root element, its first child, that child's
                    // next sibling, then that node's first child. SetValue only hits
                    // ProgNumToLaunch if the file keeps the element order this walk expects.
                    doc.Load(xmlIniFileName[0]);
                    XPathNavigator navigator = doc.CreateNavigator();
                    navigator.MoveToFirstChild();
                    navigator.MoveToFirstChild();
                    navigator.MoveToNext();
                    navigator.MoveToFirstChild();
                    navigator.SetValue("-1");
                    doc.Save(xmlIniFileName[0]);

                    //place program menu in foreground
                    SetForegroundWindow(this.Handle);

                    //need to open port so a "self" power down through the power button is possible
                    if (File.Exists("C:\\id.txt"))
                        listenForPwrButtonPress();

                    break; // no need to keep looking
                }
            }

            // A stored -1 means no remembered program, so the list is shown and the power-button
            // listener is opened.
            if (xmlIniFileProgNumToLaunch == -1)
            {
                displayProgramList = true;

                //place program menu in foreground
                SetForegroundWindow(this.Handle);

                //need to open port so a "self" power down through the power button is possible
                if (File.Exists("C:\\id.txt"))
                    listenForPwrButtonPress();
            }

            // Auto-launch path. An out-of-range stored value returns before the logo is set. A
            // ProgNum with no slot, or whose path does not exist, falls through to the menu display below.
            if (displayProgramList == false)
            {
                // launch specific progNum and exit program menu
                if ((xmlIniFileProgNumToLaunch < 0) || (xmlIniFileProgNumToLaunch >= max_program_buttons))
                    return;

                // A dropped record takes no slot, so the stored ProgNum is looked up, not used as a slot.
                GlobalInfo.progInfo programToLaunch = programsToLaunch.FirstOrDefault(p => p.progNum == xmlIniFileProgNumToLaunch) ?? new GlobalInfo.progInfo();
  
                // A successful start closes the menu. A failed start or an exception leaves it
                // open with a message and opens COM1 for power-button messages.
                bool result = false;

                if (File.Exists(programToLaunch.progPath))
                {
                    Process proc = new Process();
                    proc.StartInfo.FileName = programToLaunch.progPath;

                    if (programToLaunch.commandLineParams != null)
                        proc.StartInfo.Arguments = programToLaunch.commandLineParams;

                    try
                    {
                        result = proc.Start();

                        //give new program a bit of time to start and show up on taskbar
                        Thread.Sleep(100);

                        if (result == true)
                            this.Close();
                        else
                        {
                            //need to open port so a "self" power down through the power button is possible
                            if (File.Exists("C:\\id.txt"))
                                listenForPwrButtonPress();
                            MessageBox.Show("Could not load " + programToLaunch.progPath +
                                ". Please make sure the program exists on this device and try again");
                        }
                    }
                    catch
                    {
                        //need to open port so a "self" power down through the power button is possible
                        if (File.Exists("C:\\id.txt"))
                            listenForPwrButtonPress();
                        MessageBox.Show("Exception caught: Could not load " + programToLaunch.progPath +
                                ". Please make sure the program exists on this device and try again");
                    }
                }
            }

            //Display the Program list until user selects a program
            // show the data display
            if (File.Exists(@"D:\viper\bin\menuLogo.bmp"))
                logoPictBox.Image = Image.FromFile(@"D:\viper\bin\menuLogo.bmp");
            else if (isValleMex)
                logoPictBox.Image = global::Viper3_Menu2.Properties.Resources.VALLEMEX_LOGO;
            else if (isLanvaDor)
                logoPictBox.Image = global::Viper3_Menu2.Properties.Resources.LANVADOR_SCT_LOGO;
            else
                logoPictBox.Image = global::Viper3_Menu2.Properties.Resources.RAV_IMPROVING_POSITION_LOGO;
        }

        /// <summary>
        /// Reads "major.minor.release" from the first line of C:\OSID.txt and returns true for version
        /// 1.6.5 or later, compared part by part. For example, "2.0.0" and "1.7.0" pass, while "1.6.4"
        /// and "1.2.9" fail. A line without exactly three dot-separated parts returns false.
        /// </summary>
        private bool CheckWirelessCapable()
        {
            if (!File.Exists(@"C:\OSID.txt"))
                return false;

            int majorVer = 0;
            int minorVer = 0;
            int releaseNum = 0;

            TextReader sr = new StreamReader(@"C:\OSID.txt");
            string strVer = sr.ReadLine();
            sr.Close();
            // Convert.ToInt32 throws FormatException if any part is not a number, and that
            // exception is not caught here.
            string[] verToken = strVer.Split('.');
            if (verToken.Length != 3)
                return false;
            majorVer = Convert.ToInt32(verToken[0]);
            minorVer = Convert.ToInt32(verToken[1]);
            releaseNum = Convert.ToInt32(verToken[2]);
            if (majorVer >= 2 || (majorVer == 1 && (minorVer > 6 || (minorVer == 6 && releaseNum >= 5))))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Streams the XML once. Each Program element fills the next free slot from its ProgNum,
        /// ProgTitle, ProgPath and Parameters children, and gets a button when its executable
        /// exists. ProgNumToLaunch is read separately. Called at load and again after every device
        /// change, after the old buttons have been removed.
        /// </summary>
        private void loadXmlProgramInfo()
        {
            // Open the source document
            if (xmlIniFileName.Length > 0)
            {
                // programIndex is the slot being filled, programButtonCreated counts all buttons,
                // and programButtonIndex is the row on the current page, reset to 0 after every
                // ten buttons.
                int programIndex = 0;
                int programButtonCreated = 0;
                int programButtonIndex = 0;
                bool programInfoFound = false;

                // Reads forward only, so the child elements are handled in the order they appear
                // inside each Program element.
                XmlTextReader reader = new XmlTextReader(xmlIniFileName[0]);
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.LocalName.Equals("Program"))
                        {
                            programInfoFound = true;
                            // Inner loop for one Program record. It ends when programInfoFound
                            // goes false, either after Parameters or when a field is rejected. A
                            // rejected record does not advance programIndex, so the next Program
                            // element overwrites the same slot.
                            while (reader.Read())
                            {
                                if (programInfoFound == false)
                                    break;

                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    // Each ReadElementContentAs call moves the reader past the
                                    // element it reads, so the checks after it in the same pass
                                    // look at the next node. That is why these are separate if
                                    // statements rather than else-if.
                                    if (reader.LocalName.Equals("ProgNum"))
                                    {
                                        programsToLaunch[programIndex].progNum = reader.ReadElementContentAsInt();
                                        // ProgNum must lie in 0..39, for example 40 or -2 drops
                                        // the record.
                                        if ((programsToLaunch[programIndex].progNum < 0) || (programsToLaunch[programIndex].progNum > max_program_buttons - 1))
                                            programInfoFound = false;
                                    }
                                    // An empty title also drops the record.
                                    if (reader.LocalName.Equals("ProgTitle"))
                                    {
                                        programsToLaunch[programIndex].progTitle = reader.ReadElementContentAsString();
                                        if (programsToLaunch[programIndex].progTitle.Length == 0)
                                            programInfoFound = false;
                                    }

                                    if (reader.LocalName.Equals("ProgPath"))
                                    {
                                        programsToLaunch[programIndex].progPath = reader.ReadElementContentAsString();
                                        if (programsToLaunch[programIndex].progPath.Length > 0)
                                        {
                                            // A missing executable drops the record, which hides
                                            // programs on removable drives until a device change
                                            // triggers a reload with the drive present.
                                            programsToLaunch[programIndex].exeExists = File.Exists(programsToLaunch[programIndex].progPath);
                                            if (programsToLaunch[programIndex].exeExists == true)
                                            {
                                                // A skipped title only goes without a button. The
                                                // record stays open, so its Parameters are still
                                                // read and the slot is still used.
                                                if (programsToLaunch[programIndex].progTitle.Contains("LanvaDor") && !isLanvaDor)
                                                    continue;
                                                if (programsToLaunch[programIndex].progTitle.Contains("OmniSeed") && isLanvaDor)
                                                    continue;

                                                // The slot index, not ProgNum, goes into the button
                                                // name. myProgBtn_Click reads it back from that
                                                // name.
                                                programsToLaunch[programIndex].progButton = new System.Windows.Forms.Button();
                                                programsToLaunch[programIndex].progButton.Name = "progBtn" + programIndex.ToString();
                                                // Row times 44 pixels below Y 60. For example, row 3
                                                // lands at 60 + 3 * 44 = 192, and row 9 at 456,
                                                // ending at 497, just above the page-1 calibrate
                                                // button at 502.
                                                programsToLaunch[programIndex].progButton.SetBounds(20, buttonsStartYPos + programButtonIndex * (buttonHeight + 3), buttonWidth, buttonHeight);
                                                programsToLaunch[programIndex].progButton.Text = programsToLaunch[programIndex].progTitle;
                                                programsToLaunch[programIndex].progButton.Image = Viper3_Menu2.Properties.Resources.BTN_LONG_UP;
                                                programsToLaunch[programIndex].progButton.ImageAlign = ContentAlignment.MiddleCenter;
                                                programsToLaunch[programIndex].progButton.FlatAppearance.BorderSize = 0;
                                                programsToLaunch[programIndex].progButton.FlatAppearance.MouseOverBackColor = Color.White;
                                                programsToLaunch[programIndex].progButton.FlatAppearance.MouseDownBackColor = Color.White;
                                                programsToLaunch[programIndex].progButton.FlatStyle = FlatStyle.Flat;
                                                programsToLaunch[programIndex].progButton.Enabled = true;
                                                programsToLaunch[programIndex].progButton.Visible = true;

                                                // New buttons get fresh handlers. Old buttons are
                                                // disposed by deleteExistingProgButtons before a
                                                // reload, so handlers are not left on live controls.
                                                programsToLaunch[programIndex].progButton.Click += new System.EventHandler(myProgBtn_Click);
                                                programsToLaunch[programIndex].progButton.MouseDown += new MouseEventHandler(progButton_MouseDown);
                                                programsToLaunch[programIndex].progButton.MouseUp += new MouseEventHandler(progButton_MouseUp);

                                                programButtonCreated++;
                                                programButtonIndex++;

                                                // Only pages 1 to 4 exist, which matches the
                                                // 40-entry limit set by max_program_buttons.
                                                switch (pageCount)
                                                {
                                                    case 1:
                                                        menuPage1.Controls.Add(programsToLaunch[programIndex].progButton);
                                                        break;
                                                    case 2:
                                                        menuPage2.Controls.Add(programsToLaunch[programIndex].progButton);
                                                        break;
                                                    case 3:
                                                        menuPage3.Controls.Add(programsToLaunch[programIndex].progButton);
                                                        break;
                                                    case 4:
                                                        menuPage4.Controls.Add(programsToLaunch[programIndex].progButton);
                                                        break;
                                                }

                                                // After every tenth button the target page moves on
                                                // and the row restarts at the top. For example, the
                                                // 11th button goes to page 2, row 0.
                                                if ((programButtonCreated % buttons_per_page) == 0)
                                                {
                                                    pageCount += 1;
                                                    programButtonIndex = 0;
                                                }

                                                // Rechecked after each button so the page arrows
                                                // match the pages filled so far.
                                                if (pageCount > 1 && currentPage < pageCount)
                                                    nextPageButton.Visible = true;
                                                else
                                                    nextPageButton.Visible = false;

                                                if (pageCount > 1 && currentPage > 1)
                                                    prevPageButton.Visible = true;
                                                else
                                                    prevPageButton.Visible = false;
                                            }
                                            else
                                                programInfoFound = false;
                                        }
                                    }
                                    // Parameters is treated as the last field of a record. It
                                    // stores the arguments, ends the inner loop and moves on to
                                    // the next slot.
                                    if (reader.LocalName.Equals("Parameters"))
                                    {
                                        programsToLaunch[programIndex].commandLineParams = reader.ReadElementContentAsString();
                                        programInfoFound = false; //stop this inner while loop
                                        programIndex++;           //go look for the next Program section 
                                    }
                                }
                            }
                        }
                        else if (reader.LocalName.Equals("ProgNumToLaunch"))
                        {
                            // Read wherever it appears among the top-level elements, independent
                            // of Program records.
                            xmlIniFileProgNumToLaunch = reader.ReadElementContentAsInt();
                        }
                    }
                }

                reader.Close();
            }
            else
            {
                // With no XML file the form closes at once.
                MessageBox.Show("The viper_menu.xml file was not found. The menu program must close");
                this.Close();
            }
        }

        /// <summary>
        /// Swaps in the pressed image and repaints immediately, giving touch feedback before the
        /// click runs.
        /// </summary>
        void progButton_MouseDown(object sender, MouseEventArgs e)
        {
            Button btn = (Button)sender;
            btn.Image = Viper3_Menu2.Properties.Resources.BTN_LONG_DOWN;
            btn.Invalidate();
            btn.Update();
        }

        /// <summary>
        /// Restores the normal image when the touch is lifted.
        /// </summary>
        void progButton_MouseUp(object sender, MouseEventArgs e)
        {
            Button btn = (Button)sender;
            btn.Image = Viper3_Menu2.Properties.Resources.BTN_LONG_UP;
            btn.Invalidate();
            btn.Update();
        }

        /// <summary>
        /// Starts the touched program and, when the start succeeds, records it in the XML as the
        /// program to launch next time, then closes the menu.
        /// </summary>
        private void myProgBtn_Click(object sender, EventArgs e)
        {
            //need to figure out which one was selected based on the name
            //then update the ini file
            Button senderBtn = (Button)sender;
            string progNameStr;

            // Strips the seven-character "progBtn" prefix, so "progBtn12" gives slot 12.
            progNameStr = senderBtn.Name.Substring(7);
            selectedProgIndex = Convert.ToInt32(progNameStr);

            bool result = false;

            // Create a process info.
            Process proc = new Process();
            proc.StartInfo.FileName = programsToLaunch[selectedProgIndex].progPath;

            // The path is checked again at click time, because a removable drive may have gone
            // since the buttons were built.
            if (File.Exists(programsToLaunch[selectedProgIndex].progPath) == false)
            {
                MessageBox.Show("The selected program was not found.\n\n" +
                    "If the program was on an external storage device " +
                    "please make sure the device is attached to the same USB port as it was during start up and try again.");
                return;
            }

            if (programsToLaunch[selectedProgIndex].commandLineParams != null)
                proc.StartInfo.Arguments = programsToLaunch[selectedProgIndex].commandLineParams;
            try
            {
                //close the Serial Ports before launching selected program
                int time = 0;
                // Tries to close the port every 100 ms for up to 5000 ms, about 50 attempts, so
                // the port is released by this process before the chosen program starts.
                int timeout = 5000;

                if (sPort != null)
                {
                    while (sPort.IsOpen == true && time < timeout)
                    {
                        sPort.Close();
                        Thread.Sleep(100);
                        time += 100;
                    }
                    //If the port could not close then alert user and exit program
                    if (sPort.IsOpen == true)
                    {
                        // If the port is still open after the wait, the user is told and the
                        // device powers off instead of launching.
                        MessageBox.Show("Unable to close " + sPort.PortName + ". Please restart the Viper.");
                        ShutdownWindows_PowerOff();
                        return;
                    }
                }
                //launch the selected program
                if (programsToLaunch[selectedProgIndex].progPath.Contains("Installer.exe") && newHardware)
                {
                    // Applies only to paths containing "Installer.exe" with that exact case, and
                    // only on newer hardware. Any file major version other than 2 stops the
                    // launch.
                    FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(programsToLaunch[selectedProgIndex].progPath);
                    if (myFileVersionInfo.FileMajorPart != 2)
                    {
                        MessageBox.Show("Unable to install software, the selected version is not supported on this hardware.", "Error", MessageBoxButtons.OK);
                        return;
                    }
                }
                // The 100 ms pause after Start comes before the XML is written and the form
                // closes.
                result = proc.Start();

                //give new program a bit of time to start and show up on taskbar
                Thread.Sleep(100);

                if (result == true)
                {
                    //modify viper3_menu.xml file
                    XmlDocument doc = new XmlDocument();
                    // Uses the same fixed node walk as the displayProgramList reset to reach
                    // ProgNumToLaunch.
                    doc.Load(xmlIniFileName[0]);
                    XPathNavigator navigator = doc.CreateNavigator();
                    navigator.MoveToFirstChild();
                    navigator.MoveToFirstChild();
                    navigator.MoveToNext();
                    navigator.MoveToFirstChild();
                    // Launching these tools stores -1 so the next start shows the menu again; any
                    // other program stores its ProgNum so the next start launches it.
                    if ((programsToLaunch[selectedProgIndex].progPath.Contains("Explorer.exe")
                        || programsToLaunch[selectedProgIndex].progPath.Contains("FrontPanelXP.exe") 
                        || programsToLaunch[selectedProgIndex].progPath.Contains("dimmer.exe")))
                    {
                        //To prevent console threads from not launching make sure "ProgNumToLaunch" field = -1.
                        navigator.SetValue("-1");
                    }
                    else
                    {
                        navigator.SetValue(programsToLaunch[selectedProgIndex].progNum.ToString());
                    }
                    // The file is saved before Close, so the choice is on disk before the menu
                    // exits.
                    doc.Save(xmlIniFileName[0]);
                    this.Close();
                }
                else
                {
                    MessageBox.Show("Could not load " + programsToLaunch[selectedProgIndex].progPath +
                        ". Please make sure the program exists on the Viper and try again.");
                }
            }
            catch
            {
                MessageBox.Show("Exception caught: Could not load " + programsToLaunch[selectedProgIndex].progPath +
                    ". Please make sure the program exists on the Viper and try again");
            }
        }

        /// <summary>
        /// Kills every running process with the given name; with no matches, nothing happens.
        /// </summary>
        private void TerminateProgram(string programName)
        {

            Process[] proc;
            proc = Process.GetProcessesByName(programName);

            if (proc.Length > 0)
            {
                for (int i = 0; i < proc.Length; i++)
                {
                    proc[i].Kill();
                }
            }
        }

        /// <summary>
        /// Pressed and released images for the calibrate button, repainted at once like the program
        /// buttons.
        /// </summary>
        private void calTouchScreenBtn_MouseDown(object sender, MouseEventArgs e)
        {
            calTouchScreenBtn.Image = Viper3_Menu2.Properties.Resources.BTN_MEDLONG_DOWN;
            calTouchScreenBtn.Invalidate();
            calTouchScreenBtn.Update();
        }

        private void calTouchScreenBtn_MouseUp(object sender, MouseEventArgs e)
        {
            calTouchScreenBtn.Image = Viper3_Menu2.Properties.Resources.BTN_MEDLONG_UP;
            calTouchScreenBtn.Invalidate();
            calTouchScreenBtn.Update();
        }

        /// <summary>
        /// Hides the menu while calibration runs and shows it again either way. Settings are saved
        /// only when Calibrate returns true.
        /// </summary>
        private void calTouchScreenBtn_Click(object sender, EventArgs e)
        {
            try
            {
                this.Hide();

                if (touchScreen.Calibrate())
                {
                    waitMsgForm = new WaitForm();
                    waitMsgForm.Show();

                    // WaitForm stays on screen only for the time SaveSettings takes.
                    touchScreen.SaveSettings();

                    //close wait form
                    waitMsgForm.Close();

                    //wake-up form from beyond the screen
                    this.Show();
                }
                else
                    this.Show();

            }
            catch (Exception ex)
            {
                MessageBox.Show("An Exception was raised while trying to start the calibration program.\nDetails Follow:\n" + ex.Message + ex.StackTrace);
                this.Show();
            }
        }

        /// <summary>
        /// Pressed and released images for the Prev button.
        /// </summary>
        private void prevPageButton_MouseDown(object sender, MouseEventArgs e)
        {
            prevPageButton.Image = Viper3_Menu2.Properties.Resources.BTN_SHORT_DOWN;
            prevPageButton.Invalidate();
            prevPageButton.Update();
        }

        private void prevPageButton_MouseUp(object sender, MouseEventArgs e)
        {
            prevPageButton.Image = Viper3_Menu2.Properties.Resources.BTN_SHORT_UP;
            prevPageButton.Invalidate();
            prevPageButton.Update();
        }

        /// <summary>
        /// Moves back one page if not already on page 1, then sets each arrow visible only when
        /// there is a page in its direction. For example, pageCount 3 and currentPage 2 show both
        /// arrows.
        /// </summary>
        private void prevPageButton_Click(object sender, EventArgs e)
        {
            if ((currentPage - 1) >= 1)
            {
                currentPage--;
                // Tab pages are named menuPage1 to menuPage4, so the name is built from the page
                // number.
                string tabName = "menuPage" + currentPage;
                menuPagesTabCtrl.SelectTab(tabName);
            }

            if (pageCount > 1 && currentPage < pageCount)
                nextPageButton.Visible = true;
            else
                nextPageButton.Visible = false;

            if (pageCount > 1 && currentPage > 1)
                prevPageButton.Visible = true;
            else
                prevPageButton.Visible = false;
        }

        /// <summary>
        /// Pressed and released images for the Next button.
        /// </summary>
        private void nextPageButton_MouseDown(object sender, MouseEventArgs e)
        {

            nextPageButton.Image = Viper3_Menu2.Properties.Resources.BTN_SHORT_DOWN;
            nextPageButton.Invalidate();
            nextPageButton.Update();

        }

        private void nextPageButton_MouseUp(object sender, MouseEventArgs e)
        {
            nextPageButton.Image = Viper3_Menu2.Properties.Resources.BTN_SHORT_UP;
            nextPageButton.Invalidate();
            nextPageButton.Update();
        }

        /// <summary>
        /// Moves forward one page up to pageCount, then recomputes both arrows the same way as
        /// prevPageButton_Click.
        /// </summary>
        private void nextPageButton_Click(object sender, EventArgs e)
        {
            if ((currentPage + 1) <= pageCount)
            {
                currentPage++;
                string tabName = "menuPage" + currentPage;
                menuPagesTabCtrl.SelectTab(tabName);
            }

            if (pageCount > 1 && currentPage < pageCount)
                nextPageButton.Visible = true;
            else
                nextPageButton.Visible = false;

            if (pageCount > 1 && currentPage > 1)
                prevPageButton.Visible = true;
            else
                prevPageButton.Visible = false;
        }

        /// <summary>
        /// F11 powers the device down from the menu. Other keys go on to the normal dialog-key
        /// handling.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            // F11 powers the device down
            if (keyData == Keys.F11)
            {
                ShutdownWindows_PowerOff();
            }

            return base.ProcessDialogKey(keyData);
        }

        /// <summary>
        /// Sets one flag per drive for the startup installer and returns true when at least one is
        /// found. deleteStartupDirs relies on these flags.
        /// </summary>
        private bool checkDrivesForInstaller()
        {
            //check here for Installer.exe on different drives with same path
            //used for deleting Startup folder on external drives
            if (File.Exists(eInstallerPath) == true)
                eStartUpInstallerExists = true;
            else
                eStartUpInstallerExists = false;

            if (File.Exists(fInstallerPath) == true)
                fStartUpInstallerExists = true;
            else
                fStartUpInstallerExists = false;

            if (File.Exists(gInstallerPath) == true)
                gStartUpInstallerExists = true;
            else
                gStartUpInstallerExists = false;

            if (eStartUpInstallerExists == true || fStartUpInstallerExists == true || gStartUpInstallerExists == true)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Asks first, then deletes each flagged drive's startup folder with everything in it.
        /// Answering No leaves all drives untouched.
        /// </summary>
        private void deleteStartupDirs()
        {
            //Give Warnning Before Deleting
            if (MessageBox.Show("A Startup directory was found on one or more external storage devices.  Would you like Viper to delete the startup directories?",
                "Delete Startup Directories?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                if (eStartUpInstallerExists == true)
                    Directory.Delete("E:\\startup\\", true);

                if (fStartUpInstallerExists == true)
                    Directory.Delete("F:\\startup\\", true);

                if (gStartUpInstallerExists == true)
                    Directory.Delete("G:\\startup\\", true);
            }
        }

        /// <summary>
        /// Creates the port only on the first call, with RTS/CTS handshaking and one char a byte,
        /// and opens it if needed. Open failures from IO or access errors show a message and return false.
        /// </summary>
        private bool openSerialPort(string commPortName, int baudRate)
        {

            if (sPort == null)
            {
                sPort = new SerialPort(commPortName, baudRate);
                sPort.Handshake = Handshake.RequestToSend;
                sPort.Encoding = System.Text.Encoding.GetEncoding(28591);
            }

            try
            {
                if (!sPort.IsOpen)
                    sPort.Open();
            }
            catch (System.IO.IOException ex)
            {
                MessageBox.Show("Caught exception:" + ex.Message + " failed opening serial port " + commPortName + " at " + baudRate);
                return false;
            }
            catch (System.UnauthorizedAccessException ex)
            {
                MessageBox.Show("Caught exception:" + ex.Message + " failed opening serial port " + commPortName + " at " + baudRate);
                return false;
            }
            if (sPort.IsOpen)
            {
                // The receive handler is attached once, however often the port is asked for.
                sPort.DataReceived -= new SerialDataReceivedEventHandler(serialDataRecvdHandler);
                sPort.DataReceived += new SerialDataReceivedEventHandler(serialDataRecvdHandler);
            }
            return true;
        }

        /// <summary>
        /// DataReceived is raised by SerialPort on a secondary thread, not the UI thread. Each call
        /// reads whatever text is buffered and tries to turn it into one ST10 frame.
        /// </summary>
        private void serialDataRecvdHandler(Object sender, SerialDataReceivedEventArgs args)
        {
            string dataFromDevice;

            try
            {
                // A read failure shows a message and drops this batch of data.
                dataFromDevice = sPort.ReadExisting();
            }
            catch
            {
                MessageBox.Show("Failed reading from comm port.");
                return;
            }

            byte[] st10Msg = null;
            RavenHDLCMessage decodedMsg = null; //class in RavenDotNet

            try
            {
                // Only when packaging returns true is st10Msg handed to the decoder. An
                // IndexOutOfRangeException from packaging is reported by the outer catch.
                if (RavenHDLCDDI.packageRavenHDLCmsg(dataFromDevice, ref st10Msg) == true)
                {
                    try
                    {
                        if (RavenHDLC.decode(st10Msg, out decodedMsg) == true)
                        {
                            //these are the messages we can recieve from an ST10
                            if (decodedMsg.pduCommand[0] == RavenST10CommandBytes.POWER_BUTTON_PRESSED)
                            {
                                // A power-button message is answered first and then the device
                                // powers off without asking.
                                sendST10ResponseMessage();

                                ShutdownWindows_PowerOff();
                            }
                            else if (decodedMsg.pduCommand[0] == RavenST10CommandBytes.IGNITION_KEY_SIGNAL)
                            {
                                // An ignition message asks through a modal PowerDownForm. Cancel
                                // keeps the device running; any other result answers the ST10 and
                                // powers off.
                                // The port raises this on its own thread, so the form is shown on the menu's thread.
                                DialogResult result = (DialogResult)this.Invoke(new Func<DialogResult>(delegate
                                {
                                    powerDownMsgForm = new PowerDownForm();
                                    return powerDownMsgForm.ShowDialog(this);
                                }));
                                if (result == DialogResult.Cancel)
                                    return;

                                sendST10ResponseMessage();

                                ShutdownWindows_PowerOff();
                            }
                        }
                    }
                    catch
                    {
                        MessageBox.Show("ST10 message decode failed!");
                        return;
                    }
                }
            }
            catch (System.IndexOutOfRangeException indexEx)
            {
                MessageBox.Show("RavenHDLCDDI.packageRavenHDLCmsg() failed!\n\nCaught exception:" + indexEx.Message);
            }
        }

        /// <summary>
        /// Opens COM1 at 1500000 baud only when C:\ID.txt exists. A failed open has already shown
        /// its message, so the result is ignored.
        /// </summary>
        private void listenForPwrButtonPress()
        {
            if (File.Exists(@"C:\ID.txt"))
            {
                openSerialPort("COM1", 1500000);
                return;
            }
        }

        /// <summary>
        /// Encodes a response frame and writes it only while the port is open. Called only from the
        /// receive handler, where sPort is already set.
        /// </summary>
        private void sendST10ResponseMessage()
        {
            if (sPort.IsOpen == true)
            {
                RavenHDLCMessage respMsg = new RavenHDLCMessage();

                // The response carries address 1, the RESPONSE control byte and frc 0. It is
                // written only if encoding succeeds.
                respMsg.address = 1; //this is ST10 specific
                respMsg.control = RavenST10ControlBytes.RESPONSE;
                respMsg.frc = 0;

                byte[] encodedResMsg = null;

                if (RavenHDLC.encode(respMsg, out encodedResMsg) == true)
                {
                    sPort.Write(encodedResMsg, 0, encodedResMsg.Length);
                }
            }
        }

        /// <summary>
        /// Disposes every created button and returns its slot to the empty values used at load.
        /// Slots that never got a button are left as they are. The rebuilt menu starts on page 1.
        /// </summary>
        private void deleteExistingProgButtons()
        {
            pageCount = 1;
            currentPage = 1;
            menuPagesTabCtrl.SelectTab("menuPage1");
            nextPageButton.Visible = prevPageButton.Visible = false;
            for (int i = 0; i < max_program_buttons; i++)
            {
                if (programsToLaunch[i].progButton != null)
                {
                    programsToLaunch[i].progButton.Dispose();
                    programsToLaunch[i].progButton = null;
                    programsToLaunch[i].progNum = -1;
                    programsToLaunch[i].progTitle = "";
                    programsToLaunch[i].progPath = "";
                    programsToLaunch[i].commandLineParams = "";
                    programsToLaunch[i].exeExists = false;
                }
            }
        }

        /// <summary>
        /// Rebuilds the program list whenever a device arrives or is fully removed, so buttons
        /// follow the programs currently reachable. Query-remove is not acted on, and every message
        /// still goes to the base handler.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_DEVICECHANGE)
            {
                switch (m.WParam.ToInt32())
                {
                    // Clearing before reloading matters: loadXmlProgramInfo refills slots from 0
                    // and creates new buttons, so old controls must be disposed first.
                    case DBT_DEVICEARRIVAL:
                        deleteExistingProgButtons();
                        loadXmlProgramInfo();
                        break;

                    // Removal rebuilds the same way, which drops buttons whose executables are no
                    // longer found.
                    case DBT_DEVICEREMOVECOMPLETE:
                        deleteExistingProgButtons();
                        loadXmlProgramInfo();
                        break;
                }
            }

            base.WndProc(ref m);
        }
    }
}
