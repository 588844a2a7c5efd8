using System;

namespace SelraNix.ML.QSS
{
	/// <summary>
	/// Results of the quarantine store and its data access layers.
	/// </summary>
	public enum QSSRESULT
	{
		S_OK									= 0,
		QSS_OPERATION_SUCCEEDED					= 1,
		QSS_OPERATION_FAILED					= 2,
		QSS_OPERATION_BUSY						= 3,
		E_FAIL									= -1,
		E_DBLOCKED								= -2,
		QSS_E_QUARFILTER_PURGE_DEFAULT_FILTER	= -100
	}

	/// <summary>
	/// Comparison of a simple filter's field with its value.
	/// </summary>
	public enum FILTEROPERATORS
	{
		EQUAL					= 0,
		LESS_THAN				= 1,
		LESS_THAN_EQUAL			= 2,
		GREATER_THAN			= 3,
		GREATER_THAN_EQUAL		= 4,
		LIKE					= 5,
		NOT_UNIQUE_TO_QUERY		= 6,
		THE_SAME_DAY			= 7,
		AFTER_OR_SAME_DAY		= 8,
		BEFORE_OR_SAME_DAY		= 9
	}

	/// <summary>
	/// Junction of the conditions of a complex filter.
	/// </summary>
	public enum EXPRESSIONOPERATORS
	{
		OR		= 0,
		AND		= 1
	}

	/// <summary>
	/// Mask bits selecting filter definitions: 1 all, 2 system, 4 autopurged, 8 fed via RSS.
	/// </summary>
	public enum QUARFILTER_DEF_TYPE : ulong
	{
		QUARFILTER_DEF_TYPE_USER_DEFINED	= 1,
		QUARFILTER_DEF_TYPE_SYSTEM			= 2,
		QUARFILTER_DEF_TYPE_AUTOPURGE		= 4,
		QUARFILTER_DEF_TYPE_RSS				= 8
	}

	/// <summary>
	/// The store's localizable resource identifiers; each value agrees with the enum it stands for.
	/// </summary>
	public class L10NQSSResources
	{
		public enum QSS_RESULTS
		{
			QSS_SUCCESS								= QSSRESULT.S_OK,
			QSS_E_QUARFILTER_PURGE_DEFAULT_FILTER	= QSSRESULT.QSS_E_QUARFILTER_PURGE_DEFAULT_FILTER
		}

		public class QSS_QUARFILTER_RULE_GROUP
		{
			public enum FILTER_OPERATORS
			{
				THE_SAME_DAY			= FILTEROPERATORS.THE_SAME_DAY,
				AFTER_OR_SAME_DAY		= FILTEROPERATORS.AFTER_OR_SAME_DAY,
				BEFORE_OR_SAME_DAY		= FILTEROPERATORS.BEFORE_OR_SAME_DAY
			}
		}

		public enum KEYWORDS_SEARCH_OPERATORS
		{
			OR		= EXPRESSIONOPERATORS.OR
		}

		public enum QSS_RULE_OPERATORS
		{
			RULE_OPERATOR_AND	= EXPRESSIONOPERATORS.AND
		}
	}
}
