// Stand-in for the DLE transfer engine (DLELib), a COM component outside this product. It reads
// the transfer of its id from the settings file, an ini file with one section per id:
//   [60]
//   Source=<folder of waiting files>
//   Target=<folder they are moved to>
// Relative folders are taken from the settings file's folder.
using System;
using System.Diagnostics;
using System.IO;

namespace DLELib
{
	public interface IDLEManage
	{
		void Initialize(string settingsFile, int id);
		void Transfer();
		int KillTransfer { get; set; }
	}

	public class DLEManageClass : IDLEManage
	{
		private const string _cat = "DLELib";
		private int _id;
		private string _source;
		private string _target;
		private int _killTransfer = 0;

		public void Initialize(string settingsFile, int id)
		{
			// Files here are named with backslashes as on Windows
			settingsFile = settingsFile.Replace('\\', Path.DirectorySeparatorChar);
			string folder = Path.GetDirectoryName(Path.GetFullPath(settingsFile));
			string section = null;
			foreach(string raw in File.ReadAllLines(settingsFile))
			{
				string line = raw.Trim();
				if(line.StartsWith("[") && line.EndsWith("]"))
				{
					section = line.Substring(1, line.Length - 2);
					continue;
				}
				int eq = line.IndexOf('=');
				if(section != id.ToString() || eq < 0)
					continue;
				string value = Path.Combine(folder, line.Substring(eq + 1).Trim());
				switch(line.Substring(0, eq).Trim().ToLower())
				{
					case "source": _source = value; break;
					case "target": _target = value; break;
				}
			}
			if(_source == null || _target == null)
				throw new ApplicationException("No transfer settings for id " + id + " in " + settingsFile);
			_id = id;
		}

		/// <summary>
		/// Moves the files waiting in the source folder to the target folder, stopping before
		/// the next file once KillTransfer is set.
		/// </summary>
		public void Transfer()
		{
			if(_source == null)
				throw new InvalidOperationException("Not initialized");
			Directory.CreateDirectory(_target);
			foreach(string file in Directory.GetFiles(_source))
			{
				if(_killTransfer != 0)
					break;
				File.Move(file, Path.Combine(_target, Path.GetFileName(file)));
				Trace.WriteLine("Transfer " + _id + ": " + Path.GetFileName(file), _cat);
			}
		}

		public int KillTransfer
		{
			get { return _killTransfer; }
			set { _killTransfer = value; }
		}
	}
}
