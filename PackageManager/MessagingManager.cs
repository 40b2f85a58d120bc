/*
 * Posts a window message to the main window of every running process with the given name. The post
 * only queues the message and does not wait for it to be handled. The result is true when at least
 * one matching process was found, which does not confirm delivery.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace PackageManager
{
	class MessagingManager
	{

		[DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		static extern IntPtr PostMessage(IntPtr hwnd, uint Msg, IntPtr wParam, IntPtr lParam);
		[DllImport("user32.dll", SetLastError = true)]
		static extern IntPtr FindWindow(String lpClassName, String lpWindowName);

		public static bool PostMsg(string appName, uint message, IntPtr wParam, IntPtr lParam)
		{
			bool messageSent = false;
			Process[] viperProcs = Process.GetProcessesByName(appName);

			// Assuming there is only one process
			foreach (Process proc in viperProcs)
			{
				PostMessage(proc.MainWindowHandle, message, wParam, lParam);
				messageSent = true;
			}

			return messageSent;
		}
	}
}
