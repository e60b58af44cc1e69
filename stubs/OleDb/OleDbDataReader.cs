// Stand-in for the OLE DB layer with the Visual FoxPro provider: the rows that a SELECT found.
using System.Collections.Generic;

namespace System.Data.OleDb {
	public class OleDbDataReader {
		private DbfTable table;
		private List<object[]> rows;
		private int current = -1;

		internal OleDbDataReader(DbfTable dbf, List<object[]> found) { table = dbf; rows = found; }

		public bool IsClosed { get; private set; }
		public void Close() { IsClosed = true; }
		public bool Read() { return ++current < rows.Count; }
		public object this[int i] { get { return rows[current][i]; } }

		// A row per column: ColumnName first, then DataType.
		public DataTable GetSchemaTable() {
			DataTable dt = new DataTable("SchemaTable");
			dt.Columns.Add("ColumnName");
			dt.Columns.Add("DataType", typeof(Type));
			for (int i = 0; i < table.Names.Count; i++) dt.Rows.Add(table.Names[i], table.Types[i]);
			return dt;
		}
	}
}
