/*
 * Describes RSettings.xml as a typed DataSet: a Remoting table holding the application name and a
 * Component table with one row per component. Each table overrides GetRowType and
 * NewRowFromBuilder, so the rows it creates are RemotingRow or ComponentRow, whose properties cast
 * the column values to string or bool.
 */
using System;
using System.Collections;
using System.Data;

namespace SelraNix.ML.Remoting
{
	/// <summary>
	/// Typed DataSet of RSettings.xml: the application name the components are published under,
	/// and the components to load.
	/// </summary>
	[Serializable]
	public class RemotingSettings : DataSet
	{
		private RemotingDataTable tableRemoting;
		private ComponentDataTable tableComponent;

		public RemotingSettings()
		{
			this.DataSetName = "RemotingSettings";
			tableRemoting = new RemotingDataTable();
			tableComponent = new ComponentDataTable();
			this.Tables.Add(tableRemoting);
			this.Tables.Add(tableComponent);
		}

		public RemotingDataTable Remoting
		{
			get { return tableRemoting; }
		}

		public ComponentDataTable Component
		{
			get { return tableComponent; }
		}

		public class RemotingDataTable : DataTable
		{
			public RemotingDataTable() : base("Remoting")
			{
				this.Columns.Add("ApplicationName", typeof(string));
			}

			/// <summary>
			/// Casts the row at index, which holds because NewRowFromBuilder creates every row of
			/// this table as a RemotingRow.
			/// </summary>
			public RemotingRow this[int index]
			{
				get { return (RemotingRow)this.Rows[index]; }
			}

			protected override Type GetRowType()
			{
				return typeof(RemotingRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new RemotingRow(builder);
			}
		}

		public class RemotingRow : DataRow
		{
			internal RemotingRow(DataRowBuilder builder) : base(builder)
			{
			}

			public string ApplicationName
			{
				get { return (string)this["ApplicationName"]; }
			}
		}

		public class ComponentDataTable : DataTable
		{
			public ComponentDataTable() : base("Component")
			{
				this.Columns.Add("Enabled", typeof(bool));
				this.Columns.Add("Path", typeof(string));
				this.Columns.Add("GCName", typeof(string));
				this.Columns.Add("RemotableObject", typeof(string));
				this.Columns.Add("URI", typeof(string));
			}

			/// <summary>
			/// Lets foreach run over the table's rows directly; each item comes from Rows and is a
			/// ComponentRow when this table built it.
			/// </summary>
			public IEnumerator GetEnumerator()
			{
				return this.Rows.GetEnumerator();
			}

			protected override Type GetRowType()
			{
				return typeof(ComponentRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new ComponentRow(builder);
			}
		}

		public class ComponentRow : DataRow
		{
			internal ComponentRow(DataRowBuilder builder) : base(builder)
			{
			}

			public bool Enabled
			{
				get { return (bool)this["Enabled"]; }
			}

			public string Path
			{
				get { return (string)this["Path"]; }
			}

			public string GCName
			{
				get { return (string)this["GCName"]; }
			}

			/// <summary>
			/// GCName is the only column here with a null test; the other properties cast straight
			/// away and throw when their column holds DBNull.
			/// </summary>
			public bool IsGCNameNull()
			{
				return this.IsNull("GCName");
			}

			public string RemotableObject
			{
				get { return (string)this["RemotableObject"]; }
			}

			public string URI
			{
				get { return (string)this["URI"]; }
			}
		}
	}
}
