/*
 * Launcher start-up screen that either hands off to a desktop loader found on removable media or
 * starts helper programs, loads touch-screen settings and runs a five-second countdown before
 * starting the menu program. During the countdown, the F11 key or a power-button message on COM1
 * leads to touch-screen calibration, and calibration also ends in launchTargetApp. The two buttons
 * let the user pick Explorer, or the menu with its program list, without waiting. The static
 * serial port is shared state: it is opened only by listenForPwrButtonPress and is closed before
 * the menu or calibration program runs.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO.Ports;
using System.IO;

using RavenDotNet;

using System.Runtime.InteropServices;


namespace ViperMenuLauncher_winform
{
    public partial class Form1 : Form
    {
        // config parameters

        static int tickCount = 0;
        static int tickInterval = 1000;
        static int delayForCal = 5000;
        /// <summary>
        /// Worked out when the type initialises: 5000 / 1000 gives 5, the number shown and
        /// decremented once per tick.
        /// </summary>
        static int countDownVal = delayForCal / tickInterval;
        static string programToLaunch = @"d:\viper\bin\menu.exe";
        static string loadDesktopPath = @"startup\loadDesktop.exe";

        /// <summary>
        /// Stays null unless listenForPwrButtonPress opens COM1, which is why the close paths check
        /// for null first.
        /// </summary>
        static SerialPort sPort = null;
        /// <summary>
        /// Both are set only by DisplayProgListBtn_Click and read by launchTargetApp when it builds
        /// the menu program's arguments.
        /// </summary>
        static bool targetHasAppCmdLineArgs = false;
        static string targetAppCmdLineArgs = "";

        /// <summary>
        /// Chosen in the constructor; its settings are loaded on form load, and it is calibrated
        /// and saved on the calibration path.
        /// </summary>
        private TouchScreen touchScreen;

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("User32.dll")]
        static extern int SetForegroundWindow(IntPtr hWnd);



        public Form1()
        {

            InitializeComponent();


            // Which implementation is used depends only on whether this directory exists at
            // start-up.
            if (Directory.Exists(@"C:\Program Files\tsharc\"))
            {
                // dealing with Hampshire touch screen

                touchScreen = new Hampshire();

              }
            else
            {
                // dealing with what ever the default touch sreen psw is

                touchScreen = new TouchBase();
              }
            
        }

        // Class Events

        private void Form1_Load(object sender, EventArgs e)
        {
            // if USB media with desktop load xp desktop and close
            if (LoadDesktop())
            {
                // Returning here skips the rest of start-up, including the helper programs, the
                // countdown and the serial port, once a loader from removable media has started.
                this.Close();
                return;
            }


            setBrightness();


            string fieldComputerClientPath = @"D:\Viper\Bin\FieldComputerClient_Net20.exe";
            if (File.Exists(fieldComputerClientPath))
            {
                Process p = new Process();
                p.StartInfo.FileName = fieldComputerClientPath;
                p.Start();
            }

            touchScreen.LoadSettings();

            // With a one-second interval, each tick lowers the count shown in CountDownLabel.
            calMsgTimer.Interval = tickInterval;
            calMsgTimer.Start();


            CountDownLabel.Text = countDownVal.ToString();

            // wait for a power button press
            listenForPwrButtonPress();

            // Brings the launcher in front of the programs just started, so it can receive the F11
            // key.
            SetForegroundWindow(this.Handle);
        }

        private void showCalMessage(int duration)
        {
            calMsgTimer.Interval = duration;
            calMsgTimer.Start();
            CountDownLabel.Text = countDownVal.ToString();
        }

        private void launchTargetApp()
        {
            
            // close the serial port connection so dblvask can open it

            int msTimer = 0;
            // Close is retried every 100 ms for up to 5000 ms, so there are at most 50 attempts.
            // If the port is still open after that, nothing is launched and the user is told to
            // restart.
            int msTimerMax = 5000;

            if( (sPort != null) )
            { 
                while ((sPort.IsOpen) && (msTimer < msTimerMax))
                {
                    sPort.Close();
                    System.Threading.Thread.Sleep(100);
                    msTimer += 100;
                }

                if (sPort.IsOpen)
                {
                    MessageBox.Show("Unable to close " + sPort.PortName + ". Please restart the Viper.");
                    return;
                }
            }





            if (File.Exists(programToLaunch))
            {
                Process target = new Process();
                target.StartInfo.FileName = programToLaunch;
                // Arguments are added only after the program-list button has set the flag.
                if (targetHasAppCmdLineArgs)
                {
                    target.StartInfo.Arguments = targetAppCmdLineArgs;
                }
                
                bool started = target.Start();

                // Waits until the started menu program is ready for input before this form closes.
                target.WaitForInputIdle();

                if (!started)
                {
                    MessageBox.Show("Could not load " + programToLaunch + ". Viper cannot continue...");
                }

                this.Close();

            }
            else
            {
                MessageBox.Show("The " + programToLaunch + " file was not found. Starting Windows XP Desktop...");

                // When the menu program is missing, Explorer is started instead so the user still
                // gets a desktop.
                Process target = new Process();
                target.StartInfo.FileName = @"C:\Windows\explorer.exe";
                bool started = target.Start();

                if (!started)
                {
                    MessageBox.Show("The Windows XP Desktop could not be loaded. Viper cannot continue...");
                }

                this.Close();

            }
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            switch (keyData)
            {
                // F11 is the keyboard route into calibration. The countdown is stopped first so a
                // tick cannot launch the menu as well. The key is still passed on to base
                // handling.
                case Keys.F11:
                    calMsgTimer.Stop();
                    this.Hide();
                    launchTouchScreenCalApp();
                    break;

                default:

                    break;

            }
            return base.ProcessDialogKey(keyData);
        }

        private void calMsgTimer_Tick(object sender, EventArgs e)
        {
            // Worked example with 1000 ms ticks: the fifth tick brings tickCount to 5000 and
            // countDownVal to 0, which meets delayForCal and launches the target.
            tickCount += tickInterval;

            countDownVal--;

            CountDownLabel.Text = countDownVal.ToString();

            if (tickCount >= delayForCal)
            {

                // Stopping before launching keeps a later tick from starting the target a second
                // time.
                calMsgTimer.Stop();
                this.Hide();

                launchTargetApp();

            }
        }

        private void launchTouchScreenCalApp()
        {
            
            // close the serial port connection so dblvask can open it

            if( (sPort != null )  && (sPort.IsOpen) )
            { 
                sPort.Close();
            }


            // launch the cal app
            if(touchScreen.Calibrate())
            {

                // Settings are saved only when Calibrate reports true. Meanwhile the form is shown
                // again as a wait message with both buttons disabled, then hidden.
                try
                {
                    calPromptLabel.Text = "Updating screen calibration, please wait.";
                    CountDownLabel.Text = "";
                    this.LoadDesktopBtn.Enabled = false;
                    this.DisplayProgListBtn.Enabled = false;
                    Show();

                    touchScreen.SaveSettings();
                    this.Hide();


                }
                catch
                {
                    // A failed save is reported but does not stop the launch below.
                    MessageBox.Show("Could not save touch screen cal data.\nSettings will reset when Viper power is cycled.");

                }

            }

            // The menu program is launched whatever the calibration outcome. Because the port is
            // already closed, launchTargetApp skips its close loop.
            launchTargetApp();

        }

        private bool LoadDesktop()
        {
            bool usbFound = false;

            DriveInfo[] allDrives = DriveInfo.GetDrives();

            foreach( DriveInfo d in allDrives )
            {
                if(d.DriveType == DriveType.Removable)
                {
                    // A drive root such as E:\ gives E:\startup\loadDesktop.exe.
                    string path = d.RootDirectory + loadDesktopPath;

                    if( File.Exists(path) )
                    {
                        Process p = new Process();
                        p.StartInfo.FileName = path;
                        p.Start();
                        // Every removable drive is checked and each loader found is started; a
                        // single match is enough to return true.
                        usbFound = true;
                    }
                }
            }

            return usbFound;
        }


        private bool openSerialPort(string commPortName, int baudRate)
        {
            sPort = new SerialPort(commPortName, baudRate);
            sPort.Encoding = System.Text.Encoding.GetEncoding(28591);
            try
            {
                sPort.Open();
                sPort.Handshake = Handshake.RequestToSend;
            }
            catch 
            {
                // After a failure the handler is never attached, so no power-button messages are
                // seen.
                MessageBox.Show("Failed opening serial port " + commPortName + " at " + baudRate);

                return false;
            }



            sPort.DataReceived += new SerialDataReceivedEventHandler(serialDataRecvdHandler);
            
            return true;
        }

        private void serialDataRecvdHandler(object sender, SerialDataReceivedEventArgs args)
        {
            string rxData;
            try
            {
                // ReadExisting returns only what is buffered at this moment, decoded to a string
                // with the port's encoding.
                rxData = sPort.ReadExisting();  
            }
            catch 
            {
                MessageBox.Show("Failed reading from comm port.");

                return;
            }

            byte[] ravenMsgBuf = null;
            RavenHDLCMessage ravenMessage = null;

            // The received text is first packaged into a candidate frame and then decoded; the
            // message is inspected only when both steps succeed.
            bool validRavenMsgFound = RavenHDLCDDI.packageRavenHDLCmsg(rxData, ref ravenMsgBuf);

            if ( validRavenMsgFound && RavenHDLC.decode(ravenMsgBuf,out ravenMessage) ) // decode okay?
            {
                // Only the first command byte is compared, and any other message is ignored.
                if (ravenMessage.pduCommand[0] == RavenST10CommandBytes.POWER_BUTTON_PRESSED)   // concerned with this one only
                {
                    // send response
                    sendST10ResponseMessage();
                    // launch touch cal app, on the form's thread: the port raises this on its own
                    BeginInvoke((MethodInvoker)delegate
                    {
                        calMsgTimer.Stop();
                        Hide();

                        launchTouchScreenCalApp();
                    });

               }
            }
        }

        private void listenForPwrButtonPress()
        {

            string commPort = "COM1";


            // COM1 is opened only when this file exists. Otherwise sPort stays null, and only F11,
            // the buttons or the countdown can end the wait.
            if( File.Exists(@"C:\ID.txt") )
            {
                openSerialPort(commPort, 1500000);
            }
        }
        

        private void sendST10ResponseMessage()
        {
            // The response carries address 1, the RESPONSE control byte and frc 0. It is written
            // only while the port is open and only when encoding succeeds.
            if (sPort.IsOpen == true)
            {
                RavenHDLCMessage ravenMessage = new RavenHDLCMessage();
                ravenMessage.address = 1;
                ravenMessage.control = RavenST10ControlBytes.RESPONSE;
                ravenMessage.frc = 0;

                byte[] ravenMessageBuf = null;
                if (RavenHDLC.encode(ravenMessage, out ravenMessageBuf) == true)
                {
                    sPort.Write(ravenMessageBuf, 0, ravenMessageBuf.Length);
                }
            }
        }

        private void setBrightness()
        {
            string brightnessProg = @"d:\viper\bin\dimmer.exe";

            if (File.Exists(brightnessProg))
            {
                Process progToInvoke = new Process();
                progToInvoke.StartInfo.FileName = brightnessProg;
                // The program is started without waiting for it, with this text as its argument
                // string.
                progToInvoke.StartInfo.Arguments = "No Dialog";
                progToInvoke.Start();
            }
        }

        private void LoadDesktopBtn_Click(object sender, EventArgs e)
        {
            // Stopping the countdown keeps a tick from starting the menu program while Explorer
            // starts.
            calMsgTimer.Stop();

            Process p = new Process();
            p.StartInfo.FileName = @"C:\Windows\Explorer.exe";
            bool started = p.Start();

            // If Explorer does not start, the code falls back to launchTargetApp, which closes the
            // port itself.
            if (started)
            {
                if( ( sPort != null ) && ( sPort.IsOpen))
                {
                    sPort.Close();
                }

                this.Close();
            }
            else
            {
                this.Hide();
                launchTargetApp();
            }

        }

        private void DisplayProgListBtn_Click(object sender, EventArgs e)
        {
            calMsgTimer.Stop();
            // These statics persist, so launchTargetApp passes the argument to the menu program.
            targetHasAppCmdLineArgs = true;
            targetAppCmdLineArgs = "displayProgramList";
            launchTargetApp();

        }
    }
}
