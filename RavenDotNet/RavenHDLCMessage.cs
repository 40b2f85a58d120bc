/*
 * Holds one frame's fields, plus the byte positions, flag values, command codes and control codes
 * that RavenHDLC and RavenHDLCDDI use to build, locate and check frames.
 */
using System;

namespace RavenDotNet
{
    public class RavenHDLCMessage
    {
        public Byte address;
        public Byte control;
        /// <summary>
        /// Always allocated with two bytes, so decode writes into it directly. pduData stays null
        /// until decode finds data bytes.
        /// </summary>
        public Byte[] pduCommand = new Byte[2];
        public Byte[] pduData;
        public Byte frc;

        /// <summary>
        /// Positions count from the start flag. The FRC and stop flag have no fixed index because
        /// they follow PDU data of variable length.
        /// </summary>
        public static Byte START_BYTE_INDEX = 0;
        public static Byte ADDRESS_BYTE_INDEX = 1;
        public static Byte CONTROL_BYTE_INDEX = 2;
        public static Byte PDU_START_INDEX = 3;

        /// <summary>
        /// RavenHDLCDDI scans for these two values to cut a frame out of device text.
        /// </summary>
        public static Byte START_FLAG = 0x7E;
        public static Byte STOP_FLAG = 0x7F;
     }

    public static class RavenST10CommandBytes
    {
         public static Byte BUZZER_ON                   = 0x05;
         public static Byte BUZZER_OFF                  = 0x06;
         public static Byte BACKLIGHT_DIMMER            = 0x07;
         public static Byte BACKLIGHT_BRIGHTER          = 0x08;
         public static Byte EXTERNAL_INPUTS_REQUEST     = 0x09;
         public static Byte EXTERNAL_INPUT_1            = 0x0A;
         public static Byte EXTERNAL_INPUT_2            = 0x0B;
         public static Byte POWER_SENSE_LIMITS          = 0x0C;
         public static Byte POWER_SENSE_REQUEST         = 0x0D;
         public static Byte POWER_SENSE_DATA            = 0x0E;
         public static Byte TOUCH_SENSE_LIMITS          = 0x0F;
         public static Byte TOUCH_SENSE_REQUEST         = 0x10;
         public static Byte TOUCH_SENSE_DATA            = 0x11;
         public static Byte BACKLIGHT_SET               = 0x12;
         public static Byte BACKLIGHT_STATUS            = 0x13;
         public static Byte POWER_BUTTON_PRESSED        = 0x14;
         public static Byte IGNITION_KEY_SIGNAL         = 0x18;
    }

    /// <summary>
    /// Only RESPONSE can be encoded; decode accepts any control byte.
    /// </summary>
    public static class RavenST10ControlBytes
    {
        public static Byte REQUEST          = 0x00;
        public static Byte RESPONSE         = 0x01;
        public static Byte NACK_RESEND      = 0x02;
    }
}
