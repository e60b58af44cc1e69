/*
 * Wraps Convert so that a failed conversion gives a default (empty string, false, zero,
 * DateTime.MinValue or an empty byte array) instead of throwing. DataTableToStringArray flattens a
 * table into rows of strings through the same ToString.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace NorleRio {
	// Conversions that never throw: null, DBNull or a value that Convert rejects give the empty value.
	public static class myConvert {
		public static string ToString(object o) { try { return Convert.ToString(o); } catch { return string.Empty; } }
		public static bool ToBoolean(object o) { try { return Convert.ToBoolean(o); } catch { return false; } }
		public static double ToDouble(object o) { try { return Convert.ToDouble(o); } catch { return 0; } }
		public static int ToInt32(object o) { try { return Convert.ToInt32(o); } catch { return 0; } }
		public static long ToInt64(object o) { try { return Convert.ToInt64(o); } catch { return 0; } }
		public static DateTime ToDateTime(object o) { try { return Convert.ToDateTime(o); } catch { return DateTime.MinValue; } }
		/// <summary>
		/// Only an object that already is a byte[] passes through; anything else, null included,
		/// gives a new empty array and is not converted.
		/// </summary>
		public static byte[] ToByteArray(object o) { return o as byte[] ?? new byte[0]; }

		public static string[][] DataTableToStringArray(DataTable dt) {
			List<string[]> rows = new List<string[]>();
			foreach (DataRow dr in dt.Rows) {
				string[] row = new string[dt.Columns.Count];
				// Cells are read by position, so each string array keeps dt's column order, and
				// DBNull or null cells come out as empty strings.
				for (int i = 0; i < row.Length; i++) row[i] = ToString(dr[i]);
				rows.Add(row);
			}
			return rows.ToArray();
		}

		// An exact parse in the invariant culture; a mismatch throws.
		public static DateTime StrToDate(string s, string format) { return DateTime.ParseExact(s, format, CultureInfo.InvariantCulture); }
	}
}
