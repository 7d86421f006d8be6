/*
 * Exercises the Send data window's file export end to end: each test builds a new database,
 * inserts movements, writes a layout file (pout.txt) and drives the window through Ui.Run, which
 * hands each window that opens to a callback. The export helper sets the options, starts the file
 * export and answers the save dialog that follows. The tests then check the written file, the
 * counter labels, the message boxes and how many rows remain in ishop_transact. Delimited,
 * fixed-width and grouped layouts are covered, along with encodings, layout errors and dropping
 * the table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace com.bratanix.tests
{
    public class FormExportTests
    {
        /// <summary>
        /// Four rows: FTRANID 1 once and 2 three times, two codes across three subcode and
        /// warehouse pairs. Warehouse 12 is the only two-digit value, which the fixed-width test
        /// needs in order to overflow a one-character column.
        /// </summary>
        static void movements()
        {
            Db.Move(2, 0, "B2", "S2", "3", 2, "2026-12-02 10:00:00");
            Db.Move(1, 0, "A1", "S1", "1.5", 2, "2026-12-01 09:00:00");
            Db.Move(2, 0, "A1", "S1", "3", 2, "2026-12-02 11:00:00");
            Db.Move(2, 0, "B2", "S3", "4", 12, "2026-12-02 12:00:00");
        }

        /// <summary>
        /// Opens Send data from the main window, sets the concentration and Delete on success,
        /// and exports to file with the layout pout; then runs check on the open form.
        /// </summary>
        static List<string> export(string pout, int concentration, bool delete, string file, Action<FormExport> check)
        {
            // Db.New made Db.Dir the current directory, so pout.txt lands beside the database. A
            // null pout leaves whatever file is already there, which is how the missing-file case
            // is reached.
            if (pout != null) File.WriteAllText("pout.txt", pout);
            FormExport fe = null;
            // The callback runs once for the export window and again for the save dialog that
            // button2 opens while the first call is still inside PerformClick. The check runs only
            // after that click returns.
            return Ui.Run(() => Ui.Click(new MainForm(), "menuItem12"), f =>
            {
                if (f is FormExport)
                {
                    // fe must be set here, because the dialog branch reads the SaveFileDialog from
                    // this window.
                    fe = (FormExport)f;
                    Ui.Get<RadioButton>(fe, "radioButton" + concentration).Checked = true;
                    Ui.Get<CheckBox>(fe, "checkBoxDel").Checked = delete;
                    Ui.Get<Button>(fe, "button2").PerformClick();
                    if (check != null) check(fe);
                }
                else Ui.Answer(Ui.Get<SaveFileDialog>(fe, "saveFileDialog1"), Path.Combine(Db.Dir, file));
            });
        }

        [Fact]
        public void PendingCountAndNothingToExport()
        {
            Db.New();
            movements();
            // Marks the single FTRANID 1 row as sent, so the pending counter should read 4 - 1 =
            // 3.
            Db.Sql("UPDATE ishop_transact SET TSYNC=1 WHERE FTRANID=1");
            Ui.Run(() => Ui.Click(new MainForm(), "menuItem12"), f => Assert.Equal("3", Ui.Get<Label>(f, "labelOf").Text));
            Db.Sql("UPDATE ishop_transact SET TSYNC=1");
            // With every row marked sent, nothing is pending: the counter reads 0, the status
            // reads Done, and no output file is created.
            export("OUTSEP=;\nICODE=1,5\n", 1, false, "none.txt", f =>
            {
                Assert.Equal("0", Ui.Get<Label>(f, "labelOf").Text);
                Assert.Equal("Done", Ui.Get<Label>(f, "labelSending").Text);
            });
            Assert.False(File.Exists(Path.Combine(Db.Dir, "none.txt")));
        }

        [Fact]
        public void DelimitedLayoutWithDecimalsAndTab()
        {
            Db.New();
            movements();
            // Tab separator, and IQUA with 2 decimals, so 1.5 is written as 1.50. ITRANSDAYTI is
            // written as 14 digits, and the file name "out" gets .txt appended.
            export("ENCODING=UTF8\nOUTSEP=TAB\nICODE=1,20\nIQUA=21,10,2\nITRANSDAYTI=31,14\nIWAREHOUSE=45,5\n", 1, true, "out", f =>
                Assert.Equal("Done", Ui.Get<Label>(f, "labelSending").Text));
            // Rows come out in time order rather than insertion order: the A1 row inserted second
            // is written first.
            Assert.Equal(new[] {
                "A1\t1.50\t20261201090000\t2",
                "B2\t3.00\t20261202100000\t2",
                "A1\t3.00\t20261202110000\t2",
                "B2\t4.00\t20261202120000\t12" }, File.ReadAllLines(Path.Combine(Db.Dir, "out.txt")));
            // Delete on success was set, so all four rows are gone.
            Assert.Equal(0, Db.Scalar("SELECT COUNT(*) FROM ishop_transact"));
        }

        [Fact]
        public void FixedLayoutPadsAndOverflows()
        {
            Db.New();
            movements();
            // The fields are listed out of order, and IPOSITION is listed first. With Delete off,
            // the status label shows 4 instead of Done.
            export("OUTSEP=FIXED\nIPOSITION=30,3\nICODE=1,4\nIQUA=5,8\nIWAREHOUSE=13,1\nITRANSDAYTI=14,14\n", 1, false, "fixed.txt", f =>
                Assert.Equal("4", Ui.Get<Label>(f, "labelSending").Text));
            string[] lines = File.ReadAllLines(Path.Combine(Db.Dir, "fixed.txt"));
            // Columns follow positions, not the order in pout. Code fills 1-4 padded right,
            // quantity fills 5-12 right-aligned with four decimals, warehouse 2 sits at 13 and the
            // timestamp at 14-27. Spaces fill 28-29, and "R1 " sits at 30-32.
            Assert.Equal("A1    1.5000220261201090000  R1 ", lines[0]);
            // Warehouse 12 does not fit its one-character column, so a single * is written in its
            // place.
            Assert.Equal("B2    4.0000*20261202120000  R1 ", lines[3]);
            Assert.Equal(4, Db.Scalar("SELECT COUNT(*) FROM ishop_transact"));
        }

        [Fact]
        public void ConcentrationSumsQuantities()
        {
            Db.New();
            movements();
            Db.Move(3, 0, "B2", "S2", "2", 2, "2026-12-03 10:00:00");
            // Mode 2 groups by code, subcode and warehouse and sums IQUA. For example, B2/S2/2
            // gives 3 + 2 = 5.0. Every position is 1, and the fields come out in the order pout
            // lists them.
            export("OUTSEP=;\nICODE=1,5\nISUBCODE=1,5\nIWAREHOUSE=1,5\nIQUA=1,10,1\n", 2, false, "sub.txt", null);
            Assert.Equal(new[] { "A1;S1;2;4.5", "B2;S2;2;5.0", "B2;S3;12;4.0" }, File.ReadAllLines(Path.Combine(Db.Dir, "sub.txt")));
            // Mode 3 groups by code and warehouse only. Each such pair has one subcode here, so
            // the sums match mode 2.
            export("OUTSEP=;\nICODE=1,5\nIWAREHOUSE=1,5\nIQUA=1,10,1\n", 3, false, "code.txt", null);
            Assert.Equal(new[] { "A1;2;4.5", "B2;2;5.0", "B2;12;4.0" }, File.ReadAllLines(Path.Combine(Db.Dir, "code.txt")));
        }

        [Fact]
        public void EncodingsAndLayoutErrors()
        {
            Db.New();
            Db.Move(1, 0, "Αβ", "", "1", 1, "2026-12-01 09:00:00");
            export("ENCODING=GR928\nOUTSEP=;\nICODE=1,5\n", 1, false, "gr.txt", null);
            // One byte per Greek letter, then a lone LF line end with no byte-order mark.
            Assert.Equal(new byte[] { 0xC1, 0xE2, 0x0A }, File.ReadAllBytes(Path.Combine(Db.Dir, "gr.txt")));
            // An unknown encoding gives a message box and writes no file. The messages come back
            // through export's return value.
            Assert.Equal(new[] { "Encoding LATIN not supported!" }, export("ENCODING=LATIN\nICODE=1,5\n", 1, false, "latin.txt", null));
            Assert.False(File.Exists(Path.Combine(Db.Dir, "latin.txt")));
            File.Delete("pout.txt");
            // With pout.txt deleted and none written, the export reports the missing layout file
            // by its relative path.
            Assert.Equal(new[] { "File does not exist: .\\pout.txt" }, export(null, 1, false, "x.txt", null));
        }

        [Fact]
        public void DropFileOnlyWithoutPendingMovements()
        {
            Db.New();
            movements();
            // menuItem4 drops the movements table only when nothing is pending. With four unsent
            // rows it refuses with a message box and keeps every row.
            List<string> messages = Ui.Run(() => Ui.Click(new MainForm(), "menuItem12"), f => Ui.Click(f, "menuItem4"));
            Assert.Equal(new[] { "Το αρχείο περιέχει κινήσεις!" }, messages);
            Assert.Equal(4, Db.Scalar("SELECT COUNT(*) FROM ishop_transact"));
            Db.Sql("UPDATE ishop_transact SET TSYNC=1");
            // Once every row is marked sent, the drop shows no message and empties the table.
            Assert.Empty(Ui.Run(() => Ui.Click(new MainForm(), "menuItem12"), f => Ui.Click(f, "menuItem4")));
            Assert.Equal(0, Db.Scalar("SELECT COUNT(*) FROM ishop_transact"));
            Db.Move(1, 0, "A1", "S1", "1", 1, "2026-12-01 09:00:00");
            // A new insert gets TRANSID 1, so the identity count starts over after the drop.
            Assert.Equal(1, Db.Scalar("SELECT MAX(TRANSID) FROM ishop_transact"));
        }
    }
}
