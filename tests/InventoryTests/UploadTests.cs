/*
 * Tests the web upload of Send data against a local host that keeps its data in a SQLite file.
 * Host starts once per process: it routes HTTP through http_proxy, accepts only that host's
 * certificate and seeds a reseller row. Each test logs in with Master's static settings, inserts
 * three movements under resellers 3 and 4 and sends them with Delete on. The tests then compare
 * the rows the host received and the rows left in ishop_transact. The host's database is shared,
 * so tests clear what they read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using Xunit;
using com.bratanix.stubs;

namespace com.bratanix.tests
{
    /// <summary>
    /// The web host stand-in, started once on a free loopback port, which http_proxy names;
    /// it has a reseller 100 / "secret" of agent 7. This test process trusts its certificate.
    /// </summary>
    static class Host
    {
        /// <summary>
        /// Static field initializers run in text order before the static constructor body: DbFile
        /// exists before the host opens it, and Address is built only after Port is known.
        /// </summary>
        public static readonly string DbFile = Path.Combine(Path.GetTempPath(), "host-" + Guid.NewGuid().ToString("N") + ".db");
        static readonly HostStandIn standIn = HostStandIn.Start(0, DbFile);
        public static readonly string Address = "127.0.0.1:" + standIn.Port;

        static Host()
        {
            // This check applies to the whole process. A certificate is accepted only if its hash
            // matches the host's own.
            ServicePointManager.ServerCertificateValidationCallback = (s, c, ch, e) => c.GetCertHashString() == standIn.Certificate.GetCertHashString();
            Environment.SetEnvironmentVariable("http_proxy", "http://" + Address);
            // Reseller 100 with password secret and agent 7. login and AgentIdComesFromTheHost
            // rely on these values.
            Query("INSERT INTO reseller VALUES (100, 'secret', 7)");
        }

        public static object Query(string sql)
        {
            // Each call opens its own connection and returns the first column of the first row.
            // SQLite gives COUNT(*) back as a long, hence 2L below.
            using (SqliteConnection c = new SqliteConnection("Data Source=" + DbFile))
            {
                c.Open();
                SqliteCommand cmd = c.CreateCommand();
                cmd.CommandText = sql;
                return cmd.ExecuteScalar();
            }
        }
    }

    public class UploadTests
    {
        static List<string> send(int concentration)
        {
            return Ui.Run(() => Ui.Click(new MainForm(), "menuItem12"), f =>
            {
                Ui.Get<RadioButton>(f, "radioButton" + concentration).Checked = true;
                Ui.Get<CheckBox>(f, "checkBoxDel").Checked = true;
                // button1 uploads over the web, where button2 exports to a file. Delete on success
                // is set.
                Ui.Get<Button>(f, "button1").PerformClick();
            });
        }

        static void login(string password)
        {
            Db.New();
            // Reading Host.Address starts the host on first use.
            Master.hostIP = Host.Address;
            Master.syncUsr = "100";
            Master.syncPwd = password;
            Db.Move(1, 3, "A1", "S1", "1.5", 2, "2026-12-01 09:00:00");
            Db.Move(2, 4, "B2", "S2", "3", 2, "2026-12-02 10:00:00");
            Db.Move(2, 4, "C3", "S3", "4", 5, "2026-12-02 11:00:00");
        }

        [Fact]
        public void SendWebDeliversEachTransactionFile()
        {
            login("secret");
            // The received table outlives each test, so it is emptied before counting.
            Host.Query("DELETE FROM received");
            Assert.Empty(send(1));
            // ULOGIN carries the RESELID of the movement (3 for A1), and the other columns are
            // sent unchanged.
            Assert.Equal("3;A1;S1;PCS;1.5;2026-12-01 09:00:00;2;R1", Host.Query(
                "SELECT ULOGIN||';'||ICODE||';'||ISUBCODE||';'||IUNIT||';'||IQUA||';'||ITRANSDAYTI||';'||IWAREHOUSE||';'||IPOSITION FROM received WHERE ICODE='A1'"));
            Assert.Equal(2L, Host.Query("SELECT COUNT(*) FROM received WHERE ULOGIN='4'"));
            Assert.Equal(0, Db.Scalar("SELECT COUNT(*) FROM ishop_transact"));
        }

        [Fact]
        public void RefusedUploadsKeepTheMovements()
        {
            login("wrong");
            // Grouping is refused for web upload and nothing is sent.
            Assert.Equal(new[] { "Concentration allowed only for ASCII export!" }, send(2));
            // A wrong password gives two identical errors, the same count as the FTRANID values 1
            // and 2.
            Assert.Equal(new[] { "ERR=Wrong login or password\n", "ERR=Wrong login or password\n" }, send(1));
            // Port 1 is expected to refuse the connection. Two messages result, and all three rows
            // stay.
            Master.hostIP = "127.0.0.1:1";
            Master.syncPwd = "secret";
            Assert.Equal(2, send(1).Count);
            Assert.Equal(3, Db.Scalar("SELECT COUNT(*) FROM ishop_transact"));
        }

        [Fact]
        public void AgentIdComesFromTheHost()
        {
            login("wrong");
            // With the private cache set to -1, reading agentId contacts the host. A wrong
            // password shows one error and leaves -1, while the right one returns 7 from the
            // seeded row.
            typeof(Master).GetField("_agentId", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, -1);
            int id = 0;
            Assert.Equal(new[] { "ERR=Wrong login or password\n" }, Ui.Run(() => id = Master.agentId));
            Assert.Equal(-1, id);
            Master.syncPwd = "secret";
            Assert.Equal(7, Master.agentId);
        }
    }
}
