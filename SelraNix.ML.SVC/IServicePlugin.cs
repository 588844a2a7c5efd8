using System;

namespace SelraNix.ML.SVC
{
	/// <summary>
	/// A plug-in that the service host loads, initializes, starts and stops.
	/// </summary>
	public interface IServicePlugin
	{
		bool Init(IServiceHost host);
		bool Start();
		void Stop();
		string GetPluginName();
	}

	/// <summary>
	/// What the service host offers its plug-ins.
	/// </summary>
	public interface IServiceHost
	{
		void LogException(string plugin, Exception e);
		string GetConfigDir();
	}
}
