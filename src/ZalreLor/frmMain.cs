/*
 * Uploads up to six table files and one text message from local disk to a remote web service, all
 * from one Send button. The browse buttons fill path boxes through one shared file dialog.
 * btnSend_Click then visits the customer, prepaid, collect, email list, trailer and store tables
 * in that order. For each one it opens the file's folder with the vfpoledb provider, reads every
 * row into typed records and passes them to the matching Save call on the service proxy. A local
 * xmitStatus flag carries the outcome forward: a failure stops every later section, and only a run
 * without failure ends in "Success!!". Progress goes to the status list through StatusMess, which
 * pumps the message loop so the form repaints during the synchronous run.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using NorleRio;
using ZalreLor.dataXfer;


namespace ZalreLor
{
    /// <summary>
    /// Main upload form.
    /// </summary>
    public class frmMain : System.Windows.Forms.Form
    {
        /// <summary>
        /// Status log for one upload run. btnSend_Click clears it at the start, and StatusMess
        /// appends one line per step or failure.
        /// </summary>
        private System.Windows.Forms.ListBox lstStatus;
        private System.Windows.Forms.Label lblCustPath;
        private System.Windows.Forms.Label lblStorePath;
        /// <summary>
        /// Every path box is optional. btnSend_Click uploads a table only when File.Exists is true
        /// for the box's text, so an empty or mistyped path skips that section without writing a
        /// status line.
        /// </summary>
        private System.Windows.Forms.TextBox txtCustPath;
        private System.Windows.Forms.TextBox txtStorePath;
        private System.Windows.Forms.Button btnCust;
        private System.Windows.Forms.Button btnStorePath;
        /// <summary>
        /// Shared by every browse button. Each handler sets FilterIndex and Title before
        /// ShowDialog, because values from the previous use stay on the dialog. FilterIndex is
        /// 1-based against the Filter set in InitializeComponent: 1 selects *.dbf and 2 selects
        /// *.txt.
        /// </summary>
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.Button btnSend;
        private System.Windows.Forms.GroupBox grpMessage;
        private System.Windows.Forms.Label lblSubject;
        private System.Windows.Forms.TextBox txtSubject;
        private System.Windows.Forms.TextBox txtFrom;
        private System.Windows.Forms.Label lblFrom;
        /// <summary>
        /// Holds either a store number or a location code, depending on chkToStore. The message
        /// section refuses to send when this box is empty.
        /// </summary>
        private System.Windows.Forms.TextBox txtStore;
        private System.Windows.Forms.Label lblStore;
        /// <summary>
        /// Decides which Mesg field receives txtStore's text. It also retitles lblStore through
        /// chkToStore_CheckedChanged.
        /// </summary>
        private System.Windows.Forms.CheckBox chkToStore;
        private System.Windows.Forms.Button btnMessagePath;
        private System.Windows.Forms.TextBox txtMessagePath;
        private System.Windows.Forms.Label lblMessagePath;
        private System.Windows.Forms.Label lblPrepaid;
        private System.Windows.Forms.Label lblCollect;
        private System.Windows.Forms.TextBox txtPrepaidPath;
        private System.Windows.Forms.TextBox txtCollectPath;
        private System.Windows.Forms.Button btnPrepaidPath;
        private System.Windows.Forms.Button btnCollectPath;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.Label lblEmail;
        private System.Windows.Forms.TextBox txtEmailPath;
        private System.Windows.Forms.Button btnEmailPath;
        private Label lblTrailer;
        private TextBox txtTrailerPath;
        private Button btnTrailerPath;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// InitializeComponent creates the controls and attaches every Click, CheckedChanged and
        /// Load handler, so no button responds until it has run.
        /// </summary>
        public frmMain()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        private void frmMain_Load(object sender, System.EventArgs e)
        {
        }

        private void btnCust_Click(object sender, System.EventArgs e)
        {
            // The try covers the dialog call. Any exception is shown in a message box prefixed
            // with "oops", and the path box keeps its old text.
            try
            {
                openFileDialog.FilterIndex = 1;
                openFileDialog.Title = "Select Customer File";
                // Only an OK result replaces the path. Cancel leaves the previous text, so an
                // earlier choice survives a cancelled browse.
                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    txtCustPath.Text = openFileDialog.FileName;
                }
            }
            catch (Exception fe)
            {
                MessageBox.Show("oops " + fe.Message);
            }
        }

        /// <summary>
        /// Fills txtStorePath the same way btnCust_Click fills the customer path. The store table
        /// it names is the last table btnSend_Click uploads.
        /// </summary>
        private void btnStorePath_Click(object sender, System.EventArgs e)
        {
            openFileDialog.FilterIndex = 1;
            openFileDialog.Title = "Select Store File";
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtStorePath.Text = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Appends one line to the status list. Every step and failure of btnSend_Click reports
        /// through here.
        /// </summary>
        private void StatusMess(string mess)
        {
            lstStatus.Items.Add(mess);
            // The upload runs on the UI thread, so without DoEvents the list would not repaint
            // until the whole run ended. Because DoEvents can also dispatch clicks, btnSend is
            // disabled for the run so that Send cannot start a second run inside the first.
            Application.DoEvents();
        }

        /// <summary>
        /// Sends the next slice of custs, beginning at index start and holding at most count
        /// records, in one SaveCustomers call, then moves start forward for the next call. After a
        /// slice shorter than count, start becomes -1, which is the stop signal for the caller's
        /// loop. Returns false only when SaveCustomers throws.
        /// </summary>
        private bool SendBlock(dataXfer.Service1 service, dataXfer.Customer[] custs, ref int start, int count)
        {
            bool rslt = true;
            // Records left from start, capped at count. Example: with 1200 records and count 500,
            // successive calls send 500, 500 and then 200, with start going 0, 500, 1000 and
            // finally -1.
            int send = custs.Length - start;
            if (send > count)
                send = count;
            int end = start + send;
            // The line is written even when send is 0. With exactly 1000 records, the third call
            // reports "1001 - 1000" and sends nothing.
            StatusMess("Sending customer records " + Convert.ToString(start + 1) + " - " + Convert.ToString(end));

            if (send > 0)
            {
                // Copies only this slice into a fresh array, because SaveCustomers takes a whole
                // array rather than an offset and length.
                Customer[] sendCust = new Customer[send];
                Array.Copy(custs, start, sendCust, 0, send);
                Application.DoEvents();
                try
                {
                    service.SaveCustomers(sendCust);
                }
                catch (Exception de)
                {
                    // start is still advanced below on failure, but the caller stops on a false
                    // return, so no block is retried.
                    StatusMess("Failure: " + de.Message);
                    rslt = false;
                }
            }
            // A short or empty slice means the end was reached. An exact multiple of count
            // therefore needs one extra empty call, and an empty custs array ends after a single
            // call reporting "1 - 0".
            if (send < count)
                start = -1;
            else
                start += send;
            return rslt;
        }

        /// <summary>
        /// Runs the whole upload. Sections run in a fixed order, and each one after the customer
        /// section also requires xmitStatus to still be true. Every table section opens its own
        /// connection and closes it in a finally block, turns exceptions into a false xmitStatus,
        /// and sends what it read in one or more Save calls.
        /// </summary>
        private void btnSend_Click(object sender, System.EventArgs e)
        {
            lstStatus.Items.Clear();
            // Disabled for the run because StatusMess pumps messages. A second click would
            // otherwise start a nested run on the same proxy and status list.
            btnSend.Enabled = false;
            StatusMess("Connecting to remote server");
            bool xmitStatus=true;

            // This is a process-wide setting. Later HTTP POSTs are sent without the Expect:
            // 100-continue header, so the client does not wait for a 100 Continue reply before
            // sending the body.
            System.Net.ServicePointManager.Expect100Continue = false;
            dataXfer.Service1 service=new dataXfer.Service1();
            // The endpoint comes from application settings, so the target server can change
            // without rebuilding.
            service.Url = Properties.Settings.Default.ZalreLor_dataXfer_Service1;
            // The only section not gated by xmitStatus; it always runs first when its file exists.
            if (File.Exists(txtCustPath.Text)) // Send Customer file if specified...
            {
                SqlConn bodyConn = new SqlConn();
                SqlStmt bodyStmt = new SqlStmt(bodyConn);
                try
                {
                    // The data source is the file's folder and the table name is the file name
                    // without extension. Example: C:\data\cust.dbf gives Data Source=C:\data and
                    // SELECT * FROM cust. Every table section below builds its connection the same
                    // way.
                    bodyConn.ConnectionData = "Provider=vfpoledb;Data Source="+Path.GetDirectoryName(txtCustPath.Text)+";Collating Sequence=general;";
                    // The result is used as "a current row exists". When it is false, the section
                    // ends with no purge and no send, and xmitStatus keeps its value.
                    bool parentRslt = bodyStmt.DoSQL("SELECT * FROM " + Path.GetFileNameWithoutExtension(txtCustPath.Text));

                    if (parentRslt)
                    {
                        // purge customer table on store...
                        StatusMess("Purging customer table");
                        // The purge runs before any rows are read. If it fails, nothing is sent.
                        // If it succeeds and a later block fails, the server keeps only the blocks
                        // that were saved before the failure.
                        try
                        {                            
                            service.DeleteCustomers();
                        }

                        catch (Exception eeee)
                        {
                            StatusMess("Failure: " + eeee.Message);
                            xmitStatus  = false;
                        }
                        if (xmitStatus)
                        {
                            // extract customer data...
                            StatusMess("Reading customer table");
                            // Grows by one element per row, so the array ends sized exactly to the
                            // row count, ready for slicing by SendBlock.
                            Customer[] outCust = new Customer[0];
                            while (parentRslt)
                            {
                                Customer curCust = new dataXfer.Customer();
                                // Each property takes the value returned for the column name
                                // passed in. Note that Location is filled from the "mapping"
                                // column.
                                curCust.Cust_Id = bodyStmt.fetch("cust_id");
                                curCust.St_Acctno = bodyStmt.fetch("st_acctno");
                                curCust.Comp_Name = bodyStmt.fetch("comp_name");
                                curCust.Addr_1 = bodyStmt.fetch("addr_1");
                                curCust.Addr_2 = bodyStmt.fetch("addr_2");
                                curCust.Addr_3 = bodyStmt.fetch("addr_3");
                                curCust.Post_Code = bodyStmt.fetch("post_code");
                                curCust.Country = bodyStmt.fetch("country");
                                curCust.City = bodyStmt.fetch("city");
                                curCust.Province = bodyStmt.fetch("province");
                                curCust.Bill_Opt = bodyStmt.fetch("bill_opt");
                                curCust.Srv_Lvl = bodyStmt.fetch("srv_lvl");
                                curCust.Bill_Frt = bodyStmt.ifetch("bill_frt");
                                curCust.Bill_Dt = bodyStmt.ifetch("bill_dt");
                                curCust.Last_Used = bodyStmt.dtfetch("last_used");
                                curCust.Location= bodyStmt.fetch("mapping");
                                curCust.Effective = bodyStmt.dtfetch("effective");

                                Array.Resize(ref outCust, outCust.Length+1);
                                outCust[outCust.Length-1] = curCust;
                                // dbSkip's result decides whether another row follows; false ends
                                // the read loop.
                                parentRslt = bodyStmt.dbSkip();
                            }
                            // now, send the allocated array in 500 record blocks...

                            int start=0;

                            // Calls SendBlock in 500-record slices until it sets start to -1, or
                            // stops at the first failed slice.
                            while (start != -1)
                            {
                                if (!SendBlock(service, outCust, ref start, 500))
                                {
                                    xmitStatus = false;
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception eee)
                {
                    // Errors while connecting or reading the customer table appear in a message
                    // box, while later sections write theirs to the status list. Either way,
                    // xmitStatus turns false and stops every later section.
                    System.Windows.Forms.MessageBox.Show(eee.Message);
                    xmitStatus =false;
                }
                finally
                {
                    // Closes the connection on every path, including when the query found no rows
                    // or the purge failed.
                    bodyConn.Close();
                }
            }
            // Gated on xmitStatus, so a customer failure skips this and every following section.
            if (File.Exists(txtPrepaidPath.Text) && xmitStatus)
            {
                StatusMess("Reading prepaid table");

                SqlConn bodyConn = new SqlConn();
                SqlStmt bodyStmt = new SqlStmt(bodyConn);
                try
                {
                    bodyConn.ConnectionData = "Provider=vfpoledb;Data Source="+Path.GetDirectoryName(txtPrepaidPath.Text)+";Collating Sequence=general;";
                    bool parentRslt = bodyStmt.DoSQL("SELECT * FROM " + Path.GetFileNameWithoutExtension(txtPrepaidPath.Text));

                    if (parentRslt)
                    {
                        // Unlike customers, prepaid rows are sent in a single SavePrepaids call,
                        // with no block splitting and no purge call beforehand.
                        Prepaid[] xmitPrepaid=new Prepaid[0];
                        while (parentRslt)
                        {
                            Prepaid xe=new Prepaid();
                            xe.Name=bodyStmt.fetch("name");
                            xe.Account=bodyStmt.fetch("account");
                            xe.Description=bodyStmt.fetch("descriptio");
                            xe.Email=bodyStmt.fetch("email");
                            xe.Pickup=bodyStmt.tfetch("pickup");
                            xe.Mapping=bodyStmt.fetch("mapping");
                            xe.DefaultCarrier=bodyStmt.tfetch("defaultcar");
                            xe.MinWeight=bodyStmt.dfetch("min_weight");
                            xe.CubeFact=bodyStmt.dfetch("cube_fact");

                            Array.Resize(ref xmitPrepaid, xmitPrepaid.Length+1);
                            xmitPrepaid[xmitPrepaid.Length-1]=xe;
                            parentRslt = bodyStmt.dbSkip();
                        }
                        StatusMess("Sending prepaid records");
                        try
                        {
                            // A failure here only sets xmitStatus false; the connection is still
                            // closed by the finally block.
                            service.SavePrepaids(xmitPrepaid);
                        }
                        catch (Exception reee)
                        {
                            StatusMess("Failure: " + reee.Message);
                            xmitStatus  = false;
                        }
                    }
                }
                catch (Exception eee)
                {
                    // Connection or read errors in this and the later table sections go to the
                    // status list rather than a message box.
                    StatusMess(eee.Message);
                    xmitStatus =false;
                }
                finally
                {
                    bodyConn.Close();
                }
            }

            // Same shape as the prepaid section, for the collect table.
            if (File.Exists(txtCollectPath.Text) && xmitStatus)
            {
                StatusMess("Reading collect table");

                SqlConn bodyConn = new SqlConn();
                SqlStmt bodyStmt = new SqlStmt(bodyConn);
                try
                {
                    bodyConn.ConnectionData = "Provider=vfpoledb;Data Source="+Path.GetDirectoryName(txtCollectPath.Text)+";Collating Sequence=general;";
                    bool parentRslt = bodyStmt.DoSQL("SELECT * FROM " + Path.GetFileNameWithoutExtension(txtCollectPath.Text));

                    if (parentRslt)
                    {
                        Collect[] xmitCollect=new Collect[0];
                        while (parentRslt)
                        {
                            Collect xe=new Collect();
                            xe.Name=bodyStmt.fetch("name");
                            xe.Account=bodyStmt.fetch("account");
                            xe.Cust_Id=bodyStmt.fetch("cust_id");
                            xe.Description=bodyStmt.fetch("descriptio");
                            xe.CubeFact=bodyStmt.dfetch("cube_fact");
                            xe.MinWeight=bodyStmt.dfetch("min_weight");
                            xe.Mapping=bodyStmt.fetch("mapping");
                            // Same one-per-row growth as the other arrays, so the array sent holds
                            // exactly the rows read.
                            Array.Resize(ref xmitCollect, xmitCollect.Length+1);
                            xmitCollect[xmitCollect.Length-1]=xe;
                            parentRslt = bodyStmt.dbSkip();
                        }
                        StatusMess("Sending collect records");
                        try
                        {
                            // The whole collect table goes in one call.
                            service.SaveCollects(xmitCollect);
                        }
                        catch (Exception reee)
                        {
                            StatusMess("Failure: " + reee.Message);
                            xmitStatus  = false;
                        }
                    }
                }
                catch (Exception eee)
                {
                    StatusMess(eee.Message);
                    xmitStatus =false;
                }
                finally
                {
                    bodyConn.Close();
                }
            }

            // Same shape again, for the email list table. The email address comes from the "email"
            // column.
            if (File.Exists(txtEmailPath.Text) && xmitStatus)
            {
                StatusMess("Reading email list table");

                SqlConn bodyConn = new SqlConn();
                SqlStmt bodyStmt = new SqlStmt(bodyConn);
                try
                {
                    bodyConn.ConnectionData = "Provider=vfpoledb;Data Source=" + Path.GetDirectoryName(txtEmailPath.Text) + ";Collating Sequence=general;";
                    bool parentRslt = bodyStmt.DoSQL("SELECT * FROM " + Path.GetFileNameWithoutExtension(txtEmailPath.Text));

                    if (parentRslt)
                    {
                        // Collected in a List and converted with ToArray at send time. The result
                        // is the same exact-length array the array-based sections produce.
                        List<EmailList> ListEmail = new List<EmailList>();
                        while (parentRslt)
                        {
                            EmailList xe = new EmailList
                            {
                                Name = bodyStmt.fetch("name"),
                                Account = bodyStmt.fetch("account"),
                                EmailAddr = bodyStmt.fetch("email"),
                                Mapping = bodyStmt.fetch("mapping")
                            };
                            ListEmail.Add(xe);
                            parentRslt = bodyStmt.dbSkip();
                        }
                        StatusMess("Sending email list records");
                        try
                        {
                            // The whole email list goes in one call.
                            service.SaveEmailList(ListEmail.ToArray());
                        }
                        catch (Exception reee)
                        {
                            StatusMess("Failure: " + reee.Message);
                            xmitStatus = false;
                        }
                    }
                }
                catch (Exception eee)
                {
                    StatusMess(eee.Message);
                    xmitStatus = false;
                }
                finally
                {
                    bodyConn.Close();
                }
            }

            // Trailer rows map the columns listed below one-to-one onto TrailerFull properties.
            // Columns are named exactly as in the initializer, including "Trailer_id".
            if (File.Exists(txtTrailerPath.Text) && xmitStatus)
            {
                StatusMess("Reading trailer list table");

                SqlConn bodyConn = new SqlConn();
                SqlStmt bodyStmt = new SqlStmt(bodyConn);
                try
                {
                    bodyConn.ConnectionData = "Provider=vfpoledb;Data Source=" + Path.GetDirectoryName(txtTrailerPath.Text) + ";Collating Sequence=general;";
                    bool parentRslt = bodyStmt.DoSQL("SELECT * FROM " + Path.GetFileNameWithoutExtension(txtTrailerPath.Text));

                    if (parentRslt)
                    {
                        List<TrailerFull> ListTrailer = new List<TrailerFull>();
                        while (parentRslt)
                        {
                            TrailerFull xe = new TrailerFull
                            {
                                TrailerId = bodyStmt.ifetch("Trailer_id"),
                                StoreId = bodyStmt.ifetch("store_id"),
                                Department = bodyStmt.fetch("department"),
                                ItemId = bodyStmt.fetch("item_id"),
                                UPCId = bodyStmt.fetch("upc_id"),
                                Descript = bodyStmt.fetch("descript"),
                                Color = bodyStmt.fetch("color"),
                                Size = bodyStmt.fetch("size"),
                                VendorId = bodyStmt.fetch("vendor_id"),
                                VName = bodyStmt.fetch("v_name"),
                                CostAmt = bodyStmt.dfetch("cost_amt"),
                                Quantity = bodyStmt.ifetch("quantity"),
                                ScanDate = bodyStmt.dtfetch("scan_date"),
                                UserId = bodyStmt.fetch("user_id"),
                                RunOn = bodyStmt.dtfetch("run_on"),
                                Ending = bodyStmt.dtfetch("ending"),
                                Routing = bodyStmt.fetch("routing"),
                                ClaimId = bodyStmt.fetch("claim_id"),
                                Reason = bodyStmt.fetch("reason"),
                                Microfilm = bodyStmt.fetch("microfilm"),
                                AuthNo = bodyStmt.fetch("auth_no")
                            };
                            ListTrailer.Add(xe);
                            parentRslt = bodyStmt.dbSkip();
                        }
                        StatusMess("Sending trailer list records");
                        try
                        {
                            // The whole trailer table goes in one call.
                            service.SaveTrailerList(ListTrailer.ToArray());
                        }
                        catch (Exception reee)
                        {
                            StatusMess("Failure: " + reee.Message);
                            xmitStatus = false;
                        }
                    }
                }
                catch (Exception eee)
                {
                    StatusMess(eee.Message);
                    xmitStatus = false;
                }
                finally
                {
                    bodyConn.Close();
                }
            }

            // The store table is the last table sent, and it runs only if every earlier present
            // table succeeded.
            if (File.Exists(txtStorePath.Text) && xmitStatus)
            {
                StatusMess("Reading store table");

                SqlConn bodyConn = new SqlConn();
                SqlStmt bodyStmt = new SqlStmt(bodyConn);
                try
                {
                    bodyConn.ConnectionData = "Provider=vfpoledb;Data Source="+Path.GetDirectoryName(txtStorePath.Text)+";Collating Sequence=general;";
                    bool parentRslt = bodyStmt.DoSQL("SELECT * FROM " + Path.GetFileNameWithoutExtension(txtStorePath.Text));

                    if (parentRslt)
                    {
                        Store[] storeArray=new Store[0];

                        while (parentRslt)
                        {
                            Store se=new Store();
                            // Column and property names differ here: Acctno comes from "returns",
                            // Store_Numb from "store_txt", and Location from "mapping". A change
                            // on either side must keep these pairs matched.
                            se.Acctno=bodyStmt.fetch("returns");
                            se.Store_Numb=bodyStmt.fetch("store_txt");
                            se.Store_Name=bodyStmt.fetch("n_ame");
                            se.Store_City=bodyStmt.fetch("c_ity");
                            se.Store_Post=bodyStmt.fetch("p_ostal");
                            se.Location= bodyStmt.fetch("mapping");
                            se.Effective=bodyStmt.dtfetch("effective");
                            se.Survey=bodyStmt.ifetch("survey");
                            se.Email=bodyStmt.fetch("email");

                            Array.Resize(ref storeArray, storeArray.Length+1);
                            storeArray[storeArray.Length-1]=se;

                            parentRslt = bodyStmt.dbSkip();
                        }

                        StatusMess("Sending store records");
                        try
                        {
                            // The whole store table goes in one call.
                            service.SaveStores(storeArray);
                        }
                        catch (Exception reee)
                        {
                            StatusMess("Failure: " + reee.Message);
                            xmitStatus=false;
                        }
                    }
                }
                catch (Exception eee)
                {
                    StatusMess(eee.Message);
                    xmitStatus =false;
                }
                finally
                {
                    bodyConn.Close();
                }
            }
            // The message goes last and is sent only after every present table succeeded.
            if (File.Exists(txtMessagePath.Text) && xmitStatus)
            {
                StatusMess("Reading message file");
                StreamReader rdr=null;
                // The store or location value is checked before the file is opened. When it is
                // empty, rdr stays null, but xmitStatus is false, so the block at 518 that reads
                // from rdr does not run.
                if (txtStore.Text.Length == 0)
                {
                    StatusMess("Must supply a store/location");
                    xmitStatus = false;
                }
                else
                {
                    try
                    {
                        // ASCII decoding turns any byte above 0x7F into '?', so the message text
                        // carries only 7-bit characters.
                        rdr = new StreamReader(txtMessagePath.Text,Encoding.ASCII);
                    }
                    catch
                    {
                        // The bare catch handles any failure to open the file, such as a missing
                        // file or a denied read, the same way.
                        StatusMess("Failed opening "+txtMessagePath.Text);
                        xmitStatus = false;
                    }
                }
                if (xmitStatus)
                {
                    StatusMess("Sending message record");
                    Mesg messRec=new Mesg();
                    // Checked sends the text as a store number with ToStore true. Unchecked sends
                    // it as a location. The field not used is set to an empty string.
                    if (chkToStore.Checked)
                    {
                        messRec.Store_Num=txtStore.Text;
                        messRec.Location="";
                        messRec.ToStore=true;
                    }
                    else
                    {
                        messRec.Store_Num="";
                        messRec.Location=txtStore.Text;
                        messRec.ToStore=false;
                    }

                    // Stamped with local time at the moment of sending, not the file's own date.
                    messRec.Mesg_Date=DateTime.Now;
                    messRec.MsgFrom=txtFrom.Text;
                    messRec.Subject=txtSubject.Text;
                    // Reads the whole file, then closes the reader before the service call, so the
                    // file is released even if SaveMessage throws.
                    messRec.Message=rdr.ReadToEnd();
                    rdr.Close();
                    try
                    {
                        service.SaveMessage(messRec);
                    }
                    catch (Exception reee)
                    {
                        StatusMess("Failure: " + reee.Message);
                        xmitStatus = false;
                    }
                }
            }
            // The proxy is disposed once, after all sections, whether they succeeded, failed or
            // were skipped.
            service.Dispose();
            // Skipped sections count as success. With no valid paths at all, the log shows only
            // "Connecting to remote server" and "Success!!".
            if (xmitStatus)
                StatusMess("Success!!");
            // Re-enabled only here at the end, after the full run has finished.
            btnSend.Enabled = true;
        }

        /// <summary>
        /// FilterIndex 2 selects the *.txt filter, because the message file is read as plain text.
        /// </summary>
        private void btnMessagePath_Click(object sender, System.EventArgs e)
        {
            openFileDialog.FilterIndex = 2;
            openFileDialog.Title = "Select Message File";
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtMessagePath.Text = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// The designer starts the label as "Location Code". After the first toggle it reads
        /// "Store" or "Location" to match where txtStore's value will go.
        /// </summary>
        private void chkToStore_CheckedChanged(object sender, System.EventArgs e)
        {
            if (chkToStore.Checked)
                lblStore.Text = "Store";
            else
                lblStore.Text = "Location";
        }

        /// <summary>
        /// Picks the prepaid table path with the *.dbf filter. Only an OK result replaces the text.
        /// </summary>
        private void btnPrepaidPath_Click(object sender, EventArgs e)
        {
            openFileDialog.FilterIndex = 1;
            openFileDialog.Title = "Select Prepaid File";
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtPrepaidPath.Text = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Picks the collect table path. Like the other table pickers, it starts on the *.dbf
        /// filter.
        /// </summary>
        private void btnCollectPath_Click(object sender, EventArgs e)
        {
            openFileDialog.FilterIndex = 1;
            openFileDialog.Title = "Select Collect File";
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtCollectPath.Text = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Picks the email list table path; Cancel keeps the previous value.
        /// </summary>
        private void btnEmailPath_Click(object sender, EventArgs e)
        {
            openFileDialog.FilterIndex = 1;
            openFileDialog.Title = "Select Email List File";
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtEmailPath.Text = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Picks the trailer table path, which btnSend_Click uploads after the email list and
        /// before the store table.
        /// </summary>
        private void btnTrailerPath_Click(object sender, EventArgs e)
        {
            openFileDialog.FilterIndex = 1;
            openFileDialog.Title = "Select Trailer File";
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtTrailerPath.Text = openFileDialog.FileName;
            }
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Components are released only when disposing is true, that is, from an explicit
            // Dispose rather than a finalizer. base.Dispose then releases the form and its child
            // controls.
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.lstStatus = new System.Windows.Forms.ListBox();
            this.lblCustPath = new System.Windows.Forms.Label();
            this.lblStorePath = new System.Windows.Forms.Label();
            this.txtCustPath = new System.Windows.Forms.TextBox();
            this.txtStorePath = new System.Windows.Forms.TextBox();
            this.btnCust = new System.Windows.Forms.Button();
            this.btnStorePath = new System.Windows.Forms.Button();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.btnSend = new System.Windows.Forms.Button();
            this.grpMessage = new System.Windows.Forms.GroupBox();
            this.lblSubject = new System.Windows.Forms.Label();
            this.txtSubject = new System.Windows.Forms.TextBox();
            this.txtFrom = new System.Windows.Forms.TextBox();
            this.lblFrom = new System.Windows.Forms.Label();
            this.txtStore = new System.Windows.Forms.TextBox();
            this.lblStore = new System.Windows.Forms.Label();
            this.chkToStore = new System.Windows.Forms.CheckBox();
            this.btnMessagePath = new System.Windows.Forms.Button();
            this.txtMessagePath = new System.Windows.Forms.TextBox();
            this.lblMessagePath = new System.Windows.Forms.Label();
            this.lblPrepaid = new System.Windows.Forms.Label();
            this.lblCollect = new System.Windows.Forms.Label();
            this.txtPrepaidPath = new System.Windows.Forms.TextBox();
            this.txtCollectPath = new System.Windows.Forms.TextBox();
            this.btnPrepaidPath = new System.Windows.Forms.Button();
            this.btnCollectPath = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.lblEmail = new System.Windows.Forms.Label();
            this.txtEmailPath = new System.Windows.Forms.TextBox();
            this.btnEmailPath = new System.Windows.Forms.Button();
            this.lblTrailer = new System.Windows.Forms.Label();
            this.txtTrailerPath = new System.Windows.Forms.TextBox();
            this.btnTrailerPath = new System.Windows.Forms.Button();
            this.grpMessage.SuspendLayout();
            this.SuspendLayout();
            // 
            // lstStatus
            // 
            this.lstStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstStatus.FormattingEnabled = true;
            this.lstStatus.Location = new System.Drawing.Point(-3, 368);
            this.lstStatus.Name = "lstStatus";
            this.lstStatus.SelectionMode = System.Windows.Forms.SelectionMode.None;
            this.lstStatus.Size = new System.Drawing.Size(518, 160);
            this.lstStatus.TabIndex = 0;
            this.lstStatus.TabStop = false;
            // 
            // lblCustPath
            // 
            this.lblCustPath.AutoSize = true;
            this.lblCustPath.Location = new System.Drawing.Point(18, 20);
            this.lblCustPath.Name = "lblCustPath";
            this.lblCustPath.Size = new System.Drawing.Size(70, 13);
            this.lblCustPath.TabIndex = 1;
            this.lblCustPath.Text = "Customer File";
            // 
            // lblStorePath
            // 
            this.lblStorePath.AutoSize = true;
            this.lblStorePath.Location = new System.Drawing.Point(37, 54);
            this.lblStorePath.Name = "lblStorePath";
            this.lblStorePath.Size = new System.Drawing.Size(51, 13);
            this.lblStorePath.TabIndex = 2;
            this.lblStorePath.Text = "Store File";
            // 
            // txtCustPath
            // 
            this.txtCustPath.Location = new System.Drawing.Point(95, 17);
            this.txtCustPath.Name = "txtCustPath";
            this.txtCustPath.Size = new System.Drawing.Size(322, 20);
            this.txtCustPath.TabIndex = 3;
            // 
            // txtStorePath
            // 
            this.txtStorePath.Location = new System.Drawing.Point(95, 52);
            this.txtStorePath.Name = "txtStorePath";
            this.txtStorePath.Size = new System.Drawing.Size(322, 20);
            this.txtStorePath.TabIndex = 5;
            // 
            // btnCust
            // 
            this.btnCust.Location = new System.Drawing.Point(432, 17);
            this.btnCust.Name = "btnCust";
            this.btnCust.Size = new System.Drawing.Size(33, 20);
            this.btnCust.TabIndex = 4;
            this.btnCust.Text = "...";
            this.btnCust.UseVisualStyleBackColor = true;
            this.btnCust.Click += new System.EventHandler(this.btnCust_Click);
            // 
            // btnStorePath
            // 
            this.btnStorePath.Location = new System.Drawing.Point(432, 50);
            this.btnStorePath.Name = "btnStorePath";
            this.btnStorePath.Size = new System.Drawing.Size(33, 20);
            this.btnStorePath.TabIndex = 6;
            this.btnStorePath.Text = "...";
            this.btnStorePath.UseVisualStyleBackColor = true;
            this.btnStorePath.Click += new System.EventHandler(this.btnStorePath_Click);
            // 
            // openFileDialog
            // 
            this.openFileDialog.Filter = "Dbase Files|*.dbf|Text Files|*.txt|All Files|*.*";
            // 
            // btnSend
            // 
            this.btnSend.Location = new System.Drawing.Point(390, 339);
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new System.Drawing.Size(75, 23);
            this.btnSend.TabIndex = 40;
            this.btnSend.Text = "Send";
            this.btnSend.UseVisualStyleBackColor = true;
            this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
            // 
            // grpMessage
            // 
            this.grpMessage.Controls.Add(this.lblSubject);
            this.grpMessage.Controls.Add(this.txtSubject);
            this.grpMessage.Controls.Add(this.txtFrom);
            this.grpMessage.Controls.Add(this.lblFrom);
            this.grpMessage.Controls.Add(this.txtStore);
            this.grpMessage.Controls.Add(this.lblStore);
            this.grpMessage.Controls.Add(this.chkToStore);
            this.grpMessage.Controls.Add(this.btnMessagePath);
            this.grpMessage.Controls.Add(this.txtMessagePath);
            this.grpMessage.Controls.Add(this.lblMessagePath);
            this.grpMessage.Location = new System.Drawing.Point(12, 194);
            this.grpMessage.Name = "grpMessage";
            this.grpMessage.Size = new System.Drawing.Size(458, 100);
            this.grpMessage.TabIndex = 11;
            this.grpMessage.TabStop = false;
            this.grpMessage.Text = " Text Messages ";
            // 
            // lblSubject
            // 
            this.lblSubject.AutoSize = true;
            this.lblSubject.Location = new System.Drawing.Point(197, 44);
            this.lblSubject.Name = "lblSubject";
            this.lblSubject.Size = new System.Drawing.Size(43, 13);
            this.lblSubject.TabIndex = 34;
            this.lblSubject.Text = "Subject";
            // 
            // txtSubject
            // 
            this.txtSubject.Location = new System.Drawing.Point(245, 41);
            this.txtSubject.Name = "txtSubject";
            this.txtSubject.Size = new System.Drawing.Size(160, 20);
            this.txtSubject.TabIndex = 33;
            // 
            // txtFrom
            // 
            this.txtFrom.Location = new System.Drawing.Point(83, 41);
            this.txtFrom.Name = "txtFrom";
            this.txtFrom.Size = new System.Drawing.Size(108, 20);
            this.txtFrom.TabIndex = 32;
            // 
            // lblFrom
            // 
            this.lblFrom.AutoSize = true;
            this.lblFrom.Location = new System.Drawing.Point(39, 44);
            this.lblFrom.Name = "lblFrom";
            this.lblFrom.Size = new System.Drawing.Size(30, 13);
            this.lblFrom.TabIndex = 31;
            this.lblFrom.Text = "From";
            // 
            // txtStore
            // 
            this.txtStore.Location = new System.Drawing.Point(180, 67);
            this.txtStore.Name = "txtStore";
            this.txtStore.Size = new System.Drawing.Size(79, 20);
            this.txtStore.TabIndex = 38;
            // 
            // lblStore
            // 
            this.lblStore.AutoSize = true;
            this.lblStore.Location = new System.Drawing.Point(98, 70);
            this.lblStore.Name = "lblStore";
            this.lblStore.Size = new System.Drawing.Size(76, 13);
            this.lblStore.TabIndex = 29;
            this.lblStore.Text = "Location Code";
            // 
            // chkToStore
            // 
            this.chkToStore.AutoSize = true;
            this.chkToStore.Location = new System.Drawing.Point(10, 69);
            this.chkToStore.Name = "chkToStore";
            this.chkToStore.Size = new System.Drawing.Size(73, 17);
            this.chkToStore.TabIndex = 35;
            this.chkToStore.Text = "To Store?";
            this.chkToStore.UseVisualStyleBackColor = true;
            this.chkToStore.CheckedChanged += new System.EventHandler(this.chkToStore_CheckedChanged);
            // 
            // btnMessagePath
            // 
            this.btnMessagePath.Location = new System.Drawing.Point(420, 19);
            this.btnMessagePath.Name = "btnMessagePath";
            this.btnMessagePath.Size = new System.Drawing.Size(33, 20);
            this.btnMessagePath.TabIndex = 27;
            this.btnMessagePath.Text = "...";
            this.btnMessagePath.UseVisualStyleBackColor = true;
            this.btnMessagePath.Click += new System.EventHandler(this.btnMessagePath_Click);
            // 
            // txtMessagePath
            // 
            this.txtMessagePath.Location = new System.Drawing.Point(83, 19);
            this.txtMessagePath.Name = "txtMessagePath";
            this.txtMessagePath.Size = new System.Drawing.Size(322, 20);
            this.txtMessagePath.TabIndex = 26;
            // 
            // lblMessagePath
            // 
            this.lblMessagePath.AutoSize = true;
            this.lblMessagePath.Location = new System.Drawing.Point(7, 22);
            this.lblMessagePath.Name = "lblMessagePath";
            this.lblMessagePath.Size = new System.Drawing.Size(69, 13);
            this.lblMessagePath.TabIndex = 25;
            this.lblMessagePath.Text = "Message File";
            // 
            // lblPrepaid
            // 
            this.lblPrepaid.AutoSize = true;
            this.lblPrepaid.Location = new System.Drawing.Point(26, 89);
            this.lblPrepaid.Name = "lblPrepaid";
            this.lblPrepaid.Size = new System.Drawing.Size(62, 13);
            this.lblPrepaid.TabIndex = 26;
            this.lblPrepaid.Text = "Prepaid File";
            // 
            // lblCollect
            // 
            this.lblCollect.AutoSize = true;
            this.lblCollect.Location = new System.Drawing.Point(30, 125);
            this.lblCollect.Name = "lblCollect";
            this.lblCollect.Size = new System.Drawing.Size(58, 13);
            this.lblCollect.TabIndex = 27;
            this.lblCollect.Text = "Collect File";
            // 
            // txtPrepaidPath
            // 
            this.txtPrepaidPath.Location = new System.Drawing.Point(95, 86);
            this.txtPrepaidPath.Name = "txtPrepaidPath";
            this.txtPrepaidPath.Size = new System.Drawing.Size(322, 20);
            this.txtPrepaidPath.TabIndex = 7;
            // 
            // txtCollectPath
            // 
            this.txtCollectPath.Location = new System.Drawing.Point(95, 122);
            this.txtCollectPath.Name = "txtCollectPath";
            this.txtCollectPath.Size = new System.Drawing.Size(322, 20);
            this.txtCollectPath.TabIndex = 9;
            // 
            // btnPrepaidPath
            // 
            this.btnPrepaidPath.Location = new System.Drawing.Point(432, 86);
            this.btnPrepaidPath.Name = "btnPrepaidPath";
            this.btnPrepaidPath.Size = new System.Drawing.Size(33, 20);
            this.btnPrepaidPath.TabIndex = 8;
            this.btnPrepaidPath.Text = "...";
            this.btnPrepaidPath.UseVisualStyleBackColor = true;
            this.btnPrepaidPath.Click += new System.EventHandler(this.btnPrepaidPath_Click);
            // 
            // btnCollectPath
            // 
            this.btnCollectPath.Location = new System.Drawing.Point(432, 122);
            this.btnCollectPath.Name = "btnCollectPath";
            this.btnCollectPath.Size = new System.Drawing.Size(33, 20);
            this.btnCollectPath.TabIndex = 10;
            this.btnCollectPath.Text = "...";
            this.btnCollectPath.UseVisualStyleBackColor = true;
            this.btnCollectPath.Click += new System.EventHandler(this.btnCollectPath_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // lblEmail
            // 
            this.lblEmail.AutoSize = true;
            this.lblEmail.Location = new System.Drawing.Point(30, 161);
            this.lblEmail.Name = "lblEmail";
            this.lblEmail.Size = new System.Drawing.Size(51, 13);
            this.lblEmail.TabIndex = 41;
            this.lblEmail.Text = "Email List";
            // 
            // txtEmailPath
            // 
            this.txtEmailPath.Location = new System.Drawing.Point(95, 158);
            this.txtEmailPath.Name = "txtEmailPath";
            this.txtEmailPath.Size = new System.Drawing.Size(322, 20);
            this.txtEmailPath.TabIndex = 42;
            // 
            // btnEmailPath
            // 
            this.btnEmailPath.Location = new System.Drawing.Point(432, 158);
            this.btnEmailPath.Name = "btnEmailPath";
            this.btnEmailPath.Size = new System.Drawing.Size(33, 20);
            this.btnEmailPath.TabIndex = 43;
            this.btnEmailPath.Text = "...";
            this.btnEmailPath.UseVisualStyleBackColor = true;
            this.btnEmailPath.Click += new System.EventHandler(this.btnEmailPath_Click);
            // 
            // lblTrailer
            // 
            this.lblTrailer.AutoSize = true;
            this.lblTrailer.Location = new System.Drawing.Point(33, 303);
            this.lblTrailer.Name = "lblTrailer";
            this.lblTrailer.Size = new System.Drawing.Size(55, 13);
            this.lblTrailer.TabIndex = 44;
            this.lblTrailer.Text = "Trailer File";
            // 
            // txtTrailerPath
            // 
            this.txtTrailerPath.Location = new System.Drawing.Point(95, 300);
            this.txtTrailerPath.Name = "txtTrailerPath";
            this.txtTrailerPath.Size = new System.Drawing.Size(322, 20);
            this.txtTrailerPath.TabIndex = 45;
            // 
            // btnTrailerPath
            // 
            this.btnTrailerPath.Location = new System.Drawing.Point(432, 300);
            this.btnTrailerPath.Name = "btnTrailerPath";
            this.btnTrailerPath.Size = new System.Drawing.Size(33, 20);
            this.btnTrailerPath.TabIndex = 46;
            this.btnTrailerPath.Text = "...";
            this.btnTrailerPath.UseVisualStyleBackColor = true;
            this.btnTrailerPath.Click += new System.EventHandler(this.btnTrailerPath_Click);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(515, 546);
            this.Controls.Add(this.btnTrailerPath);
            this.Controls.Add(this.txtTrailerPath);
            this.Controls.Add(this.lblTrailer);
            this.Controls.Add(this.btnEmailPath);
            this.Controls.Add(this.txtEmailPath);
            this.Controls.Add(this.lblEmail);
            this.Controls.Add(this.btnCollectPath);
            this.Controls.Add(this.btnPrepaidPath);
            this.Controls.Add(this.txtCollectPath);
            this.Controls.Add(this.txtPrepaidPath);
            this.Controls.Add(this.lblCollect);
            this.Controls.Add(this.lblPrepaid);
            this.Controls.Add(this.grpMessage);
            this.Controls.Add(this.btnSend);
            this.Controls.Add(this.btnStorePath);
            this.Controls.Add(this.btnCust);
            this.Controls.Add(this.txtStorePath);
            this.Controls.Add(this.txtCustPath);
            this.Controls.Add(this.lblStorePath);
            this.Controls.Add(this.lblCustPath);
            this.Controls.Add(this.lstStatus);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Zalnolor Upload Utility";
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.grpMessage.ResumeLayout(false);
            this.grpMessage.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

    }
}
