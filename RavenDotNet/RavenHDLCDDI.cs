using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace RavenDotNet
{
    public class RavenHDLCDDI
    {
        public static Boolean packageRavenHDLCmsg(String dataFromDevice, ref Byte[] dataBytesToDecode)
        {
            // Local vars
            Boolean foundStartFlag = false;
            Boolean foundStopFlag = false;
            int index = 0;
            int indexOfStopFlag = 0;

            // To convert the string data from ST10 device into collection of bytes: one char a byte, 0x00 to 0xFF.
            Byte[] dataBytes = Encoding.GetEncoding(28591).GetBytes(dataFromDevice);

            // Start by searching for start flag, stop if end of data hit.
            try
            {
                while (!foundStartFlag && index < dataBytes.Length)
                {
                    if (dataBytes[index] != RavenHDLCMessage.START_FLAG)
                    {
                        index++;
                    }
                    else
                    {
                        foundStartFlag = true;
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Failed searching for start byte.\n\nException caught: " + e.Message);
                
                return false;
            }

            // If start flag found, go until stop flag is found or end is reached.
            if (foundStartFlag)
            {
                indexOfStopFlag = index + 1;

                try
                {
                    while (!foundStopFlag && indexOfStopFlag < dataBytes.Length)
                    {
                        if (dataBytes[indexOfStopFlag] != RavenHDLCMessage.STOP_FLAG)
                        {
                            indexOfStopFlag++;
                        }
                        else
                        {
                            foundStopFlag = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show("Failed searching for stop byte.\n\nException caught: " + e.Message);

                    return false;
                }

                // Copy bytes from start flag to stop flag.  
                if (foundStopFlag)
                {
                    // Note: Start is position!  Length is COUNT of bytes, so add stop - start and add one.
                    dataBytesToDecode = new Byte[indexOfStopFlag + 1 - index];

                    for (int i = 0; i < dataBytesToDecode.Length; i++)
                    {
                        dataBytesToDecode[i] = dataBytes[index + i];
                    }
                    return true;
                }
                else
                {
                    return false;
                }

            }
            else
            {
                return false;
            }
        }
    }
}
