using System;
using System.Windows.Forms;

namespace PackageManager
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			log4net.Config.XmlConfigurator.Configure();
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			// ShowInTaskbar is false before the handle exists, so Load's assignment recreates no handle.
			Application.Run(new Form1 { ShowInTaskbar = false });
		}
	}
}
