/*
 * Defines the exception that DLETrans logs, with one code per failure kind. Each enum constructor
 * sets the message to the enum name, `strLocalizedID` to "ERROR.DLETrans.<name>", and `iEventID`
 * to the numeric code. For example, DLEInitFailure gives "ERROR.DLETrans.DLEInitFailure" and event
 * ID 4305.
 */
using System;
using System.Runtime.CompilerServices;
using DLELib;
using SelraNix.ML.SVC;
using Microsoft.Win32;
using System.Security.Permissions;
using SelraNix.Exceptions;
using LANDETRO.Common;
using System.Runtime.Serialization;

namespace SelraNix.ML.DLETrans 
{
	[Serializable]
    public class DLETransException : ExceptionsBase
	{
        #region Enum Definition
        /// <summary>
        /// Values double as event IDs, numbered 4301 to 4306.
        /// </summary>
        public enum DLETransErrorsEnum
        {
            Unknown                     = 4301,

            StartupFailure              = 4302,

            StopFailure                 = 4303,

            SettingsCorrupt             = 4304,

            DLEInitFailure              = 4305,

            DLETransFailure             = 4306
        }
        #endregion

        /// <summary>
        /// Not virtual, so the constructors always use this value.
        /// </summary>
        protected string LocalizedPrefix
        {
            get
            {
                return "ERROR.DLETrans";
            }
        }

        #region Constructors
        /// <summary>
        /// Defaults to Unknown, giving event ID 4301.
        /// </summary>
        public DLETransException()
            : base(DLETransErrorsEnum.Unknown.ToString())
        {
            this.strLocalizedID = string.Concat(this.LocalizedPrefix, ".", DLETransErrorsEnum.Unknown.ToString());         
            this.iEventID = (int)DLETransErrorsEnum.Unknown;
        }

        public DLETransException(DLETransErrorsEnum error)
            : base(error.ToString())
        {
            this.strLocalizedID = string.Concat(this.LocalizedPrefix, ".", error.ToString());         

            this.iEventID = (int)error;
        }

        /// <summary>
        /// Keeps the underlying exception as the inner exception, so its details travel with the
        /// logged error.
        /// </summary>
        public DLETransException(DLETransErrorsEnum error, Exception inner)
            : base(error.ToString(), inner)
        {
            this.strLocalizedID = string.Concat(this.LocalizedPrefix, ".", error.ToString());         

            this.iEventID = (int)error;
        }

        /// <summary>
        /// Serialization Constructor (should not be used directly)
        /// </summary>
        public DLETransException(SerializationInfo info, StreamingContext ctx)
            : base(info, ctx)
        {
        }
        #endregion
	}
}
