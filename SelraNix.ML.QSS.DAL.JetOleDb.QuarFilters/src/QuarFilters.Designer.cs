#pragma warning disable 1591

namespace SelraNix.ML.QSS.DAL.JetOleDb.QuarFilters {
    
    
    /// <summary>
    ///Represents a set of data commands and a database connection that are used to fill the dataset and update a Jet database.
    ///</summary>
    public class QuarFilters : global::System.ComponentModel.Component{
        
        private global::System.Data.OleDb.OleDbConnection oleDbConnection;

        private global::System.Data.OleDb.OleDbCommand oleDbSelectCommand1;
        
        private global::System.Data.OleDb.OleDbCommand oleDbInsertCommand1;
        
        private global::System.Data.OleDb.OleDbCommand oleDbUpdateCommand1;
        
        private global::System.Data.OleDb.OleDbCommand oleDbDeleteCommand1;
        
        private global::System.Data.OleDb.OleDbDataAdapter oleDbDataAdapterQuarFilterProps;

        private global::System.ComponentModel.Container components = null;

        #region Class Constructors

        public QuarFilters(global::System.ComponentModel.IContainer container)
        {
            container.Add(this);
            this.InitializeComponent();
        }

        /// <summary>
        /// Required by the Component Designer
        /// </summary>
        public QuarFilters()
        {
            this.InitializeComponent();
        }

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code 

        /// <summary>
        /// Required method for Designer support - do not modify the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.oleDbConnection = new global::System.Data.OleDb.OleDbConnection();
            this.oleDbSelectCommand1 = new global::System.Data.OleDb.OleDbCommand();
            this.oleDbInsertCommand1 = new global::System.Data.OleDb.OleDbCommand();
            this.oleDbUpdateCommand1 = new global::System.Data.OleDb.OleDbCommand();
            this.oleDbDeleteCommand1 = new global::System.Data.OleDb.OleDbCommand();
            this.oleDbDataAdapterQuarFilterProps = new global::System.Data.OleDb.OleDbDataAdapter();
            // 
            // oleDbConnection
            // 
            this.oleDbConnection.ConnectionString = "Jet OLEDB:Global Partial Bulk Ops=2;Jet OLEDB:Registry Path=;Jet OLEDB:Database L" +
                "ocking Mode=1;Data Source=\"quarfilter" +
                "s.mdb\";Jet OLEDB:Engine Type=5;Provider=\"Microsoft.Jet.OLEDB.4.0\";Jet OLEDB:Syst" +
                "em database=;Jet OLEDB:SFP=False;persist security info=False;Extended Propertie" +
                "s=;Mode=Share Deny None;Jet OLEDB:Encrypt Database=False;Jet OLEDB:Create System" +
                " Database=False;Jet OLEDB:Don\'t Copy Locale on Compact=False;Jet OLEDB:Compact W" +
                "ithout Replica Repair=False;User ID=Admin;Jet OLEDB:Global Bulk Transactions=1";
            // 
            // oleDbSelectCommand1
            // 
            this.oleDbSelectCommand1.CommandText = "SELECT fltautprgflag, fltautprginterval, fltdefstring, fltdisplayname, fltid FROM" +
                " quarfilterprops";
            this.oleDbSelectCommand1.Connection = this.oleDbConnection;
            // 
            // oleDbInsertCommand1
            // 
            this.oleDbInsertCommand1.CommandText = "INSERT INTO quarfilterprops(fltautprgflag, fltautprginterval, fltdefstring, fltd" +
                "isplayname, fltid) VALUES (?, ?, ?, ?, ?)";
            this.oleDbInsertCommand1.Connection = this.oleDbConnection;
            this.oleDbInsertCommand1.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("fltautprgflag", global::System.Data.OleDb.OleDbType.Boolean, 2, "fltautprgflag"));
            this.oleDbInsertCommand1.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("fltautprginterval", global::System.Data.OleDb.OleDbType.Integer, 0, "fltautprginterval"));
            this.oleDbInsertCommand1.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("fltdefstring", global::System.Data.OleDb.OleDbType.VarWChar, 0, "fltdefstring"));
            this.oleDbInsertCommand1.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("fltdisplayname", global::System.Data.OleDb.OleDbType.VarWChar, 0, "fltdisplayname"));
            this.oleDbInsertCommand1.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("fltid", global::System.Data.OleDb.OleDbType.VarWChar, 255, "fltid"));
            // 
            // oleDbUpdateCommand1
            // 
            this.oleDbUpdateCommand1.CommandText = @"UPDATE quarfilterprops SET fltautprgflag = ?, fltautprginterval = ?, fltdefstring = ?, fltdisplayname = ?, fltid = ? WHERE (fltid = ?) AND (fltautprgflag = ?) AND (fltautprginterval = ? OR ? IS NULL AND fltautprginterval IS NULL)";
            this.oleDbUpdateCommand1.Connection = this.oleDbConnection;
            this.oleDbUpdateCommand1.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("fltautprgflag", global::System.Data.OleDb.OleDbType.Boolean, 2, "fltautprgflag"));
            this.oleDbUpdateCommand1.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("fltautprginterval", global::System.Data.OleDb.OleDbType.Integer, 0, "fltautprginterval"));
            this.oleDbUpdateCommand1.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("fltdefstring", global::System.Data.OleDb.OleDbType.VarWChar, 0, "fltdefstring"));
            this.oleDbUpdateCommand1.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("fltdisplayname", global::System.Data.OleDb.OleDbType.VarWChar, 0, "fltdisplayname"));
            this.oleDbUpdateCommand1.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("fltid", global::System.Data.OleDb.OleDbType.VarWChar, 255, "fltid"));
            this.oleDbUpdateCommand1.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("Original_fltid", global::System.Data.OleDb.OleDbType.VarWChar, 255, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "fltid", global::System.Data.DataRowVersion.Original, null));
            this.oleDbUpdateCommand1.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("Original_fltautprgflag", global::System.Data.OleDb.OleDbType.Boolean, 2, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "fltautprgflag", global::System.Data.DataRowVersion.Original, null));
            this.oleDbUpdateCommand1.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("Original_fltautprginterval", global::System.Data.OleDb.OleDbType.Integer, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "fltautprginterval", global::System.Data.DataRowVersion.Original, null));
            this.oleDbUpdateCommand1.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("Original_fltautprginterval1", global::System.Data.OleDb.OleDbType.Integer, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "fltautprginterval", global::System.Data.DataRowVersion.Original, null));
            // 
            // oleDbDeleteCommand1
            // 
            this.oleDbDeleteCommand1.CommandText = "DELETE FROM quarfilterprops WHERE (fltid = ?) AND (fltautprgflag = ?) AND (fltaut" +
                "prginterval = ? OR ? IS NULL AND fltautprginterval IS NULL)";
            this.oleDbDeleteCommand1.Connection = this.oleDbConnection;
            this.oleDbDeleteCommand1.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("Original_fltid", global::System.Data.OleDb.OleDbType.VarWChar, 255, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "fltid", global::System.Data.DataRowVersion.Original, null));
            this.oleDbDeleteCommand1.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("Original_fltautprgflag", global::System.Data.OleDb.OleDbType.Boolean, 2, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "fltautprgflag", global::System.Data.DataRowVersion.Original, null));
            this.oleDbDeleteCommand1.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("Original_fltautprginterval", global::System.Data.OleDb.OleDbType.Integer, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "fltautprginterval", global::System.Data.DataRowVersion.Original, null));
            this.oleDbDeleteCommand1.Parameters.Add(new global::System.Data.OleDb.OleDbParameter("Original_fltautprginterval1", global::System.Data.OleDb.OleDbType.Integer, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "fltautprginterval", global::System.Data.DataRowVersion.Original, null));
            // 
            // oleDbDataAdapterQuarFilterProps
            // 
            this.oleDbDataAdapterQuarFilterProps.DeleteCommand = this.oleDbDeleteCommand1;
            this.oleDbDataAdapterQuarFilterProps.InsertCommand = this.oleDbInsertCommand1;
            this.oleDbDataAdapterQuarFilterProps.SelectCommand = this.oleDbSelectCommand1;
            this.oleDbDataAdapterQuarFilterProps.TableMappings.AddRange(new global::System.Data.Common.DataTableMapping[] {
            new global::System.Data.Common.DataTableMapping("Table", "quarfilterprops", new global::System.Data.Common.DataColumnMapping[] {
                        new global::System.Data.Common.DataColumnMapping("fltautprgflag", "fltautprgflag"),
                        new global::System.Data.Common.DataColumnMapping("fltautprginterval", "fltautprginterval"),
                        new global::System.Data.Common.DataColumnMapping("fltdefstring", "fltdefstring"),
                        new global::System.Data.Common.DataColumnMapping("fltdisplayname", "fltdisplayname"),
                        new global::System.Data.Common.DataColumnMapping("fltid", "fltid")})});
            this.oleDbDataAdapterQuarFilterProps.UpdateCommand = this.oleDbUpdateCommand1;
        }

        #endregion 
    }
}

#pragma warning restore 1591
