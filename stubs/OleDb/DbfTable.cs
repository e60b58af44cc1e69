// Part of the stand-in for the OLE DB layer with the Visual FoxPro provider: reads a .dbf table
// (dBASE III, FoxPro, Visual FoxPro) into rows of typed values.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace System.Data.OleDb {
	internal class DbfTable {
		private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
				private byte[] data;
		private List<char> kinds = new List<char>();
		private List<int> offsets = new List<int>();
		private List<int> lengths = new List<int>();
		public List<string> Names = new List<string>();
		public List<Type> Types = new List<Type>();

		public DbfTable(string path) {
			data = File.ReadAllBytes(path);
			// Field descriptors of 32 bytes run from byte 32 to a 0x0D byte; the fields of a record
			// follow its deletion byte.
			int offset = 1;
			for (int p = 32; data[p] != 0x0D; p += 32) {
				char kind = (char)data[p + 11];
				int length = data[p + 16];
				// The hidden _NullFlags field (type 0) is not a column.
				if (kind != '0') {
					Names.Add(Latin1.GetString(data, p, 11).Split('\0')[0]);
					Types.Add(kind == 'C' ? typeof(string) : kind == 'I' ? typeof(int) : kind == 'B' ? typeof(double) : kind == 'L' ? typeof(bool) : kind == 'D' || kind == 'T' ? typeof(DateTime) : typeof(decimal));
					kinds.Add(kind);
					offsets.Add(offset);
					lengths.Add(length);
				}
				offset += length;
			}
		}

		// The records in order, leaving out those marked deleted.
		public List<object[]> Rows() {
			List<object[]> rows = new List<object[]>();
			int count = BitConverter.ToInt32(data, 4), start = BitConverter.ToUInt16(data, 8), size = BitConverter.ToUInt16(data, 10);
			for (int r = 0; r < count; r++) {
				int p = start + r * size;
				if (data[p] == '*') continue;
				object[] row = new object[Names.Count];
				for (int i = 0; i < row.Length; i++) row[i] = Value(kinds[i], p + offsets[i], lengths[i]);
				rows.Add(row);
			}
			return rows;
		}

		private object Value(char kind, int p, int length) {
			string s = Latin1.GetString(data, p, length);
			string t = s.Trim();
			switch (kind) {
				case 'N':
				case 'F':
					return t.Length == 0 ? DBNull.Value : (object)decimal.Parse(t, NumberStyles.Float, CultureInfo.InvariantCulture);
				case 'I': return BitConverter.ToInt32(data, p);
				case 'B': return BitConverter.ToDouble(data, p);
				case 'Y': return BitConverter.ToInt64(data, p) / 10000m;
				case 'L':
					int l = "TtYyFfNn".IndexOf(t.Length == 1 ? t[0] : '?');
					return l < 0 ? DBNull.Value : (object)(l < 4);
				case 'D': return t.Length == 0 ? DBNull.Value : (object)DateTime.ParseExact(t, "yyyyMMdd", CultureInfo.InvariantCulture);
				case 'T':
					// Julian day number, then milliseconds since midnight.
					int day = BitConverter.ToInt32(data, p);
					return t.Length == 0 || day == 0 ? DBNull.Value : (object)new DateTime(1970, 1, 1).AddDays(day - 2440588).AddMilliseconds(BitConverter.ToInt32(data, p + 4));
				default: return s;
			}
		}
	}
}
