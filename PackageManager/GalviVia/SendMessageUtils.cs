/*
 * Finds running programs by process name and sends or posts a window message to the main window of
 * each one, either to a single program or to the platform program plus the two managers. Text is
 * sent as an ANSI copy of the string, pointed to by a COPYDATASTRUCT in unmanaged memory. The send
 * waits for each receiver, so both buffers can be freed afterwards. Receivers pass the Message to
 * their handler, which follows LParam to the structure and then to its text or fixed-layout
 * message.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace GalviVia
{
    class SendMessageUtils
    {
         /// <summary>
         /// Sequential layout matches the native copy-data structure: a caller-chosen tag, a byte
         /// count and a pointer to the data.
         /// </summary>
         [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }
         /// <summary>
         /// GetIMsgMessage reads this from received data, and the char array is marshaled as
         /// exactly 100 inline chars.
         /// </summary>
         public struct INTERWNDMESSAGE
         {
             public uint Message;                              //message value
             [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
             public char[] msgString;                          //hold strings that are longer than 4bytes.
         }
         
         [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr SendMessage(IntPtr hwnd, uint Msg, IntPtr wParam, IntPtr lParam);
        
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr PostMessage(IntPtr hwnd, uint Msg, IntPtr wParam, IntPtr lParam);

         
         public static void SendMsgToProcess(string sProcess,uint Msg, bool bBlocking)
         {
             Process[] ProcessCollection = Process.GetProcessesByName(sProcess);
             foreach(Process prc in ProcessCollection)
             {
                    // SendMessage waits until each window handles the message before going on to
                    // the next process, while PostMessage only queues it and returns.
                    if (bBlocking)
                        SendMessageUtils.SendMessage(prc.MainWindowHandle, Msg, IntPtr.Zero, IntPtr.Zero);
                    else
                        SendMessageUtils.PostMessage(prc.MainWindowHandle, Msg, IntPtr.Zero, IntPtr.Zero);
             }

         }

         public static void SendMsgToProcess(string sProcess, WindowsMessages.WM Msg, bool bBlocking)
         {
             SendMsgToProcess(sProcess, (uint)Msg, bBlocking);
         }
         
         public static bool SendMsgToAll(uint Msg, bool bBlocking)
         {
             // The platform program's name is looked up by the current platform id, and a name
             // with no running process gives an empty array, so it is skipped.
             string[] Processes = { GlobalInfo.PlatformProcess[GlobalInfo.GetPlatformID()], "PackageManager", "TransportManager" };
             foreach (string processName in Processes)
             {
                SendMsgToProcess(processName, Msg, bBlocking);
             }
            return true;
         }

         public static bool SendStringToProc(string sProcess , string StringToSend, IntPtr myhandle, uint MessageValue)
         {
             COPYDATASTRUCT cds;
             cds.dwData = (IntPtr)2457;
             StringToSend = StringToSend + '\0';
             cds.cbData = StringToSend.Length + 1;
             cds.lpData = Marshal.StringToCoTaskMemAnsi(StringToSend);
             IntPtr IntPtrMessage = Marshal.AllocCoTaskMem(Marshal.SizeOf(cds));
             Marshal.StructureToPtr(cds, IntPtrMessage, true);

             Process[] ProcessCollection = Process.GetProcessesByName(sProcess);
             
             foreach (Process prc in ProcessCollection)
             {
                 // myhandle goes as wParam, and each call blocks until the target returns, which
                 // is why the buffers can be freed right after the loop.
                 SendMessageUtils.SendMessage(prc.MainWindowHandle, MessageValue, myhandle, IntPtrMessage);
             }
             
             Marshal.FreeCoTaskMem(cds.lpData);
             Marshal.FreeCoTaskMem(IntPtrMessage);
             
             return true;
         }

         public static string GetStringMessage(ref Message msg)
         {
             // LParam must point to a COPYDATASTRUCT, and the text is read up to its first null.
             COPYDATASTRUCT cds = (COPYDATASTRUCT)Marshal.PtrToStructure(msg.LParam, typeof(COPYDATASTRUCT));
             return Marshal.PtrToStringAnsi(cds.lpData);
         }

         public static INTERWNDMESSAGE GetIMsgMessage(ref Message msg)
         {
             COPYDATASTRUCT cds = (COPYDATASTRUCT)Marshal.PtrToStructure(msg.LParam, typeof(COPYDATASTRUCT));
             // The struct is copied out of the sender's buffer, so the result can still be used
             // after the handler returns.
             return (INTERWNDMESSAGE)Marshal.PtrToStructure(cds.lpData, typeof(INTERWNDMESSAGE));
         }
    }

    
}
