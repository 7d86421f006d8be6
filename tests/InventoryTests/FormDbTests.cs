/*
 * Tests FormDb as it is opened from MainForm menu items after Db.New. The tests cover paging of
 * items, the movement views with their joins and filters, and deleting a movement. Each test fills
 * tables through Db.Sql or Db.Move, then has Ui.Run open the form and check it inside the
 * callback. The grid's rows are read through the DataTable set as its DataSource. The list Ui.Run
 * returns holds the messages that were shown, and the tests compare it with the expected text.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace com.bratanix.tests
{
    public class FormDbTests
    {
        /// <summary>
        /// Reads one column of the DataTable behind dataGrid1, so it sees only the rows of the page
        /// being shown, as strings.
        /// </summary>
        static List<string> column(FormDb f, string name)
        {
            DataTable dt = (DataTable)Ui.Get<DataGrid>(f, "dataGrid1").DataSource;
            return dt.Rows.Cast<DataRow>().Select(r => r[name].ToString()).ToList();
        }

        static void toolbar(FormDb f, string button)
        {
            ToolBar tb = Ui.Get<ToolBar>(f, "toolBar1");
            // Calls the form's handler by name with event args that carry the named button, rather
            // than clicking the toolbar itself.
            Ui.Call(f, "toolBar1_ButtonClick", tb, new ToolBarButtonClickEventArgs(Ui.Get<ToolBarButton>(f, button)));
        }

        [Fact]
        public void ItemsArePagedByRecordsPerPage()
        {
            Db.New();
            for (int i = 1; i <= 25; i++) Db.Sql(string.Format("INSERT INTO ishop_item (CODE, NAME) VALUES ('C{0:00}', 'Item {0}')", i));
            Ui.Run(() => Ui.Click(new MainForm(), "menuItem4"), form =>
            {
                FormDb f = (FormDb)form;
                Assert.Equal("25", Ui.Get<Label>(f, "label_recs").Text);
                Assert.Equal("1/1", Ui.Get<Label>(f, "label_pgno").Text);
                Assert.False(Ui.Get<MenuItem>(f, "menuDel").Enabled);
                // Pressing toolBarButton2 on the only page leaves the label at 1/1 and shows
                // groupBox1.
                toolbar(f, "toolBarButton2");
                Assert.True(Ui.Get<GroupBox>(f, "groupBox1").Visible);
                Assert.Equal("1/1", Ui.Get<Label>(f, "label_pgno").Text);
                Ui.Get<TextBox>(f, "textBoxRpp").Text = "5";
                Ui.Get<Button>(f, "buttonSet").PerformClick();
                // Entering 5 ends up as 10 rows per page, so 25 rows make 3 pages and the label
                // reads 1/3.
                Assert.Equal("10", Ui.Get<TextBox>(f, "textBoxRpp").Text);
                Assert.Equal("1/3", Ui.Get<Label>(f, "label_pgno").Text);
                Assert.Equal("C01", column(f, "CODE").First());
                toolbar(f, "toolBarButton2");
                Assert.Equal("2/3", Ui.Get<Label>(f, "label_pgno").Text);
                // Enumerable.Range(11, 10) gives 11 to 20, so page 2 must hold C11 through C20 in
                // order.
                Assert.Equal(Enumerable.Range(11, 10).Select(i => "C" + i), column(f, "CODE"));
                // The second of these presses is made on the last page and leaves it there, so the
                // label reads 3/3 and the page holds the last 5 rows.
                toolbar(f, "toolBarButton2");
                toolbar(f, "toolBarButton2");
                Assert.Equal("3/3", Ui.Get<Label>(f, "label_pgno").Text);
                Assert.Equal(new[] { "C21", "C22", "C23", "C24", "C25" }, column(f, "CODE"));
                toolbar(f, "toolBarButton1");
                Assert.Equal("2/3", Ui.Get<Label>(f, "label_pgno").Text);
                // A value that is not a number gives 100 rows per page, so all 25 rows fit on one
                // page.
                Ui.Get<TextBox>(f, "textBoxRpp").Text = "x";
                Ui.Get<Button>(f, "buttonSet").PerformClick();
                Assert.Equal("100", Ui.Get<TextBox>(f, "textBoxRpp").Text);
                Assert.Equal(25, column(f, "CODE").Count);
                Ui.Get<Button>(f, "buttonX").PerformClick();
                Assert.False(Ui.Get<GroupBox>(f, "groupBox1").Visible);
            });
        }

        /// <summary>
        /// Sets up two resellers, one item with one subitem, and one menurep entry, then three
        /// movements. The third movement names code B2, which has no ishop_item row.
        /// </summary>
        static void movements()
        {
            Db.Sql("INSERT INTO reseller (RESELID, RE_NAME) VALUES (0, 'Me')");
            Db.Sql("INSERT INTO reseller (RESELID, RE_NAME) VALUES (5, 'Other')");
            Db.Sql("INSERT INTO ishop_item (CODE, NAME) VALUES ('A1', 'Apple')");
            Db.Sql("INSERT INTO ishop_subitem (CODE, SUBCODE, SUBCOLOR, SUBSIZE) VALUES ('A1', 'S1', 'Red', 'XL')");
            Db.Sql("INSERT INTO menurep (MENUTYPE, MENUID, MENUDES) VALUES (1, 2, 'Main store')");
            Db.Move(1, 0, "A1", "S1", "1.5", 2, "2026-12-01 09:00:00");
            Db.Move(2, 0, "A1", "S1", "3", 2, "2026-12-02 10:00:00");
            Db.Move(2, 5, "B2", "", "4", 2, "2026-12-02 11:00:00");
        }

        [Fact]
        public void MovementViewsJoinAndFilter()
        {
            Db.New();
            movements();
            MainForm mf = new MainForm();
            Ui.Run(() => Ui.Click(mf, "menuItem6"), form =>
            {
                FormDb f = (FormDb)form;
                Assert.Equal("Current transactions", f.Text);
                // B2 (11:00) is listed before A1 (10:00), and the movement given 1 as first
                // Db.Move argument does not appear in this view.
                Assert.Equal(new[] { "B2", "A1" }, column(f, "ICODE"));
                DataRow r = ((DataTable)Ui.Get<DataGrid>(f, "dataGrid1").DataSource).Rows[1];
                // The joins supply the item name, subitem colour and size, menurep description and
                // reseller name. decimal equality ignores scale, so IQUA is only checked to be the
                // decimal 3.
                Assert.Equal(new object[] { "Apple", "Red", "XL", "Main store", "Me", 3.0000m },
                    new[] { r["NAME"], r["SUBCOLOR"], r["SUBSIZE"], r["MENUDES"], r["RE_NAME"], r["IQUA"] });
                Assert.True(Ui.Get<MenuItem>(f, "menuDel").Enabled);
            });
            Ui.Run(() => Ui.Click(mf, "menuItem7"), f => Assert.Equal(new[] { "1" }, column((FormDb)f, "FTRANID")));
            Ui.Get<TextBox>(mf, "textBoxCode").Text = "A1";
            // With A1 in textBoxCode, menuItem9 shows only FTRANID 2, and menuItem10 shows 2 then
            // 1.
            Ui.Run(() => Ui.Click(mf, "menuItem9"), f => Assert.Equal(new[] { "2" }, column((FormDb)f, "FTRANID")));
            Ui.Run(() => Ui.Click(mf, "menuItem10"), f => Assert.Equal(new[] { "2", "1" }, column((FormDb)f, "FTRANID")));
            Ui.Get<TextBox>(mf, "textBoxCode").Text = "Z9";
            // A code with no movements opens no grid to check, and Ui.Run yields just the single
            // message.
            Assert.Equal(new[] { "Δεν υπάρχουν εγγραφές!" }, Ui.Run(() => Ui.Click(mf, "menuItem10")));
        }

        [Fact]
        public void DeleteOnlyOwnMovement()
        {
            Db.New();
            movements();
            List<string> messages = Ui.Run(() => Ui.Click(new MainForm(), "menuItem6"), form =>
            {
                FormDb f = (FormDb)form;
                DataGrid g = Ui.Get<DataGrid>(f, "dataGrid1");
                // Row 0 is the B2 movement, given reseller 5. Deleting it leaves the grid as it
                // was and produces the message asserted after Ui.Run.
                g.CurrentRowIndex = 0;
                Ui.Get<MenuItem>(f, "menuDel").PerformClick();
                Assert.Equal(new[] { "B2", "A1" }, column(f, "ICODE"));
                g.CurrentRowIndex = 1;
                Ui.Get<MenuItem>(f, "menuDel").PerformClick();
                Assert.Equal(new[] { "B2" }, column(f, "ICODE"));
            });
            Assert.Equal(new[] { "Δεν μπορώ να διαγράψω κίνηση άλλου χειριστή!" }, messages);
            // Two of the three rows remain and the A1 row with FTRANID 2 is gone, so the second
            // delete reached the database and not only the grid.
            Assert.Equal(2, Db.Scalar("SELECT COUNT(*) FROM ishop_transact"));
            Assert.Equal(0, Db.Scalar("SELECT COUNT(*) FROM ishop_transact WHERE FTRANID=2 AND ICODE='A1'"));
        }
    }
}
