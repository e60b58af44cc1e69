// Part of the stand-in for the OLE DB layer with the Visual FoxPro provider: reads a .dbf table
// (dBASE III, FoxPro, Visual FoxPro) into rows of typed values, and writes its records.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace System.Data.OleDb {
	internal class DbfTable {
		private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
		private string path;
		private byte[] data;
		private List<char> kinds = new List<char>();
		private List<int> offsets = new List<int>();
		private List<int> lengths = new List<int>();
		private List<int> decimals = new List<int>();
		public List<string> Names = new List<string>();
		public List<Type> Types = new List<Type>();

		public DbfTable(string file) {
			path = file;
			data = File.ReadAllBytes(file);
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
					decimals.Add(data[p + 17]);
				}
				offset += length;
			}
		}

		private int Count { get { return BitConverter.ToInt32(data, 4); } }

		// Where record r starts, at its deletion byte.
		private int Start(int r) { return BitConverter.ToUInt16(data, 8) + r * BitConverter.ToUInt16(data, 10); }

		// The numbers of the records in order, leaving out those marked deleted.
		public List<int> Records() {
			List<int> records = new List<int>();
			for (int r = 0; r < Count; r++) if (data[Start(r)] != '*') records.Add(r);
			return records;
		}

		public object[] Row(int r) {
			object[] row = new object[Names.Count];
			for (int i = 0; i < row.Length; i++) row[i] = Value(kinds[i], Start(r) + offsets[i], lengths[i]);
			return row;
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

		// Adds a record after the last one, its columns blank and a hidden field zero, with the
		// end-of-file byte after it.
		public int Append() {
			int r = Count;
			byte[] grown = new byte[Start(r + 1) + 1];
			Array.Copy(data, grown, Start(r));
			grown[grown.Length - 1] = 0x1A;
			data = grown;
			BitConverter.GetBytes(r + 1).CopyTo(data, 4);
			data[Start(r)] = (byte)' ';
			for (int i = 0; i < Names.Count; i++) Write(r, i, null);
			return r;
		}

		public void Delete(int r) { data[Start(r)] = (byte)'*'; }

		// Writes a value in the field's own form, the reverse of Value; null or DBNull leaves it blank.
		public void Write(int r, int column, object value) {
			char kind = kinds[column];
			int length = lengths[column];
			IFormatProvider inv = CultureInfo.InvariantCulture;
			byte[] field = new byte[length];
			string s = new string(' ', length);
			if (value == null || value is DBNull) {
				if ("IBYT".IndexOf(kind) < 0) field = Latin1.GetBytes(s);
			} else switch (kind) {
				case 'N':
				case 'F':
					s = Convert.ToDecimal(value, inv).ToString("F" + decimals[column], inv);
					if (s.Length > length) throw new OverflowException("Numeric overflow: " + s + " does not fit " + Names[column] + ".");
					field = Latin1.GetBytes(s.PadLeft(length));
					break;
				case 'I': field = BitConverter.GetBytes(Convert.ToInt32(value, inv)); break;
				case 'B': field = BitConverter.GetBytes(Convert.ToDouble(value, inv)); break;
				case 'Y': field = BitConverter.GetBytes((long)decimal.Round(Convert.ToDecimal(value, inv) * 10000)); break;
				case 'L': field = Latin1.GetBytes(Convert.ToBoolean(value, inv) ? "T" : "F"); break;
				case 'D': field = Latin1.GetBytes(Convert.ToDateTime(value, inv).ToString("yyyyMMdd", inv)); break;
				case 'T':
					DateTime t = Convert.ToDateTime(value, inv);
					BitConverter.GetBytes((t.Date - new DateTime(1970, 1, 1)).Days + 2440588).CopyTo(field, 0);
					BitConverter.GetBytes((int)t.TimeOfDay.TotalMilliseconds).CopyTo(field, 4);
					break;
				default:
					s = Convert.ToString(value, inv);
					field = Latin1.GetBytes(s.Length > length ? s.Substring(0, length) : s.PadRight(length));
					break;
			}
			field.CopyTo(data, Start(r) + offsets[column]);
		}

		public void Save() { File.WriteAllBytes(path, data); }
	}
}
