using System;
using System.Diagnostics;

namespace LANDETRO.Common.ModuleContext
{
	/// <summary>
	/// Where a module's debug output goes.
	/// </summary>
	public enum TRACERTYPE
	{
		TRACER_SELF		= 0
	}

	/// <summary>
	/// A module's context: its debug information and errors.
	/// </summary>
	public interface IMcx
	{
		void initContext(TRACERTYPE tracerType);
		void logDebugInfo(string message);
		void logDebugError(string message);
	}

	/// <summary>
	/// Writes the module's debug output to Trace.
	/// </summary>
	public class McxImpl : IMcx
	{
		private const string _cat = "Mcx";
		private TRACERTYPE m_tracerType;

		public void initContext(TRACERTYPE tracerType)
		{
			m_tracerType = tracerType;
		}

		public void logDebugInfo(string message)
		{
			Trace.WriteLine(message, _cat);
		}

		public void logDebugError(string message)
		{
			Trace.WriteLine("Error: " + message, _cat);
		}
	}
}
