using System;
using SelraNix.Exceptions;
using SelraNix.ML.SVC;

namespace SelraNix.ML.DLETrans
{
	/// <summary>
	/// Example: plays the part of the suite's service host for the DLETrans plug-in. Logged
	/// exceptions go to the console; the config folder is the program's own.
	/// </summary>
	public class ExampleHost : IServiceHost
	{
		public void LogException(string plugin, Exception e)
		{
			ExceptionsBase eb = e as ExceptionsBase;
			Console.WriteLine(plugin + ": " + e.Message + (eb != null ? " (" + eb.EventID + ")" : "") +
				(e.InnerException != null ? ": " + e.InnerException.Message : ""));
		}

		public string GetConfigDir()
		{
			return AppDomain.CurrentDomain.BaseDirectory;
		}

		static int Main(string[] args)
		{
			DLETrans plugin = new DLETrans();
			if(!plugin.Init(new ExampleHost()) || !plugin.Start())
			{
				Console.WriteLine("The plug-in did not start.");
				return 1;
			}

			Console.WriteLine("The plug-in is running. Press Enter to stop it.");
			Console.ReadLine();

			plugin.Stop();
			try
			{
				plugin.Dispose();
			}
			catch(Exception e)
			{
				Console.WriteLine("Dispose: " + e.GetType().Name + ": " + e.Message);
			}
			return 0;
		}
	}
}
