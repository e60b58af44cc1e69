/*
 * Tests the NorleRio data layer against dBase-format tables that the Dbf helper writes into a
 * fresh folder. It covers typed reads, named and positional parameters, and inserts, updates and
 * deletes inside a transaction. It also covers table and column listing, connecting by a
 * configured name, error reporting and format-fitted date parsing. Each test builds a SqlConn,
 * sets its connection string through Open, runs statements with DoSQL and checks fetch results,
 * RowsAffected and LastError. Some tests read the raw table bytes to confirm what a write left on
 * disk.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using NorleRio;
using Xunit;

namespace ZalreLor.Tests
{
    public class NorleRioTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test writes its tables into its own
        /// folder and none can see another's.
        /// </summary>
        private readonly string folder = Dbf.NewFolder();

        // As frmMain joins them: a SqlConn on the table's folder and a SqlStmt on it.
        private SqlStmt Open(SqlConn conn)
        {
            // The read tests call DoSQL without dbConnect, so this string is all a query needs to
            // reach the folder's tables.
            conn.ConnectionData = "Provider=vfpoledb;Data Source=" + folder + ";Collating Sequence=general;";
            return new SqlStmt(conn);
        }

        private void WriteCust()
        {
            // Every field of the second row except name is null, so the query test can see how
            // each fetch maps a null: dfetch gives 0, tfetch false and dtfetch DateTime.MinValue.
            Dbf.Write(folder, "cust", "name C 12, qty N 5, price N 8 2, paid L 1, since D 8",
                new object[] { "Smith", 3, 12.5, true, new DateTime(2024, 3, 1) },
                new object[] { "Jones", null, null, null, null });
        }

        [Fact]
        public void QueryReadsRowsWithTypedFetches()
        {
            WriteCust();
            SqlConn conn = new SqlConn();
            SqlStmt stmt = Open(conn);
            Assert.True(stmt.DoSQL("SELECT * FROM CUST"));
            Assert.Equal("Smith", stmt.fetch("NAME"));
            Assert.Equal(3, stmt.ifetch("qty"));
            Assert.Equal(12.5, stmt.dfetch("price"));
            Assert.True(stmt.tfetch("paid"));
            Assert.Equal(new DateTime(2024, 3, 1), stmt.dtfetch("since"));
            // dbSkip moves to the next row and returns true while one exists; after the second and
            // last row it returns false.
            Assert.True(stmt.dbSkip());
            Assert.Equal("Jones", stmt.fetch("name"));
            Assert.True(stmt.IsNull("qty"));
            Assert.Equal(0, stmt.dfetch("price"));
            Assert.False(stmt.tfetch("paid"));
            Assert.Equal(DateTime.MinValue, stmt.dtfetch("since"));
            Assert.False(stmt.dbSkip());
            conn.Close();
        }

        [Fact]
        public void DbfTypesDeletedRowsAndNullFlags()
        {
            string path = Dbf.Write(folder, "kinds", "id I 4, weight B 8, cost Y 8, stamp T 8, ratio F 6 2, ok L 1, _NullFlags 0 1",
                new object[] { 1, 1.0, 1m, DateTime.Now, 1, null, null },
                new object[] { -7, 2.25, 12.3456m, new DateTime(2023, 12, 31, 23, 59, 58), -0.5, "?", null });
            // The first record is marked deleted.
            byte[] bytes = File.ReadAllBytes(path);
            // In a DBF header the two bytes at offset 8 hold the header length, which is where the
            // first record begins; that record's first byte is its deletion flag, and '*' sets it.
            bytes[BitConverter.ToInt16(bytes, 8)] = (byte)'*';
            File.WriteAllBytes(path, bytes);

            SqlConn conn = new SqlConn();
            SqlStmt stmt = Open(conn);
            Assert.True(stmt.DoSQL("SELECT * FROM kinds"));
            // The declared _NullFlags column is not among the reported field names.
            Assert.Equal(new[] { "id", "weight", "cost", "stamp", "ratio", "ok" }, stmt.rdrFields());
            // The currency (Y) and float (F) columns both come back as Decimal, and the double (B)
            // column as Double.
            Assert.Equal("System.Int32 System.Double System.Decimal System.DateTime System.Decimal System.Boolean", string.Join(" ", stmt.rdrTypes()));
            // The deleted first record is skipped, so the reader starts on the second and dbSkip
            // then finds no further row.
            Assert.Equal(-7, stmt.ifetch("id"));
            Assert.Equal(2.25, stmt.dfetch("weight"));
            Assert.Equal(12.3456m, stmt.ofetch("cost"));
            Assert.Equal(new DateTime(2023, 12, 31, 23, 59, 58), stmt.dtfetch("stamp"));
            Assert.Equal(-0.5, stmt.dfetch("ratio"));
            // The "?" written into the logical column reads back as null.
            Assert.True(stmt.IsNull("ok"));
            Assert.False(stmt.dbSkip());
            conn.Close();
        }

        [Fact]
        public void NamedParametersBindEveryPosition()
        {
            Dbf.Write(folder, "pairs", "a N 3, b N 3, name C 8",
                new object[] { 1, 1, "Smith" },
                new object[] { 1, 2, "Jones" },
                new object[] { 2, 2, "Brown" });
            SqlConn conn = new SqlConn();
            SqlStmt stmt = Open(conn);

            // A key that stands twice in the SQL.
            stmt.Add("@ID", 2);
            // The key was added as "@ID", but the SQL spells it "@id" once and "@ID" once; both
            // get 2, so only Brown (a = 2, b = 2) matches.
            Assert.True(stmt.DoSQL("SELECT * FROM pairs WHERE a = @id AND b = @ID"), stmt.LastError);
            Assert.Equal("Brown", stmt.fetch("name"));
            Assert.False(stmt.dbSkip());

            // @ID beside @IDS, text trimmed and ignoring case.
            stmt.Add("@IDS", " JONES ");
            // Adding "@ID" again replaces its value: with the old 2 no Jones row would match, yet
            // the one with a = 1 comes back.
            stmt.Add("@ID", 1);
            // "@IDS" is bound as a whole name, not as "@ID" followed by "S"; the padded " JONES "
            // still matches the stored "Jones".
            Assert.True(stmt.DoSQL("SELECT * FROM pairs WHERE name = @IDS AND a = @ID"), stmt.LastError);
            Assert.Equal(2, stmt.ifetch("b"));
            Assert.False(stmt.dbSkip());

            // A key added without "@".
            stmt.Add("ID", 1);
            // A key stored without "@" still binds the "@ID" marker; with b = 1 only Smith
            // matches.
            Assert.True(stmt.DoSQL("SELECT * FROM pairs WHERE b = @ID"), stmt.LastError);
            Assert.Equal("Smith", stmt.fetch("name"));

            // The ArrayList alternates marker names and values; here @A = 1 and @B = 2 select
            // Jones.
            Assert.True(stmt.DoSQL("SELECT * FROM pairs WHERE a = @A AND b = @B", new ArrayList { "@A", 1, "@B", 2 }), stmt.LastError);
            Assert.Equal("Jones", stmt.fetch("name"));

            // A "?" with no value.
            Assert.False(stmt.DoSQL("SELECT * FROM pairs WHERE a = ?"));
            Assert.NotEqual("", stmt.LastError);
            conn.Close();
        }

        private string WriteKinds()
        {
            // name is only five characters wide and qty has one decimal place; the truncation and
            // overflow checks below depend on both widths.
            return Dbf.Write(folder, "kinds", "name C 5, qty N 5 1, ratio F 6 2, id I 4, weight B 8, cost Y 8, ok L 1, since D 8, stamp T 8, _NullFlags 0 1",
                new object[] { "Smith", 1, 1, 1, 1.0, 1m, true, new DateTime(2020, 1, 1), new DateTime(2020, 1, 1), null },
                new object[] { "Jones", 2, 2, 2, 2.0, 2m, true, new DateTime(2020, 1, 2), new DateTime(2020, 1, 2), null });
        }

        [Fact]
        public void InsertUpdateAndDeleteWriteTheTable()
        {
            string path = WriteKinds();
            SqlConn conn = new SqlConn();
            SqlStmt stmt = Open(conn);
            // This test opens the connection before starting the transaction, where the read tests
            // leave connecting to DoSQL.
            Assert.True(conn.dbConnect());
            conn.StartTransaction();
            // Every column but "ok", which stays blank.
            Assert.True(stmt.DoSQL("INSERT INTO kinds (name, qty, ratio, id, weight, cost, since, stamp) VALUES (@N, @Q, @R, @I, @W, @C, @S, @T)",
                new ArrayList { "@N", "Zo\u00eblle", "@Q", 12.5, "@R", -0.5, "@I", -7, "@W", 2.25, "@C", 12.3456m, "@S", new DateTime(2024, 3, 1), "@T", new DateTime(2023, 12, 31, 23, 59, 58) }), stmt.LastError);
            Assert.Equal(1, stmt.RowsAffected);
            // SET's markers come before WHERE's.
            Assert.True(stmt.DoSQL("UPDATE kinds SET ok = @O, qty = @Q WHERE name = @N", new ArrayList { "@N", "SMITH", "@O", false, "@Q", DBNull.Value }), stmt.LastError);
            Assert.Equal(1, stmt.RowsAffected);
            // Jones has id 2, so this removes the second original record.
            Assert.True(stmt.DoSQL("DELETE FROM kinds WHERE id = @I", new ArrayList { "@I", 2 }), stmt.LastError);
            Assert.Equal(1, stmt.RowsAffected);
            // A DELETE that matches nothing returns false with RowsAffected 0 and an empty
            // LastError, so a false from DoSQL does not by itself mean an error.
            Assert.False(stmt.DoSQL("DELETE FROM kinds WHERE name = @N", new ArrayList { "@N", "Brown" }));
            Assert.Equal(0, stmt.RowsAffected);
            Assert.Equal("", stmt.LastError);
            Assert.True(conn.EndTransaction());

            // Jones is gone, so the rows read back are Smith first and then the inserted record.
            Assert.True(stmt.DoSQL("SELECT * FROM kinds"));
            Assert.Equal("Smith", stmt.fetch("name"));
            Assert.Equal(false, stmt.ofetch("ok"));
            Assert.True(stmt.IsNull("qty"));
            Assert.True(stmt.dbSkip());
            Assert.Equal("Zo\u00ebll", stmt.fetch("name"));
            Assert.Equal(12.5, stmt.dfetch("qty"));
            Assert.Equal(-0.5, stmt.dfetch("ratio"));
            Assert.Equal(-7, stmt.ifetch("id"));
            Assert.Equal(2.25, stmt.dfetch("weight"));
            Assert.Equal(12.3456m, stmt.ofetch("cost"));
            Assert.True(stmt.IsNull("ok"));
            Assert.Equal(new DateTime(2024, 3, 1), stmt.dtfetch("since"));
            Assert.Equal(new DateTime(2023, 12, 31, 23, 59, 58), stmt.dtfetch("stamp"));
            Assert.False(stmt.dbSkip());
            // A commit on a lost connection.
            conn.StartTransaction();
            // The underlying connection is closed while the transaction is open, so the commit
            // fails and LastError names OleDbTransaction.
            conn.dbConnection.Close();
            Assert.False(conn.EndTransaction());
            Assert.Contains("OleDbTransaction", conn.LastError);
            conn.Close();

            // Three records, the new one's _NullFlags zero, then the end-of-file byte.
            byte[] bytes = File.ReadAllBytes(path);
            // Header bytes 4 to 7 hold the record count, which is 3 because the deleted Jones
            // record stays in the file with only its flag set.
            Assert.Equal(3, BitConverter.ToInt32(bytes, 4));
            Assert.Equal(new byte[] { 0, 0x1A }, new[] { bytes[bytes.Length - 2], bytes[bytes.Length - 1] });
        }

        [Fact]
        public void FailedWritesLeaveTheTable()
        {
            string path = WriteKinds();
            byte[] before = File.ReadAllBytes(path);
            // There is no dbConnect and no transaction; the last assertion checks that the four
            // failing statements leave the file byte for byte as it was.
            SqlStmt stmt = Open(new SqlConn());
            stmt.Add("@Q", 12345);
            // qty is N 5 1, so the five-digit 12345 cannot fit and the update reports an overflow.
            Assert.False(stmt.DoSQL("UPDATE kinds SET qty = @Q"));
            Assert.Contains("overflow", stmt.LastError);
            stmt.Add("@X", 1);
            Assert.False(stmt.DoSQL("INSERT INTO kinds (nosuch) VALUES (@X)"));
            Assert.Contains("nosuch", stmt.LastError);
            // The values added earlier under names do not fill the two positional "?" markers, so
            // the insert fails with a message about parameters.
            Assert.False(stmt.DoSQL("INSERT INTO kinds (name, id) VALUES (?, ?)"));
            Assert.Contains("parameters", stmt.LastError);
            Assert.False(stmt.DoSQL("DROP TABLE kinds"));
            Assert.NotEqual("", stmt.LastError);
            Assert.Equal(before, File.ReadAllBytes(path));
        }

        [Fact]
        public void TableNamesAndColumns()
        {
            WriteCust();
            Dbf.Write(folder, "store", "n_ame C 10");
            // A file that is not a table must not appear in the table list.
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "not a table");
            SqlConn conn = new SqlConn();
            Open(conn);
            Assert.True(conn.dbConnect());
            // The order GetTableNames returns is not relied on, so the names are sorted before
            // comparing.
            string[] tables = conn.GetTableNames();
            Array.Sort(tables);
            Assert.Equal(new[] { "cust", "store" }, tables);
            // With the argument "nobody" the result is an empty array.
            Assert.Empty(conn.GetTableNames("nobody"));
            // The owner prefix, the brackets and the upper case in "[dbo].[CUST]" still resolve to
            // cust, and the fields come back in table order.
            Assert.Equal(new[] { "name", "qty", "price", "paid", "since" }, conn.FieldList("[dbo].[CUST]"));
            Assert.True(conn.FieldExist("cust", "SINCE"));
            // n_ame exists only in store, so it is not found in cust; the "SINCE" check above
            // shows that column names match regardless of case.
            Assert.False(conn.FieldExist("cust", "n_ame"));
            conn.Close();
        }

        [Fact]
        public void ConnectsByAConfiguredName()
        {
            // App.config names "Tables" for the folder "named" in the working directory. Once a
            // SOAP call has run in a domain, Mono's ConfigurationManager reads web.config there, so
            // the names are read in a new domain with the test assembly's own config file.
            string named = Path.GetFullPath("named");
            Directory.CreateDirectory(named);
            Dbf.Write(named, "stores", "store_txt C 3", new object[] { "042" });
            // The new domain copies the current setup information, so it reads the test assembly's
            // config file.
            AppDomain domain = AppDomain.CreateDomain("named", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // ReadByName runs inside the other domain and passes its results back through
                // SetData, which are read here with GetData.
                domain.DoCallBack(ReadByName);
                Assert.Equal("042", domain.GetData("Tables"));
                Assert.Equal(false, domain.GetData("Tables open"));
                // An unknown name does not throw; DoSQL fails and the stored value is its
                // LastError.
                Assert.False(string.IsNullOrEmpty(domain.GetData("NoSuchName") as string));
            }
            finally
            {
                // Unloading in finally frees the domain even when an assertion fails.
                AppDomain.Unload(domain);
            }
        }

        // Each name's first store_txt, or its LastError.
        private static void ReadByName()
        {
            foreach (string name in new[] { "Tables", "NoSuchName" })
            {
                SqlStmt stmt = new SqlStmt(name);
                // Stores, under the name as key, either the first row's store_txt or the failure
                // text.
                AppDomain.CurrentDomain.SetData(name, stmt.DoSQL("SELECT * FROM stores") ? stmt.fetch("store_txt") : stmt.LastError);
                // Close(false) also closes the statement's own connection.
                stmt.Close(false);
                AppDomain.CurrentDomain.SetData(name + " open", stmt.Connected());
                stmt.Close();
            }
        }

        [Fact]
        public void ErrorsAreReported()
        {
            WriteCust();
            // Console output is captured so the message written through MessLog can be checked,
            // and it is restored in finally.
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                SqlConn conn = new SqlConn { Mess = new MessLog() };
                conn.ConnectionData = "Provider=vfpoledb;Data Source=" + Path.Combine(folder, "missing") + ";";
                // The data source is a folder that does not exist, so the connect fails.
                Assert.False(conn.dbConnect());
                Assert.NotEqual("", conn.LastError);
                // The logged message starts with the name of the failing method.
                Assert.StartsWith("dbConnect: ", log.ToString());

                // With no provider the string is given SQL Server's, which is not here.
                conn = new SqlConn { Mess = new MessLog() };
                conn.ConnectionData = "Data Source=" + folder;
                Assert.False(conn.dbConnect());
                Assert.Contains("SQLOLEDB", conn.LastError);

                SqlStmt stmt = Open(new SqlConn());
                // Naming a column fails here even though SELECT * on the same table works; DoSQL
                // returns false and sets LastError.
                Assert.False(stmt.DoSQL("SELECT name FROM cust"));
                Assert.NotEqual("", stmt.LastError);
                Assert.False(stmt.DoSQL("SELECT * FROM nosuch"));
                Assert.Contains("nosuch", stmt.LastError);
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public void DtfetchFitsItsFormat()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("at");
            // myDataRow wraps a DataRow whose column holds text, so dtfetch must parse the string
            // against the given format.
            myDataRow r = new myDataRow(dt.Rows.Add("12/31/2020 1:05 PM"));
            DateTime d;
            // The format asks for a 24-hour clock with seconds, but the text has a 12-hour time
            // with PM and no seconds; dtfetch still yields 13:05:00, so it fits the format to the
            // text.
            Assert.True(r.dtfetch("at", "MM/dd/yyyy H:mm:ss", out d));
            Assert.Equal(new DateTime(2020, 12, 31, 13, 5, 0), d);
            r.DataRow = dt.Rows.Add("12/31/2020 13:05:07");
            // This is the reverse case: 24-hour text with seconds read with a 12-hour format
            // without seconds still gives 13:05:07.
            Assert.True(r.dtfetch("at", "MM/dd/yyyy h:mm tt", out d));
            Assert.Equal(new DateTime(2020, 12, 31, 13, 5, 7), d);
            // Two-letter hours change with AM/PM both ways.
            Assert.True(r.dtfetch("at", "MM/dd/yyyy hh:mm:ss tt", out d));
            Assert.Equal(new DateTime(2020, 12, 31, 13, 5, 7), d);
            r.DataRow = dt.Rows.Add("12/31/2020 01:05 PM");
            Assert.True(r.dtfetch("at", "MM/dd/yyyy HH:mm", out d));
            Assert.Equal(new DateTime(2020, 12, 31, 13, 5, 0), d);
            r.DataRow = dt.Rows.Add("31.12.2020");
            // A date in another order with another separator fails: dtfetch returns false and sets
            // d to DateTime.MinValue.
            Assert.False(r.dtfetch("at", "MM/dd/yyyy", out d));
            Assert.Equal(DateTime.MinValue, d);
        }
    }
}
