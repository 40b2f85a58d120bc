/*
 * Holds the paths, limits and shared state the package manager runs on. The folder fields are set
 * once when the class is first used. GetPlatformID returns index 0 for the device paths on d: or
 * index 1 for the desktop paths on c:, and that index picks one entry from each parallel array.
 * agxPackageCount and currentWorkingPath are mutable statics shared across a whole inbox run.
 */
using System.IO;

namespace GalviVia
{
  class GlobalInfo
  {
    #region win processes
    public const string WP_TRANSPORT_MANAGER = "TransportManager"; // not used here
    public const string WP_PACKAGE_MANAGER = "PackageManager";
    public const string WP_REGISTRATION_MANAGER = "RegistrationManager"; // not used here
    #endregion
		
		#region common values
		public enum PLATFORMID
		{
			VIPER_PRO,
			DESKTOP
		}

		/// <summary>
		/// These arrays are parallel and indexed by PLATFORMID: entry 0 is the device and entry 1
		/// is the desktop.
		/// </summary>
		public static string[] ExecutableDir = { @"d:\viper\bin",
																			@"c:\viper\bin" };
		public static string[] PlatformDir = { @"d:\viper",
																			@"c:\viper" };
		public static string[] WirelessDir = { @"d:\viper\Wireless",
																			@"c:\viper\Wireless" };
		public static string[] DataDirectory = { @"d:\viper\data",
																			@"c:\viper\data" };
		public static string[] PlatformProcess = { "zulu.exe",
                                                  "zulu.exe" };

		#endregion

		#region global item
    /// <summary>
    /// Each of these initializers calls GetPlatformID again, so the file system is probed once per
    /// field.
    /// </summary>
    public static string LOCAL_OUTBOX = PlatformDir[(int)GetPlatformID()] + @"\MailBox\Outbox";
    public static string LOCAL_INBOX = PlatformDir[(int)GetPlatformID()] + @"\MailBox\Inbox";
		public static string VIPER_FOLDER = PlatformDir[(int)GetPlatformID()];
    public static string WIRELESS_FOLDER = WirelessDir[(int)GetPlatformID()];
		public static string DATA_FOLDER = DataDirectory[(int)GetPlatformID()];
		public static string TEMP_FOLDER = WirelessDir[(int)GetPlatformID()] + @"\temp";

    public static int agxPackageCount = 0;


    public static string currentWorkingPath = string.Empty;
    #endregion

		public static int GetPlatformID()
		{
			// The loop stops before DESKTOP, so only entry 0 is ever probed. If
			// d:\viper\bin\zulu.exe exists the result is 0; otherwise it is 1 and the c: paths are
			// used.
			for (int i = 0; i < (int)PLATFORMID.DESKTOP; i++)
			{
				if (System.IO.File.Exists(ExecutableDir[i] + "\\" + PlatformProcess[i]))
				{
					return i;
				}
			}

			// revert to default because all device attempts to identify platform fails
			return (int)PLATFORMID.DESKTOP;
		}

		public const int DISK_WARN_THRESHOLD = 20000000;	// 20MB, check RM too

		public const int FILE_SIZE_LIMIT_3MB = 3000000;
  }

  class ManifestKeys
  {
    public const string OutputName = "OutputName";
    public const string PackageType = "PackageType";
    public const string PlatformVersion = "PlatformVersion";
    public const string PackageVersion = "PackageVersion";
    public const string Signature = "Signature";
    public const string Destination = "Destination";
    public const string Execute = "Execute";
    public const string PackageSizeInBytes = "PackageSizeInBytes";
  }

  class PackageUtility
  {
    public const string sPUName = "PackageUtility.exe";
    
    // Despite being a transport manager process, this has to be longer because
    // of the size of the files and speed of CF card transfer.
    public const int PUTimeout = 10 * 60 * 1000;
  }
}
