/*
 * Checks MainForm's static setup and its menu actions. The tests cover Greek menu texts,
 * recreating missing database tables without losing rows, and copying an ini file into Master's
 * static fields. They also check which windows the menus open. Master's fields are static and
 * shared by all tests, and Db.New resets the ones these tests change.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace com.bratanix.tests
{
    public class MainFormTests
    {
        [Fact]
        public void ResetMenuTurnsMenusGreek()
        {
            Db.New();
            // langId is static. Db.New puts it back to 0 for the next test.
            Master.langId = 1;
            MainForm mf = new MainForm();
            MainForm.reset_menu(Ui.Get<MainMenu>(mf, "mainMenu1"));
            Assert.Equal("Αρχείο", Ui.Get<MenuItem>(mf, "menuItem1").Text);
            Assert.Equal("Εξοδος", Ui.Get<MenuItem>(mf, "menuItem2").Text);
            Assert.Equal("Προηγούμενες κινήσεις", Ui.Get<MenuItem>(mf, "menuItem7").Text);
        }

        [Fact]
        public void CreateDbTablesMakesMissingTablesAndKeepsRows()
        {
            Db.New();
            // A new database has eight tables.
            Assert.Equal(8, System.Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES")));
            Db.Sql("INSERT INTO reseller (RESELID, RE_NAME) VALUES (7, 'Kept')");
            Db.Sql("DROP TABLE menurep");
            // Rerunning table creation must recreate only the dropped menurep table, keep the
            // reseller row and show no message.
            List<string> messages = Ui.Run(() => MainForm.CreateDbTables(true));
            Assert.Empty(messages);
            Assert.Equal("Kept", Db.Scalar("SELECT RE_NAME FROM reseller WHERE RESELID=7"));
            Assert.Equal(0, Db.Scalar("SELECT COUNT(*) FROM menurep"));
        }

        [Fact]
        public void SettingsReachMaster()
        {
            Db.New();
            Master.syncPwd = "unchanged";
            // No SYNCPWD line is given, so syncPwd must keep its earlier value. LANG and RESELID
            // are parsed into integers.
            File.WriteAllText("InventoryCe.ini.txt", "HOSTIP=127.0.0.1:9999\nSYNCUSR=42\nLANG=1\nRESELID=3\n");
            MainForm.read_settings();
            Assert.Equal("127.0.0.1:9999", Master.hostIP);
            Assert.Equal("42", Master.syncUsr);
            Assert.Equal("unchanged", Master.syncPwd);
            Assert.Equal(1, Master.langId);
            Assert.Equal(3, Master.reselId);
        }

        [Fact]
        public void MenusOpenTheTableViewAndSendData()
        {
            Db.New();
            Db.Move(4, 0, "A1", "S1", "1", 1, "2026-12-01 10:00:00");
            MainForm mf = new MainForm();
            Ui.Get<TextBox>(mf, "textBoxCode").Text = "A1";
            FormDb db = null;
            Ui.Run(() => Ui.Click(mf, "menuItem10"), f => db = (FormDb)f);
            // menuItem10 opens the table view with query 6. param1 equals the one FTRANID stored
            // (4), icode comes from textBoxCode and the caption is All.
            Assert.Equal(6, db.queryNo);
            Assert.Equal(4, db.param1);
            Assert.Equal("A1", db.icode);
            Assert.Equal("All", db.caption);

            Form export = null;
            Ui.Run(() => Ui.Click(mf, "menuItem12"), f => export = f);
            Assert.IsType<FormExport>(export);

            Ui.Get<TextBox>(mf, "textBoxCode").Text = "";
            db = null;
            // With the code box empty, menuItem9 shows a single message box and opens no table
            // view.
            List<string> messages = Ui.Run(() => Ui.Click(mf, "menuItem9"), f => db = (FormDb)f);
            Assert.Null(db);
            Assert.Single(messages);
        }
    }
}
