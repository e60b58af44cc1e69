// Stand-in for the OLE DB layer with the Visual FoxPro provider: runs the one form of SQL that
// NorleRio's callers send, SELECT * FROM <table> [WHERE <column> = ? [AND <column> = ?]...].
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Data.OleDb {
	public class OleDbCommand : IDisposable {
		private static readonly Regex Select = new Regex(@"^\s*SELECT\s+\*\s+FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s*=\s*\?(?:\s+AND\s+(\w+)\s*=\s*\?)*)?\s*$", RegexOptions.IgnoreCase);
		private OleDbConnection conn;

		internal OleDbCommand(OleDbConnection connection) { conn = connection; Parameters = new OleDbParameterCollection(); }

		public string CommandText { get; set; }
		public int CommandTimeout { get; set; }
		public OleDbTransaction Transaction { get; set; }
		public OleDbParameterCollection Parameters { get; private set; }

		public void Cancel() { }
		public void Dispose() { }
		public int ExecuteNonQuery() { throw new NotSupportedException("The OLE DB stand-in only reads: " + CommandText); }

		public OleDbDataReader ExecuteReader() {
			Match m = Select.Match(CommandText ?? string.Empty);
			if (!m.Success) throw new InvalidOperationException("Syntax error: " + CommandText);
			string name = m.Groups[1].Value;
			string file = conn.TableFiles().Find(f => string.Compare(Path.GetFileNameWithoutExtension(f), name, true) == 0);
			if (file == null) throw new FileNotFoundException("File '" + name + ".dbf' does not exist.");
			DbfTable table = new DbfTable(file);

			// Each "?" takes the next parameter, in order.
			List<string> columns = new List<string>();
			foreach (Capture c in m.Groups[2].Captures) columns.Add(c.Value);
			foreach (Capture c in m.Groups[3].Captures) columns.Add(c.Value);
			if (columns.Count > Parameters.Count) throw new InvalidOperationException("No value given for one or more required parameters.");
			int[] index = new int[columns.Count];
			for (int i = 0; i < index.Length; i++) {
				index[i] = table.Names.FindIndex(n => string.Compare(n, columns[i], true) == 0);
				if (index[i] < 0) throw new InvalidOperationException("SQL: Column '" + columns[i] + "' is not found.");
			}
			List<object[]> rows = table.Rows().FindAll(row => {
				for (int i = 0; i < index.Length; i++) if (!Equal(row[index[i]], Parameters[i].Value)) return false;
				return true;
			});
			return new OleDbDataReader(table, rows);
		}

		// Numbers and dates compare by value, text trimmed and ignoring case; an empty value equals nothing.
		private static bool Equal(object field, object value) {
			if (field is DBNull || value == null || value is DBNull) return false;
			if (field is string) return string.Compare(((string)field).Trim(), Convert.ToString(value, CultureInfo.InvariantCulture).Trim(), true) == 0;
			if (field is DateTime || field is bool) return field.Equals(Convert.ChangeType(value, field.GetType(), CultureInfo.InvariantCulture));
			return Convert.ToDecimal(field) == Convert.ToDecimal(value, CultureInfo.InvariantCulture);
		}
	}

	public class OleDbParameter {
		internal object Value;
		public OleDbParameter(string name, object value) { Value = value; }
	}

	public class OleDbParameterCollection : List<OleDbParameter> { }
}
