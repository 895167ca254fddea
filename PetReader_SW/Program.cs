using System;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.IO;

namespace PetReader_SW
{
    static class Program
    {
		[System.Runtime.InteropServices.DllImport("user32.dll")]
		static extern bool SetProcessDPIAware();

		/// <summary>
		/// The main entry point for the application.
		/// </summary> 
		[STAThread]
        static void Main()
        {
			//Allow Scaling On Windows Vista And Above
			if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6) SetProcessDPIAware();
			
			// Add the event handler for handling UI thread exceptions to the event.
			Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);

			// Add the event handler for handling non-UI thread exceptions to the event. 
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);



			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			
			// Trace.txt is created afresh in the working directory on every start, so each run's
			// trace replaces the previous one.
			Stream f = File.Create("Trace.txt");
			TextWriterTraceListener log = new TextWriterTraceListener(f);
			Trace.Listeners.Add(log);
			// Flushing after every write keeps the file current even if the process ends without
			// closing the listener.
			Trace.AutoFlush = true;
			
			Application.Run(new frmMain());
			
        }

	    static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
		{
		}
        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			Trace.WriteLine(e.Exception.ToString());
			MessageBox.Show(e.Exception.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
    }
}
