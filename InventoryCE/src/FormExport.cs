/*
 * Moves the rows of ishop_transact whose TSYNC is 0 off the device, either into a text file or by
 * posting them over HTTPS. The Export Ascii button runs export_ascii, which loads key=value
 * settings from pout.txt into nvcOut, picks an encoding and a file, and lets doExportAscii write
 * one line per row in fixed-width or delimited form, optionally summed per code and warehouse. The
 * Send WEB button runs send_data, which writes each run of rows sharing an FTRANID to send.txt and
 * hands it to send_file. With the delete box ticked, an export then empties the table and each
 * reply containing OK=1 deletes that FTRANID. update_labelOf keeps the pending count in labelOf
 * current.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlServerCe;
using System.IO;
using System.Text;

namespace com.bratanix
{
    /// <summary>
    /// nvcOut is shared state: readExportParams must fill it before doExportAscii reads it, and
    /// each export reloads it.
    /// </summary>
    public class FormExport : System.Windows.Forms.Form
    {
		private System.ComponentModel.IContainer components;
        /// <summary>
        /// Export settings with keys and values uppercased. OUTSEP and ENCODING control the output;
        /// every other key names a result column, and its value holds comma-separated numbers:
        /// start and width in fixed mode, or a third number giving decimal places for NUMERIC
        /// columns in delimited mode. Key order sets field order.
        /// </summary>
        private System.Collections.Specialized.NameValueCollection nvcOut = new System.Collections.Specialized.NameValueCollection();
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Label label1;
        /// <summary>
        /// Shows the running count of rows written or sent, and Done once no TSYNC=0 rows remain.
        /// </summary>
        private System.Windows.Forms.Label labelSending;
		private System.Windows.Forms.Label label3;
        /// <summary>
        /// Holds the pending count as text; doRecordsExist parses the count back from this text.
        /// </summary>
        private System.Windows.Forms.Label labelOf;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.Windows.Forms.MenuItem menuItem4;
        private System.Windows.Forms.Button button1;
        /// <summary>
        /// Filled by show_mem with available physical and virtual memory.
        /// </summary>
        private System.Windows.Forms.Label labelm;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        /// <summary>
        /// When ticked, a finished export deletes every row of ishop_transact and each accepted
        /// post deletes the rows of its FTRANID.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBoxDel;
        private System.Windows.Forms.Panel panel1;
        /// <summary>
        /// radioButton1 (None, checked by default) gives row-by-row output; radioButton2 and
        /// radioButton3 select the grouped queries in doExportAscii, and send_data refuses to run
        /// unless radioButton1 is checked.
        /// </summary>
        private System.Windows.Forms.RadioButton radioButton3;
        private System.Windows.Forms.RadioButton radioButton2;
        private System.Windows.Forms.RadioButton radioButton1;
        private System.Windows.Forms.Label labelConc;

		public FormExport()
		{
            InitializeComponent();
		}

        private void menuItem2_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Relabels the controls, then fills labelOf; passing false means a zero count does not yet
        /// show Done.
        /// </summary>
        private void FormExport_Load(object sender, System.EventArgs e)
        {
            reset_lang();
            update_labelOf(false);
        }

        /// <summary>
        /// Counts TSYNC=0 rows. With done false the count always goes to labelOf; with done true a
        /// zero count sets labelSending to Done and leaves labelOf untouched, while a non-zero
        /// count still updates labelOf. With no connection or command it returns and leaves both
        /// labels as they were.
        /// </summary>
        private void update_labelOf(bool done)
        {
            Master.connect();
            if (!Master.connected) return;
            //
            SqlCeCommand cmd;
            cmd = Master.createCommand();
            if (cmd == null) return;
            //
            cmd.CommandText = "SELECT COUNT(*) FROM ishop_transact WHERE TSYNC=0";
            int cnt = (int)Master.executeScalar(cmd, 0);
            //
            if (done && (cnt == 0))
                labelSending.Text = "Done";
            else
                labelOf.Text = cnt.ToString();
             
        }

        /// <summary>
        /// Divides byte counts by 1,000,000 and shows two decimals, so 52,428,800 bytes appears as
        /// 52.43M; Refresh repaints at once because the calling loops run on the UI thread.
        /// </summary>
        private void show_mem()
        {
            labelm.Text = "Av.phys.=" + (OpenNETCF.WindowsCE.MemoryManagement.AvailablePhysicalMemory / 1000000.0).ToString("F2") + "M virt.m=" + (OpenNETCF.WindowsCE.MemoryManagement.AvailableVirtualMemory / 1000000.0).ToString("F2") + "M";
            labelm.Refresh();
        }

        /// <summary>
        /// Refreshes labelOf, then parses its text as the count; text that does not parse, such as
        /// the designer's '...', counts as zero. On zero it shows Done and returns false so the
        /// caller stops.
        /// </summary>
        private bool doRecordsExist()
        {
            update_labelOf(false);
            //
            int cnt;
            try
            {
                cnt = Convert.ToInt32(labelOf.Text);
            }
            catch
            {
                cnt = 0;
            }
            if (cnt == 0)
            {
                labelSending.Text = "Done";
                labelSending.Refresh();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reloads nvcOut from pout.txt in Master.IniPath, returning false after a message if the
        /// file is missing or cannot be read. Each line is split on '=' and kept only with exactly
        /// one '=', so 'OUTSEP=TAB' is kept while blank lines and 'A=B=C' are skipped.
        /// </summary>
        private bool readExportParams()
        {
            string fpath = Master.IniPath + "pout.txt";
            if (!File.Exists(fpath))
            {
                MessageBox.Show("File does not exist: " + fpath, Master.caption);
                return false;
            }
            //
            nvcOut.Clear();
            string line;
            char[] delimiterChars = {'='};
            try
            {
                using (StreamReader sr = new StreamReader(fpath))
                {
                    while ((line = sr.ReadLine()) != null)
                    {
                        string[] ss = line.Split(delimiterChars);
                        // A repeated key does not add a second entry: NameValueCollection joins
                        // the values with a comma, so 'ICODE=1,10' followed by 'ICODE=20,5' reads
                        // back as '1,10,20,5'.
                        if (ss.Length == 2) nvcOut.Add(ss[0].ToUpper(), ss[1].ToUpper());
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Master.caption);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Handler of Export Ascii. The pending check and the settings load come before the file
        /// dialog, so the user is not asked for a file when there is nothing to export or no
        /// pout.txt.
        /// </summary>
        private void export_ascii(Object sender, System.EventArgs e)
        {
            if (!doRecordsExist()) return;
            if (!readExportParams()) return;
            //
            if (saveFileDialog1.ShowDialog() != DialogResult.OK) return;
            FileInfo File_Info = new FileInfo(saveFileDialog1.FileName);
            // Only a name with no extension gets .txt appended and is checked again for an
            // existing file; declining the overwrite question cancels the export.
            if (File_Info.Extension == string.Empty)
            {
                saveFileDialog1.FileName = saveFileDialog1.FileName + ".txt";
                if (System.IO.File.Exists(saveFileDialog1.FileName))
                {
                    string m = Master.getString("File already exists! Overwrite?");
                    if (MessageBox.Show(m, Master.caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes) return;
                }
            }
            //
            this.Refresh();
            //
            Encoding x = Encoding.UTF8;
            int pos;
            // Without an ENCODING key the output is UTF-8. UTF8, GR928 (code page 1253) and
            // UNICODE (UTF-16) are accepted; any other value, or a code page the device cannot
            // supply, cancels the export with a message.
            if ((pos = Master.keysContains(nvcOut.Keys, "ENCODING")) >= 0)
            {
                string enc = nvcOut[pos];
                try
                {
                    if (enc == "UTF8") x = Encoding.UTF8;
                    else if (enc == "GR928") x = Encoding.GetEncoding(1253);
                    else if (enc == "UNICODE") x = Encoding.Unicode;
                    else
                    {
                        MessageBox.Show("Encoding " + enc + " not supported!", Master.caption);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, Master.caption);
                    return;
                }
            }
            try
            {
                // false overwrites any existing file; the using block closes the writer even if
                // doExportAscii throws, and write errors are shown rather than rethrown.
                using (StreamWriter sw = new StreamWriter(saveFileDialog1.FileName, false, x))
                {
                    doExportAscii(sw);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Master.caption);
            }
            //
            GC.Collect();
        }

        /// <summary>
        /// Runs the query chosen by the radio buttons and writes one line per result row to sw,
        /// showing progress in labelSending and memory in labelm. Returns quietly when no
        /// connection or command is available.
        /// </summary>
        private void doExportAscii(StreamWriter sw)
        {
            Master.connect();
            if (!Master.connected) return;
            //
            SqlCeCommand cmd;
            cmd = Master.createCommand();
            if (cmd == null) return;
            //
            if (radioButton2.Checked)
            {
                cmd.CommandText =
                    "SELECT ICODE, ISUBCODE, IWAREHOUSE, SUM(IQUA) IQUA FROM ishop_transact \r\n" +
                    "                    WHERE TSYNC=0 \r\n" +
                    "                    GROUP BY ICODE, ISUBCODE, IWAREHOUSE";
            }
            else if (radioButton3.Checked)
            {
                cmd.CommandText =
                    "SELECT ICODE, IWAREHOUSE, SUM(IQUA) IQUA FROM ishop_transact \r\n" +
                    "                    WHERE TSYNC=0 \r\n" +
                    "                    GROUP BY ICODE, IWAREHOUSE";
            }
            else
            {
                cmd.CommandText =
                    "SELECT * FROM ishop_transact WHERE TSYNC=0 ORDER BY FTRANID";
            }
            //
            bool fixed_mode = false;
            string delim = ";";
            int pos;
            // Without OUTSEP fields are separated by ';'. FIXED switches to fixed-width records,
            // TAB becomes a tab character, and any other value is used literally, already
            // uppercased like every value.
            if ((pos = Master.keysContains(nvcOut.Keys, "OUTSEP")) >= 0)
            {
                if (nvcOut[pos] == "FIXED")
                {
                    fixed_mode = true;
                }
                else
                {
                    fixed_mode = false;
                    delim = nvcOut[pos];
                    if (delim == "TAB") delim = "\t";
                }
            }
            //
            show_mem();
            int k = 0;
            int ii;
            int ii0, ii1, idx;
            string fld;
            string typ;
            string sstr, outrec;
            string[] ss;
            char[] delimiterChars = {','};
            string DF = "yyyyMMddHHmmss";
            double x;
            SqlCeDataReader reader = null;
            try
            {
                reader = cmd.ExecuteReader();
                show_mem();
                while (reader.Read())
                {
                    if (fixed_mode)
                    {
                        outrec = "";
                        // Each setting places one field: its value 'start,width' gives a 1-based
                        // start column and a width. Settings with fewer than two parts, a start
                        // below 1, or a width outside 1 to 1024 are skipped; numbers that fail to
                        // parse count as 0 and are skipped too.
                        for (ii = 0; ii < nvcOut.Count; ii++)
                        {
                            fld = nvcOut.GetKey(ii);
                            if (fld == "OUTSEP") continue;
                            if (fld == "ENCODING") continue;
                            //
                            ss = nvcOut[fld].Split(delimiterChars);
                            if (ss.Length < 2) continue;
                            try
                            {
                                ii0 = (ss[0] == "") ? 0 : Convert.ToInt32(ss[0]);
                            }
                            catch
                            {
                                ii0 = 0;
                            }
                            try
                            {
                                ii1 = (ss[1] == "") ? 0 : Convert.ToInt32(ss[1]);
                            }
                            catch
                            {
                                ii1 = 0;
                            }
                            if (ii0 < 1) continue;
                            if (ii1 < 1) continue;
                            if (ii1 > 1024) continue;
                            //
                            try
                            {
                                idx = reader.GetOrdinal(fld);
                            }
                            catch
                            {
                                idx = -1;
                            }
                            if (idx >= 0)
                            {
                                typ = reader.GetDataTypeName(idx);
                                // NUMERIC values are right-aligned within the width, DATETIME
                                // values become the 14-digit yyyyMMddHHmmss form, and other types
                                // use their plain text.
                                switch (typ.ToUpper())
                                {
                                    case "NUMERIC":
                                        sstr = reader[idx].ToString().PadLeft(ii1);
                                        break;
                                    case "DATETIME":
                                        sstr = Convert.ToDateTime(reader[idx]).ToString(DF);
                                        break;
                                    default:
                                        sstr = reader[idx].ToString();
                                        break;
                                }
                            }
                            else
                            {
                                sstr = "";
                            }

                            // A value longer than the width is replaced by that many asterisks, so
                            // 12345 in a width of 3 becomes ***; a shorter one is padded with
                            // spaces on the right.
                            if (sstr.Length > ii1) sstr = new string('*', ii1);

                            if (sstr.Length < ii1) sstr = sstr.PadRight(ii1);

                            // Splices the field into outrec at columns start to start+width-1,
                            // padding outrec with spaces first if it is too short and keeping any
                            // text past the field. With outrec 'ABCDEFGH', start 3 and field 'xy':
                            // 'AB' + 'xy' + 'EFGH' gives 'ABxyEFGH', so overlapping settings
                            // overwrite earlier ones.
                            if (outrec.Length < ii0 - 1) outrec = outrec.PadRight(ii0 - 1);
                            string outrec2 = outrec.Substring(0, ii0 - 1) + sstr;
                            if (outrec.Length > ii0 + ii1 - 1) outrec2 = outrec2 + outrec.Substring(ii0 + ii1 - 1);
                            outrec = outrec2;
                        }
                        //
                        sw.WriteLine(outrec);
                    }
                    else
                    {
                        // Writes one field per setting in nvcOut order with the separator before
                        // every field but the first; a setting that names no result column still
                        // writes an empty field, so column positions stay fixed.
                        bool first = true;
                        for (ii = 0; ii < nvcOut.Count; ii++)
                        {
                            fld = nvcOut.GetKey(ii);
                            if (fld == "OUTSEP") continue;
                            if (fld == "ENCODING") continue;
                            //
                            try
                            {
                                idx = reader.GetOrdinal(fld);
                            }
                            catch
                            {
                                idx = -1;
                            }
                            if (idx >= 0)
                            {
                                typ = reader.GetDataTypeName(idx);
                                switch (typ.ToUpper())
                                {
                                    case "NUMERIC":
                                        // A third comma part gives decimal places: with '1,10,2' a
                                        // value of 3.14159 is written as 3.14. Without a third
                                        // part the raw text is used; an unparsable count means 0
                                        // decimals and an unconvertible value is written as 0.
                                        ss = nvcOut[fld].Split(delimiterChars);
                                        if (ss.Length < 3)
                                        {
                                            sstr = reader[idx].ToString();
                                            break;
                                        }
                                        try
                                        {
                                            ii0 = Convert.ToInt32(ss[2]);
                                        }
                                        catch
                                        {
                                            ii0 = 0;
                                        }
                                        try
                                        {
                                            x = Convert.ToDouble(reader[idx]);
                                        }
                                        catch
                                        {
                                            x = 0;
                                        }
                                        sstr = x.ToString(string.Format("F{0}", ii0));
                                        break;
                                    case "DATETIME":
                                        sstr = Convert.ToDateTime(reader[idx]).ToString(DF);
                                        break;
                                    default:
                                        sstr = reader[idx].ToString();
                                        break;
                                }
                            }
                            else
                            {
                                sstr = "";
                            }
                            if (!first) sw.Write(delim);
                            sw.Write(sstr);
                            first = false;
                        }
                        //
                        sw.WriteLine("");
                    }
                    // k counts the rows written so far, for the progress label.
                    k++;
                    labelSending.Text = k.ToString();
                    labelSending.Refresh();
                    show_mem();
                }
                reader.Close();
                cmd.Dispose();
                // Deletion runs only after the whole result was read without error, and its DELETE
                // has no WHERE, so every row in the table is removed, not only the TSYNC=0 rows
                // just written.
                if (checkBoxDel.Checked) delete_all_rows();
            }
            catch (Exception ex)
            {
                // On failure the reader and command are released and the error shown; no rows are
                // deleted.
                if (reader != null) reader.Close();
                cmd.Dispose();
                Master.ShowMessage(ex.Message);
            }
            show_mem();
            // true lets a zero pending count show Done.
            update_labelOf(true);
        }

        /// <summary>
        /// Handler of Send WEB. Rows are read ordered by FTRANID, and each run of consecutive rows
        /// with one FTRANID is written to send.txt under Master.dbPath and posted as one file.
        /// Refused unless the None concentration option is chosen.
        /// </summary>
        private void send_data(Object sender, System.EventArgs e)
        {
            if (!doRecordsExist()) return;
            //
            if (!radioButton1.Checked)
            {
                Master.ShowMessage("Concentration allowed only for ASCII export!");
                return;
            }
            //
            Master.connect();
            if (!Master.connected) return;
            //
            SqlCeCommand cmd;
            cmd = Master.createCommand();
            if (cmd == null) return;
            //
            cmd.CommandText = "SELECT * FROM ishop_transact WHERE TSYNC=0 ORDER BY FTRANID";
            //
            int FTRID;
            int FTRIDprev = -1;
            string outFile = Master.dbPath + "send.txt";
            string ureselid = null;
            iStreamWriter sw = null;
            //
            show_mem();
            int k = 0;
            SqlCeDataReader reader = null;
            try
            {
                reader = cmd.ExecuteReader();
                show_mem();
                while (reader.Read())
                {
                    // A change of FTRANID closes the run just written: for FTRANID values 5, 5, 7,
                    // reading the third row posts the file holding the two rows of 5, then a new
                    // file is started for 7 and posted after the loop. ureselid still holds the
                    // previous row's RESELID here.
                    FTRID = Convert.ToInt32(reader["FTRANID"]);
                    if (FTRID != FTRIDprev && FTRIDprev >= 0)
                    {
                        sw.Close();
                        sw = null;
                        show_mem();
                        //
                        labelSending.Text = k.ToString();
                        labelSending.Refresh();
                        send_file(outFile, FTRIDprev, ureselid);
                        //
                        show_mem();
                        GC.Collect();
                    }
                    //
                    if (sw == null)
                    {
                        // The file is recreated with append false for each run, so every post
                        // carries only its own rows; if it cannot be created the loop stops and
                        // that run is not posted.
                        try
                        {
                            sw = new iStreamWriter(outFile, false);
                        }
                        catch (Exception ex)
                        {
                            Master.ShowMessage(ex.Message);
                            break;
                        }
                    }
                    // Writes seven fields per row, the timestamp as yyyy-MM-dd HH:mm:ss and
                    // IPOSITION ending the line.
                    sw.Write2(reader["ICODE"]);
                    sw.Write2(reader["ISUBCODE"]);
                    sw.Write2(reader["IUNIT"]);
                    sw.Write2(reader["IQUA"]);
                    sw.Write2(Convert.ToDateTime(reader["ITRANSDAYTI"]).ToString("yyyy-MM-dd HH:mm:ss"));
                    sw.Write2(reader["IWAREHOUSE"]);
                    sw.WriteLine(reader["IPOSITION"]);
                    FTRIDprev = FTRID;
                    // Assigned after the write, so send_file receives the RESELID of the run's
                    // last row.
                    ureselid = reader["RESELID"].ToString();
                    k++;
                }
                reader.Close();
                cmd.Dispose();
                //				
                if (sw != null)
                {
                    // Posts the final run, which no FTRANID change closed.
                    sw.Close();
                    sw = null;
                    show_mem();
                    //
                    labelSending.Text = k.ToString();
                    labelSending.Refresh();
                    send_file(outFile, FTRIDprev, ureselid);
                    //
                    show_mem();
                    GC.Collect();
                }
                //
                show_mem();
            }
            catch (Exception ex)
            {
                // On failure the open writer, reader and command are released; runs already posted
                // stay posted.
                if (sw != null) sw.Close();
                if (reader != null) reader.Close();
                cmd.Dispose();
                Master.ShowMessage(ex.Message);
            }
            //
            update_labelOf(true);
        }

        /// <summary>
        /// Splits the rows of dt into runs of equal consecutive FTRANID and posts each through
        /// send_rows. For FTRANID values 3, 3, 4 it calls send_rows(dt, 0, 1) then send_rows(dt, 2,
        /// 2). An empty table leads to send_rows(dt, 0, -1), whose row loop runs zero times.
        /// </summary>
        private void process_data(DataTable dt)
        {
            int ftr;
            int ftrPrev = -1;
            int jj;
            int jj0 = 0;
            int jj1 = 0;
            int numrecs = dt.Rows.Count;
            for (jj = 0; jj < numrecs; jj++)
            {
                // The unboxing cast needs FTRANID stored as a 32-bit integer; another stored type
                // throws.
                ftr = (int)dt.Rows[jj]["FTRANID"];
                if (ftr != ftrPrev && ftrPrev >= 0)
                {
                    jj1 = jj - 1;
                    send_rows(dt, jj0, jj1);
                    jj0 = jj;
                }
                ftrPrev = ftr;
            }
            jj1 = numrecs - 1;
            send_rows(dt, jj0, jj1);
        }

        /// <summary>
        /// Posts the file as form field XFILE to /pda/ishop_cebace.php on Master.hostIP over HTTPS,
        /// with the sync user and password, FUNCTION=1 and ULOGIN set to the run's RESELID.
        /// Exceptions and a null reply are shown and leave the rows in place.
        /// </summary>
        private void send_file(string outFile, int ftrid, string ureselid)
        {
            int ifrm;
            NameValueCollection nvc;
            string send_url = "https://" + Master.hostIP + "/pda/ishop_cebace.php";
            //
            nvc = new NameValueCollection();
            nvc.Add("RESELID", Master.syncUsr);
            nvc.Add("REPASS", Master.syncPwd);
            nvc.Add("FUNCTION", "1");
            nvc.Add("ULOGIN", ureselid);
            string txt;
            iFormSend ifs = new iFormSend(send_url, nvc);
            ifs.AddFile("XFILE", outFile);
            try
            {
                txt = ifs.ExecuteStr();
            }
            catch (Exception ex)
            {
                Master.ShowMessage(ex.Message);
                return;
            }
            if (txt == null)
            {
                Master.ShowMessage(ifs.message);
                return;
            }
            // The reply is checked line by line; success needs a line that splits on '=' into
            // exactly 'OK' and '1'. Only then, and only with the delete box ticked, are that
            // FTRANID's rows deleted; any other reply is shown in full.
            string[] lines = txt.Split('\n');
            int numlines = lines.Length;
            char[] delimiterChars = {'='};
            for (ifrm = 0; ifrm < numlines; ifrm++)
            {
                string[] keyval = lines[ifrm].Split(delimiterChars);
                if (keyval.Length == 2 && keyval[0] == "OK" && keyval[1] == "1")
                {
                    if (checkBoxDel.Checked) delete_rows(ftrid);
                    return;
                }
            }
            Master.ShowMessage(txt);
        }

        /// <summary>
        /// Posts rows k1 to k2 of dt as form fields instead of a file: each row adds seven fields
        /// indexed from 0 whatever k1 is, such as ICODE[0], ICODE[1]. ULOGIN and the FTRANID used
        /// for deletion come from row k1.
        /// </summary>
        private void send_rows(DataTable dt, int k1, int k2)
        {
            int ii;
            int ftr = -1;
            NameValueCollection nvc;
            string send_url = "https://" + Master.hostIP + "/pda/ishop_cebace.php";
            //
            nvc = new NameValueCollection();
            nvc.Add("RESELID", Master.syncUsr);
            nvc.Add("REPASS", Master.syncPwd);
            nvc.Add("FUNCTION", "1");
            // Shows the starting row index as progress.
            labelSending.Text = k1.ToString();
            labelSending.Refresh();
            string nm;
            string dtstr;
            int j = 0;
            for (ii = k1; ii <= k2; ii++)
            {
                if (ii == k1)
                {
                    ftr = (int)dt.Rows[ii]["FTRANID"];
                    nvc.Add("ULOGIN", dt.Rows[ii]["RESELID"].ToString());
                }
                nm = string.Format("ICODE[{0}]", j);
                nvc.Add(nm, dt.Rows[ii]["ICODE"].ToString());
                nm = string.Format("ISUBCODE[{0}]", j);
                nvc.Add(nm, dt.Rows[ii]["ISUBCODE"].ToString());
                nm = string.Format("IUNIT[{0}]", j);
                nvc.Add(nm, dt.Rows[ii]["IUNIT"].ToString());
                nm = string.Format("IQUA[{0}]", j);
                nvc.Add(nm, dt.Rows[ii]["IQUA"].ToString());
                nm = string.Format("ITRANSDAYTI[{0}]", j);
                dtstr = Convert.ToDateTime(dt.Rows[ii]["ITRANSDAYTI"]).ToString("yyyy-MM-dd HH:mm:ss");
                nvc.Add(nm, dtstr);
                nm = string.Format("IWAREHOUSE[{0}]", j);
                nvc.Add(nm, dt.Rows[ii]["IWAREHOUSE"].ToString());
                nm = string.Format("IPOSITION[{0}]", j);
                nvc.Add(nm, dt.Rows[ii]["IPOSITION"].ToString());
                j++;
            }
            string txt;
            iFormSend ifs = new iFormSend(send_url, nvc);
            try
            {
                txt = ifs.ExecuteStr();
            }
            catch (Exception ex)
            {
                Master.ShowMessage(ex.Message);
                return;
            }
            if (txt == null)
            {
                Master.ShowMessage(ifs.message);
                return;
            }
            // Same reply rule as send_file: a line 'OK=1' deletes that FTRANID when the box is
            // ticked; otherwise the reply is shown.
            string[] lines = txt.Split('\n');
            int numlines = lines.Length;
            char[] delimiterChars = {'='};
            for (ii = 0; ii < numlines; ii++)
            {
                string[] keyval = lines[ii].Split(delimiterChars);
                if (keyval.Length == 2 && keyval[0] == "OK" && keyval[1] == "1")
                {
                    if (checkBoxDel.Checked) delete_rows(ftr);
                    return;
                }
            }
            Master.ShowMessage(txt);
        }

        /// <summary>
        /// Empties ishop_transact; called only after a completed export with the delete box ticked.
        /// Failures are shown, not rethrown.
        /// </summary>
        private void delete_all_rows()
        {
            Master.connect();
            if (!Master.connected)
                return;
            //
            SqlCeCommand cmd;
            cmd = Master.createCommand();
            if (cmd == null)
                return;
            //
            cmd.CommandText = "DELETE FROM ishop_transact";
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Master.ShowMessage(ex.Message);
            }
        }

        /// <summary>
        /// Deletes every row of the given FTRANID; the id is an int formatted into the SQL text.
        /// </summary>
        private void delete_rows(int ftrid)
        {
            Master.connect();
            if (!Master.connected)
                return;
            //
            SqlCeCommand cmd;
            cmd = Master.createCommand();
            if (cmd == null)
                return;
            //
            cmd.CommandText = string.Format("DELETE FROM ishop_transact WHERE FTRANID={0}", ftrid);
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Master.ShowMessage(ex.Message);
            }
        }

		/// <summary>
		/// Sets the translated window title and passes the menu and each captioned control to the
		/// relabelling helpers; the Sending, Of and memory labels keep their text.
		/// </summary>
		private void reset_lang()
		{
            Text = Master.getString("Send data");
            MainForm.reset_menu(mainMenu1);
            Master.resetLabel(button1);
            Master.resetLabel(button2);
            Master.resetLabel(checkBoxDel);
            Master.resetLabel(labelConc);
            Master.resetLabel(radioButton1);
            Master.resetLabel(radioButton2);
            Master.resetLabel(radioButton3);
        }

        /// <summary>
        /// Drop file menu: with any TSYNC=0 row present it shows a message and stops; otherwise it
        /// drops ishop_transact and calls MainForm.CreateDbTables(false), which runs even if the
        /// drop failed.
        /// </summary>
        private void menuItem4_Click(object sender, System.EventArgs e)
        {
            Master.connect();
            if (!Master.connected)
                return;
            //
            SqlCeCommand cmd;
            cmd = Master.createCommand();
            if (cmd == null)
                return;
            //
            cmd.CommandText = "SELECT COUNT(*) FROM ishop_transact WHERE TSYNC=0";
            int cnt = (int)Master.executeScalar(cmd, 0);
            if (cnt > 0)
            {
                Master.ShowMessage("Το αρχείο περιέχει κινήσεις!");
                return;
            }
            //
            cmd.CommandText = "DROP TABLE ishop_transact";
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Master.ShowMessage(ex.Message);
            }
            //
            MainForm.CreateDbTables(false);
        }

        /// <summary>
        /// KeyPreview is set in the designer, so Escape reaches the form while a child control has
        /// focus; marking it handled keeps that control from acting on it too.
        /// </summary>
        private void FormExport_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                e.Handled = true;
                this.Close();
            }
        }

        /// <summary>
        /// Disposes the designer's components container along with the form.
        /// </summary>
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
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.label1 = new System.Windows.Forms.Label();
            this.labelSending = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.labelOf = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.labelm = new System.Windows.Forms.Label();
            this.button2 = new System.Windows.Forms.Button();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.checkBoxDel = new System.Windows.Forms.CheckBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.radioButton3 = new System.Windows.Forms.RadioButton();
            this.labelConc = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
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
            this.menuItem3.MenuItems.Add(this.menuItem4);
            this.menuItem3.Text = "Edit";
            // 
            // menuItem4
            // 
            this.menuItem4.Text = "Drop file";
            this.menuItem4.Click += new System.EventHandler(this.menuItem4_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(3, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(81, 20);
            this.label1.Text = "Sending";
            // 
            // labelSending
            // 
            this.labelSending.Location = new System.Drawing.Point(90, 26);
            this.labelSending.Name = "labelSending";
            this.labelSending.Size = new System.Drawing.Size(100, 20);
            this.labelSending.Text = "...";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(3, 55);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(81, 20);
            this.label3.Text = "Of";
            // 
            // labelOf
            // 
            this.labelOf.Location = new System.Drawing.Point(90, 55);
            this.labelOf.Name = "labelOf";
            this.labelOf.Size = new System.Drawing.Size(100, 20);
            this.labelOf.Text = "...";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(3, 215);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(100, 22);
            this.button1.TabIndex = 4;
            this.button1.Text = "Send WEB";
            this.button1.Click += new System.EventHandler(this.send_data);
            // 
            // labelm
            // 
            this.labelm.Location = new System.Drawing.Point(0, 127);
            this.labelm.Name = "labelm";
            this.labelm.Size = new System.Drawing.Size(238, 20);
            this.labelm.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(109, 215);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(100, 22);
            this.button2.TabIndex = 9;
            this.button2.Text = "Export Ascii";
            this.button2.Click += new System.EventHandler(this.export_ascii);
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.Filter = "TXT file|*.txt|All files|*.*";
            // 
            // checkBoxDel
            // 
            this.checkBoxDel.Location = new System.Drawing.Point(3, 78);
            this.checkBoxDel.Name = "checkBoxDel";
            this.checkBoxDel.Size = new System.Drawing.Size(232, 20);
            this.checkBoxDel.TabIndex = 15;
            this.checkBoxDel.Text = "Delete on success";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.LightGray;
            this.panel1.Controls.Add(this.radioButton3);
            this.panel1.Controls.Add(this.radioButton2);
            this.panel1.Controls.Add(this.radioButton1);
            this.panel1.Location = new System.Drawing.Point(3, 124);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(232, 76);
            // 
            // radioButton1
            // 
            this.radioButton1.Checked = true;
            this.radioButton1.Location = new System.Drawing.Point(3, 3);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new System.Drawing.Size(184, 20);
            this.radioButton1.TabIndex = 0;
            this.radioButton1.Text = "None";
            // 
            // radioButton2
            // 
            this.radioButton2.Location = new System.Drawing.Point(3, 29);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new System.Drawing.Size(226, 20);
            this.radioButton2.TabIndex = 1;
            this.radioButton2.TabStop = false;
            this.radioButton2.Text = "Per subcode/warehouse";
            // 
            // radioButton3
            // 
            this.radioButton3.Location = new System.Drawing.Point(3, 55);
            this.radioButton3.Name = "radioButton3";
            this.radioButton3.Size = new System.Drawing.Size(226, 20);
            this.radioButton3.TabIndex = 2;
            this.radioButton3.TabStop = false;
            this.radioButton3.Text = "Per code/warehouse";
            // 
            // labelConc
            // 
            this.labelConc.Location = new System.Drawing.Point(3, 107);
            this.labelConc.Name = "labelConc";
            this.labelConc.Size = new System.Drawing.Size(100, 20);
            this.labelConc.Text = "Concentration";
            // 
            // FormExport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(238, 295);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.labelConc);
            this.Controls.Add(this.checkBoxDel);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.labelm);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.labelOf);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.labelSending);
            this.Controls.Add(this.label1);
            this.Menu = this.mainMenu1;
            this.Name = "FormExport";
            this.Text = "Send data";
            this.Load += new System.EventHandler(this.FormExport_Load);
            this.KeyPreview = true;
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormExport_KeyDown);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
