/*
 * Shows rows from a SQL Server Compact database in a grid, one page at a time, either from a whole
 * table or from a joined query over ishop_transact filtered by the public fields queryNo, param1
 * and icode. On load, and after each page change or page-size change, fill_datagrid picks a filler
 * by queryNo. The filler counts rows only while records is still zero, then loads just the rows of
 * the current page through a data adapter. The records, rpp and _currentPage fields are shared by
 * the fillers, the page label and the paging handlers. The Delete menu removes the selected
 * transaction from the database and then from the grid, and a small StreamWriter subclass writes
 * tab-separated values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using OpenNETCF.Windows.Forms;
using System.Data.SqlServerCe;
using System.Data;
using System.IO;

namespace com.bratanix
{
	/// <summary>
	/// Summary description for FormDb.
	/// </summary>
	public class FormDb : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.DataGrid dataGrid1;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.Windows.Forms.MenuItem menuDel;
        private System.Windows.Forms.ToolBar toolBar1;
        private System.Windows.Forms.ToolBarButton toolBarButton1;
        private System.Windows.Forms.ToolBarButton toolBarButton2;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Picks the view that fill_datagrid loads: 1 and 2 read whole tables, 3 to 6 read
        /// transactions, and any other value leaves the grid without a data source. Load reads this
        /// and the three fields below, so set them before the form is shown.
        /// </summary>
        public int queryNo;
        /// <summary>
        /// Goes into the FTRANID condition of views 3, 4 and 5.
        /// </summary>
        public int param1;
        /// <summary>
        /// When not null, replaces the translated window title in reset_lang.
        /// </summary>
        public string caption;
        public string icode;

        /// <summary>
        /// Row count of the current view; zero also means the count has not been taken, so each
        /// filler reruns its COUNT query for as long as it stays zero.
        /// </summary>
        int records;
        /// <summary>
        /// Rows per page; every assignment keeps it at 10 or more.
        /// </summary>
        int rpp;
        /// <summary>
        /// Zero-based page index; set it through currentPage so the page label is redrawn.
        /// </summary>
        int _currentPage;

        private System.Windows.Forms.Label label1;
        private OpenNETCF.Windows.Forms.Button2 buttonSet;
        private System.Windows.Forms.TextBox textBoxRpp;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button buttonX;
        private System.Windows.Forms.Label label_recs;
        private System.Windows.Forms.Label label_pgno;
        private OpenNETCF.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ImageList imageList1;

        protected override void Dispose( bool disposing )
		{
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormDb));
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuDel = new System.Windows.Forms.MenuItem();
            this.dataGrid1 = new System.Windows.Forms.DataGrid();
            this.toolBar1 = new System.Windows.Forms.ToolBar();
            this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton2 = new System.Windows.Forms.ToolBarButton();
            this.imageList1 = new System.Windows.Forms.ImageList();
            this.label_recs = new System.Windows.Forms.Label();
            this.label_pgno = new System.Windows.Forms.Label();
            this.buttonX = new System.Windows.Forms.Button();
            this.buttonSet = new OpenNETCF.Windows.Forms.Button2();
            this.textBoxRpp = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1 = new OpenNETCF.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.mainMenu1.MenuItems.Add(this.menuItem3);
            // 
            // menuItem1
            // 
            this.menuItem1.MenuItems.Add(this.menuItem2);
            this.menuItem1.Text = "File";
            // 
            // menuItem2
            // 
            this.menuItem2.Text = "Close";
            this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.MenuItems.Add(this.menuDel);
            this.menuItem3.Text = "Edit";
            // 
            // menuDel
            // 
            this.menuDel.Text = "Delete";
            this.menuDel.Click += new System.EventHandler(this.menuDel_Click);
            // 
            // dataGrid1
            // 
            this.dataGrid1.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.dataGrid1.Location = new System.Drawing.Point(0, 26);
            this.dataGrid1.Name = "dataGrid1";
            this.dataGrid1.Size = new System.Drawing.Size(240, 223);
            this.dataGrid1.TabIndex = 0;
            this.dataGrid1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dataGrid1_KeyDown);
            // 
            // toolBar1
            // 
            this.toolBar1.Buttons.Add(this.toolBarButton1);
            this.toolBar1.Buttons.Add(this.toolBarButton2);
            this.toolBar1.ImageList = this.imageList1;
            this.toolBar1.Name = "toolBar1";
            this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
            // 
            // toolBarButton1
            // 
            this.toolBarButton1.ImageIndex = 0;
            // 
            // toolBarButton2
            // 
            this.toolBarButton2.ImageIndex = 1;
            // 
            // imageList1
            // 
            this.imageList1.Images.Clear();
            this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
            this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
            // 
            // label_recs
            // 
            this.label_recs.Location = new System.Drawing.Point(103, 52);
            this.label_recs.Name = "label_recs";
            this.label_recs.Size = new System.Drawing.Size(94, 20);
            this.label_recs.Text = "...";
            // 
            // label_pgno
            // 
            this.label_pgno.Location = new System.Drawing.Point(103, 32);
            this.label_pgno.Name = "label_pgno";
            this.label_pgno.Size = new System.Drawing.Size(94, 20);
            this.label_pgno.Text = "...";
            // 
            // buttonX
            // 
            this.buttonX.Location = new System.Drawing.Point(175, 9);
            this.buttonX.Name = "buttonX";
            this.buttonX.Size = new System.Drawing.Size(22, 22);
            this.buttonX.TabIndex = 5;
            this.buttonX.Text = "x";
            this.buttonX.Click += new System.EventHandler(this.buttonX_Click);
            // 
            // buttonSet
            // 
            this.buttonSet.ForeColor = System.Drawing.SystemColors.ControlText;
            this.buttonSet.ImageIndex = 1;
            this.buttonSet.ImageList = this.imageList1;
            this.buttonSet.Location = new System.Drawing.Point(168, 72);
            this.buttonSet.Name = "buttonSet";
            this.buttonSet.Size = new System.Drawing.Size(25, 23);
            this.buttonSet.TabIndex = 4;
            this.buttonSet.Click += new System.EventHandler(this.buttonSet_Click);
            // 
            // textBoxRpp
            // 
            this.textBoxRpp.Location = new System.Drawing.Point(103, 72);
            this.textBoxRpp.Name = "textBoxRpp";
            this.textBoxRpp.Size = new System.Drawing.Size(59, 23);
            this.textBoxRpp.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(3, 72);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(100, 20);
            this.label3.Text = "Records/page";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(3, 52);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(100, 20);
            this.label2.Text = "Table records";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(3, 32);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 20);
            this.label1.Text = "Page";
            // 
            // groupBox1
            // 
            this.groupBox1.BackColor = System.Drawing.Color.LemonChiffon;
            this.groupBox1.Controls.Add(this.label_recs);
            this.groupBox1.Controls.Add(this.buttonX);
            this.groupBox1.Controls.Add(this.label_pgno);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.buttonSet);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.textBoxRpp);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Location = new System.Drawing.Point(16, 35);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(200, 100);
            this.groupBox1.Text = "Records";
            // 
            // FormDb
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(238, 320);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.toolBar1);
            this.Controls.Add(this.dataGrid1);
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "FormDb";
            this.Text = "Table info";
            this.Load += new System.EventHandler(this.FormDb_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormDb_Closing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormDb_KeyDown);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		public FormDb()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            queryNo = 0;
            param1 = 0;
            caption = null;
            records = 0;
            rpp = 100;
            _currentPage = 0;
		}

		public int currentPage
		{
			get { return _currentPage; }
			set 
            { 
                _currentPage = value;
                // Page count is records / rpp rounded up: with 250 records and 100 per page, 250 /
                // 100 = 2, plus 1 for the 50 left over, gives 3, so the first page reads "1/3".
                // With no records the label reads "1/0".
                int n = records / rpp;
                if ((records % rpp) > 0) n++;
                label_pgno.Text = String.Format("{0}/{1}", _currentPage + 1, n);
            }
		}

        private void FormDb_Load(object sender, System.EventArgs e)
        {
            rearrange_form();
            reset_lang();
            // Zeroing records makes the first fill run its count query.
            records = 0;
            label_recs.Text = records.ToString();
            textBoxRpp.Text = rpp.ToString();
            this.currentPage = 0;
            fill_datagrid();
            return;
        }

        private void fill_from_table(string t1)
        {
            SqlCeCommand cmd = Master.createCommand();
            SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter(cmd);
            DataSet ds = new DataSet();

            // The count runs once per view, and setting currentPage after it redraws the page
            // label with the new total.
            if (records == 0)
            {
                cmd.CommandText = String.Format("SELECT COUNT(*) FROM {0}", t1);
                this.records = Convert.ToInt32(Master.executeScalar(cmd, 0));
                label_recs.Text = this.records.ToString();
                // Redraws the page label with the new record count.
                this.currentPage = 0;
            }
            // The same command served the count, so it is switched to TableDirect, which reads the
            // named table without a SELECT.
            cmd.CommandType = CommandType.TableDirect;
            cmd.CommandText = t1;
            try
            {
                // Fill skips currentPage * rpp rows and keeps the next rpp: page index 2 with rpp
                // 100 loads rows 200 to 299.
                dataAdapter.Fill(ds, this.currentPage * rpp, rpp, t1);
                dataGrid1.DataSource = ds.Tables[0];
            }
            catch (Exception ex)
            {
                // On error the message is shown and the grid keeps its previous data source.
                Master.ShowMessage(ex.Message);
            }
            cmd.Dispose();
            dataAdapter.Dispose();
            ds.Dispose();
            return;
        }

        /// <summary>
        /// s1 and s2 are format strings whose {0} receives param1, and s1 must return a single
        /// count.
        /// </summary>
        private void fill_from_query(string s1, string s2)
        {
            SqlCeCommand cmd = Master.createCommand();
            SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter(cmd);
            DataSet ds = new DataSet();

            if (records == 0)
            {
                cmd.CommandText = String.Format(s1, param1);
                this.records = Convert.ToInt32(Master.executeScalar(cmd, 0));
                label_recs.Text = this.records.ToString();
                this.currentPage = 0;
                // Delete is enabled only here, when the count runs.
                menuDel.Enabled = true;
                if (records == 0)
                {
                    Master.ShowMessage("Δεν υπάρχουν εγγραφές!");
                }
            }
            cmd.CommandText = String.Format(s2, param1);
            try
            {
                // Fill loads into this empty table named t1, so Tables[0] holds the result.
                ds.Tables.Add("t1");
                dataAdapter.Fill(ds, this.currentPage * rpp, rpp, "t1");
                dataGrid1.DataSource = ds.Tables[0];
            }
            catch (Exception ex)
            {
                Master.ShowMessage(ex.Message);
            }
            cmd.Dispose();
            dataAdapter.Dispose();
            ds.Dispose();
            return;
        }

        private void fill_from_queryEx(string s1, string s2)
        {
            SqlCeCommand cmd = Master.createCommand();
            SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter(cmd);
            DataSet ds = new DataSet();

            if (records == 0)
            {
                cmd.CommandText = s1;
                // icode is passed as parameter @p1 rather than written into the text.
                cmd.Parameters.Add(new SqlCeParameter("@p1", icode));
                this.records = Convert.ToInt32(Master.executeScalar(cmd, 0));
                label_recs.Text = this.records.ToString();
                this.currentPage = 0;
                menuDel.Enabled = true;
                if (records == 0)
                {
                    Master.ShowMessage("Δεν υπάρχουν εγγραφές!");
                }
            }
            // After a count the command still holds @p1, so the list is cleared before it is added
            // again; on later pages the count is skipped and Clear has nothing to remove.
            cmd.Parameters.Clear();
            cmd.CommandText = s2;
            cmd.Parameters.Add(new SqlCeParameter("@p1", icode));
            try
            {
                ds.Tables.Add("t1");
                dataAdapter.Fill(ds, this.currentPage * rpp, rpp, "t1");
                dataGrid1.DataSource = ds.Tables[0];
            }
            catch (Exception ex)
            {
                Master.ShowMessage(ex.Message);
            }
            cmd.Dispose();
            dataAdapter.Dispose();
            ds.Dispose();
            return;
        }

        private void fill_datagrid()
        {
            // Opens the connection before any filler creates a command.
            Master.connect();
            String s1, s2;

            switch (queryNo)
            {
                case 1:
                    fill_from_table("ishop_item");
                    // Whole-table views switch Delete off after filling.
                    menuDel.Enabled = false;
                    break;
                case 2:
                    fill_from_table("ishop_subitem");
                    menuDel.Enabled = false;
                    break;
                case 3:
                case 4:
                    s1 = "SELECT COUNT(*) FROM ishop_transact WHERE FTRANID";
                    // View 3 keeps transactions whose FTRANID equals param1 and view 4 keeps the
                    // rest; fill_from_query fills in the {0}.
                    if (queryNo == 3) s1 += "={0}";
                    else s1 += "<>{0}";
                    s2 = "SELECT T1.ICODE, T3.NAME, T1.ISUBCODE, T4.SUBCOLOR, T4.SUBSIZE, T1.IUNIT, T1.IQUA, \r\n" +
                      "T1.ITRANSDAYTI, T1.IWAREHOUSE, T5.MENUDES, T1.IPOSITION, T1.TRANSID, T1.FTRANID, T1.RESELID, T2.RE_NAME\r\n" +
                      "FROM ishop_transact T1\r\n" +
                      "LEFT JOIN reseller T2 ON (T2.RESELID=T1.RESELID)\r\n" +
                      "LEFT JOIN ishop_item T3 ON (T3.CODE=T1.ICODE)\r\n" +
                      "LEFT JOIN ishop_subitem T4 ON (T4.CODE=T1.ICODE AND T4.SUBCODE=T1.ISUBCODE)\r\n" +
                      "LEFT JOIN menurep T5 ON (T5.MENUTYPE=1 AND T5.MENUID=T1.IWAREHOUSE)\r\n" +
                      "WHERE FTRANID";
                    if (queryNo == 3) s2 += "={0}";
                    else s2 += "<>{0}";
                    // Highest TRANSID first, so page index 0 holds the highest ones.
                    s2 += " ORDER BY TRANSID DESC";
                    fill_from_query(s1, s2);
                    break;
                case 5:
                case 6:
                    s1 = "SELECT COUNT(*) FROM ishop_transact WHERE ICODE=@p1";
                    if (queryNo == 5)
                    {
                        // param1 is written straight into the text here, so fill_from_queryEx
                        // receives SQL with only @p1 left to bind.
                        s1 += String.Format(" AND FTRANID={0}", param1);
                    }
                    s2 = "SELECT T1.ICODE, T3.NAME, T1.ISUBCODE, T4.SUBCOLOR, T4.SUBSIZE, T1.IUNIT, T1.IQUA, \r\n" +
                      "T1.ITRANSDAYTI, T1.IWAREHOUSE, T5.MENUDES, T1.IPOSITION, T1.TRANSID, T1.FTRANID, T1.RESELID, T2.RE_NAME\r\n" +
                      "FROM ishop_transact T1\r\n" +
                      "LEFT JOIN reseller T2 ON (T2.RESELID=T1.RESELID)\r\n" +
                      "LEFT JOIN ishop_item T3 ON (T3.CODE=T1.ICODE)\r\n" +
                      "LEFT JOIN ishop_subitem T4 ON (T4.CODE=T1.ICODE AND T4.SUBCODE=T1.ISUBCODE)\r\n" +
                      "LEFT JOIN menurep T5 ON (T5.MENUTYPE=1 AND T5.MENUID=T1.IWAREHOUSE)\r\n" +
                      "WHERE T1.ICODE=@p1 ";
                    if (queryNo == 5)
                    {
                        s2 += String.Format(" AND FTRANID={0}", param1);
                    }
                    s2 += " ORDER BY TRANSID DESC";
                    fill_from_queryEx(s1, s2);
                    break;
            }
            return;
        }

        private void rearrange_form()
        {
            dataGrid1.Width = Master.sz.Width;
            // On devices whose machine name starts with Pocket, the grid starts at the top and the
            // paging box sits near the bottom. Elsewhere the grid keeps its designer offset and
            // the box overlays the top of the grid.
            if (OpenNETCF.Environment2.MachineName.StartsWith("Pocket"))
            {
                dataGrid1.Top = 0;
                dataGrid1.Height = Master.sz.Height;
                groupBox1.Top = Master.sz.Height - groupBox1.Height - 15;
            }
            else
            {
                dataGrid1.Height = Master.sz.Height - dataGrid1.Top;
                groupBox1.Top = dataGrid1.Top;
            }
            // The paging box stays hidden until a toolbar button is pressed.
            groupBox1.Hide();
            return;
        }

        private void menuItem2_Click(object sender, System.EventArgs e)
        {
            Close();
            return;
        }

        private void reset_lang()
        {
            this.Text = Master.getString("Table info");
            MainForm.reset_menu(mainMenu1);
            if (caption != null)
            {
                this.Text = caption;
            }
        }

        private void menuDel_Click(object sender, System.EventArgs e)
        {
            int i = dataGrid1.CurrentRowIndex;
            // A negative index means no row is selected.
            if (i < 0) return;
            // The row must hold an int RESELID, and only rows whose RESELID matches Master.reselId
            // can be deleted.
            int n1 = (int)((DataTable)dataGrid1.DataSource).Rows[i]["RESELID"];
            if (n1 != Master.reselId)
            {
                Master.ShowMessage("Δεν μπορώ να διαγράψω κίνηση άλλου χειριστή!");
                return;
            }
            int n2 = (int)((DataTable)dataGrid1.DataSource).Rows[i]["TRANSID"];
            Master.connect();
            SqlCeCommand sqlCommand = Master.createCommand();
            if (sqlCommand == null)
            {
                return;
            }
            // The delete is keyed by the TRANSID of the chosen row.
            sqlCommand.CommandText = String.Format("DELETE FROM ishop_transact WHERE TRANSID={0}", n2);
            try
            {
                // The grid row is removed only after the database delete succeeds; records and the
                // page label keep their old values.
                sqlCommand.ExecuteNonQuery();
                ((DataTable)dataGrid1.DataSource).Rows.RemoveAt(i);
            }
            catch (Exception ex)
            {
                Master.ShowMessage(ex.Message);
            }
            sqlCommand.Dispose();
            return;
         }

        private void buttonX_Click(object sender, EventArgs e)
        {
            groupBox1.Hide();
        }

        private void toolBar1_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
        {
            groupBox1.Show();
            // The first button pages back, and any other button pages forward.
            if (e.Button == toolBarButton1)
            {
                go_prev_page();
            }
            else
            {
                go_next_page();
            }
            return;
        }

        void go_prev_page()
        {
            // On page index 0 nothing happens.
            if (currentPage > 0)
            {
                currentPage--;
                fill_datagrid();
            }
        }

        void go_next_page()
        {
            // Uses the same rounding-up as the currentPage setter; with records at 0, n is 0 and
            // the page never advances.
            int n = records / rpp;
            if ((records % rpp) > 0) n++;
            if (currentPage < (n - 1))
            {
                currentPage++;
                fill_datagrid();
            }
        }

        private void buttonSet_Click(object sender, EventArgs e)
        {
            try
            {
                // Values under 10 become 10 and text that fails to parse becomes 100, so "5" gives
                // 10 and "abc" gives 100.
                this.rpp = Convert.ToInt32(textBoxRpp.Text);
                if (rpp < 10) this.rpp = 10;
            }
            catch
            {
                this.rpp = 100;
            }
            this.textBoxRpp.Text = this.rpp.ToString();
            // Page offsets depend on rpp, so paging restarts at page index 0; records is kept, so
            // the count is not rerun.
            this.currentPage = 0;
            fill_datagrid();
        }

        private void FormDb_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void FormDb_KeyDown(object sender, KeyEventArgs e)
        {
            // Marks Escape as handled and closes the form.
            if (e.KeyCode == Keys.Escape)
            {
                e.Handled = true;
                this.Close();
            }
            return;
        }

        /// <summary>
        /// The desktop grid keeps Escape to itself, where the device's grid hands it on, so the
        /// form takes it first.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                // Sends Escape to the grid's handler, which closes the form, and returning true
                // ends processing of the key.
                dataGrid1_KeyDown(dataGrid1, new KeyEventArgs(keyData));
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void dataGrid1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Close();
                e.Handled = true;
            }
            return;
        }

	}

    /// <summary>
    /// StreamWriter whose second constructor argument is the append flag. Write2 writes a value
    /// followed by a tab, so successive calls produce tab-separated fields.
    /// </summary>
    class iStreamWriter : StreamWriter
    {
        public iStreamWriter(string s1, bool b1)
            : base(s1, b1)
        {
        }

        public void Write2(object o1)
        {
            base.Write(o1);
            base.Write("\t");
        }
    }
}
