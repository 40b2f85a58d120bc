/*
 * Drains the mailbox inbox when a window message or a button asks for it. ProcessInbox walks every
 * file. ProcessFile unzips each zip through an external utility into a per-package working folder
 * and reads its manifest. VerifyPackage checks the type and the shape-file sets, and MovePackage
 * routes the files to the data folders. The working folder path and the recommendation count are
 * GlobalInfo statics, so ProcessFile must set the path before the verify, move and cleanup methods
 * read it. After a run, HandleMessage reports the count to the display application by posting a
 * window message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using PeltaDex.Core.ProgramServices;
using GalviVia;

namespace PackageManager
{
  public partial class Form1 : Form
  {
	  /// <summary>
	  /// Static, so every instance shares one lock. ProcessInbox holds it for a whole run, so a
	  /// second run on another thread cannot change the shared working path or package count
	  /// partway through.
	  /// </summary>
	  private static object locker = new object(); 
	  PMLog log = PMLog.Logger;

	  /// <summary>
	  /// Carries one package's manifest values and paths from ProcessFile to VerifyPackage and the
	  /// move methods. The constructor starts every string empty and the size at zero, so no field
	  /// is ever null.
	  /// </summary>
	  public class PackageJob
	  {
		  public string jobType;
		  public string inputName;
		  public string outputName;
		  public string sourceDir;
		  public string destDir;
		  public int packageSize;

		  public PackageJob()
		  {
			  jobType = string.Empty;
			  inputName = string.Empty;
			  outputName = string.Empty;
			  sourceDir = string.Empty;
			  destDir = string.Empty;
			  packageSize = 0;
		  }
	  }
	  /// <summary>
	  /// Only the VRA and AGX names are used. They are compared with the manifest's PackageType
	  /// text through ToString and ==, so the match is case-sensitive and a manifest value of "vra"
	  /// is rejected.
	  /// </summary>
	  public enum PackageType
	  {
		  NONE,
		  ERROR,
		  VRA,
		  AGX
	  }

	  public Form1()
	  {
		  InitializeComponent();
		  log.Write(MessageHeader.STATUS, "START PACKAGE MANAGER", "Package Manager");
	  }

	  /// <summary>
	  /// Process all files in the inbox part of wireless
	  /// </summary>
    public void ProcessInbox()
    {
		lock (locker)
		{
			string fn = (new StackTrace()).GetFrame(0).GetMethod().Name;
			log.Write(MessageHeader.STATUS, "Enter", fn);

			// reset the count
			GlobalInfo.agxPackageCount = 0;

			// process all files in the Inbox folder
			string[] files = System.IO.Directory.GetFiles(GlobalInfo.LOCAL_INBOX);
			// Every file in the inbox is visited, not just zips. Non-zip files skip processing but
			// still reach the delete below. The count reset just above makes agxPackageCount cover
			// only this run, and HandleMessage reads it right after this method returns.
			foreach (string file in files)
			{
				log.Write(MessageHeader.STATUS, "Processing file [" + file + "]", fn);

				FileInfo currentFile = new FileInfo(file);

				// Accept zip files only
				if (currentFile.Extension.ToLower() == ".zip")
				{
					// ProcessFile can return early on low disk space or a failed unzip. Cleanup
					// still runs afterwards, and it is harmless when no working folder was
					// created.
					ProcessFile(currentFile);

					// cleanup
					DeleteCurrentWorkingPath();
				}

				// clean up by deleting files from inbox no matter if processing is successful or not
				try
				{
					log.Write(MessageHeader.STATUS, "Cleanup: delete file [" + file + "]", fn);

					// remove hidden bit on file, for some reason the system won't delete the file properly
					File.SetAttributes(currentFile.FullName, FileAttributes.Normal);
					// The zip is deleted whether or not its package was accepted, so a rejected
					// package is not tried again on the next run.
					File.Delete(currentFile.FullName);
				}
				catch (IOException e)
				{
					log.Write(MessageHeader.ERROR, e.Message, fn);
				}

				
			}

			log.Write(MessageHeader.STATUS, "Exit", fn);
		}
    }

    /// <summary>
    /// Process the package file
    /// </summary>
    /// <param name="currentFile"></param>
    public void ProcessFile(FileInfo currentFile)
    {
		string fn = (new StackTrace()).GetFrame(0).GetMethod().Name;
		PackageJob job;

		// dest dir, default not to be used as this is found in the manifest
		string destDir = GlobalInfo.DATA_FOLDER + "\\rxMaps";
		// src dir, default not to be used
		string srcDir = GlobalInfo.LOCAL_INBOX;
    string cmd;

		job = new PackageJob();

		// unzip the package to a temp location
		// create a unique working location
		// Remove periods from the file name
		GlobalInfo.currentWorkingPath = System.IO.Path.Combine(GlobalInfo.LOCAL_INBOX, currentFile.Name.Replace(".", ""));
		// Example: an inbox file named rx.field.zip gives the working folder <inbox>\rxfieldzip.
		// Names that differ only in their periods, such as a.b.zip and ab.zip, map to the same
		// folder.
		log.Write(MessageHeader.STATUS, "Working path [" + GlobalInfo.currentWorkingPath + "]", fn);
		// Check disk space first
		if (!CheckDiskSpace())
		{
			// Returning here skips the unzip entirely. CheckDiskSpace has already logged the
			// shortage and notified TransportManager.
			return;
		}
		// The utility's arguments are the unzipdir verb, then the zip path, then the target
		// folder. Each path is quoted so that one containing spaces stays a single argument.
		cmd = "unzipdir \"" + currentFile.FullName + "\" \"" + GlobalInfo.currentWorkingPath + "\"";
		if (!UnzipPackage(cmd))
		{
			return;
		}

		// list extracted files
		DirectoryInfo di = new DirectoryInfo(GlobalInfo.currentWorkingPath);
		foreach (FileInfo fi in di.GetFiles())
		{
			log.Write(MessageHeader.STATUS, "Extracted: [" + fi.Name + "]", fn);
		}

		// Verify package is valid, contains manifest file. Move the files to location based on package type. Delete the remaining files.
		if (File.Exists(Path.Combine(GlobalInfo.currentWorkingPath, "manifest.txt")))
		{
			log.Write(MessageHeader.STATUS, "Package does contain manifest file", fn);

			// go thru all the manifest keys, use default if not exist
			KeyValueFile kv = new KeyValueFile(Path.Combine(GlobalInfo.currentWorkingPath, "manifest.txt"));
			// Missing keys fall back to defaults. A type of "none" later fails VerifyPackage, and
			// a missing destination becomes the rxMaps folder built above. The size defaults to 0
			// and is only logged, never checked.
			job.jobType = kv.GetString("PackageType", "none");
			job.destDir = kv.GetString("Destination", destDir);
			job.packageSize = kv.GetInt("PackageSizeInBytes", 0);
			// set the rest of package info
			job.sourceDir = srcDir;
			job.inputName = currentFile.FullName;
			// outputName is only logged. The move methods build each file's destination from
			// destDir themselves.
			job.outputName = Path.Combine(job.destDir, currentFile.Name);
			kv.Save();

			// log some info
			log.Write(MessageHeader.STATUS, "Check Point: file job type [" + job.jobType + "]", fn);
			log.Write(MessageHeader.STATUS, "Check Point: file input name [" + job.inputName + "]", fn);
			log.Write(MessageHeader.STATUS, "Check Point: file output name [" + job.outputName + "]", fn);
			log.Write(MessageHeader.STATUS, "Check Point: file source directory [" + job.sourceDir + "]", fn);
			log.Write(MessageHeader.STATUS, "Check Point: file destination directory [" + job.destDir + "]", fn);
			log.Write(MessageHeader.STATUS, "Check Point: file package size [" + job.packageSize + "]", fn);

			// move only if package is OK
			if (VerifyPackage(job))
			{
				MovePackage(job);
			}
		}
		else
		{
			// Without a manifest nothing is moved, and ProcessInbox still deletes both the zip and
			// the working folder.
			log.Write(MessageHeader.ERROR, "Package does not contain manifest file", fn);
		}
    }

    /// <summary>
    /// Returns true only for a VRA or AGX package whose working folder holds at least one .shp,
    /// .shx or .dbf file, where every such file has all three siblings with the same base name.
    /// Example: field.shp, field.shx and field.dbf pass. Adding a lone other.dbf fails at that
    /// file. A folder with none of these extensions leaves isComplete false and fails.
    /// </summary>
    public bool VerifyPackage(PackageJob newJob)
    {
		string fn = (new StackTrace()).GetFrame(0).GetMethod().Name;
		log.Write(MessageHeader.STATUS, "Enter", fn);

		bool isOK = false;

		// Check package types here to make sure they are valid
		if (newJob.jobType == PackageType.VRA.ToString() || newJob.jobType == PackageType.AGX.ToString())
		{
			// Check that SHP file is complete
			bool isComplete = false;
			DirectoryInfo di = new DirectoryInfo(GlobalInfo.currentWorkingPath);
			foreach (FileInfo fi in di.GetFiles())
			{
				string ext = fi.Extension.ToLower();
				
				if (ext == ".shp" || ext == ".shx" || ext == ".dbf")
				{
					// remove extension from file and check for complete shape file
					string baseName = fi.FullName.Remove(fi.FullName.Length - 4);
					if (File.Exists(baseName + ".shp") && File.Exists(baseName + ".shx") && File.Exists(baseName + ".dbf"))
					{
						log.Write(MessageHeader.STATUS, "shape file [" + fi.Name + "] is complete", fn);
						isComplete = true;
					}
					else
					{
						log.Write(MessageHeader.STATUS, "shape file [" + fi.Name + "] is not complete", fn);
						isComplete = false;
						// Breaking leaves isComplete false, so one broken set rejects the whole
						// package even if the sets checked earlier were complete.
						break; // don't bother to continue the search
					}
				}

			}

			// finish deciding
			isOK = isComplete;
		}

		log.Write(MessageHeader.STATUS, "Exit", fn);

		return isOK;
    }
    
    /// <summary>
    /// Move recomendation files only, delete the rest
    /// </summary>
    /// <param name="newJob"></param>
    public void MovePackage(PackageJob newJob)
    {
		string fn = (new StackTrace()).GetFrame(0).GetMethod().Name;
		log.Write(MessageHeader.STATUS, "Enter", fn);
              	
    // VRA files go to the manifest's destination. AGX files always go to the recommendations
    // folder and are counted for the message to the display application. Any other type moves
    // nothing.
    if (newJob.jobType == PackageType.VRA.ToString())
		{
      MoveRXPackage(newJob);
		}
		else if (newJob.jobType == PackageType.AGX.ToString())
		{
      MoveAGXPackage(newJob);
      GlobalInfo.agxPackageCount++;
		}
		
		log.Write(MessageHeader.STATUS, "Exit", fn);

    }

    /// <summary>
    /// Moves only .shp, .shx, .dbf and .id files into destDir under lowercased names, and first
    /// refuses any destination outside the data folder. Files that are not moved stay in the
    /// working folder for cleanup.
    /// </summary>
    public void MoveRXPackage(PackageJob newJob)
    {
      string fn = (new StackTrace()).GetFrame(0).GetMethod().Name;

      string ext;
      string dest;
      DirectoryInfo di = new DirectoryInfo(GlobalInfo.currentWorkingPath);

      // destDir comes from the manifest, so this check confines writes to DATA_FOLDER. When the
      // check refuses, nothing is moved and the caller is not told.
      if (!IsInsideFolder(newJob.destDir, GlobalInfo.DATA_FOLDER))
      {
        log.Write(MessageHeader.ERROR, "Destination directory [" + newJob.destDir + "] is outside data folder", fn);
        return;
      }

      foreach (FileInfo fi in di.GetFiles())
      {
        ext = fi.Extension.ToLower();
        // Names are lowercased here but not in MoveAGXPackage, so Field.SHP arrives as field.shp.
        dest = newJob.destDir + "\\" + fi.Name.ToLower();

        try {
          // create destination if not exist
          if (!Directory.Exists(newJob.destDir))
          {
            Directory.CreateDirectory(newJob.destDir);
          }

          // move only if desired extension
          if (ext == ".shp" || ext == ".shx" || ext == ".dbf" || ext == ".id")
          {
            // delete destination file if exist, only when it is replaced: File.Move throws when the
            // destination already exists.
            if (File.Exists(dest))
            {
              File.Delete(dest);
            }

            log.Write(MessageHeader.STATUS, "moving: source file [" + fi.FullName + "]", fn);
            log.Write(MessageHeader.STATUS, "moving: destination file [" + dest + "]", fn);
            File.Move(fi.FullName, dest);
          }
        }
        catch (IOException e)
        {
          // A failure on one file is logged and the loop continues with the next file, so a
          // package can end up only partly moved.
          log.Write(MessageHeader.ERROR, e.Message, fn);
        }
      }
    }

    /// <summary>
    /// Resolves both paths with GetFullPath, which collapses ".." segments, and trims trailing
    /// backslashes. It then accepts the folder itself or anything below it, ignoring case. Example:
    /// with root d:\viper\data, both d:\viper\data\rxMaps and D:\VIPER\DATA\ pass.
    /// d:\viper\database fails because a match needs the root plus a backslash.
    /// d:\viper\data\..\bin resolves to d:\viper\bin and also fails. Any exception, such as one
    /// from a malformed path, gives false.
    /// </summary>
    private static bool IsInsideFolder(string path, string baseDir)
    {
      try
      {
        string full = Path.GetFullPath(path).TrimEnd('\\');
        string root = Path.GetFullPath(baseDir).TrimEnd('\\');
        return full.Equals(root, StringComparison.OrdinalIgnoreCase)
          || full.StartsWith(root + "\\", StringComparison.OrdinalIgnoreCase);
      }
      catch (Exception)
      {
        return false;
      }
    }

    /// <summary>
    /// Works like MoveRXPackage, with three differences. It ignores the manifest destination and
    /// has no folder check, it keeps the original name case, and it also moves .rec files.
    /// </summary>
    public void MoveAGXPackage(PackageJob newJob)
    {
      string fn = (new StackTrace()).GetFrame(0).GetMethod().Name;

      string ext;
      string dest;
      DirectoryInfo di = new DirectoryInfo(GlobalInfo.currentWorkingPath);
      // Overwrite with correct destination
      newJob.destDir = GlobalInfo.DATA_FOLDER + "\\recommendations";

      foreach (FileInfo fi in di.GetFiles())
      {
        ext = fi.Extension.ToLower();
        dest = newJob.destDir + "\\" + fi.Name;

        try {
          // create destination if not exist
          if (!Directory.Exists(newJob.destDir))
          {
            Directory.CreateDirectory(newJob.destDir);
          }

          // move only if desired extension
          if (ext == ".shp" || ext == ".shx" || ext == ".dbf" || ext == ".rec" || ext == ".id")
          {
            // delete destination file if exist, only when it is replaced
            if (File.Exists(dest))
            {
              File.Delete(dest);
            }

            log.Write(MessageHeader.STATUS, "moving: source file [" + fi.FullName + "]", fn);
            log.Write(MessageHeader.STATUS, "moving: destination file [" + dest + "]", fn);
            File.Move(fi.FullName, dest);
          }
        }
        catch (IOException e)
        {
          log.Write(MessageHeader.ERROR, e.Message, fn);
        }
      }
    }

    /// <summary>
    /// take care of all of this when done, if success or failure
    /// </summary>
    public void DeleteCurrentWorkingPath()
    {
		string fn = (new StackTrace()).GetFrame(0).GetMethod().Name;

		// Does nothing when the folder is missing, as happens after a disk-space return, since the
		// unzip never ran.
		if (Directory.Exists(GlobalInfo.currentWorkingPath))
		{
			DirectoryInfo di = new DirectoryInfo(GlobalInfo.currentWorkingPath);
			FileInfo[] fis = di.GetFiles();

			try 
			{
				// Delete all files
				foreach (FileInfo fi in fis)
				{
					log.Write(MessageHeader.STATUS, "Cleanup: deleting file [" + fi.FullName + "]", fn);
					
					// remove hidden bit on file, for some reason the system won't delete the file properly
					File.SetAttributes(fi.FullName, FileAttributes.Normal);
					File.Delete(fi.FullName);
				}

				// Delete all directories
				foreach (DirectoryInfo diSub in di.GetDirectories())
				{
					log.Write(MessageHeader.STATUS, "Cleanup: deleting folder [" + diSub.FullName + "]", fn);
					// Subfolders that came out of the archive are removed recursively.
					Directory.Delete(diSub.FullName, true);
				}
				
				// last, delete self directory
				log.Write(MessageHeader.STATUS, "Cleanup: deleting temp dir [" + GlobalInfo.currentWorkingPath + "]", fn);
				// An IOException stops the remaining deletes, so the folder can remain. A later
				// zip with the same derived name would then extract into it.
				Directory.Delete(GlobalInfo.currentWorkingPath, true);
			}
			catch (IOException e)
			{
				log.Write(MessageHeader.ERROR, e.Message, fn);
			}
		}
    }

		///////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// This function decompresses the passed in package file.
		/// </summary>
		///////////////////////////////////////////////////////////////////////////////
    public bool UnzipPackage(string zipOptions)
    {
			string fn = (new StackTrace()).GetFrame(0).GetMethod().Name;

			// Runs PackageUtility.exe from the wireless folder with the given arguments, with no
			// window. It waits up to PUTimeout, 600000 ms or ten minutes.
			string puPath = GlobalInfo.WIRELESS_FOLDER + "\\" + PackageUtility.sPUName;

      ProcessStartInfo psi = new ProcessStartInfo(puPath, zipOptions);

      log.Write(MessageHeader.STATUS, "Utility Name: [" + puPath + "]", fn);
      log.Write(MessageHeader.STATUS, "Zip Options: [" + zipOptions + "]", fn);

      psi.WindowStyle = ProcessWindowStyle.Hidden;
      psi.CreateNoWindow = true;
      psi.UseShellExecute = false;

      using (Process p = new Process())
      {
        p.StartInfo = psi;
        p.Start();
        try
        {
          p.PriorityClass = ProcessPriorityClass.Normal;
        }
        catch (InvalidOperationException)
        {
          // the utility has already exited
        }

        p.WaitForExit(PackageUtility.PUTimeout);

				// Success here means only that the utility exited before the timeout. ProcessFile then
				// relies on the manifest check to catch an archive that did not extract.
				if (p.HasExited)
				{
            log.Write(MessageHeader.STATUS, "Unzip successful", fn);
            return true;
        }

        // fail conditions: the utility still runs, so it is stopped before its folder is cleaned up
        p.Kill();
        log.Write(MessageHeader.STATUS, "Unzip failed", fn);
        return false;
      }
    }

		/// <summary>
		/// Check disk space
		/// </summary>
		/// <returns></returns>
    public bool CheckDiskSpace()
    {
			string fn = (new StackTrace()).GetFrame(0).GetMethod().Name;
			bool isOK = true;

			// check disk space availability
			DriveInfo di = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(GlobalInfo.DATA_FOLDER)));
			// Free space is measured on the drive holding DATA_FOLDER. Example: 15,000,000 bytes
			// free is below the 20,000,000 threshold, so this logs the shortage, asks
			// TransportManager for space and returns false, and ProcessFile skips the package.
			if (di.AvailableFreeSpace < GlobalInfo.DISK_WARN_THRESHOLD)
			{
				log.Write(MessageHeader.ERROR, "Low disk space: " + di.AvailableFreeSpace, fn);
				SendMessageUtils.SendMsgToProcess("TransportManager", WindowsMessages.WM.STATUS_NEEDDISKSPACE_PM_FCA, false);
				isOK = false;
			}

			return isOK;
    }

    #region Messaging

    /// <summary>
    /// Called for every window message. Only the two inbox requests do anything, and all other
    /// messages pass through untouched to base.WndProc.
    /// </summary>
    public void HandleMessage(ref Message intMessage)
    {
			string fn = (new StackTrace()).GetFrame(0).GetMethod().Name;

      switch ((uint)intMessage.Msg)
      {
				// Format: REQ:PU:0001; Msg = WM_GET_INBOX(0xAE00) 
        case (uint)WindowsMessages.WM.RECEIVE_INBOX_TM_PM:
				log.Write(MessageHeader.STATUS, "Message to process inbox, from TM", fn);
          ProcessInbox();
          // Send zulu message only if there's AgX package to recommend
          if (GlobalInfo.agxPackageCount > 0)
          {
          	log.Write(MessageHeader.STATUS, "AgX package processed: " + GlobalInfo.agxPackageCount, fn);
            // wParam carries the number of AGX packages moved in this run, and lParam is unused.
            MessagingManager.PostMsg("zulu", (uint)WindowsMessages.WM.STATUS_VRAPACKAGEREADY_PM_FCA, (System.IntPtr)GlobalInfo.agxPackageCount, System.IntPtr.Zero);
          }
          break;

        // Format: REQ:PU:0002; Msg = WM_RETRIEVE_VIPER(0xFD00) 
        case (uint)WindowsMessages.WM.NEW_JOB_FILES_FCA_PM:
				log.Write(MessageHeader.STATUS, "Message to process inbox, from Viper", fn);
          ProcessInbox();
          log.Write(MessageHeader.STATUS, "AgX package processed: " + GlobalInfo.agxPackageCount, fn);
          // Unlike the inbox request, this case posts even when the count is zero, so this
          // requester always gets a reply.
          MessagingManager.PostMsg("zulu", (uint)WindowsMessages.WM.STATUS_VRAPACKAGEREADY_PM_FCA, (System.IntPtr)GlobalInfo.agxPackageCount, System.IntPtr.Zero);
          break;
      }
    }

    /// <summary>
    /// Here's the magic to capture the message.  Override the WndProc and do something.
    /// </summary>
    /// <param name="m">read this now and don't change</param>
    protected override void WndProc(ref Message m)
    {
      // The inbox run happens synchronously before default handling, so the form's message loop is
      // blocked until the run finishes.
      HandleMessage(ref m);
      base.WndProc(ref m);
    }

    #endregion

    #region Forms Events
    // INPUT EVENT: button to test our messaging for this cool solution
    private void btnTestMessage_Click(object sender, EventArgs e)
    {
      Message m = new Message();
      // Feeds a message straight into the same handler that real window messages use, without
      // going through the message queue.
      m.Msg = (int)WindowsMessages.WM.WM_CREATE_STATUS_TEXT;
      HandleMessage(ref m);
    }

		// INPUT EVENT: hide the form when it loads
		private void PackageManager_Load(object sender, EventArgs e)
		{
			// this app only for invisible use
			this.WindowState = FormWindowState.Minimized;
			this.ShowInTaskbar = false;
			// The form stays off screen and out of the taskbar but keeps receiving window messages
			// through WndProc.
			this.Visible = false;
		}

    // INPUT EVENT: process the inbox from gui button 
    private void btnProcessInbox_Click(object sender, EventArgs e)
    {
      ProcessInbox();
    }

    #endregion
	}
}
