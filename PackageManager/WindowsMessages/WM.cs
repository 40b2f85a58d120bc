/*
 * Gives names to the numeric window-message codes that the package manager, the test manager and
 * the communication unit exchange, so senders and receivers can share one list instead of raw
 * numbers. The high byte of each value marks a group: 0xAD, 0xBD, 0xCD, 0xDD and 0xED hold
 * requests, 0xAE holds reports, and the 0xBE to 0xFE values hold package and display statuses.
 * Several comments give the meaning of WPARAM and LPARAM for a code, and the receiver has to
 * decode the parameters in that same way.
 */
using System;

namespace WindowsMessages
{
    /// <summary>
    /// The enum has no explicit underlying type, so it is int, and every value is below 0x10000. C#
    /// accepts two members with the same value without any error, and a switch that tests both
    /// would then fail to compile. Check a new code against every group, because some members sit
    /// away from their group's heading, such as 0xAD0A at the shutdown entry.
    /// </summary>
    enum WM
    {
        // Control Manager To F.C.A Test Manager
        ETHERNET_FREE_FCA_TM = 0xAD00,      ///Signalizes that the PC can write to ethernet (write pointer of the dpr)
        ETHERNET_USED_FCA_TM = 0xAD01,      ///Signalizes that the FCA can write to ethernet (write pointer of the dpr)
        SEND_OUTBOX_FCA_TM = 0xAD02,
        CHECK_FOR_FILES_FCA_TM = 0xAD03,    ///When PM is used as a test manager, this is send
                                            ///To ask FCA to check for new files
        DOWNLOAD_NOW_FCA_TM = 0xAD04,       ///when PM is used as a test manager, this is send
                                            ///To ask FCA to do a download
        UPLOAD_NOW_FCA_TM = 0xAD05,         ///When PM is used as a test manager, this is send
                                            ///To ask FCA to do a upload
        TRANSFER_NOW_FCA_TM = 0xAD06,       ///when PM is used as a test manager, this is send
                                            ///To ask FCA to do a download or upload
        REGISTER_NOW_FCA_TM = 0xAD07,
        RE_REGISTER_NOW_FCA_TM = 0xAD08,    ///When PM is used as a test manager, this is send
                                            ///To ask FCA to allow registration again
        REG_STATUS_FCA_TM = 0xAD09,
        //Priority Tests
        POLL_PERIOD_FCA_TM = 0xBD00,		//WPARAM= poll period send from the test manager
        /// <summary>
        /// Starts a synchronous priority data sequence that runs until SYNC_STOP_FCA_TM interrupts
        /// it. The poll period message above carries its value in WPARAM.
        /// </summary>
        SYNC_START_FCA_TM = 0xBD01,			//Ask FCA to start sending data as part of a synchronous priority test
        SYNC_STOP_FCA_TM =  0xBD02,			//Interrupt sync priority data sequence. 

        //Control Manager to FCA Manager
   	    QUERY_CONN_STATUS_FCA_TM = 0xCD00,	///Testmanager triggers ECU to send signal strength values continously
        /// <summary>
        /// The inbox, outbox and whole-mailbox delete requests have separate codes, and the
        /// keep-outbox request at 0xCD08 is a separate code again.
        /// </summary>
        DELETE_INBOX_CONTENT_FCA_TM = 0xCD01,
        DELETE_OUTBOX_CONTENT_FCA_TM = 0xCD02,
        DELETE_MAILBOX_CONTENT_FCA_TM = 0xCD03,
        MANUAL_DOWNLOAD_FCA_TM = 0xCD04,
        MANUAL_UPLOAD_FCA_TM = 0xCD05,
        AUTO_DOWNLOAD_FCA_TM = 0xCD06,
        AUTO_UPLOAD_FCA_TM = 0xCD07,
        KEEP_OUTBOX_CONTENT_FCA_TM = 0xCD08,

        //Signal Strength (Obsolete)
        SIGNAL_STRENGTH_START_FCA_TM = 0xDD00,	///Signal strength start from testmanager (obsolet)
        SIGNAL_STRENGTH_STOP_FCA_TM = 0xDD01,		///Signal strength stop from testmanager (obsolet)

        // Remote service control requests
        START_REMOTE_SERVICE_FCA_TM = 0xED00,		///Starting remote service (obsolete)
        STOP_REMOTE_SERVICE_FCA_TM = 0xED01,		///Stopping remote service (obsolete)
        /// <summary>
        /// The feature list sent back is carried by FEATURES_TM_FCA, whose WPARAM holds a bitmask.
        /// </summary>
        IS_REMOTE_SERVICE_ACTIVE_FCA_TM = 0xED02,   ///On/off, response defined by parameters
                                                    ///WPARAM = 1 if remote service is enabled, 0 if disabled
                                                    ///LPARAM if the test succesfull (0x1)
                                                    /// or not (0x0)

         // New Job files from UI
         NEW_JOB_FILES_FCA_PM = 0xFD00,

		
        // Receive Inbox signal to Test Manager (Inbox Types in lParam)
        RECEIVE_INBOX_TM_PM = 0xAE00,

        // VPN connection status signals
        VPN_CONNECTED_TM_PM = 0xAE01,		            //VPN connection established
	    VPN_DISCONNECTED_TM_PM = 0xAE02,                //VPN connection closed

        // -------------------------- FCA Manager Messages
        // Satellite signal messages
        REGISTRATION_CODE_TM_FCA = 0xAE03,
        REGISTRATION_CODE_FAILURE_TM_FCA = 0xAE04,
        RECEIVE_INBOX_TM_FCA = 0xAE05,		        //Data from SAT received and stored into local file (Inbox constants)
        /// <summary>
        /// LPARAM 1 means transfer started and 0 means it stopped, so a receiver can treat it as a
        /// simple on/off flag.
        /// </summary>
        TRANSFERING_TM_FCA = 0xAE06,		        //Start/stop transfering data  from/till satellite (1,0 in lparam)
		
        STATUS_TM_FCA = 0xAE07,			            //content in lparam. See MANAGER_STATUS_xx defines in FCA.h.
        /// <summary>
        /// Decode LPARAM with (lParam &gt;&gt; 24) &amp; 0xFF for strength, then &gt;&gt; 16,
        /// &gt;&gt; 8 and the low byte for channel, BER and BLER. For example, 0x14021005 gives
        /// strength 20 dB, channel 2 (a data channel), BER code 16 and BLER code 5.
        /// </summary>
        SIGNAL_STRENGTH_TM_FCA = 0xAE08,		    //Signal strength current packed DWORD LPARAM: xxyyzzww, where:
									                // xx: signal strength coded 0-31 dB
									                // yy: channel number coded 0 - 31 where:
											                // 0: inactive
											                // 1: control channel
											                // 2-31 are audio/data channels
									                // zz: channel BER coded 0 -31 ( = 0 - 50%)
									                // ww: BLER coded 0 - 31 ( 0 - 25%)
        REMOTE_SERVICE_STARTED_TM_FCA = 0xAE09,		///Remote service has been started. No return parameters.
        REMOTE_SERVICE_STOPPED_TM_FCA = 0xAE0A,		///Remote service has been stopped. No return parameters.
        REMOTE_SERCICE_HOURLY_WARNIGN_TM_FCA = 0xAE0B,  ///Hourly warning that remote service will be automatically disabled in 24 hours. No return parameters.
        FEATURES_TM_FCA = 0xAE0C,                   ///ECU feature list in response to IsRemoteServiceActive. WPARAM=Feature bitmask
        DOWNLOAD_ATTEMPT_FINISHED_TM_FCA = 0xAE0D,  ///A download attempt has been finished
        UPLOAD_ATTEMPT_FINISHED_TM_FCA = 0xAE0E,    ///An upload attempt has been finished
        REMOTE_SERVICE_CODE_TM_FCA = 0xAE0F,        ///Remote service code received

        // ***** Program manager "pm" component Satellite messages:*****
        STATUS_NEEDDISKSPACE_PM_FCA = 0xBE00,		//There is not enough free disk space
        /// <summary>
        /// These statuses each use a different high byte (0xBE, 0xCE, 0xDE, 0xEE), so their low
        /// bytes 00, 01 and 02 never meet another status in the same group.
        /// </summary>
        STATUS_PACKAGEERROR_PM_FCA = 0xCE01,		//Erroneous file type erroneous zip/anf file
        STATUS_ERROR_PM_FCA = 0xDE02,				//VRA creating error: error ncomming from VRACragor.dll file creator
        STATUS_VRAPACKAGEREADY_PM_FCA = 0xEE00,			//VRA package is ready status
        STATUS_INSTALLPACKAGEREADY_PM_FCA = 0xEE01,		//Installation package is ready status

        BACKLIGHT_INTENSITY = 0xFE00, //Backlight intensity, expecting (nUserValue)
        /// <summary>
        /// LPARAM or WPARAM is read as a file count here, so the receiver casts it to a DWORD-sized
        /// unsigned value.
        /// </summary>
        PACKAGE_CREATION_ERROR = 0xFE01, //expecting (DWORD)filecount
        /// <summary>
        /// 0xAAAA falls outside every grouped block listed here.
        /// </summary>
        WM_CREATE_STATUS_TEXT = 0xAAAA, // (Normally only used internally by main window create)
        /// <summary>
        /// Shutdown uses 0xAD0A inside the request block, right after 0xAD09. The job-control codes
        /// that follow continue that block from 0xAD0B.
        /// </summary>
        WM_WINDOWS_SHUTDOWN = 0xAD0A,

        // Messages from Test Manager to FCA Manager for remote debugging
        JOB_START_FCA_TM = 0xAD0B,
        JOB_PAUSE_FCA_TM = 0xAD0C,
        JOB_RESUME_FCA_TM = 0xAD0D,
        JOB_END_FCA_TM = 0xAD0E,

        /// <summary>
        /// Takes 0xAE11 in the report block, so the next free code after 0xAE0F has to be chosen by
        /// checking all existing values.
        /// </summary>
        ACTIVATION_COMPLETE_TM_FCA = 0xAE11,

    }
}
