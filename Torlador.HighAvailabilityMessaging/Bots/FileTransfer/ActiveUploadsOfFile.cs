/*
 * Maps upload Guids to ActiveUpload records for one file and saves them as XML through
 * DataContractSerializer. The file is named "<fileName>.uploadstatus" and lives in tempDirectory,
 * so Load and Dump must get the same fileName and tempDirectory to meet. Load returns an empty map
 * when no status file exists. Dump overwrites the file completely. Both methods retry an
 * IOException every 10 ms, counting retries down to zero, and let the exception through after
 * that.
 */
using System;
using System.Collections.Generic;

using log4net;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;

namespace Torlador.HighAvailabilityMessaging.Bots.FileTransfer
{
    [Serializable]
    public class ActiveUploadsOfFile
    {
        private Dictionary<Guid, ActiveUpload> activeUploads;

        public ActiveUploadsOfFile()
        {
            activeUploads = new Dictionary<Guid, ActiveUpload>();
        }

        public ActiveUploadsOfFile(Dictionary<Guid, ActiveUpload> activeUploads)
        {
            this.activeUploads = activeUploads;
        }

        public Dictionary<Guid, ActiveUpload> ActiveUploads
        {
            get { return activeUploads; }
        }

        // A status file that another process holds is tried again every 10 ms, at most retries times; then the IOException is thrown.
        public static ActiveUploadsOfFile Load(string fileName, string tempDirectory, int retries = 500)
        {
            string statusFileName = string.Format("{0}.uploadstatus", fileName);

            string fullName = Path.Combine(tempDirectory, statusFileName);
            ActiveUploadsOfFile uploads = new ActiveUploadsOfFile();
            if (File.Exists(fullName))
            {
                DataContractSerializer formatter = new DataContractSerializer(typeof(ActiveUploadsOfFile));
                try
                {
                    using (Stream stream = File.OpenRead(fullName))
                    {
                        // Only IOException is retried. A serialization error from ReadObject goes
                        // straight to the caller.
                        uploads = formatter.ReadObject(stream) as ActiveUploadsOfFile;
                    }
                }
                catch (IOException) when (retries > 0)
                {
                    Thread.Sleep(10);
                    return Load(fileName, tempDirectory, retries - 1);
                }

            }
            // When no status file exists this is the fresh empty instance made above.
            return uploads;
        }

        public static void Dump(ActiveUploadsOfFile uploads, string fileName, string tempDirectory, int retries = 500)
        {
            string statusFileName = string.Format("{0}.uploadstatus", fileName);

            string fullName = Path.Combine(tempDirectory, statusFileName);

            DataContractSerializer formatter = new DataContractSerializer(typeof(ActiveUploadsOfFile));

            try
            {
                // FileMode.Create truncates an existing status file, so the stored map is
                // replaced, never merged.
                using (Stream stream = File.Open(fullName, FileMode.Create, FileAccess.Write))
                {
                    formatter.WriteObject(stream, uploads);
                }

            }
            catch (IOException) when (retries > 0)
            {
                Thread.Sleep(10);
                // The retry calls itself recursively, so nesting grows by one level per attempt,
                // up to retries levels.
                Dump(uploads, fileName, tempDirectory, retries - 1);
            }

        }
    }
}
