/*
 * Tests RavenDotNet's framing of messages between a 0x7E start flag and a 0x7F stop flag. encode
 * builds a response frame, decode checks the frame's last byte against the XOR of the bytes before
 * it, and packageRavenHDLCmsg cuts a frame out of a string.
 */
using RavenDotNet;
using Xunit;

namespace Tests
{
    public class RavenDotNetTests
    {
        [Fact]
        public void EncodeGivesTheFiveByteResponseFrameAndRefusesOtherControls()
        {
            byte[] frame;
            // With address 1 and frc 0x01, the expected frame is the two flags around three bytes
            // of 0x01.
            Assert.True(RavenHDLC.encode(new RavenHDLCMessage { address = 1, control = RavenST10ControlBytes.RESPONSE, frc = 0x01 }, out frame));
            Assert.Equal(new byte[] { 0x7E, 0x01, 0x01, 0x01, 0x7F }, frame);
            // A REQUEST control is refused, and frame comes back null.
            Assert.False(RavenHDLC.encode(new RavenHDLCMessage { address = 1, control = RavenST10ControlBytes.REQUEST }, out frame));
            Assert.Null(frame);
        }

        [Fact]
        public void DecodeChecksTheFrcWithAndWithoutPduData()
        {
            RavenHDLCMessage message;
            // The check byte is 0x01 ^ 0x01 = 0x00, which matches. With no data after the control
            // byte, pduData stays null.
            Assert.True(RavenHDLC.decode(new byte[] { 0x7E, 0x01, 0x01, 0x00, 0x7F }, out message));
            Assert.Equal(new byte[] { 1, 1 }, new[] { message.address, message.control });
            Assert.Null(message.pduData);

            // address ^ control ^ command ^ data = 0x01 ^ 0x00 ^ 0x14 ^ 0x00 ^ 0x22 ^ 0x33 = 0x04
            Assert.True(RavenHDLC.decode(new byte[] { 0x7E, 0x01, 0x00, 0x14, 0x00, 0x22, 0x33, 0x04, 0x7F }, out message));
            Assert.Equal(RavenST10CommandBytes.POWER_BUTTON_PRESSED, message.pduCommand[0]);
            Assert.Equal(new byte[] { 0x22, 0x33 }, message.pduData);
            // Without data the check is 0x01 ^ 0x00 ^ 0x18 ^ 0x00 = 0x19.
            Assert.True(RavenHDLC.decode(new byte[] { 0x7E, 0x01, 0x00, 0x18, 0x00, 0x19, 0x7F }, out message));
            Assert.Equal(RavenST10CommandBytes.IGNITION_KEY_SIGNAL, message.pduCommand[0]);

            // The same frame as above but ending 0x05 instead of 0x04, so the check fails.
            Assert.False(RavenHDLC.decode(new byte[] { 0x7E, 0x01, 0x00, 0x14, 0x00, 0x22, 0x33, 0x05, 0x7F }, out message));
            // 0x01 ^ 0x01 is 0x00, which differs from the final 0x01.
            Assert.False(RavenHDLC.decode(new byte[] { 0x7E, 0x01, 0x01, 0x01, 0x7F }, out message));
            // 0x01 ^ 0x00 ^ 0x14 equals the last byte 0x15, yet decode still refuses it: the frame
            // is shorter than the two-byte command plus check byte of the frames above.
            Assert.False(RavenHDLC.decode(new byte[] { 0x7E, 0x01, 0x00, 0x14, 0x15, 0x7F }, out message));
            Assert.False(RavenHDLC.decode(new byte[] { 0x7E, 0x7F }, out message));
        }

        [Fact]
        public void PackageCutsTheFrameFromStartToStopFlag()
        {
            byte[] frame = null;
            // Text before the start flag and after the stop flag is dropped, and both flags stay
            // in the frame.
            Assert.True(RavenHDLCDDI.packageRavenHDLCmsg("ab\x7E\x01\x00\x14\x00\x15\x7Fzz", ref frame));
            Assert.Equal(new byte[] { 0x7E, 0x01, 0x00, 0x14, 0x00, 0x15, 0x7F }, frame);
            // The chars \xC2 and \xD7 come through as the single bytes 0xC2 and 0xD7, so each char
            // is taken as one byte.
            Assert.True(RavenHDLCDDI.packageRavenHDLCmsg("\x7E\x01\x00\x14\x00\xC2\xD7\x7F", ref frame));
            Assert.Equal(new byte[] { 0x7E, 0x01, 0x00, 0x14, 0x00, 0xC2, 0xD7, 0x7F }, frame);
            // A start flag with no stop flag, then a stop flag with no start flag: both are
            // refused.
            Assert.False(RavenHDLCDDI.packageRavenHDLCmsg("ab\x7E\x01\x00", ref frame));
            Assert.False(RavenHDLCDDI.packageRavenHDLCmsg("\x01\x7F", ref frame));
        }
    }
}
