/*
 * Shows a licence dialog that decodes a stored licence string and checks it against this device's
 * id, the program name and the version, then reports whether it is expired, close to expiry or
 * valid. Validate is the entry point: it loads the string from the registry or a caller delegate,
 * then either returns a status straight away or opens the form modally. In the form a licence can
 * be pasted, imported from a text file or fetched over HTTP; parse_data decodes it with cDECODE,
 * stores it and sets the result the form returns. UpdateLanguage must run before Validate, because
 * the decoder's error messages come from the resource set it loads.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using OpenNETCF.WindowsCE;
using System.Text;
using System.Net;
using System.IO;
using System.Resources;
using System.Globalization;

namespace com.bratanix
{
	/// <summary>
	/// Expired is the pessimistic default; AboutTo means fewer than 30 days remain before the
	/// expiry date.
	/// </summary>
	public enum cOF_LICRET { Expired, Ok, AboutTo }
	
	public class LicForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox textBoxId;
		internal System.Windows.Forms.TextBox textBoxProg;
		private System.Windows.Forms.TextBox textBoxLic;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.TextBox textBoxExp;
		private System.Windows.Forms.Button buttonGet;
		internal System.Windows.Forms.TextBox textBoxVer;
		private System.Windows.Forms.Button buttonImp;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Resources.ResourceManager rm;
		private System.Resources.ResourceSet rs;
		private System.Windows.Forms.Button buttonExp;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage tabPage2;
		/// <summary>
		/// Result handed back by Validate after the dialog closes; it moves off Expired only when
		/// parse_data accepts and stores a licence.
		/// </summary>
		private cOF_LICRET validated;
		private System.Windows.Forms.Button buttonApp;
		private System.Windows.Forms.TextBox textBoxLicSrc;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.TextBox textBoxStatus;
		private System.Windows.Forms.TextBox textBoxIExp;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.TextBox textBoxTrId;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Button Jobs;
		private System.Windows.Forms.MenuItem cm1;
		private System.Windows.Forms.MenuItem cm2;
		private System.Windows.Forms.MenuItem cm3;
		private System.Windows.Forms.MenuItem cm4;
		private System.Windows.Forms.ContextMenu JobMenu;
		private int m_lang = 0;
		/// <summary>
		/// Optional caller hook that replaces the registry write in parse_data; Validate stores it.
		/// </summary>
		private System.EventHandler save_delegate;

		/// <summary>
		/// lang is stored for UpdateLanguage but not applied to the controls here.
		/// </summary>
		public LicForm(int lang)
		{
			InitializeComponent();
			
			tabControl1.Width = Screen.PrimaryScreen.WorkingArea.Width;
			tabControl1.Height = Screen.PrimaryScreen.WorkingArea.Height;
			tabControl1.SelectedIndex = 0;
			m_lang = lang;
			validated = cOF_LICRET.Expired; // pessimist

			// get device id
			try
			{
				string devid = null;
				// Prefers a device id value stored in the registry and falls back to the platform
				// device id when the key or value is absent; if either lookup throws, a fixed
				// placeholder is shown.
				Microsoft.Win32.RegistryKey r = Microsoft.Win32.Registry.LocalMachine.OpenSubKey ("SOFTWARE\\ZALTALIN HELLAS");
				if (r != null)
				{
					devid = (string)r.GetValue("Device ID");
					r.Close();
				}
				if (devid == null) devid = DeviceManagement.GetDeviceID();
				textBoxId.Text = devid;
			}
			catch { textBoxId.Text = "ZALTALIN-0000"; }
			textBoxLic.Focus();
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		internal void UpdateLanguage(int lang)
		{
			m_lang = lang;
			UpdateLanguage();
		}

		internal void UpdateLanguage()
		{
			string rmstring;
			string asmName = this.GetType().Assembly.GetName().Name;
			// Language 0 selects the English resources; any other value selects Greek.
			if (m_lang == 0)
			{
				rmstring = asmName + ".English";
			}
			else
			{
				rmstring = asmName + ".Greek";
			}
			rm = new ResourceManager(rmstring, this.GetType().Assembly);
			// rs is assigned only here, so the decoder used by Validate and parse_data needs this
			// method to have run first.
			rs = rm.GetResourceSet (CultureInfo.CurrentUICulture, true, true);
			Text = rs.GetString("olLic");
			label1.Text = rs.GetString("olID");
			label2.Text = rs.GetString("olNew");
			label3.Text = rs.GetString("olExp");
			label4.Text = rs.GetString("olProgram");
			label5.Text = rs.GetString("olVersion");
			label6.Text = rs.GetString("olTransaction");
			label7.Text = rs.GetString("olExpires");
			label8.Text = rs.GetString("olStatus");
			label9.Text = rs.GetString("olLic");
			cm1.Text = buttonImp.Text = rs.GetString("olImport");
			cm3.Text = buttonExp.Text = rs.GetString("olExport");
			cm2.Text = buttonGet.Text = rs.GetString("olGet");
			cm4.Text = buttonOK.Text = rs.GetString("olOK");
			tabPage1.Text = rs.GetString("olLocalData");
			tabPage2.Text = rs.GetString("olInternet");
			buttonApp.Text = rs.GetString("olApply");
			Jobs.Text = rs.GetString("olJobs");
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.textBoxId = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.textBoxLic = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.textBoxExp = new System.Windows.Forms.TextBox();
			this.buttonGet = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this.textBoxProg = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.textBoxVer = new System.Windows.Forms.TextBox();
			this.buttonImp = new System.Windows.Forms.Button();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.buttonExp = new System.Windows.Forms.Button();
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.Jobs = new System.Windows.Forms.Button();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.buttonApp = new System.Windows.Forms.Button();
			this.textBoxLicSrc = new System.Windows.Forms.TextBox();
			this.label9 = new System.Windows.Forms.Label();
			this.textBoxStatus = new System.Windows.Forms.TextBox();
			this.textBoxIExp = new System.Windows.Forms.TextBox();
			this.label8 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.textBoxTrId = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.JobMenu = new System.Windows.Forms.ContextMenu();
			this.cm1 = new System.Windows.Forms.MenuItem();
			this.cm2 = new System.Windows.Forms.MenuItem();
			this.cm3 = new System.Windows.Forms.MenuItem();
			this.cm4 = new System.Windows.Forms.MenuItem();
			// 
			// textBoxId
			// 
			this.textBoxId.Location = new System.Drawing.Point(72, 8);
			this.textBoxId.ReadOnly = true;
			this.textBoxId.Size = new System.Drawing.Size(136, 20);
			this.textBoxId.Text = "textBoxId";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Size = new System.Drawing.Size(64, 20);
			this.label1.Text = "Device Id";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 88);
			this.label2.Size = new System.Drawing.Size(100, 16);
			this.label2.Text = "Νέα άδεια";
			// 
			// textBoxLic
			// 
			this.textBoxLic.Location = new System.Drawing.Point(8, 104);
			this.textBoxLic.Multiline = true;
			this.textBoxLic.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBoxLic.Size = new System.Drawing.Size(200, 64);
			this.textBoxLic.Text = "";
			// 
			// buttonOK
			// 
			this.buttonOK.Location = new System.Drawing.Point(88, 208);
			this.buttonOK.Text = "Αποδοχή";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(120, 56);
			this.label3.Size = new System.Drawing.Size(32, 20);
			this.label3.Text = "Λήξη";
			// 
			// textBoxExp
			// 
			this.textBoxExp.Location = new System.Drawing.Point(152, 56);
			this.textBoxExp.ReadOnly = true;
			this.textBoxExp.Size = new System.Drawing.Size(56, 20);
			this.textBoxExp.Text = "";
			// 
			// buttonGet
			// 
			this.buttonGet.Location = new System.Drawing.Point(88, 176);
			this.buttonGet.Size = new System.Drawing.Size(120, 20);
			this.buttonGet.Text = "Λήψη από το Internet";
			this.buttonGet.Click += new System.EventHandler(this.buttonGet_Click);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 32);
			this.label4.Size = new System.Drawing.Size(64, 20);
			this.label4.Text = "Πρόγραμμα";
			// 
			// textBoxProg
			// 
			this.textBoxProg.Location = new System.Drawing.Point(72, 32);
			this.textBoxProg.ReadOnly = true;
			this.textBoxProg.Size = new System.Drawing.Size(136, 20);
			this.textBoxProg.Text = "";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 56);
			this.label5.Size = new System.Drawing.Size(56, 16);
			this.label5.Text = "Εκδοση";
			// 
			// textBoxVer
			// 
			this.textBoxVer.Location = new System.Drawing.Point(56, 56);
			this.textBoxVer.ReadOnly = true;
			this.textBoxVer.Size = new System.Drawing.Size(56, 20);
			this.textBoxVer.Text = "textBoxVer";
			// 
			// buttonImp
			// 
			this.buttonImp.Location = new System.Drawing.Point(8, 176);
			this.buttonImp.Text = "Εισαγωγή";
			this.buttonImp.Click += new System.EventHandler(this.buttonImp_Click);
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.Filter = "Text files (*.txt)|*.txt";
			this.openFileDialog1.InitialDirectory = "\\";
			// 
			// buttonExp
			// 
			this.buttonExp.Location = new System.Drawing.Point(8, 208);
			this.buttonExp.Text = "Εξαγωγή";
			this.buttonExp.Click += new System.EventHandler(this.buttonExp_Click);
			// 
			// saveFileDialog1
			// 
			this.saveFileDialog1.FileName = "mylicense";
			this.saveFileDialog1.Filter = "Text files (*.txt)|*.txt";
			this.saveFileDialog1.InitialDirectory = "\\";
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabPage1);
			this.tabControl1.Controls.Add(this.tabPage2);
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(240, 256);
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.Jobs);
			this.tabPage1.Controls.Add(this.textBoxExp);
			this.tabPage1.Controls.Add(this.textBoxVer);
			this.tabPage1.Controls.Add(this.textBoxProg);
			this.tabPage1.Controls.Add(this.textBoxId);
			this.tabPage1.Controls.Add(this.buttonExp);
			this.tabPage1.Controls.Add(this.buttonGet);
			this.tabPage1.Controls.Add(this.buttonOK);
			this.tabPage1.Controls.Add(this.buttonImp);
			this.tabPage1.Controls.Add(this.label1);
			this.tabPage1.Controls.Add(this.label2);
			this.tabPage1.Controls.Add(this.label5);
			this.tabPage1.Controls.Add(this.label4);
			this.tabPage1.Controls.Add(this.textBoxLic);
			this.tabPage1.Controls.Add(this.label3);
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Size = new System.Drawing.Size(232, 230);
			this.tabPage1.Text = "Local data";
			// 
			// Jobs
			// 
			this.Jobs.Location = new System.Drawing.Point(136, 80);
			this.Jobs.Text = "Εργασίες";
			this.Jobs.Visible = false;
			this.Jobs.Click += new System.EventHandler(this.Jobs_Click);
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.buttonApp);
			this.tabPage2.Controls.Add(this.textBoxLicSrc);
			this.tabPage2.Controls.Add(this.label9);
			this.tabPage2.Controls.Add(this.textBoxStatus);
			this.tabPage2.Controls.Add(this.textBoxIExp);
			this.tabPage2.Controls.Add(this.label8);
			this.tabPage2.Controls.Add(this.label7);
			this.tabPage2.Controls.Add(this.textBoxTrId);
			this.tabPage2.Controls.Add(this.label6);
			this.tabPage2.Location = new System.Drawing.Point(4, 22);
			this.tabPage2.Size = new System.Drawing.Size(232, 230);
			this.tabPage2.Text = "Internet";
			// 
			// buttonApp
			// 
			this.buttonApp.Location = new System.Drawing.Point(136, 80);
			this.buttonApp.Text = "Apply";
			this.buttonApp.Click += new System.EventHandler(this.buttonApp_Click);
			// 
			// textBoxLicSrc
			// 
			this.textBoxLicSrc.Location = new System.Drawing.Point(8, 104);
			this.textBoxLicSrc.Multiline = true;
			this.textBoxLicSrc.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBoxLicSrc.Size = new System.Drawing.Size(200, 80);
			this.textBoxLicSrc.Text = "";
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(8, 88);
			this.label9.Text = "License";
			// 
			// textBoxStatus
			// 
			this.textBoxStatus.Location = new System.Drawing.Point(104, 56);
			this.textBoxStatus.ReadOnly = true;
			this.textBoxStatus.Text = "";
			// 
			// textBoxIExp
			// 
			this.textBoxIExp.Location = new System.Drawing.Point(104, 32);
			this.textBoxIExp.ReadOnly = true;
			this.textBoxIExp.Text = "";
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(8, 56);
			this.label8.Size = new System.Drawing.Size(88, 20);
			this.label8.Text = "Status";
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(8, 32);
			this.label7.Size = new System.Drawing.Size(88, 20);
			this.label7.Text = "Expires";
			// 
			// textBoxTrId
			// 
			this.textBoxTrId.Location = new System.Drawing.Point(104, 8);
			this.textBoxTrId.ReadOnly = true;
			this.textBoxTrId.Text = "";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(8, 8);
			this.label6.Size = new System.Drawing.Size(88, 20);
			this.label6.Text = "Transaction Id";
			// 
			// JobMenu
			// 
			this.JobMenu.MenuItems.Add(this.cm1);
			this.JobMenu.MenuItems.Add(this.cm2);
			this.JobMenu.MenuItems.Add(this.cm3);
			this.JobMenu.MenuItems.Add(this.cm4);
			// 
			// cm1
			// 
			this.cm1.Text = "1";
			this.cm1.Click += new System.EventHandler(this.JobMenu_Click);
			// 
			// cm2
			// 
			this.cm2.Text = "2";
			this.cm2.Click += new System.EventHandler(this.JobMenu_Click);
			// 
			// cm3
			// 
			this.cm3.Text = "3";
			this.cm3.Click += new System.EventHandler(this.JobMenu_Click);
			// 
			// cm4
			// 
			this.cm4.Text = "4";
			this.cm4.Click += new System.EventHandler(this.JobMenu_Click);
			// 
			// LicForm
			// 
			this.ClientSize = new System.Drawing.Size(234, 310);
			this.Controls.Add(this.tabControl1);
			this.Text = "Αδεια Χρήσης";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.LicForm_Closing);
			this.Load += new System.EventHandler(this.LicForm_Load);
		}
		#endregion

		#region license validation
		public string License = null;
		/// <summary>
		/// With a valid licence and always false, returns the expiry status without showing the
		/// form; with always true it fills the expiry box and still opens the dialog. A missing or
		/// undecodable licence, or one with an impossible date, also opens the dialog, and the
		/// dialog's outcome is returned. textBoxProg and textBoxVer must be filled beforehand
		/// because they form the registry key path.
		/// </summary>
		internal cOF_LICRET Validate(bool always, EventHandler load_delegate, EventHandler save_delegate)
		{
			this.save_delegate = save_delegate;
			// A load delegate is expected to put the stored string into License in place of the
			// registry read.
			if (load_delegate == null)
			{
				string keyName = "SOFTWARE\\ZALTALIN Hellas\\" + textBoxProg.Text + "\\" +
					textBoxVer.Text;
				Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey (keyName);
				License = (string)key.GetValue ("License");
			}
			else load_delegate(this, EventArgs.Empty);
			if (License == null)
			{
				ShowDialog ();
				return validated;
			}
			cDECODE d = new cDECODE(rs, License);
			if (d.initErr) MessageBox.Show(d.errMsg, Text);
			else if (!d.doParse()) MessageBox.Show(d.errMsg, Text);
			else if (always) { textBoxExp.Text = d.year + "-" + d.mon + "-" + d.mday; }
			else
			{
				// are we about to expire?
				try 
				{
					// An out-of-range decoded date, such as month 0, throws here; the empty catch
					// lets control fall through to showing the dialog.
					DateTime exp = new DateTime(d.year, d.mon, d.mday);
					if (exp < DateTime.Today) return cOF_LICRET.Expired;
					// Example: an expiry 20 days after today gives AboutTo, while 30 or more days
					// gives Ok.
					if (exp.Subtract(DateTime.Today).Days < 30) return cOF_LICRET.AboutTo;
					return cOF_LICRET.Ok;
				}
				catch {}
			}
			textBoxLic.Text = License;
			ShowDialog ();
			return validated;
		}

		/// <summary>
		/// Builds the query from the device id, program and version, each passed through URL_Encode
		/// so that only letters and digits stay unchanged.
		/// </summary>
		private string prepare_url()
		{
			UTF8Encoding enc = new UTF8Encoding();
			string url =  "http://www.bratanix.example/pda/celicense.php?FUNCTION=5&ID=";
			byte[] ba = URL_Encode(enc.GetBytes(textBoxId.Text));
			url += enc.GetString(ba, 0, ba.Length);
			url += "&PROG=";
			ba = URL_Encode(enc.GetBytes(textBoxProg.Text));
			url += enc.GetString(ba, 0, ba.Length);
			url += "&VER=";
			ba = URL_Encode(enc.GetBytes(textBoxVer.Text));
			url += enc.GetString(ba, 0, ba.Length);
			return url;
		}

		private void getFromTheWeb(string url)
		{
			HttpWebRequest req = null;
			try { req = (HttpWebRequest) WebRequest.Create(url); }
			catch (Exception e1)	{ MessageBox.Show("Web request failed!", Text); return; }

			// The timeout is in milliseconds, so the request waits 30 seconds.
			req.Timeout = 30000;

			WebResponse response = null;
			try { response = req.GetResponse(); }
			catch (Exception e1) { MessageBox.Show("Could not get response!", Text); return; }

			try
			{
				Stream rstream = response.GetResponseStream();
				StreamReader reader = new StreamReader(rstream, Encoding.ASCII);
				// Reads the whole body as ASCII in 256-character chunks; a read error part way
				// through ends the loop and keeps what was already gathered.
				char[] rbuffer = new char[256];
				int nbytes = reader.Read(rbuffer, 0, 256);
				string rest = string.Empty;
				while (nbytes > 0)
				{
					string so = new string(rbuffer, 0, nbytes);
					rest += so;
					try { nbytes = reader.Read(rbuffer, 0, 256); }
					catch { nbytes = 0; }
				}
				reader.Close();

				// Splitting on CR and LF separately turns each CRLF into an empty entry, which the
				// next check skips.
				string[] rbuf = rest.Split("\r\n".ToCharArray());
				int k;
				for (k=0; k<rbuf.Length; k++)
				{
					if (rbuf[k].Trim() == string.Empty)
						continue;
					string[] ln = rbuf[k].Trim().Split('=');
					// Only KEY=VALUE lines with exactly one equals sign are used, so a value
					// containing '=' is ignored.
					if (ln.Length != 2)
						continue;
					if (ln[0] == "TRID") textBoxTrId.Text = ln[1];
					else if (ln[0] == "EXP") textBoxIExp.Text = ln[1];
					else if (ln[0] == "STATUS") textBoxStatus.Text = ln[1];
					else if (ln[0] == "LIC") 
					{
						textBoxLicSrc.Text = ln[1];
						// Apply becomes usable only once a LIC line arrives; buttonGet_Click
						// disables it before each request.
						buttonApp.Enabled = true;
					}
					else if (ln[0] == "ERR") MessageBox.Show(ln[1], Text);
				}
			}
			catch (Exception e2) { MessageBox.Show("Response process failed!", Text); }
			response.Close();
		}

		/// <summary>
		/// Every byte outside 0-9, a-z and A-Z becomes '%' plus two uppercase hex digits; for
		/// example '-' (0x2D) becomes %2D and a space becomes %20. Multi-byte UTF-8 characters are
		/// encoded one byte at a time.
		/// </summary>
		private static byte[] URL_Encode( byte[] asciiBytes ) {
			int size = asciiBytes.Length;
			ArrayList byteArray = new ArrayList();
			for (int i = 0; i < size;  i++ ) {
				byte aByte = asciiBytes[ i ];
				if ( (aByte >= '0' && aByte <= '9') || 
					(aByte >= 'a' && aByte <= 'z') || 
					(aByte >= 'A' && aByte <= 'Z') )
				{
					byteArray.Add(aByte);
				} 
				else 
				{
					String hexString = aByte.ToString("X2");
					byteArray.Add((byte)'%');
					byteArray.Add((byte) hexString[0]);
					byteArray.Add((byte) hexString[1]);
				}
			}
			size = byteArray.Count;
			byte[] newByteArray = new byte[ size ];
			byteArray.CopyTo(newByteArray);
			return newByteArray;
		}

		/// <summary>
		/// Decodes a licence string made of hex pairs. The first 128 pairs (256 characters) form a
		/// key, five length-prefixed fields follow with each byte XORed with the key, and the
		/// remainder is a hex checksum. hash adds up the key bytes and every raw, still-encoded
		/// byte, so checkHash can compare it with that trailing value.
		/// </summary>
		private class cDECODE
		{
			public bool initErr;
			private string s1;
			private int l;
			private int pos;
			private int[] key;
			private int keypos;
			private byte[] ba;
			private int j;
			private int hash;
			public int year;
			public int mon;
			public int mday;
			public string ids;
			public string trid;
			public string progs;
			public string vers;
			public string errMsg;
			private ResourceSet rs;

			internal cDECODE (ResourceSet rs, string s1x)
			{
				this.rs = rs;
				initErr = false;
				s1 = s1x;
				l = s1.Length;
				pos = 256;
				key = new int[128];
				keypos = 0;
				ba = new byte[256];
				hash = 0;
				errMsg = string.Empty;
				// Strings shorter than 266 characters are rejected before any key byte is read.
				if (l < 266) { errMsg = rs.GetString("olFew"); initErr = true; }
				else
				{
					int k;
					for (k=0; k<128; k++)
					{
						try 
						{
							key[k] = System.Convert.ToInt32(s1.Substring (k*2, 2), 16);
						}	
						catch
						{
							// A non-hex pair becomes key byte 0 instead of failing, and it adds 0
							// to hash.
							key[k] = 0;
						}
						hash += key[k];
					}
				}	
			}

			private bool checkHash()
			{
				int checksum = 0;
				// Everything after the last field is read as one hex number; with nothing left the
				// checksum is 0.
				if (pos < l) checksum = System.Convert.ToInt32(s1.Substring (pos), 16);
				return (checksum == hash);
			}

			private bool parse()
			{
				int k;
	
				// At least four characters must remain for the two-pair length header.
				if (pos >= (l-3))
				{
					errMsg = rs.GetString("olNoFID");
					return false;
				}
				try
				{
					// The header is two encoded pairs that decode to two ASCII characters, which
					// are themselves a hex length; for example, decoded '0','5' gives j = 5, so
					// the next 10 characters hold the field.
					j = System.Convert.ToInt32(s1.Substring (pos, 2), 16);
					hash += j;
					j = j ^ key[keypos++];
					// The key is reused cyclically and wraps after 128 bytes.
					if (keypos >= 128) keypos = 0;
					ba[0] = System.Convert.ToByte(j);
					int m = System.Convert.ToInt32(s1.Substring (pos+2, 2), 16);
					hash += m;
					m = m ^ key[keypos++];
					if (keypos >= 128) keypos = 0;
					ba[1] = System.Convert.ToByte(m);
					string s = System.Text.Encoding.ASCII.GetString(ba, 0, 2);
					j = System.Convert.ToInt32(s, 16);
					pos += 4;
					// A two-digit hex length is at most 255, which fits in the 256-byte ba buffer.
					for (k=0; k<j; k++)
					{
						int v = k*2+pos;
						if (v >= (l-1))
						{
							errMsg = rs.GetString("olMissing");
							return false;
						}
						int raw = System.Convert.ToInt32(s1.Substring (v, 2), 16);
						m = raw ^ key[keypos++];
						if (keypos >= 128) keypos = 0;
						ba[k] = System.Convert.ToByte(m);
						// The hash uses the encoded value, not the decoded one.
						hash += raw;
					}
					pos += j*2;
				}
				catch(Exception e) { errMsg = e.Message; return false; }
				return true;
			}

			/// <summary>
			/// Valid only right after parse(), which leaves the field's length in j and its bytes
			/// in ba.
			/// </summary>
			private string getString()
			{
				return System.Text.Encoding.ASCII.GetString(ba, 0, j);
			}

			/// <summary>
			/// The decoded field is a decimal number packing 416 per year and 32 per month. For
			/// example, 4271 gives y = 10 and z = 111, so 2010, month 3, day 15.
			/// </summary>
			private void setDate()
			{
				string s = System.Text.Encoding.ASCII.GetString (ba, 0, j);
				int x = System.Convert.ToInt32(s);
				int y = x / 416;
				int z = x % 416;
				year = 2000 + y;
				mon = z / 32;
				mday = z % 32;
			}

			/// <summary>
			/// Fields must be read in this order: device id, program, version, date, transaction
			/// id. The checksum is checked last, once hash includes every field.
			/// </summary>
			public bool doParse()
			{
				if (!parse()) return false;
				ids = getString();
				if (!parse()) return false;
				progs = getString();
				if (!parse()) return false;
				vers = getString();
				if (!parse()) return false;
				setDate();
				if (!parse()) return false;
				trid = getString();
				if (!checkHash()) {errMsg = rs.GetString("olHashError"); return false;}
				return true;
			}
		}

		/// <summary>
		/// Switches to the Internet tab and clears the previous reply before fetching.
		/// </summary>
		private void buttonGet_Click(object sender, EventArgs e)
		{
			tabControl1.SelectedIndex = 1;
			textBoxTrId.Text = "";
			textBoxIExp.Text = "";
			textBoxStatus.Text = "";
			buttonApp.Enabled = false;
			getFromTheWeb(prepare_url());
		}

		private void parse_data()
		{
			string s1 = string.Empty;

			// The trimmed text becomes License even if it later fails to decode.
			License = textBoxLic.Text.Trim();
			cDECODE d = new cDECODE(rs, License);
			if (d.initErr) { MessageBox.Show(d.errMsg, Text); return; }
			if (!d.doParse()) { MessageBox.Show(d.errMsg, Text); return; }
			s1 = d.ids + ":" + d.progs + ":" + d.vers + ":";
			s1 += d.year + "-" + d.mon + "-" + d.mday;
			s1 += ":" + d.trid;
			// Replaces the pasted string with a readable summary such as
			// id:prog:ver:2010-3-15:trid.
			textBoxLic.Text = s1;
			// Year 2000, meaning a packed date below 416, shows the step-one message with the
			// transaction id.
			if (d.year == 2000) MessageBox.Show(rs.GetString("olStep1") + " " + d.trid, Text);
			// A licence for another device, program or version, or one already expired, leaves the
			// form open without saving.
			if (d.ids != textBoxId.Text || d.progs != textBoxProg.Text || d.vers != textBoxVer.Text) return;
			try 
			{
				DateTime exp = new DateTime(d.year, d.mon, d.mday);
				if (exp < DateTime.Today) return;
			}
			catch {return;}

			try 
			{
				// With a save delegate, the delegate runs through Invoke in place of the registry
				// write. A failure is reported, but the licence is still accepted below.
				if (save_delegate == null)
				{
					string keyName = "SOFTWARE\\ZALTALIN Hellas\\" + textBoxProg.Text + "\\" +
						textBoxVer.Text;
					Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey (keyName);
					key.SetValue ("License", License);
				}
				else this.Invoke(save_delegate);
			}
			catch(Exception e) { MessageBox.Show(e.Message, Text); }
			DateTime t = new DateTime(d.year, d.mon, d.mday);
			TimeSpan diff = t.Subtract (DateTime.Today);
			// Uses the same 30-day threshold as Validate.
			validated = diff.Days < 30 ? cOF_LICRET.AboutTo : cOF_LICRET.Ok;
			// The close goes through because the OK action lives on the first tab; LicForm_Closing
			// cancels closing only on the Internet tab.
			Close();
		}

		#endregion

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			parse_data();
		}

		/// <summary>
		/// Lines of the chosen file are joined with no separator, so a licence split over several
		/// lines is rebuilt as one string; read errors are ignored.
		/// </summary>
		private void buttonImp_Click(object sender, System.EventArgs e)
		{
			if (openFileDialog1.ShowDialog() != DialogResult.OK) return;
			textBoxLic.Text = "";
			try
			{
				using (StreamReader r = new StreamReader (openFileDialog1.FileName))
				{
					string lin;
					while ((lin = r.ReadLine()) != null)
					{
						textBoxLic.Text += lin;
					}
				}
			}
			catch {}
		}

		/// <summary>
		/// Writes the program, version and device id as key=value lines.
		/// </summary>
		private void buttonExp_Click(object sender, System.EventArgs e)
		{
			if (saveFileDialog1.ShowDialog() != DialogResult.OK) return;
			using (StreamWriter r = new StreamWriter (saveFileDialog1.FileName))
			{
				r.WriteLine ("prog=" + textBoxProg.Text);
				r.WriteLine ("verion=" + textBoxVer.Text);
				r.WriteLine ("devid=" + textBoxId.Text);
			}
		}

		private void LicForm_Closing(object  sender, System.ComponentModel.CancelEventArgs e)
		{
			// Closing from the Internet tab returns to the first tab instead of closing the form.
			if (tabControl1.SelectedIndex == 1)
			{
				tabControl1.SelectedIndex = 0;
				e.Cancel = true;
			}
			else e.Cancel = false;
		}

		private void buttonApp_Click(object sender, System.EventArgs e)
		{
			textBoxLic.Text = textBoxLicSrc.Text;
			tabControl1.SelectedIndex = 0;
		}

		private void LicForm_Load(object sender, System.EventArgs e)
		{
			bool iscompact;
			// Compact layout applies when the OK button would fall below the form on a desktop, or
			// on CE when the screen is no taller than it is wide. It hides the four action buttons
			// and shows Jobs, whose menu items stand in for them.
			if (!IsCE) iscompact = buttonOK.Bottom >= Height;
			else iscompact = Screen.PrimaryScreen.Bounds.Height <= Screen.PrimaryScreen.Bounds.Width;
			buttonOK.Visible = buttonExp.Visible = buttonGet.Visible = buttonImp.Visible = !iscompact;
			Jobs.Visible = iscompact;
		}

		private void Jobs_Click(object sender, System.EventArgs e)
		{
			JobMenu.Show (sender as Control, new Point(0,0));
		}

		private void JobMenu_Click(object sender, System.EventArgs e)
		{
			// Any sender other than the first three items, which means cm4, runs the OK action.
			if (sender.Equals (cm1)) buttonImp_Click(buttonImp, e);
			else if (sender.Equals (cm2)) buttonGet_Click(buttonGet, e);
			else if (sender.Equals (cm3)) buttonExp_Click(buttonExp, e);
			else buttonOK_Click(buttonOK, e);
		}

        private bool m_IsCE;
		private bool haveCheckedCE = false;
		/// <summary>
		/// Detects the platform by adding a hidden toolbar and checking whether it sits at the top;
		/// the result is cached so this check runs only once.
		/// </summary>
		private bool IsCE
		{
			get
			{
				if (!haveCheckedCE)
				{
					ToolBar _tb = new ToolBar();
					_tb.Visible = false;
					this.Controls.Add(_tb);
					m_IsCE = _tb.Top == 0;
					this.Controls.Remove(_tb);
					haveCheckedCE = true;
				}
		
				return m_IsCE;
			}
		}
	}
}
