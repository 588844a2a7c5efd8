using System;
using System.Diagnostics;
using System.IO;

namespace LANDETRO.Common
{
	/// <summary>
	/// A trace listener writing each trace line, with its time, into a log file named after the
	/// running program in the folder it is given.
	/// </summary>
	public class DirectoryListener : TraceListener
	{
		private string _logFile;

		public DirectoryListener(string folder)
		{
			_logFile = Path.Combine(folder, Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName) + ".log");
		}

		public override void Write(string message)
		{
			lock(this)
			{
				File.AppendAllText(_logFile, message);
			}
		}

		public override void WriteLine(string message)
		{
			Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + message + Environment.NewLine);
		}
	}
}
