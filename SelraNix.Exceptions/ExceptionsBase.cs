using System;
using System.Runtime.Serialization;

namespace SelraNix.Exceptions
{
	/// <summary>
	/// Base of the product's exceptions: a localized message ID and an event log ID, both set by
	/// the subclass and carried across remoting boundaries.
	/// </summary>
	[Serializable]
	public class ExceptionsBase : ApplicationException
	{
		protected string strLocalizedID = "";
		protected int iEventID = 0;

		public ExceptionsBase(string message)
			: base(message)
		{
		}

		public ExceptionsBase(string message, Exception inner)
			: base(message, inner)
		{
		}

		/// <summary>
		/// Serialization Constructor (should not be used directly)
		/// </summary>
		public ExceptionsBase(SerializationInfo info, StreamingContext ctx)
			: base(info, ctx)
		{
			strLocalizedID = info.GetString("strLocalizedID");
			iEventID = info.GetInt32("iEventID");
		}

		public int EventID
		{
			get { return iEventID; }
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext ctx)
		{
			base.GetObjectData(info, ctx);
			info.AddValue("strLocalizedID", strLocalizedID);
			info.AddValue("iEventID", iEventID);
		}
	}
}
