/*
 * Defines the Remoting Host's error codes and an exception that turns one code into both IDs of
 * ExceptionsBase. For RMT_TYPE_NOT_FOUND the message is "RMT_TYPE_NOT_FOUND", the localized ID
 * "ERROR.Remoting.RMT_TYPE_NOT_FOUND" and the event ID 4105; the base class carries both IDs
 * through serialization.
 */
using System;
using System.Runtime.Serialization;
using SelraNix.Exceptions;

namespace SelraNix.ML.Remoting
{
	/// <summary>
	/// Each value becomes the event ID and each name forms the localized ID.
	/// </summary>
	public enum RemotingErrors
	{
		RMT_UNHANDLED_ERROR				= 4101,
		RMT_SETTINGS_LOADING			= 4102,
		RMT_NET_START					= 4103,
		RMT_ASSEMBLY_NOT_FOUND			= 4104,
		RMT_TYPE_NOT_FOUND				= 4105,
		RMT_COMPONENT_NOT_SUPPORTED		= 4106,
		RMT_CANNOT_INIT_COMPONENT		= 4107,
		RMT_CANNOT_PUBLISH_COMPONENT	= 4108
	}

	[Serializable]
	public class RemotingPluginException : ExceptionsBase
	{
		/// <summary>
		/// Not virtual, so the constructors of this class keep this prefix even in a subclass that
		/// hides it.
		/// </summary>
		protected string LocalizedPrefix
		{
			get
			{
				return "ERROR.Remoting";
			}
		}

		#region Constructors
		public RemotingPluginException(RemotingErrors error)
			: base(error.ToString())
		{
			this.strLocalizedID = string.Concat(this.LocalizedPrefix, ".", error.ToString());
			this.iEventID = (int)error;
		}

		public RemotingPluginException(RemotingErrors error, Exception inner)
			: base(error.ToString(), inner)
		{
			this.strLocalizedID = string.Concat(this.LocalizedPrefix, ".", error.ToString());
			this.iEventID = (int)error;
		}

		/// <summary>
		/// Serialization Constructor (should not be used directly)
		/// </summary>
		public RemotingPluginException(SerializationInfo info, StreamingContext ctx)
			: base(info, ctx)
		{
		}
		#endregion
	}
}
