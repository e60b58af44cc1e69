// Stand-in for the OLE DB layer with the Visual FoxPro provider (vfpoledb), which Mono lacks:
// a connection to a folder whose .dbf files are its tables. Only the members NorleRio calls.
using System.Collections.Generic;
using System.Data.Common;
using System.IO;

namespace System.Data.OleDb {
	public class OleDbConnection : IDisposable {
		private string connStr;
		private string folder;
		private static readonly string[] TablesColumns = { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "TABLE_TYPE" };
		private static readonly string[] ColumnsColumns = { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "COLUMN_NAME" };

		public OleDbConnection(string connectionString) { connStr = connectionString; }

		public ConnectionState State { get; private set; }

		public void Open() {
			DbConnectionStringBuilder csb = new DbConnectionStringBuilder();
			csb.ConnectionString = connStr;
			object provider, source;
			csb.TryGetValue("Provider", out provider);
			csb.TryGetValue("Data Source", out source);
			if (string.Compare(provider as string, "vfpoledb", true) != 0) throw new InvalidOperationException("The '" + provider + "' provider is not registered on the local machine.");
			if (!Directory.Exists(source as string)) throw new DirectoryNotFoundException("Invalid path or file name: " + source);
			folder = (string)source;
			State = ConnectionState.Open;
		}

		public void Close() { State = ConnectionState.Closed; }
		public void Dispose() { Close(); }
		public OleDbCommand CreateCommand() { return new OleDbCommand(this); }
		public OleDbTransaction BeginTransaction(IsolationLevel isolationLevel) { return new OleDbTransaction(this); }

		// The .dbf files of the folder, each one a table.
		internal List<string> TableFiles() {
			return new List<string>(Directory.GetFiles(folder)).FindAll(f => string.Compare(Path.GetExtension(f), ".dbf", true) == 0);
		}

		public DataTable GetSchema(string collectionName) { return GetSchema(collectionName, new string[0]); }

		/// <summary>
		/// The collections Restrictions, Tables (a row per table) and Columns (a row per column). A
		/// non-null restriction value keeps the rows whose column of that number equals it, ignoring case.
		/// </summary>
		public DataTable GetSchema(string collectionName, string[] restrictionValues) {
			DataTable dt = new DataTable(collectionName);
			bool tables = string.Compare(collectionName, "Tables", true) == 0;
			if (string.Compare(collectionName, "Restrictions", true) == 0) {
				dt.Columns.Add("CollectionName");
				dt.Columns.Add("RestrictionName");
				dt.Columns.Add("RestrictionNumber", typeof(int));
				for (int i = 0; i < TablesColumns.Length; i++) dt.Rows.Add("Tables", TablesColumns[i], i + 1);
				for (int i = 0; i < ColumnsColumns.Length; i++) dt.Rows.Add("Columns", ColumnsColumns[i], i + 1);
				return dt;
			}
			if (!tables && string.Compare(collectionName, "Columns", true) != 0) throw new ArgumentException("The requested collection (" + collectionName + ") is not defined.");
			foreach (string c in tables ? TablesColumns : ColumnsColumns) dt.Columns.Add(c);
			if (!tables) dt.Columns.Add("ORDINAL_POSITION", typeof(int));
			foreach (string file in TableFiles()) {
				string table = Path.GetFileNameWithoutExtension(file);
				if (tables) dt.Rows.Add(null, null, table, "TABLE");
				else {
					List<string> names = new DbfTable(file).Names;
					for (int i = 0; i < names.Count; i++) dt.Rows.Add(null, null, table, names[i], i + 1);
				}
			}
			for (int r = 0; r < restrictionValues.Length && r < TablesColumns.Length; r++) {
				if (restrictionValues[r] == null) continue;
				for (int i = dt.Rows.Count - 1; i >= 0; i--) {
					if (string.Compare(dt.Rows[i][r] as string, restrictionValues[r], true) != 0) dt.Rows.RemoveAt(i);
				}
			}
			return dt;
		}
	}

	// Each statement writes its change to the table at once, so there is nothing to commit; the
	// commit fails only once its connection has closed.
	public class OleDbTransaction : IDisposable {
		private OleDbConnection conn;
		internal OleDbTransaction(OleDbConnection connection) { conn = connection; }
		public void Commit() { if (conn.State != ConnectionState.Open) throw new InvalidOperationException("This OleDbTransaction has completed; it is no longer usable."); }
		public void Dispose() { }
	}
}
