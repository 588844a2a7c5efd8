using System;

namespace SelraNix.ML.Remoting
{
	/// <summary>
	/// A component that the Remoting Host loads from RSettings.xml, initializes with its settings
	/// folder, publishes and finally uninitializes. It must be a MarshalByRefObject as well.
	/// </summary>
	public interface IRemotingComponent
	{
		bool Init(string configDir);
		void UnInit();
	}
}
