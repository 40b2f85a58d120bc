/*
 * Two ways to reduce a file's contents to a 32-bit value: MD5Hash keeps part of an MD5 digest, and
 * NonCryptographicHash mixes the bytes four at a time with a seed. Both open the file read-only
 * and close it before returning; a missing or unreadable file surfaces as the exception from
 * File.OpenRead.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Torlador.HighAvailabilityMessaging.Bots.FileTransfer
{
    public static class Hashers
    {
        /// <summary>
        /// Hashes the file contents with MD5
        /// </summary>
        /// <param name="filePath">Path of the file to hash</param>
        /// <returns>The first four bytes of the digest</returns>
        public static uint MD5Hash(string filePath)
        {           
            using (var md5 = MD5.Create())
            using (var filestream = File.OpenRead(filePath))
            {
                byte[] hash = md5.ComputeHash(filestream);

                // BitConverter reads these four bytes in the machine's byte order, so the same
                // file can give different values on big- and little-endian hosts.
                return BitConverter.ToUInt32(hash, 0);
            }
        }

        public static uint NonCryptographicHash(string filePath, uint seed)
        {
            uint hash = 0x0;

            using(var filestream = File.OpenRead(filePath))
            {
                var size = filestream.Length;
                // The length seeds the mix, and an empty file returns the seed unchanged because
                // the loop below never runs.
                hash = seed ^ (uint)size;

                int chunk = 4;
                uint m = 0x5bd1e995;
                int r = 24;
                long offset = 0;
                using (var reader = new BinaryReader(filestream))
                {
                    while(offset < size)
                    {
                        // Only the last read can be short: for a 6-byte file the first pass reads
                        // 4 bytes, then 2 remain, chunk becomes 2 and the tail case below runs.
                        if (size - offset < chunk)
                            chunk = Convert.ToInt32(size - offset);

                        var block  = reader.ReadBytes(chunk);

                        if (chunk < 4)
                        {                       
                                switch(chunk)
                                {
                                    case 3:
                                        hash ^= (uint)BitConverter.ToUInt16(block, 0);
                                        hash ^= (uint)block[2] << 16;
                                        hash *= m;
                                        break;
                                    case 2:
                                        hash ^= (uint)BitConverter.ToUInt16(block, 0);
                                        hash *= m;
                                        break;
                                    case 1:
                                        hash ^= (uint)block[0];
                                        hash *= m;
                                        break;
                                }

                        }
                        else
                        {
                            uint K = BitConverter.ToUInt32(block, 0);
                            K *= m;
                            K ^= K >> r;
                            K *= m;
                            hash *= m;
                            hash ^= K;
                        }

                        // This scramble runs after every block, the tail included, not once at the
                        // end.
                        hash ^= (hash >> 13);
                        hash *= m;
                        hash ^= (hash >> 15);

                        offset += chunk;
                    }
                }
            }

            return hash;
        }
    }
}
