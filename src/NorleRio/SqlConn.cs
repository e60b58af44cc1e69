/*
 * Wraps one OLE DB connection, the transaction that may be open on it and a list of the statement
 * objects that use it. dbConnect opens the connection lazily, taking its string from a
 * configuration entry named by the caller or the constructor, or from ConnectionData when that is
 * already set. SqlStmt takes the connection and the current transaction from here each time it
 * executes. The schema helpers first build, from the provider's Restrictions collection, a table
 * of which restriction slot holds the owner or table name in each collection. They then use that
 * table to query tables, views, columns and indexes. Connect and commit errors are caught, kept in
 * LastError and sent to Mess when it is set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Collections;
using System.Data.OleDb;
using System.Web;
using System.Data.Common;
using System.Windows.Forms;

namespace NorleRio {
	// Basic Support for SqlConnection & SqlStmt
	public class SqlConn {
		/// <summary>
		/// Null until dbConnect creates it or the OleDbConnection constructor supplies it; Close
		/// disposes and nulls it, so the next dbConnect builds a fresh connection.
		/// </summary>
		private System.Data.OleDb.OleDbConnection connDb = null;
		/// <summary>
		/// Non-null means a transaction is open; SqlStmt attaches it to every command it runs while
		/// it stays set.
		/// </summary>
		private System.Data.OleDb.OleDbTransaction trans = null;
		/// <summary>
		/// Resolved connection string; once non-empty, dbConnect without a name reuses it instead
		/// of looking up ConfigStr again.
		/// </summary>
		public string ConnectionData = string.Empty;
		public MessLog Mess = null;
		public string LastError = string.Empty;
		/// <summary>
		/// Name of a configuration entry, not a connection string itself; dbConnect looks it up
		/// when no name is passed and ConnectionData is empty.
		/// </summary>
		private string ConfigStr = string.Empty;
		/// <summary>
		/// Statements registered by SqlStmt constructors; RemoveStmt leaves null slots that AddStmt
		/// fills again, so null entries are normal here.
		/// </summary>
		private List<SqlStmt> stmts = new List<SqlStmt>();

		public SqlConn(string connStr) { ConfigStr = connStr; }
		public SqlConn() { }

		public System.Data.OleDb.OleDbConnection dbConnection { get { return connDb; } }

		/// <summary>
		/// Any open transaction is committed first, so a second call ends the first transaction
		/// before beginning another. With no connection object nothing happens and trans stays
		/// null; a failed BeginTransaction is only reported to Mess.
		/// </summary>
		public void StartTransaction() {
			EndTransaction();
			if (connDb != null) {
				try { trans = connDb.BeginTransaction(IsolationLevel.ReadCommitted); } catch (Exception e) { if (Mess != null) Mess.Flush("StartTransaction: " + e.Message); }
			}
		}

		/// <summary>
		/// False when the commit failed; LastError then holds why. The transaction is disposed
		/// and dropped either way.
		/// </summary>
		public bool EndTransaction() {
			bool result = true;
			if (trans != null) {
				try { trans.Commit(); } catch (Exception e) { result = false; LastError = e.Message; if (Mess != null) Mess.Flush("EndTransaction: " + e.Message); }
				trans.Dispose();
				trans = null;
			}
			return result;
		}

		public bool InTransaction() { return trans != null; }
		public System.Data.OleDb.OleDbTransaction GetTransaction() { return trans; }

		/// <summary>
		/// Fills the first null slot left by RemoveStmt, or else appends. Duplicates are not
		/// checked, so adding the same statement twice stores it twice.
		/// </summary>
		public void AddStmt(SqlStmt stmt) {
			bool added = false;
			for (int i = 0; i < stmts.Count; i++) {
				if (stmts[i] == null) { stmts[i] = stmt; added = true; break; }
			}
			if (!added) stmts.Add(stmt);
		}

		/// <summary>
		/// Nulls only the first matching slot instead of removing it; a statement that is not in
		/// the list is ignored.
		/// </summary>
		public void RemoveStmt(SqlStmt stmt) {
			for (int i = 0; i < stmts.Count; i++) {
				if (stmts[i] == stmt) { stmts[i] = null; return; }
			}
		}

		/// <summary>
		/// With no connection object, an empty configString keeps ConnectionData if set and
		/// otherwise looks up ConfigStr, while a non-empty configString is looked up as an entry
		/// name and replaces ConnectionData. An existing connection is only reopened when it is not
		/// open, and configString is then ignored. The result is whether the connection is open
		/// afterwards, so a failure returns false with LastError set.
		/// </summary>
		public bool dbConnect(string configString) {
			//Open the Connection
			if (connDb == null) {
				try {
					if (configString.Length == 0) {
						if (ConnectionData.Length == 0) ConnectionData = GetConnectionString(ConfigStr);
					} else ConnectionData = GetConnectionString(configString);
					// The check is a case-insensitive substring test, so "Data Source=x;Integrated
					// Security=SSPI" becomes "Provider=SQLOLEDB;Data Source=x;Integrated
					// Security=SSPI".
					if (ConnectionData.ToLower().IndexOf("provider") < 0) ConnectionData = "Provider=SQLOLEDB;" + ConnectionData;
					connDb = new System.Data.OleDb.OleDbConnection(ConnectionData);
					connDb.Open();
				} catch (Exception e) {
					LastError = e.Message;
					if (Mess != null) Mess.Flush("dbConnect: " + e.Message);
				}
			} else {
				try {
					if (connDb.State != System.Data.ConnectionState.Open) connDb.Open();
				} catch (Exception e) {
					LastError = e.Message;
					if (Mess != null) Mess.Flush("dbConnect: " + e.Message);
				}
			}
			bool result = false;
			if (connDb != null) result = connDb.State == System.Data.ConnectionState.Open;
			return result;
		}

		public bool dbConnect() {
			return dbConnect(string.Empty);
		}

		public bool Connected() { 
			if (connDb != null) return connDb.State == System.Data.ConnectionState.Open;
			else return false;
		}
		
		/// <summary>
		/// Pending work is committed, then the list is cleared and every statement it held is
		/// closed, so a statement that closes its own connection finds none left to close.
		/// </summary>
		public void Close() {
			EndTransaction();
			SqlStmt[] open = stmts.ToArray();
			stmts.Clear();
			foreach (SqlStmt ss in open) { if (ss != null) ss.Close(false); }
			// Runs after the statements are closed; nulling connDb makes the next dbConnect build
			// a new connection from ConnectionData.
			if (connDb != null) { connDb.Close(); connDb.Dispose(); connDb = null; }
		}

		/// <summary>
		/// Drops the text up to the first dot and removes all brackets: "dbo.[Order Items]" gives
		/// "Order Items" and "a.b.c" gives "b.c". A leading dot at index 0 is kept.
		/// </summary>
		public string FixUpTable(string tableName) {
			string name = tableName;
			int i = name.IndexOf(".");
			if (i > 0) name = name.Substring(i + 1);
			name = name.Replace("[", "").Replace("]", "");
			return name;
		}
		//Table Stuff
		private static string[] fCollectionNames = { "tables", "views" };
		/// <summary>
		/// With fCollectionNames, the lower-case names that different providers give the owner
		/// restriction of table and view collections; the fDetail arrays pair column and index
		/// collections with their table restriction names.
		/// </summary>
		private static string[] fRestrictionNames = { "owner", "table_schema", "table_schem", "databasename" };
		private static string[] fDetailCollectionNames = { "columns", "indexcolumns", "indexes" };
		private static string[] fDetailRestrictionNames = { "table", "tablename", "table_name" };

		/// <summary>
		/// For one collection, Restrictions is laid out by restriction number, with the restriction
		/// numbered k stored at index k-1 and earlier slots left null.
		/// </summary>
		private class schemaLayout {
			public string schemaName;
			public System.Collections.ArrayList Restrictions;
		}

		/// <summary>
		/// Case-insensitive match on schemaName, so "IndexColumns" finds the stored lower-case
		/// "indexcolumns".
		/// </summary>
		private static Predicate<schemaLayout> ByName(string name) { return sl => string.Compare(sl.schemaName, name, true) == 0; }
		/// <summary>
		/// Filled by SetupRestrictions the first time GetRestrictions finds it empty.
		/// </summary>
		private List<schemaLayout> SchemaGet = new List<schemaLayout>();

		/// <summary>
		/// Needs an open connection, because dbConnection is used directly. Rows are kept only
		/// where both the collection and its restriction name appear in the arrays above.
		/// </summary>
		public void SetupRestrictions() {
			SchemaGet.Clear();
			DataTable dt = dbConnection.GetSchema("Restrictions");
			if (dt != null) {
				List<string> restNames = new List<string>(fRestrictionNames);
				List<string> collNames = new List<string>(fCollectionNames);
				List<string> restDetail = new List<string>(fDetailRestrictionNames);
				List<string> collDetail = new List<string>(fDetailCollectionNames);
				myDataRow r = new myDataRow();
				foreach (DataRow dr in dt.Rows) {
					r.DataRow = dr;
					string name = r.fetch("CollectionName").ToLower();

					// Box 0 pairs table and view collections with owner names, box 1 pairs column
					// and index collections with table names. The break ends the search at the
					// first box whose collection list holds the name, whether or not its
					// restriction matched.
					for (int box = 0; box < 2; box++) {
						List<string> colls;
						List<string> rests;
						if (box == 0) {
							colls = collNames;
							rests = restNames;
						} else {
							colls = collDetail;
							rests = restDetail;
						}

						if (colls.Contains(name)) { //table or view schema
							string rest = r.fetch("RestrictionName").ToLower();
							if (rests.Contains(rest)) {
								int n = SchemaGet.FindIndex(ByName(name));
								if (n < 0) {
									schemaLayout sl = new schemaLayout();
									sl.schemaName = name;
									sl.Restrictions = new System.Collections.ArrayList();
									SchemaGet.Add(sl);
									n = SchemaGet.FindIndex(ByName(name));
								}
								// RestrictionNumber minus one nulls are appended before the name,
								// so with an empty list a "table_name" restriction numbered 3
								// gives [null, null, "table_name"].
								int p = r.ifetch("RestrictionNumber");
								p--;
								for (int q = 0; q < p; q++) SchemaGet[n].Restrictions.Add(null);
								SchemaGet[n].Restrictions.Add(rest);
							}
							break;
						}
					}
				}
				dt = null;
			}
		}

		/// <summary>
		/// Same lookup, with the restriction name discarded.
		/// </summary>
		string[] GetRestrictions(ref string sname, string rest) {
			string rname = string.Empty;
			return GetRestrictions(ref sname, rest, ref rname);
		}

		/// <summary>
		/// Copies the stored layout, puts rest into its last slot and returns that slot's
		/// restriction name in rname. A stored Columns layout [null, null, "table_name"] with rest
		/// "Orders" gives [null, null, "Orders"] and rname "table_name". An unknown collection
		/// gives an empty array, which callers take as "no restriction". IndexColumns falls back to
		/// Indexes and rewrites sname through ref, so the caller then queries Indexes. If no
		/// collection matched at all, SchemaGet stays empty and the setup runs again on every call.
		/// </summary>
		string[] GetRestrictions(ref string sname, string rest, ref string rname) {
			if (SchemaGet.Count == 0) SetupRestrictions();
			string[] res = new string[0];
			rname = string.Empty;
			int n = SchemaGet.FindIndex(ByName(sname));
			if (n < 0) {
				if (sname == "IndexColumns") {
					sname = "Indexes";
					n = SchemaGet.FindIndex(ByName(sname));
				}
			}
			if (n >= 0) {
				// Copied so that the stored layout keeps its restriction names for later calls.
				ArrayList oldrest = new ArrayList(SchemaGet[n].Restrictions);
				if (oldrest.Count > 0) {
					rname = oldrest[oldrest.Count - 1].ToString();
					oldrest[oldrest.Count - 1] = rest;
					res = (string[])oldrest.ToArray(typeof(string));
				}
			}
			return res;
		}
		public string[] GetTableNames() { return GetTableNames(false, string.Empty, false); }
		public string[] GetTableNames(bool view) { return GetTableNames(view, string.Empty, false); }
		public string[] GetTableNames(string owner) { return GetTableNames(false, owner, false); }
		public string[] GetTableNames(bool view, string owner) { return GetTableNames(view, owner, false); }

		/// <summary>
		/// view chooses Views over Tables and owner fills the owner slot. With all set,
		/// restrictions are skipped and each name is prefixed by its owner column, as in
		/// "dbo.Orders"; when no owner restriction is known, rname is empty, sfetch returns empty
		/// and no prefix is added. Any exception is swallowed and the names gathered so far are
		/// returned.
		/// </summary>
		public string[] GetTableNames(bool view, string owner, bool all) {
			List<string> names = new List<string>();
			try {
				DataTable dt = null;

				string cname = view ? "Views" : "Tables";
				string rname = string.Empty;
				string[] rest = GetRestrictions(ref cname, owner, ref rname);
				bool filter = false;
				if (all || (rest.Length == 0)) dt = dbConnection.GetSchema(cname);
				else {
					dt = dbConnection.GetSchema(cname, rest);
					// An empty restricted result triggers a second, unrestricted read, whose rows
					// are kept below only where the rname column holds the owner.
					if (dt.Rows.Count == 0) { dt = dbConnection.GetSchema(cname); filter = owner.Length > 0; } //Didn't work with Restriction, so get everything and filter later...
				}

				string prefix;
				myDataRow r = new myDataRow();
				foreach (DataRow dr in dt.Rows) {
					r.DataRow = dr;
					if (all) {
						prefix = r.sfetch(rname);
						if (prefix.Length > 0) prefix += ".";
					} else prefix = string.Empty;
					bool ok = true;
					// A provider without a TABLE_TYPE column reads as an empty string here, so its
					// rows are kept.
					if (!view) ok = r.sfetch("TABLE_TYPE").ToLower() != "view"; //When not SQL-Server, views come in list without an indication that they are a view
					if (filter) ok = ok && (string.Compare(r.sfetch(rname), owner, true) == 0);
					if (ok) names.Add(prefix + r.sfetch("TABLE_NAME"));
				}
				dt = null;
			} catch {
			}
			return names.ToArray();
		}

		/// <summary>
		/// Puts the table name in the third restriction slot of Tables and reads the second column
		/// of the first row; no row or DBNull gives an empty string. Errors are not caught here.
		/// </summary>
		public string GetOwner(string tableName) {
			string result = string.Empty;
			string[] iname = new string[] { null, null, tableName };
			DataTable dt = dbConnection.GetSchema("Tables", iname);
			if (dt.Rows.Count > 0) {
				if (!Convert.IsDBNull(dt.Rows[0][1])) result = myConvert.ToString(dt.Rows[0][1]);
			}
			return result;
		}

		public System.Data.DataTable GetSchema(string tableName) {
			return GetSchema(tableName, false);
		}

		public string[][] GetSchemasa(string tableName) {
			return GetSchemasa(tableName, false);
		}

		public string[][] GetSchemasa(string tableName, bool index) {
			return myConvert.DataTableToStringArray(GetSchema(tableName, index));
		}

		/// <summary>
		/// Parses ConnectionData and returns the "user id" or "uid" value, comparing keys without
		/// regard to case; with neither key it returns an empty string.
		/// </summary>
		private string GetUser() {
			System.Data.Common.DbConnectionStringBuilder csb = new System.Data.Common.DbConnectionStringBuilder();
			csb.ConnectionString = ConnectionData;
			foreach (string key in csb.Keys) {
				if ((key.ToLower() == "user id") || (key.ToLower() == "uid")) return (string)csb[key];
			}
			return string.Empty;
		}

		/// <summary>
		/// The owner prefix and brackets are removed first. With no known table restriction, dt
		/// stays an empty table. An index query with no rows is retried on Indexes with the owner
		/// from GetOwner in the second-last slot: [null, null, "Orders"] with owner "dbo" becomes
		/// [null, "dbo", "Orders"]. Any error yields an empty table and is logged under
		/// "FieldList:".
		/// </summary>
		public System.Data.DataTable GetSchema(string tableName, bool index) {
			DataTable dt = new DataTable();
			try {
				tableName = FixUpTable(tableName);

				string cname = index ? "IndexColumns" : "Columns";
				string[] rest = GetRestrictions(ref cname, tableName);
				if (rest.Length > 0) dt = dbConnection.GetSchema(cname, rest);

				if (index && (dt.Rows.Count == 0)) {
					//Empty dt would mean no index! But does not work for IndexColumns on SQL-Server
					//Using "Restrictions" (Owner) from "Tables" does not work.
					if (rest.Length > 1) {
						string owner = GetOwner(tableName);
						if (owner.Length > 0) {
							rest[rest.Length - 2] = owner;
							dt = dbConnection.GetSchema("Indexes", rest);
						}
					}
				}
				
				try {
					// Index rows are sorted by index name, then position, so the columns of each
					// index come grouped in key order; a failing sort leaves dt unsorted.
					if (dt.Columns.Contains("ORDINAL_POSITION")) { //Apparently not all provider (Firebird) sort correct
						if (index) dt.DefaultView.Sort = "INDEX_NAME,ORDINAL_POSITION";
						else dt.DefaultView.Sort = "ORDINAL_POSITION";
						dt = dt.DefaultView.ToTable();
					}
				} catch {
				}
			} catch (Exception e) {
				if (Mess != null) Mess.Flush("FieldList: " + e.Message);
				dt = new DataTable();
			}

			return dt;
		}

		/// <summary>
		/// Lower-cased column names; a schema without COLUMN_NAME throws on the first row, so the
		/// list is empty.
		/// </summary>
		public string[] FieldList(string Table) {
			List<string> clist = new List<string>();
			DataTable dt = GetSchema(Table, false);
			try {
				foreach (DataRow r in dt.Rows)
					clist.Add(r["COLUMN_NAME"].ToString().ToLower()); //all columns not case sensitive
			} catch {
			}
			return clist.ToArray();
		}

		/// <summary>
		/// Matching lower-cases both sides; an empty schema gives false.
		/// </summary>
		public bool FieldExist(string Table, string Field) {
			bool result = false;
			DataTable dt = GetSchema(Table);
			myDataRow r = new myDataRow();
			foreach (DataRow dr in dt.Rows) {
				r.DataRow = dr;
				if (r.sfetch("COLUMN_NAME").ToLower() == Field.ToLower()) { 
					result = true; break; 
				}
			}
			return result;
		}

		private string GetConnectionString() { return GetConnectionString(string.Empty); }
		/// <summary>
		/// Picks one of two fixed configuration entry names.
		/// </summary>
		private string GetConnectionString(bool mobil) {
			if (mobil) return GetConnectionString("MobileDataConnectionString");
			else return GetConnectionString("LocalSqlServer");
		}

		/// <summary>
		/// The connection string that the application's configuration file holds under ConnectName;
		/// a name it does not hold gives an empty string.
		/// </summary>
		private string GetConnectionString(string ConnectName) {
			System.Configuration.ConnectionStringSettings cs = System.Configuration.ConfigurationManager.ConnectionStrings[ConnectName];
			return cs == null ? string.Empty : cs.ConnectionString;
		}
		/// <summary>
		/// Wraps an existing connection, leaving ConnectionData empty; dbConnect then only reopens
		/// this connection when it is closed.
		/// </summary>
		public SqlConn(OleDbConnection cDb) { connDb = cDb; }
	}
}
