/*
 * Drives frmMain's Send button against StandIn, an HTTP listener on a free local port that runs
 * DataXfer.Program.Serve and keeps each table's received records as an XML file. The program's
 * service URL setting is pointed at that port. Each test writes source tables with Dbf, puts their
 * paths in the window's text boxes and clicks Send. It then compares the status lines with the
 * expected steps and reads back what was kept through Kept. The cases are the customer purge and
 * 500-record blocks, the field order of each other table, messages to a store or a location, and
 * stopping at the first failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace ZalreLor.Tests
{
    /// <summary>
    /// The stand-in upload service on a free port of this machine, with the program's setting
    /// pointed at it.
    /// </summary>
    class StandIn : IDisposable
    {
        public readonly string Folder = Dbf.NewFolder();
        private readonly HttpListener listener = new HttpListener();

        public StandIn()
        {
            // PointAtFreePort runs before the listener starts, so the prefix and the program's
            // setting name the same port.
            int port = PointAtFreePort();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            // Serve runs on a background thread so the test thread can drive the window, and that
            // thread does not keep the process alive; any exception it throws is dropped.
            new Thread(() => { try { DataXfer.Program.Serve(listener, Folder); } catch { } }) { IsBackground = true }.Start();
        }

        public static int PointAtFreePort()
        {
            // Binding to port 0 lets the system pick an unused loopback port, which is read back
            // and then released for the listener.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The program reads its service URL from this setting, so the next Send goes to this
            // port.
            Properties.Settings.Default["ZalreLor_dataXfer_Service1"] = "http://localhost:" + port + "/Service1.asmx";
            return port;
        }

        // The records kept in a table, each as its field values joined by "|".
        public string[] Kept(string table)
        {
            // Each child of the file's root element is one record, and that record's own children
            // are its field values in order, giving lines like "C0|A1|Acme|...".
            return XElement.Load(Path.Combine(Folder, table + ".xml")).Elements().Select(r => string.Join("|", r.Elements().Select(f => f.Value))).ToArray();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    public class SendTests
    {
        private readonly string folder = Dbf.NewFolder();

        private string Customers(int count)
        {
            // All rows are the same except cust_id, which is "C" followed by the row index, so the
            // last of 1200 rows is "C1199".
            object[][] rows = Enumerable.Range(0, count).Select(i => new object[] { "C" + i, "A1", "Acme", "1 Main", "", "", "K1A", "CA", "Ottawa", "ON", "M", "2", 7, 15, new DateTime(2024, 1, 2), "LOC", new DateTime(2024, 2, 3) }).ToArray();
            return Dbf.Write(folder, "cust" + count, "cust_id C 6, st_acctno C 6, comp_name C 10, addr_1 C 10, addr_2 C 10, addr_3 C 10, post_code C 6, country C 4, city C 10, province C 2, bill_opt C 1, srv_lvl C 2, bill_frt N 3, bill_dt N 3, last_used D 8, mapping C 6, effective D 8", rows);
        }

        private string Prepaids()
        {
            return Dbf.Write(folder, "prepaid", "name C 10, account C 6, descriptio C 12, email C 12, pickup L 1, mapping C 6, defaultcar L 1, min_weight N 6 2, cube_fact N 6 2",
                new object[] { "Fast", "P1", "Prepaid one", "p@x.ca", true, "MAP1", false, 1.5, 2 });
        }

        [Fact]
        public void CustomersArePurgedThenSentInBlocksOf500()
        {
            using (StandIn service = new StandIn())
            using (Window window = new Window())
            {
                window.Set("txtCustPath", Customers(1200));
                // 1200 rows go in three blocks, 1-500, 501-1000 and 1001-1200, and the last block
                // holds the remaining 200.
                Assert.Equal(new[] { "Connecting to remote server", "Purging customer table", "Reading customer table", "Sending customer records 1 - 500", "Sending customer records 501 - 1000", "Sending customer records 1001 - 1200", "Success!!" }, window.Send());
                string[] kept = service.Kept("Customers");
                Assert.Equal(1200, kept.Length);
                // Dates arrive in ISO form with a zero time, and the blank address lines stay as
                // empty fields.
                Assert.Equal("C1199|A1|Acme|1 Main|||K1A|CA|Ottawa|ON|M|2|7|15|2024-01-02T00:00:00|LOC|2024-02-03T00:00:00", kept[1199]);

                // Exactly 1000 rows: a last, empty step. The purge left none of the 1200.
                window.Set("txtCustPath", Customers(1000));
                string[] status = window.Send();
                // Skip(4) drops the connect, purge, read and first-block lines before comparing.
                Assert.Equal(new[] { "Sending customer records 501 - 1000", "Sending customer records 1001 - 1000", "Success!!" }, status.Skip(4));
                Assert.Equal(1000, service.Kept("Customers").Length);
            }
        }

        [Fact]
        public void EachTableArrivesWithItsFieldMapping()
        {
            using (StandIn service = new StandIn())
            using (Window window = new Window())
            {
                window.Set("txtPrepaidPath", Prepaids());
                window.Set("txtCollectPath", Dbf.Write(folder, "collect", "name C 10, account C 6, cust_id C 6, descriptio C 12, cube_fact N 6 2, min_weight N 6 2, mapping C 6",
                    new object[] { "Slow", "K1", "C9", "Collect one", 3.25, 4, "MAP2" }));
                window.Set("txtEmailPath", Dbf.Write(folder, "emails", "name C 10, account C 6, email C 12, mapping C 6",
                    new object[] { "Ann", "E1", "ann@x.ca", "MAP3" }));
                window.Set("txtTrailerPath", Dbf.Write(folder, "trailer", "trailer_id I 4, store_id N 4, department C 6, item_id C 6, upc_id C 8, descript C 8, color C 5, size C 3, vendor_id C 5, v_name C 8, cost_amt N 7 2, quantity N 4, scan_date D 8, user_id C 5, run_on T 8, ending D 8, routing C 5, claim_id C 5, reason C 8, microfilm C 5, auth_no C 5",
                    new object[] { 12, 42, "Toys", "IT1", "0123", "Robot", "Red", "L", "V1", "Vendo", 9.99, 3, new DateTime(2024, 5, 6), "bob", new DateTime(2024, 5, 7, 8, 9, 10), null, "R1", "CL1", "Broken", "MF1", "AU1" }));
                window.Set("txtStorePath", Dbf.Write(folder, "stores", "returns C 6, store_txt C 4, n_ame C 10, c_ity C 10, p_ostal C 7, mapping C 6, effective D 8, survey N 2, email C 12",
                    new object[] { "RET1", "042", "Main St", "Ottawa", "K1A 0B1", "MAP4", new DateTime(2024, 3, 4), 1, "s@x.ca" }));

                // txtCustPath is empty in this new window, so no purge or customer step runs; the
                // five other tables are read and sent in this order, with one send step each.
                Assert.Equal(new[] { "Connecting to remote server", "Reading prepaid table", "Sending prepaid records", "Reading collect table", "Sending collect records", "Reading email list table", "Sending email list records", "Reading trailer list table", "Sending trailer list records", "Reading store table", "Sending store records", "Success!!" }, window.Send());
                // Booleans arrive as true and false, and a whole number such as cube_fact 2
                // arrives as "2".
                Assert.Equal(new[] { "Fast|P1|Prepaid one|p@x.ca|true|MAP1|false|1.5|2" }, service.Kept("Prepaids"));
                Assert.Equal(new[] { "Slow|K1|C9|Collect one|3.25|4|MAP2" }, service.Kept("Collects"));
                Assert.Equal(new[] { "Ann|E1|ann@x.ca|MAP3" }, service.Kept("EmailList"));
                // The null ending date arrives as 0001-01-01T00:00:00, which is DateTime.MinValue,
                // and not as an empty field.
                Assert.Equal(new[] { "12|42|Toys|IT1|0123|Robot|Red|L|V1|Vendo|9.99|3|2024-05-06T00:00:00|bob|2024-05-07T08:09:10|0001-01-01T00:00:00|R1|CL1|Broken|MF1|AU1" }, service.Kept("TrailerList"));
                Assert.Equal(new[] { "RET1|042|Main St|Ottawa|K1A 0B1|MAP4|2024-03-04T00:00:00|1|s@x.ca" }, service.Kept("Stores"));
            }
        }

        [Fact]
        public void MessageGoesToAStoreOrALocation()
        {
            string path = Path.Combine(folder, "note.txt");
            File.WriteAllText(path, "Closed Monday\nThanks");
            using (StandIn service = new StandIn())
            using (Window window = new Window())
            {
                window.Set("txtMessagePath", path);
                window.Set("txtFrom", "Office");
                window.Set("txtSubject", "Holiday");
                window.Set("txtStore", "042");
                window.Get<CheckBox>("chkToStore").Checked = true;
                Assert.Equal(new[] { "Connecting to remote server", "Reading message file", "Sending message record", "Success!!" }, window.Send());
                window.Set("txtStore", "EAST");
                window.Get<CheckBox>("chkToStore").Checked = false;
                Assert.Equal("Success!!", window.Send().Last());

                // The regex removes every field that starts with "20", so the comparison does not
                // depend on those values.
                string[] kept = service.Kept("Messages").Select(m => Regex.Replace(m, @"\|20[^|]*", "")).ToArray();
                // With chkToStore checked the code fills the first field and leaves the second
                // empty; unchecked, it is the other way round.
                Assert.Equal(new[] { "042||true|Office|Holiday|Closed Monday\nThanks", "|EAST|false|Office|Holiday|Closed Monday\nThanks" }, kept);

                window.Set("txtStore", "");
                // With neither a store nor a location the send stops after reading the file, and
                // the service keeps nothing new.
                Assert.Equal(new[] { "Connecting to remote server", "Reading message file", "Must supply a store/location" }, window.Send());
                Assert.Equal(2, service.Kept("Messages").Length);
            }
        }

        [Fact]
        public void UnreachableServiceStopsAtTheFirstStep()
        {
            using (Window window = new Window())
            {
                // The setting now names a port where nothing listens, so the first call to the
                // service fails.
                StandIn.PointAtFreePort();
                window.Set("txtCustPath", Customers(1));
                window.Set("txtPrepaidPath", Prepaids());
                string[] status = window.Send();
                Assert.Equal(new[] { "Connecting to remote server", "Purging customer table" }, status.Take(2));
                Assert.StartsWith("Failure: ", status[2]);
                // The failure ends the run: the prepaid table is never read and no success line
                // follows.
                Assert.Equal(3, status.Length);
            }
        }
    }
}
