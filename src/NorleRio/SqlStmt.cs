/*
 * Runs SQL text over a SqlConn and gives access to the current result row by column name or index.
 * Values queued with Add are matched to @name markers in the text; ParseKeys replaces the markers
 * with OLE DB ? markers and lists them in order, and DoSql then adds one OleDbParameter per
 * position. Each execution first closes the previous reader and joins the parent's transaction
 * when one is open. A statement that built its own SqlConn closes that connection when it is
 * closed. Errors are caught, kept in LastError and written to the parent's Mess.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Collections;
using System.Data.OleDb;

namespace NorleRio {
	public class SqlStmt {
		private SqlConn fParent;
		/// <summary>
		/// Made on first execution; rdrClose disposes it together with a reader, so it is rebuilt
		/// after every query that returned a reader but reused after non-queries.
		/// </summary>
		private System.Data.OleDb.OleDbCommand cmd = null;
		private System.Data.OleDb.OleDbDataReader rdr = null;
		private System.Collections.ArrayList ParamKeys = new System.Collections.ArrayList();
		public string LastError = string.Empty;
		/// <summary>
		/// Queued values keyed exactly as passed to Add; emptied after each execution, whether it
		/// succeeded or failed.
		/// </summary>
		private Hashtable SQLParams = new Hashtable();
		public int RowsAffected = 0;
		/// <summary>
		/// True only when this statement built its own SqlConn; dbConnect passes through and Close
		/// closes the connection only then.
		/// </summary>
		private bool createdSqlConn = false;
		/// <summary>
		/// Seconds, copied to CommandTimeout on each execution.
		/// </summary>
		private int defTimeOut = 120;

		public SqlStmt(SqlConn conn) { fParent = conn; fParent.AddStmt(this); }

		public bool Connected() {
			if (fParent.dbConnection != null) return fParent.dbConnection.State == System.Data.ConnectionState.Open;
			else return false;
		}

		public System.Data.OleDb.OleDbDataReader Reader { get { return rdr; } }

		/// <summary>
		/// Text starting with SELECT or EXEC, in any case, runs as a query; anything else,
		/// including leading whitespace or WITH, runs as a non-query and returns a null reader.
		/// </summary>
		public System.Data.OleDb.OleDbDataReader DoSQLnr(string selectStr) {
			return DoSql(selectStr, selectStr.StartsWith("SELECT", StringComparison.CurrentCultureIgnoreCase) || selectStr.StartsWith("EXEC", StringComparison.CurrentCultureIgnoreCase));
		}
		/// <summary>
		/// A query also advances to its first row, so the result says whether a row exists and the
		/// caller can read it without calling dbSkip. A non-query returns whether any row was
		/// affected, so an UPDATE matching nothing gives false just like a failure, with an empty
		/// LastError.
		/// </summary>
		public bool DoSQL(string selectStr, bool select) {
			DoSql(selectStr, select);
			if (rdr != null) return dbSkip();
			else if (!select) return RowsAffected > 0;
			else return false;
		}

		public bool DoSQL(string selectStr) {
			return DoSQL(selectStr, selectStr.StartsWith("SELECT", StringComparison.CurrentCultureIgnoreCase) || selectStr.StartsWith("EXEC", StringComparison.CurrentCultureIgnoreCase));
		}

		private OleDbDataReader DoSql(string selectStr, bool select) {
			//Execute Statement
			try {
				LastError = string.Empty;
				rdrClose();
				// The result is not checked; with no connection object, cmd stays null and the
				// "Not Connected" exception below reports it.
				fParent.dbConnect();
				//PreParse Select statment If SQLParams not empty
				//Replace Keys(@param) with question marks and store list of keys
				if (SQLParams.Count > 0) {
					ParamKeys.Clear();
					// "WHERE a=@A AND b=@b OR a=@a" with keys "@A" and "b" queued becomes "WHERE
					// a=? AND b=? OR a=?" with ParamKeys ["@a", "@b", "@a"]; the loop below turns
					// this into ["@A", "b", "@A"] so each position finds its Hashtable entry.
					selectStr = ParseKeys(selectStr, ParamKeys);
					//Align Keys(if not alike) SQLParam and ParamKeys
					string key = "";
					int n;
					foreach (DictionaryEntry de in SQLParams) {
						key = (string)de.Key;
						if (!key.StartsWith("@")) key = "@" + key;
						n = ParamKeys.IndexOf(key.ToLower());
						while (n >= 0) { ParamKeys[n] = de.Key; n = ParamKeys.IndexOf(key.ToLower(), n + 1); } //keep Format from SQLParams, at every position
					}
				}
				//Create statement and Execute it
				if (cmd == null)
					if (fParent.dbConnection != null)
						cmd = fParent.dbConnection.CreateCommand();
				if (cmd != null) {
					cmd.Parameters.Clear();
					cmd.CommandText = selectStr;
					// Assigned on each run, so a command made before StartTransaction still joins
					// the transaction.
					if (fParent.InTransaction()) cmd.Transaction = fParent.GetTransaction();
					//Add data from queued SQLParams
					if (SQLParams.Count > 0) {
						string key;
						for (int i = 0; i < ParamKeys.Count; i++) {
							key = (string)ParamKeys[i];
							// A marker with no queued value adds no parameter, and a queued key
							// with no marker is dropped.
							if (SQLParams.ContainsKey(key))
								cmd.Parameters.Add(new OleDbParameter(key, SQLParams[key]));
						}
						SQLParams.Clear();
					}
					cmd.CommandTimeout = defTimeOut;
					RowsAffected = 0;
					// The reader stays in rdr until the next execution or rdrClose.
					if (select) rdr = cmd.ExecuteReader();
					else {
						RowsAffected = cmd.ExecuteNonQuery();
						rdr = null;
					}
				} else throw new Exception("Not Connected to DataSource!");
			} catch (Exception Oops) {
				if (fParent.Mess != null) {
					// By this point selectStr may already hold ? markers, so the log shows the
					// rewritten text.
					fParent.Mess.Flush("SQL Error - " + selectStr);
					fParent.Mess.Flush("            " + Oops.Message);
				}
				LastError = Oops.Message;
				SQLParams.Clear();
				rdrClose();
			}
			return rdr;
		}

		public bool DoSQL(string selectStr, ArrayList Params) {
			if (Params != null) {
				for (int i = 0; (i + 1) < Params.Count; i += 2)
					Add(Params[i], Params[i + 1]);
			}
			return DoSQL(selectStr);
		}

		/// <summary>
		/// Doubles single quotes: O'Brien becomes O''Brien.
		/// </summary>
		public string FixQuote(string s) { return s.Replace("'", "''"); }

		/// <summary>
		/// False when there is no reader, no further row or the read throws.
		/// </summary>
		public bool dbSkip() {
			if (rdr != null) {
				try { return rdr.Read(); } catch { return false; }
			} else return false;
		}

		public void Add(object field, object data) { SQLParams.Add(field, data); }

		public void Clear() { SQLParams.Clear(); }

		/// <summary>
		/// The index is checked against the reader's field list; no reader, an index out of range
		/// or a read error all give null, while an SQL NULL comes back as DBNull.
		/// </summary>
		public object ofetch(int column) {
			if (rdrColumn(column)) {
				try { return rdr[column]; } catch { return null; }
			}
			else return null;
		}

		/// <summary>
		/// Case-insensitive; with duplicate column names the first one is used.
		/// </summary>
		public object ofetch(string field) {
			int column = rdrFieldToColumn(field);
			if (column >= 0) {
				try { return rdr[column]; } catch { return null; }
			} else return null;
		}

		/// <summary>
		/// Trailing whitespace is trimmed, so padded CHAR values compare as typed.
		/// </summary>
		public string fetch(string field) { return myConvert.ToString(ofetch(field)).TrimEnd(null); }
		public bool bfetch(string field) { return myConvert.ToBoolean(ofetch(field)); }
		public double dfetch(string field) { return myConvert.ToDouble(ofetch(field)); }
		public bool tfetch(string field) { return ifetch(field) != 0; }
		public int ifetch(string field) { return myConvert.ToInt32(ofetch(field)); }
		public long lfetch(string field) { return myConvert.ToInt64(ofetch(field)); }
		public DateTime dtfetch(string field) { return myConvert.ToDateTime(ofetch(field)); }
		public byte[] btfetch(string field) { return myConvert.ToByteArray(ofetch(field)); }
		public bool IsNull(string field) { return ofetch(field) is System.DBNull; }

		/// <summary>
		/// The command is cancelled and disposed with the reader, so the next DoSql makes a new
		/// one. The field cache is cleared even when there is no reader, so the next lookup reads
		/// the columns of the new result.
		/// </summary>
		public void rdrClose() {
			if (rdr != null) {
				if (cmd != null) {
					try { cmd.Cancel(); } catch { }
				}
				if (!rdr.IsClosed) { try { rdr.Close(); } catch { } }
				rdr = null;
				if (cmd != null) { cmd.Dispose(); cmd = null; }
			}
			frdrFields.Clear();
		}

		private List<string> frdrFields = new List<string>();
		private void rdrGetFieldList() {
			try {
				// Built only while empty, so a result with no columns is read again on every
				// lookup.
				if (frdrFields.Count < 1) {
					if (rdr != null) {
						System.Data.DataTable dt = rdr.GetSchemaTable();
						if (dt != null) {
							foreach (DataRow r in dt.Rows)
								frdrFields.Add(r[0].ToString().ToLower()); //colummn name
						}
					}
				}
			} catch { }
		}

		public int rdrFieldToColumn(string field) {
			rdrGetFieldList();
			return frdrFields.IndexOf(field.ToLower());
		}

		public bool rdrColumn(int c) {
			rdrGetFieldList();
			return (c >= 0) && (c < frdrFields.Count);
		}

		public string[] rdrFields() {
			rdrGetFieldList();
			return frdrFields.ToArray();
		}

		/// <summary>
		/// One DataType string per result column, for example "System.Int32".
		/// </summary>
		public string[] rdrTypes() {
			List<string> results = new List<string>();
			try {
				if (rdr != null) {
					System.Data.DataTable dt = rdr.GetSchemaTable();
					if (dt != null) {
						myDataRow r = new myDataRow();
						foreach (DataRow d in dt.Rows) {
							r.DataRow = d;
							results.Add(r.fetch("DataType"));
						}
					}
				}
			} catch { }
			return results.ToArray();
		}

		public string[][] rdrGetStructure() {
			string[][] res = new string[0][];
			try {
				if (rdr != null) res = myConvert.DataTableToStringArray(rdr.GetSchemaTable());
			} catch { }
			return res;
		}

		/// <summary>
		/// SqlConn.Close passes false because it has already cleared its list. When this statement
		/// owns its SqlConn, closing it also closes the connection and every other statement
		/// registered on it.
		/// </summary>
		public void Close(bool Remove) {
			rdrClose();
			if (cmd != null) { cmd.Dispose(); cmd = null; }
			if (Remove) fParent.RemoveStmt(this);
			if (createdSqlConn) fParent.Close();
		}

		public void Close() { Close(true); }

		public SqlConn Conn { get { return fParent; } }

		/// <summary>
		/// configString names a configuration entry; the connection opens on the first execution.
		/// </summary>
		public SqlStmt(string configString) {
			fParent = new SqlConn(configString);
			fParent.AddStmt(this);
			createdSqlConn = true;
		}

		public SqlStmt() {
			fParent = new SqlConn(string.Empty);
			fParent.AddStmt(this);
			createdSqlConn = true;
		}

		/// <summary>
		/// The connection is borrowed: Close leaves it open and dbConnect returns false.
		/// </summary>
		public SqlStmt(OleDbConnection connDb) {
			fParent = new SqlConn(connDb);
			fParent.AddStmt(this);
		}

		public System.Data.OleDb.OleDbConnection dbConnection { get { return fParent.dbConnection; } }

		/// <summary>
		/// Only a statement that owns its SqlConn connects here; any other gets false without an
		/// attempt.
		/// </summary>
		public bool dbConnect(string configString) {
			if (createdSqlConn) return fParent.dbConnect(configString);
			else return false;
		}

		public bool dbConnect() {
			return dbConnect(string.Empty);
		}

		public string ConnectionData {
			get { return fParent.ConnectionData; }
			set { fParent.ConnectionData = value; }
		}

		public MessLog Mess {
			get { return fParent.Mess; }
			set { fParent.Mess = value; }
		}

		public int cmdTimeOut {
			get { return defTimeOut; }
			set { defTimeOut = value; }
		}

		// Parsing Out and replacing embeded Param Keys with OleDb Marker `?`
		private static string ParseKeys(string select, ArrayList keys) {
			keys.Clear();
			int i = -1;
			string s = string.Empty;
			// Each '@' starts a key that runs over the following ASCII letters, digits and
			// underscores; a lone '@' gives the key "@".
			while (true) {
				try {
					i = select.IndexOf("@", i + 1);
					if (i >= 0) {
						//Get @field
						int j = i + 1;
						while (j < select.Length) {
							if ((select[j] >= 'a') && (select[j] <= 'z')) { j++; continue; }
							if ((select[j] >= 'A') && (select[j] <= 'Z')) { j++; continue; }
							if ((select[j] >= '0') && (select[j] <= '9')) { j++; continue; }
							if (select[j] == '_') { j++; continue; }
							break;
						}
						s = select.Substring(i, j - i);
						keys.Add(s);
					} else break;
				} catch {
					break;
				}
			}

			//Safe replace otherwise ID replace in IDS,Idle would blow
			string new_select = select;
			// The longest key is replaced first, so with @ID and @IDS the text "@IDS" becomes "?"
			// instead of "?S".
			try {
				ArrayList work = new ArrayList(keys);
				while (work.Count > 0) {
					int s_index = 0, s_len = 0;
					for (int j = 0; j < work.Count; j++) {
						int l = work[j].ToString().Length;
						if (l > s_len) { s_len = l; s_index = j; }
					}
					new_select = new_select.Replace(work[s_index].ToString(), "?");
					work.RemoveAt(s_index); 
				}
			} catch {
			}
			// Lower-cased only after replacing, because Replace is case-sensitive and needs the
			// spelling as written; DoSql matches these lower-case keys.
			for (int j = 0; j < keys.Count; j++) keys[j] = keys[j].ToString().ToLower();
			return new_select;
		}
	}
}
