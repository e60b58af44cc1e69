/*
 * Reads values from a DataRow by column name or index, returning null instead of throwing when
 * there is no row or no such column, so schema code can probe columns that a provider may not
 * supply. The typed getters pass those values to myConvert. One instance can be reused across rows
 * by setting DataRow, as the schema loops do. The lower-case column-name cache is filled on first
 * use and is not reset when DataRow changes.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace NorleRio {
	public class myDataRow {
		public myDataRow() { }
		public myDataRow(DataRow pdr) { dr = pdr; }
		private DataRow dr;
		public DataRow DataRow { get { return dr;  } set { dr = value; } }

		public bool ColumnExists(string field) {
			bool result = false;
			if (dr != null) if (dr.Table != null) result = dr.Table.Columns.Contains(field);
			return result;
		}

		/// <summary>
		/// True when col is a valid index into the row's table columns.
		/// </summary>
		public bool ColumnExists(int col) {
			bool result = false;
			if (col >= 0) if (dr != null) if (dr.Table != null) result = dr.Table.Columns.Count > col;
			return result;
		}

		public object ofetch(string field) {
			if (ColumnExists(field)) return dr[field];
			else return null;
		}

		public object ofetch(int dc) {
			if (ColumnExists(dc)) return dr[dc];
			else return null;
		}
		public string fetch(int dc) { return myConvert.ToString(ofetch(dc)).TrimEnd(null); }
		public string fetch(string dn) { return myConvert.ToString(ofetch(dn)).TrimEnd(null); }
		public string sfetch(string dn) { return fetch(dn); }
		public bool bfetch(string dn) { return myConvert.ToBoolean(ofetch(dn)); }
		public double dfetch(string dn) { return myConvert.ToDouble(ofetch(dn)); }
		/// <summary>
		/// True only when the stored value is a boxed double; a float or decimal column gives false
		/// with d at 0.
		/// </summary>
		public bool dfetch(string dn, out double d) {
			d = 0.0;
			bool result = false;
			try {
				object o = ofetch(dn);
				if (o != null) if (o is double) { 
						d = (double)o;
						result = true;
					}
			} catch { result = false; }
			return result;
		}
		public int ifetch(int dc) { return myConvert.ToInt32(ofetch(dc)); }
		public int ifetch(string dn) {return myConvert.ToInt32(ofetch(dn)); }
		/// <summary>
		/// Any non-null value goes through Convert.ToInt32, so a double 12.6 gives 13, while DBNull
		/// or "12.6" throws and gives false.
		/// </summary>
		public bool ifetch(string dn, out int i) {
			i = 0;
			bool result = false;
			try {
				object o = ofetch(dn);
				if (o != null) {
					i = Convert.ToInt32(o);
					result = true;
				}
			} catch { result = false; }
			return result;
		}

		/// <summary>
		/// Removes every character listed in chars: ("1,234.5", ",.") gives "12345".
		/// </summary>
		public static string RemoveChars(string s, string chars) {
			string r = s;
			for (int i = 0; i < chars.Length; i++) r = r.Replace(chars.Substring(i, 1), string.Empty);
			return r;
		}

		/// <summary>
		/// Counts occurrences of a one-character ch: CountChars(":", "10:30:00") is 2.
		/// </summary>
		public static int CountChars(string ch, string s) {
			return s.Length - s.Replace(ch, string.Empty).Length;
		}

		/// <summary>
		/// Fits pfmt to the text s by switching between 12-hour and 24-hour form and then matching
		/// the seconds. s "10:30" with "dd.MM.yyyy HH:mm:ss" gives "dd.MM.yyyy HH:mm". s "10:30:15
		/// PM" with "HH:mm" gives "hh:mm tt", then ":s" is inserted before the space, giving
		/// "hh:mm:s tt".
		/// </summary>
		private string FormatCheck(string s, string pfmt) {
			string result = pfmt;
			try {
				bool cm = s.Contains("AM") || s.Contains("PM");
				string t;
				if (result.Contains("tt")) {
					if (!cm) {
						t = " tt";
						if (!result.Contains(t)) t = "tt";
						result = result.Replace(t, string.Empty).Replace("hh:", "HH:").Replace("h:", "H:");
					}
				} else if (cm) {
					result += " tt";
					result = result.Replace("HH:", "hh:").Replace("H:", "h:");
				}

				int pc = CountChars(":", result);
				int fc = CountChars(":", s);
				if (pc != fc) {
					int p = result.LastIndexOf(":");
					int l = result.LastIndexOf(" ");
					// When the last colon comes after the last space, nothing trails the time, so
					// seconds go at the end.
					if (p > l) l = result.Length;
					if (pc > fc) {
						t = ":ss";
						if (!result.Contains(t)) t = ":s";
						result = result.Replace(t, string.Empty);
					} else result = result.Substring(0, l) + ":s" + result.Substring(l);
				}
			} catch { }
			return result;
		}

		/// <summary>
		/// True unless reading the value or StrToDate throws; dt is then DateTime.MinValue.
		/// </summary>
		public bool dtfetch(string dn, string fmt, out DateTime dt) {
			dt = DateTime.MinValue;
			bool result = false;
			try {
				string s = sfetch(dn);
				fmt = FormatCheck(s, fmt);
				dt = myConvert.StrToDate(s, fmt.TrimEnd(null));
				result = true;
			} catch { result = false;	}
			return result;
		}

		private List<string> fdrFields = new List<string>();
		private void drGetFieldList() {
			try {
				if (fdrFields.Count < 1) {
					if (dr != null) {
						System.Data.DataTable dt = dr.Table;
						if (dt != null) {
							foreach (DataColumn c in dt.Columns)
								fdrFields.Add(c.ColumnName.ToLower());
						}
					}
				}
			} catch { }
		}

		public int drFieldToColumn(string field) {
			drGetFieldList();
			return fdrFields.IndexOf(field.ToLower());
		}

		public bool drColumn(int c) {
			drGetFieldList();
			return (c >= 0) && (c < fdrFields.Count);
		}
	}
}
