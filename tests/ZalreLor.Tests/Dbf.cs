/*
 * Builds a Visual FoxPro table in memory from a field list and rows, then writes it as <table>.dbf
 * in the given folder and returns the file's path. NewFolder makes a fresh folder under the temp
 * path to hold such files.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace ZalreLor.Tests
{
    /// <summary>
    /// Writes small Visual FoxPro tables: fields as "name type length [decimals]" joined by commas,
    /// a row's null for a blank value.
    /// </summary>
    static class Dbf
    {
        public static string Write(string folder, string table, string fields, params object[][] rows)
        {
            // Each field spec splits on spaces into name, type letter, length and optional
            // decimals, e.g. "AMT N 8 2" gives { AMT, N, 8, 2 }.
            string[][] f = Array.ConvertAll(fields.Split(','), s => s.Trim().Split(' '));
            // The record size starts at 1 for the deletion byte; with fields of lengths 10 and 4
            // it comes to 15.
            int size = 1;
            foreach (string[] d in f)
                size += int.Parse(d[2]);
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms, Encoding.GetEncoding(28591));
            // Header: a type byte, three zero bytes, the record count, the header length (32
            // bytes, plus 32 per field, plus the 0x0D terminator), the record length, then 20 zero
            // bytes to make 32.
            w.Write((byte)0x30);
            w.Write(new byte[3]);
            w.Write(rows.Length);
            w.Write((short)(32 + 32 * f.Length + 1));
            w.Write((short)size);
            w.Write(new byte[20]);
            foreach (string[] d in f)
            {
                // Each descriptor is 32 bytes: an 11-byte zero-padded name, the type character, 4
                // zero bytes, the length, the decimal count and 14 zero bytes.
                w.Write(Encoding.ASCII.GetBytes(d[0].PadRight(11, '\0')));
                w.Write(d[1][0]);
                w.Write(new byte[4]);
                w.Write(byte.Parse(d[2]));
                w.Write(byte.Parse(d.Length > 3 ? d[3] : "0"));
                w.Write(new byte[14]);
            }
            w.Write((byte)0x0D);
            foreach (object[] row in rows)
            {
                // A space as the deletion byte marks the record as live.
                w.Write(' ');
                for (int i = 0; i < f.Length; i++)
                {
                    object v = row[i];
                    int len = int.Parse(f[i][2]);
                    switch (f[i][1][0])
                    {
                        case 'I': w.Write(Convert.ToInt32(v)); break;
                        case 'B': w.Write(Convert.ToDouble(v)); break;
                        case 'Y': w.Write((long)(Convert.ToDecimal(v) * 10000)); break;
                        case 'T':
                            DateTime t = Convert.ToDateTime(v);
                            // A null value writes day number 0, which reads back as blank;
                            // Convert.ToDateTime(null) gives DateTime.MinValue, so the
                            // milliseconds come out 0 too.
                            w.Write(v == null ? 0 : (int)(t.Date - new DateTime(1970, 1, 1)).TotalDays + 2440588);
                            w.Write((int)t.TimeOfDay.TotalMilliseconds);
                            break;
                        default:
                            string s = v == null ? "" : v is bool ? ((bool)v ? "T" : "F") : v is DateTime ? ((DateTime)v).ToString("yyyyMMdd") : Convert.ToString(v, CultureInfo.InvariantCulture);
                            // Text and logical values are padded on the right, numbers and dates
                            // on the left; a null gives len spaces, which reads back as blank.
                            w.Write((v is string || v is bool ? s.PadRight(len) : s.PadLeft(len)).ToCharArray());
                            break;
                    }
                }
            }
            string path = Path.Combine(folder, table + ".dbf");
            File.WriteAllBytes(path, ms.ToArray());
            return path;
        }

        public static string NewFolder()
        {
            // A GUID in "N" form gives each call its own folder under the temp path.
            string folder = Path.Combine(Path.GetTempPath(), "zalrelor-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
