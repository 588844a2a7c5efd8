using System;
using System.Data;

namespace SelraNix.ML.QSS.DAL.JET.QuarFilters
{
	/// <summary>
	/// Typed DataSet of the filter definitions: its first table is quarfilterprops, one row a
	/// filter, with the columns of the quarfilterprops table in the database.
	/// </summary>
	[Serializable]
	public class DataSetQuarFilterProps : DataSet
	{
		public DataSetQuarFilterProps()
		{
			this.DataSetName = "DataSetQuarFilterProps";
			DataTable table = new DataTable("quarfilterprops");
			table.Columns.Add("fltid", typeof(string));
			table.Columns.Add("fltdisplayname", typeof(string));
			table.Columns.Add("fltsysflag", typeof(bool));
			table.Columns.Add("fltautprgflag", typeof(bool));
			table.Columns.Add("fltautprginterval", typeof(int));
			table.Columns.Add("fltrssflag", typeof(bool));
			table.Columns.Add("fltrssupdateinterval", typeof(int));
			table.Columns.Add("fltrssmaxitems", typeof(int));
			table.Columns.Add("fltrssprivguidflag", typeof(bool));
			table.Columns.Add("fltrssprivguid", typeof(string));
			table.Columns.Add("fltdefstring", typeof(string));
			table.PrimaryKey = new DataColumn[] { table.Columns["fltid"] };
			this.Tables.Add(table);
		}
	}
}
