// Stand-in for the OLE DB layer with the Visual FoxPro provider: runs the forms of SQL that
// NorleRio's callers send, SELECT * FROM <table>, INSERT INTO <table> [(<column>, ...)] VALUES (?, ...),
// UPDATE <table> SET <column> = ? [, ...] and DELETE FROM <table>, each but INSERT with an optional
// WHERE <column> = ? [AND <column> = ?]...
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Data.OleDb {
	public class OleDbCommand : IDisposable {
		private const string Where = @"(?:\s+WHERE\s+(?<where>\w+)\s*=\s*\?(?:\s+AND\s+(?<where>\w+)\s*=\s*\?)*)?\s*$";
		private static readonly Regex Select = new Regex(@"^\s*SELECT\s+\*\s+FROM\s+(?<table>\w+)" + Where, RegexOptions.IgnoreCase);
		private static readonly Regex Insert = new Regex(@"^\s*INSERT\s+INTO\s+(?<table>\w+)\s*(?:\(\s*(?<set>\w+)(?:\s*,\s*(?<set>\w+))*\s*\)\s*)?VALUES\s*\(\s*(?<value>\?)(?:\s*,\s*(?<value>\?))*\s*\)\s*$", RegexOptions.IgnoreCase);
		private static readonly Regex Update = new Regex(@"^\s*UPDATE\s+(?<table>\w+)\s+SET\s+(?<set>\w+)\s*=\s*\?(?:\s*,\s*(?<set>\w+)\s*=\s*\?)*" + Where, RegexOptions.IgnoreCase);
		private static readonly Regex Delete = new Regex(@"^\s*DELETE\s+FROM\s+(?<table>\w+)" + Where, RegexOptions.IgnoreCase);
		private OleDbConnection conn;

		internal OleDbCommand(OleDbConnection connection) { conn = connection; Parameters = new OleDbParameterCollection(); }

		public string CommandText { get; set; }
		public int CommandTimeout { get; set; }
		public OleDbTransaction Transaction { get; set; }
		public OleDbParameterCollection Parameters { get; private set; }

		public void Cancel() { }
		public void Dispose() { }

		/// <summary>
		/// Runs an INSERT, UPDATE or DELETE on the table's file at once and gives the number of
		/// records that it changed.
		/// </summary>
		public int ExecuteNonQuery() {
			string sql = CommandText ?? string.Empty;
			Match m = Insert.Match(sql);
			bool insert = m.Success;
			if (!insert) m = Update.Match(sql);
			bool delete = !m.Success;
			if (delete) m = Delete.Match(sql);
			if (!m.Success) throw new NotSupportedException("The OLE DB stand-in runs only SELECT, INSERT, UPDATE and DELETE: " + CommandText);
			DbfTable table = Open(m);
			List<int> set = Columns(table, m.Groups["set"]);
			if (insert) {
				// With no column list the values go to every column in order.
				if (set.Count == 0) for (int i = 0; i < table.Names.Count; i++) set.Add(i);
				if (set.Count != m.Groups["value"].Captures.Count) throw new InvalidOperationException("SQL: The number of values does not match the number of columns.");
				Needs(set.Count);
				int r = table.Append();
				for (int i = 0; i < set.Count; i++) table.Write(r, set[i], Parameters[i].Value);
				table.Save();
				return 1;
			}
			List<int> found = Found(table, m, set.Count);
			foreach (int r in found) {
				if (delete) table.Delete(r);
				else for (int i = 0; i < set.Count; i++) table.Write(r, set[i], Parameters[i].Value);
			}
			table.Save();
			return found.Count;
		}

		public OleDbDataReader ExecuteReader() {
			Match m = Select.Match(CommandText ?? string.Empty);
			if (!m.Success) throw new InvalidOperationException("Syntax error: " + CommandText);
			DbfTable table = Open(m);
			return new OleDbDataReader(table, Found(table, m, 0).ConvertAll(table.Row));
		}

		// The table that the statement names, its file found in the folder ignoring case.
		private DbfTable Open(Match m) {
			string name = m.Groups["table"].Value;
			string file = conn.TableFiles().Find(f => string.Compare(Path.GetFileNameWithoutExtension(f), name, true) == 0);
			if (file == null) throw new FileNotFoundException("File '" + name + ".dbf' does not exist.");
			return new DbfTable(file);
		}

		private static List<int> Columns(DbfTable table, Group names) {
			List<int> index = new List<int>();
			foreach (Capture c in names.Captures) {
				int i = table.Names.FindIndex(n => string.Compare(n, c.Value, true) == 0);
				if (i < 0) throw new InvalidOperationException("SQL: Column '" + c.Value + "' is not found.");
				index.Add(i);
			}
			return index;
		}

		private void Needs(int count) {
			if (count > Parameters.Count) throw new InvalidOperationException("No value given for one or more required parameters.");
		}

		// The records that the WHERE clause matches. Each "?" takes the next parameter, in order,
		// those of the WHERE clause from first on.
		private List<int> Found(DbfTable table, Match m, int first) {
			List<int> where = Columns(table, m.Groups["where"]);
			Needs(first + where.Count);
			return table.Records().FindAll(r => {
				object[] row = table.Row(r);
				for (int i = 0; i < where.Count; i++) if (!Equal(row[where[i]], Parameters[first + i].Value)) return false;
				return true;
			});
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
