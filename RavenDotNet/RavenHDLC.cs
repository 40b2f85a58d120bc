/*
 * Converts between RavenHDLCMessage objects and framed byte arrays. encode builds only a fixed
 * five-byte response frame, using the FRC already stored in the message. decode reads fields by
 * position from a frame, such as one cut out by RavenHDLCDDI. It then recomputes the XOR FRC and
 * compares it with the received one.
 */
using System;

namespace RavenDotNet
{
    public class RavenHDLC
    {
        // Returns true if encoding is possible, false if not.
        public static bool encode(RavenHDLCMessage msgToSend, out Byte[] msgBytesToSend)
        {
            Byte[] tmpBytes;

            // At this point, the only encoding supported is for control="response", only the
            // address, control, and FRC bytes.
            if (msgToSend.control == RavenST10ControlBytes.RESPONSE)
            {
                // Length should always be 5 for control=response.
                tmpBytes = new Byte[5];

                // Encode stuffed bytes.
                tmpBytes[RavenHDLCMessage.START_BYTE_INDEX] = RavenHDLCMessage.START_FLAG;
                // Frame layout here is start, address, control, FRC, stop. The FRC is copied from
                // the message, not computed, so the caller must set it first.
                tmpBytes[RavenHDLCMessage.ADDRESS_BYTE_INDEX] = msgToSend.address;
                tmpBytes[RavenHDLCMessage.CONTROL_BYTE_INDEX] = msgToSend.control;
                tmpBytes[RavenHDLCMessage.CONTROL_BYTE_INDEX+1] = msgToSend.frc;
                tmpBytes[RavenHDLCMessage.CONTROL_BYTE_INDEX + 2] = RavenHDLCMessage.STOP_FLAG;

                msgBytesToSend = tmpBytes;

                return true;
            }
            else
            {
                // Any control other than RESPONSE yields no bytes and false.
                msgBytesToSend = null;
                return false;
            }
        }

        public static Boolean decode(Byte[] dataToDecode, out RavenHDLCMessage decodedMsg)
        {
            decodedMsg = new RavenHDLCMessage();

            int lastIndex = dataToDecode.Length - 1;
            int pduIndex = 0;
            int indexOfStartOfPduBytes = 0;
            int lengthOfPduDataOnly = 0;
            Boolean packageHasPduBytes = false;

            // Accepted lengths are 5 (no PDU) or 7 and up (two command bytes plus optional data).
            // A length of 6 or under 5 returns false, leaving decodedMsg freshly created.
            if (dataToDecode.Length < 5 || (dataToDecode.Length > 5 && dataToDecode.Length < 7))
            {
                // There aren't enough decoded bytes to this HDLC packet to unstuff.
                return false;
            }
            else if (dataToDecode.Length >= 7)
            {
                // This message package has data.
                packageHasPduBytes = true;
            }

            // Fields are taken by position and the flag bytes are not read. The FRC is always the
            // byte just before the last.
            decodedMsg.address = dataToDecode[RavenHDLCMessage.ADDRESS_BYTE_INDEX];
            decodedMsg.control = dataToDecode[RavenHDLCMessage.CONTROL_BYTE_INDEX];
            decodedMsg.frc = dataToDecode[lastIndex - 1];

            if (packageHasPduBytes)
            {
                pduIndex = RavenHDLCMessage.PDU_START_INDEX;

                decodedMsg.pduCommand[0] = dataToDecode[pduIndex];
                decodedMsg.pduCommand[1] = dataToDecode[pduIndex + 1];
                
                indexOfStartOfPduBytes = pduIndex + 2;

                // Data bytes lie between the command bytes and the FRC. For a 9-byte frame,
                // lastIndex is 8 and data starts at 5, so the length is 8 - 1 - 5 = 2 (indices 5
                // and 6), with the FRC at 7.
                lengthOfPduDataOnly = lastIndex - 1 - indexOfStartOfPduBytes;

                if (lengthOfPduDataOnly < 0)
                {
                    lengthOfPduDataOnly = 0;
                    return false;
                }

                // With exactly 7 bytes the length is 0 and pduData stays null.
                if (lengthOfPduDataOnly > 0)
                {
                    decodedMsg.pduData = new Byte[lengthOfPduDataOnly];

                    for (int i = 0; i < lengthOfPduDataOnly; i++)
                    {
                        decodedMsg.pduData[i] = dataToDecode[indexOfStartOfPduBytes + i];
                    }
                }
            }

            // Calculate and check FRC.
            Byte frcCalculated = 0;

            // The FRC is the XOR of address, control, both command bytes and every data byte. For
            // example, address 0x01 and control 0x01 with no PDU give 0x00.
            frcCalculated ^= decodedMsg.address;
            frcCalculated ^= decodedMsg.control;

            if (packageHasPduBytes)
            {
                frcCalculated ^= decodedMsg.pduCommand[0];
                frcCalculated ^= decodedMsg.pduCommand[1];

                if (lengthOfPduDataOnly > 0)
                {
                    for (int i = 0; i < decodedMsg.pduData.Length; i++)
                    {
                        frcCalculated ^= decodedMsg.pduData[i];
                    }
                }
            }

            // On a mismatch the method returns false, but decodedMsg still holds the parsed
            // fields.
            if (frcCalculated != decodedMsg.frc)
            {
                // Bad FRC calculated.
                return false;
            }

            return true;
        }
    }
}
