/*
 * Runs an inventory app whose main form, on load, reads ini settings into Master, creates any
 * missing SQL CE tables, translates the menu and label texts and checks the license, closing
 * itself if that check returns Expired. The View menu opens a FormDb dialog. It passes a query
 * number taken from the clicked item's position, the highest transaction file id and the typed
 * item code. Tools opens FormExport. MyStrings holds two mirrored phrase lists, English to Greek
 * and Greek to English, and getString picks one of them by language id, falling back to the key
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Data.SqlServerCe;


using OpenNETCF.Windows.Forms;
using System.Security.Permissions;
using OpenNETCF.WindowsCE;



namespace com.bratanix
{
	static class Program
	{

		[MTAThread]
		static void Main()
		{
            // Blocks until MainForm closes, which ends the program.
            Application.Run(new MainForm());
		}
	}

	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem menuItem8;
		private System.Windows.Forms.MenuItem menuItem9;
		private System.Windows.Forms.MenuItem menuItem10;
		private System.Windows.Forms.MenuItem menuItem11;
		private System.Windows.Forms.MenuItem menuItem12;
		private System.Windows.Forms.MenuItem menuItem13;
		private System.Windows.Forms.MenuItem menuItem14;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBoxCode;

		public MainForm()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.menuItem10 = new System.Windows.Forms.MenuItem();
			this.menuItem11 = new System.Windows.Forms.MenuItem();
			this.menuItem12 = new System.Windows.Forms.MenuItem();
			this.menuItem13 = new System.Windows.Forms.MenuItem();
			this.menuItem14 = new System.Windows.Forms.MenuItem();
			this.label1 = new System.Windows.Forms.Label();
			this.textBoxCode = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItem1);
			this.mainMenu1.MenuItems.Add(this.menuItem3);
			this.mainMenu1.MenuItems.Add(this.menuItem11);
			this.mainMenu1.MenuItems.Add(this.menuItem13);
			// 
			// menuItem1
			// 
			this.menuItem1.MenuItems.Add(this.menuItem2);
			this.menuItem1.Text = "File";
			// 
			// menuItem2
			// 
			this.menuItem2.Text = "Exit";
			this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.MenuItems.Add(this.menuItem4);
			this.menuItem3.MenuItems.Add(this.menuItem5);
			this.menuItem3.MenuItems.Add(this.menuItem6);
			this.menuItem3.MenuItems.Add(this.menuItem7);
			this.menuItem3.MenuItems.Add(this.menuItem8);
			this.menuItem3.MenuItems.Add(this.menuItem9);
			this.menuItem3.MenuItems.Add(this.menuItem10);
			this.menuItem3.Text = "View";
			// 
			// menuItem4
			// 
			this.menuItem4.Text = "Items";
			this.menuItem4.Click += new System.EventHandler(this.menuView_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Text = "Subitems";
			this.menuItem5.Click += new System.EventHandler(this.menuView_Click);
			// 
			// menuItem6
			// 
			this.menuItem6.Text = "Current transactions";
			this.menuItem6.Click += new System.EventHandler(this.menuView_Click);
			// 
			// menuItem7
			// 
			this.menuItem7.Text = "Previous transactions";
			this.menuItem7.Click += new System.EventHandler(this.menuView_Click);
			// 
			// menuItem8
			// 
			this.menuItem8.Text = "-";
			// 
			// menuItem9
			// 
			this.menuItem9.Text = "Current";
			this.menuItem9.Click += new System.EventHandler(this.menuView_Click);
			// 
			// menuItem10
			// 
			this.menuItem10.Text = "All";
			this.menuItem10.Click += new System.EventHandler(this.menuView_Click);
			// 
			// menuItem11
			// 
			this.menuItem11.MenuItems.Add(this.menuItem12);
			this.menuItem11.Text = "Tools";
			// 
			// menuItem12
			// 
			this.menuItem12.Text = "Send data";
			this.menuItem12.Click += new System.EventHandler(this.menuItem12_Click);
			// 
			// menuItem13
			// 
			this.menuItem13.MenuItems.Add(this.menuItem14);
			this.menuItem13.Text = "Help";
			// 
			// menuItem14
			// 
			this.menuItem14.Text = "License";
			this.menuItem14.Click += new System.EventHandler(this.menuItem14_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(3, 10);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(90, 20);
			this.label1.Text = "Item code";
			// 
			// textBoxCode
			// 
			this.textBoxCode.Location = new System.Drawing.Point(96, 8);
			this.textBoxCode.Name = "textBoxCode";
			this.textBoxCode.Size = new System.Drawing.Size(138, 23);
			this.textBoxCode.TabIndex = 0;
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.textBoxCode);
			this.Controls.Add(this.label1);
			this.Menu = this.mainMenu1;
			this.Name = "MainForm";
			this.Text = "InventoryCE";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.ResumeLayout(false);
		}
		#endregion

		private static string version
		{
			get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(2); }
		}

		private void MainForm_Load(object sender, System.EventArgs e)
		{
			// Settings come first because reset_lang and the license check below read
			// Master.langId.
			read_settings();
			Master.sz = this.ClientSize;
			// Passing true also creates the database file when it is missing.
			CreateDbTables(true);
			reset_lang();
			if (cOF_LICENSE.show_form(false, Master.langId, Master.caption, version, null, null) == cOF_LICRET.Expired)
			{
				// Closed once the window is made: a form closed within its own Load is not.
				BeginInvoke(new EventHandler(menuItem2_Click));
			}
		}

		/// <summary>
		/// Takes the settings from the ini file; a missing key keeps the default.
		/// </summary>
		internal static void read_settings()
		{
			// A null table leaves every Master default as it is.
			System.Collections.Hashtable ht = Master.ReadIniFile();
			if (ht == null) return;
			if (ht.ContainsKey("HOSTIP")) Master.hostIP = (string)ht["HOSTIP"];
			if (ht.ContainsKey("SYNCUSR")) Master.syncUsr = (string)ht["SYNCUSR"];
			if (ht.ContainsKey("SYNCPWD")) Master.syncPwd = (string)ht["SYNCPWD"];
			// A value that is not a whole number makes Convert.ToInt32 throw here.
			if (ht.ContainsKey("LANG")) Master.langId = Convert.ToInt32(ht["LANG"]);
			if (ht.ContainsKey("RESELID")) Master.reselId = Convert.ToInt32(ht["RESELID"]);
		}

		private void reset_lang()
		{
			reset_menu(mainMenu1);
			Master.resetLabel(label1);
		}

		/// <summary>
		/// Turns every menu text, submenus included, into the language of Master.langId.
		/// </summary>
		public static void reset_menu(System.Windows.Forms.MainMenu mm)
		{
			reset_items(mm.MenuItems);
		}

		private static void reset_items(System.Windows.Forms.Menu.MenuItemCollection items)
		{
			foreach (System.Windows.Forms.MenuItem mi in items)
			{
				mi.Text = Master.getString(mi.Text);
				// Recursion walks submenus depth-first, so File is translated before its Exit
				// entry.
				reset_items(mi.MenuItems);
			}
		}

		/// <summary>
		/// Creates the tables that the database lacks; with create the database file too, when
		/// there is none.
		/// </summary>
		public static void CreateDbTables(bool create)
		{
			if (create && !File.Exists(Master.dbFile))
			{
				// The open connection is dropped before the engine creates the new file.
				Master.disconnect();
				// If the file can't be created the error is shown and no table is attempted.
				try { new SqlCeEngine(Master.costr).CreateDatabase(); }
				catch (Exception ex) { Master.ShowMessage(ex.Message); return; }
			}
			Master.connect();
			SqlCeCommand cmd = Master.createCommand();
			// A null command means there is no usable connection, so nothing is created.
			if (cmd == null) return;
			// Tables are checked and created in this array's order.
			cTABLEOBJ[] tables = { Master.to_reseller, Master.to_ishop_ctg, Master.to_ishop_item, Master.to_ishop_subitem,
				Master.to_reselpref, Master.to_menurep, Master.to_agent_main, Master.to_ishop_transact };
			foreach (cTABLEOBJ t in tables)
			{
				cmd.Parameters.Clear();
				cmd.CommandText = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME=@p1";
				cmd.Parameters.Add(new SqlCeParameter("@p1", t.tablename));
				// A count above zero means the table already exists, so repeated runs only create
				// the missing ones.
				if ((int)Master.executeScalar(cmd, 0) > 0) continue;
				// The CREATE statement takes no parameters, so the @p1 left from the check must
				// go.
				cmd.Parameters.Clear();
				cmd.CommandText = t.CreStmt;
				try
				{
					cmd.ExecuteNonQuery();
				}
				catch (Exception ex)
				{
					// A failure is shown and the loop goes on to the next table.
					Master.ShowMessage(ex.Message);
				}
			}
			cmd.Dispose();
		}

		private void menuItem2_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// The View items open the table views; Current and All show the movements of the code
		/// typed in the item code box.
		/// </summary>
		private void menuView_Click(object sender, System.EventArgs e)
		{
			System.Windows.Forms.MenuItem[] views = { menuItem4, menuItem5, menuItem6, menuItem7, menuItem9, menuItem10 };
			// The position in views plus one gives the query number: Items 1, Subitems 2, Current
			// transactions 3, Previous transactions 4, Current 5, All 6. A sender not in views,
			// such as the separator, gives 0.
			int queryNo = Array.IndexOf(views, sender) + 1;
			// Only queries 5 and 6 filter by item code, so only they require one.
			if (queryNo > 4 && textBoxCode.Text.Trim() == string.Empty)
			{
				Master.ShowMessage("Δώστε κωδικό είδους!");
				return;
			}
			FormDb f = new FormDb();
			f.queryNo = queryNo;
			f.param1 = current_file();
			f.icode = textBoxCode.Text.Trim();
			// Menu texts were translated on load, so the caption is in the chosen language.
			f.caption = ((System.Windows.Forms.MenuItem)sender).Text;
			// Modal, so the form is disposed only after the user closes it.
			f.ShowDialog();
			f.Dispose();
		}

		/// <summary>
		/// The current transaction file: the highest FTRANID, 0 when there is none.
		/// </summary>
		private static int current_file()
		{
			Master.connect();
			SqlCeCommand cmd = Master.createCommand();
			if (cmd == null) return 0;
			// For example, FTRANIDs 3 and 7 give 7.
			cmd.CommandText = "SELECT MAX(FTRANID) FROM ishop_transact";
			int n = Convert.ToInt32(Master.executeScalar(cmd, 0));
			cmd.Dispose();
			return n;
		}

		private void menuItem12_Click(object sender, System.EventArgs e)
		{
			FormExport f = new FormExport();
			f.ShowDialog();
			f.Dispose();
		}

		private void menuItem14_Click(object sender, System.EventArgs e)
		{
			// True shows the license form on demand, and its result is ignored here.
			cOF_LICENSE.show_form(true, Master.langId, Master.caption, version, null, null);
		}
	}

	/// <summary>
	/// This class offer support for multiple languages.
	/// </summary>
	public class MyStrings
	{
		/// <summary>
		/// Keyed by the English phrase, with the Greek one as value; strListGr below holds the same
		/// pairs reversed.
		/// </summary>
		private static System.Collections.SortedList strListEn = new System.Collections.SortedList();
		private static System.Collections.SortedList strListGr = new System.Collections.SortedList();

		static MyStrings() 
		{
			addToList("Concentration", "Συγκέντρωση");
			addToList("None", "Καμία");
			addToList("Per subcode/warehouse", "Ανά υποκωδ.(barcode) && αποθήκη");
			addToList("Per code/warehouse", "Ανά κωδικό && αποθήκη");
			addToList("File", "Αρχείο");
			addToList("Exit", "Εξοδος");
			addToList("Close", "Κλείσιμο");
			addToList("Login", "Χρήστης");
			addToList("Shelf", "Ραφι");
			addToList("Password", "Κλειδί");
			addToList("Get all", "Λήψη όλων");
			addToList("Get single(s)", "Λήψη μερικών");
			addToList("Send", "Αποστολή");
			addToList("Send data", "Αποστολή δεδομένων");
			addToList("Send WEB", "Αποστολή WEB");
			addToList("Export Ascii", "Εξαγωγή Ascii");
			addToList("Edit", "Διόρθωση");
			addToList("Preferences", "Προτιμήσεις");
			addToList("License", "Αδεια χρήσης");
			addToList("View", "Εμφάνιση");
			addToList("Preview", "Προεπισκόπιση");
			addToList("Items", "Είδη");
			addToList("Subitems", "Υποκωδικοί");
			addToList("Current", "Τρέχουσες");
			addToList("Current transactions", "Τρέχουσες κινήσεις");
			addToList("Previous transactions", "Προηγούμενες κινήσεις");
			addToList("All", "Ολα");
			addToList("All transactions", "Ολες οι κινήσεις");
			addToList("Tools", "Εργαλεία");
			addToList("Help", "Βοήθεια");
			addToList("About", "Σχετικά");
			addToList("Save", "Σώσιμο");
			addToList("Synchronization", "Συγχρονισμός");
			addToList("Sync", "Λήψη");
			addToList("Sync WEB", "Λήψη WEB");
			addToList("Import Ascii", "Εισαγωγή Ascii");
			addToList("Please wait...", "Περιμένετε...");
			addToList("Table info", "Εμφάνιση αρχείων");
			addToList("Drop file", "Διαγραφή αρχείου");
			addToList("Search item", "Ανεύρεση είδους");
			addToList("W/anything", "Με οτιδήποτε");
			addToList("W/code", "Με κωδικό");
			addToList("W/code-B", "Με B' κωδικό");
			addToList("W/barcode", "Με barcode");
			addToList("W/description", "Με περιγραφή");
			addToList("Wharehouse", "Αποθήκη");
			addToList("Item code", "Κωδ.είδους");
			addToList("Ask for self", "Εισαγωγή ραφιού");
			addToList("Quantity", "Ποσότητα");
			addToList("Page", "Σελίδα");
			addToList("Search", "Ανεύρεση");
			addToList("Method", "Μέθοδος");
			addToList("Delete on success", "Διαγραφή μετά από επιτυχία");
			addToList("File already exists! Overwrite?", "Το αρχείο ήδη υπάρχει! Να ξαναγραφεί;");
			
		}

		private static void addToList(string s1, string s2)
		{
			// SortedList.Add throws on a duplicate key, so every English and every Greek phrase
			// must be unique. A repeat makes the static constructor fail and the type unusable.
			MyStrings.strListEn.Add(s1, s2);
			MyStrings.strListGr.Add(s2, s1);
		}


		public static string getString(int langId, string key)
		{
			string ret;
			// Language 0 looks a Greek key up and returns English, so getString(0, "Αρχείο") gives
			// "File". Any other id maps English to Greek, so getString(1, "File") gives "Αρχείο".
			if(langId==0)
			{
				ret = (string) strListGr[key];
			}
			else
			{
				ret = (string) strListEn[key];
			}
			// The SortedList indexer returns null for a missing key, so an unknown phrase like
			// "Quit" comes back unchanged.
			if(ret==null || ret == string.Empty)
			{
				ret=key;
			}
			return(ret);
		}

	}



}
