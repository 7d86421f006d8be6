using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace com.bratanix.tests
{
    /// <summary>
    /// Drives the program's forms: reads their private controls and answers the modal windows
    /// that a click opens.
    /// </summary>
    static class Ui
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public static T Get<T>(object o, string name)
        {
            Type t = o.GetType();
            while (t.GetField(name, Any) == null) t = t.BaseType;
            return (T)t.GetField(name, Any).GetValue(o);
        }

        public static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, Any).Invoke(o, args);
        }

        public static void Click(object form, string menuItem)
        {
            Get<MenuItem>(form, menuItem).PerformClick();
        }

        /// <summary>
        /// Runs act. Each message box it shows is recorded and closed; each other window that
        /// opens is handed to onForm, and closed after it, unless onForm closed it.
        /// </summary>
        public static List<string> Run(Action act, Action<Form> onForm = null)
        {
            List<string> messages = new List<string>();
            HashSet<Form> seen = new HashSet<Form>();
            Exception failed = null;
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (!f.Visible || !seen.Add(f)) continue;
                    if (f.GetType().Name == "MessageBoxForm")
                    {
                        messages.Add(Get<string>(f, "msgbox_text"));
                        f.Close();
                        continue;
                    }
                    // Handed on from the message loop, not from the tick, so that the timer
                    // still ticks in the modal windows that onForm opens.
                    f.BeginInvoke(new MethodInvoker(delegate
                    {
                        try { if (onForm != null) onForm(f); }
                        catch (Exception ex) { if (failed == null) failed = ex; }
                        if (!f.IsDisposed && f.Visible) f.Close();
                    }));
                }
            };
            timer.Start();
            try { act(); }
            finally { timer.Stop(); timer.Dispose(); }
            if (failed != null) throw new Exception("in a window: " + failed.Message, failed);
            return messages;
        }

        /// <summary>
        /// Answers an open file dialog of the program with a path, as a user types it and
        /// presses the dialog's button.
        /// </summary>
        public static void Answer(FileDialog d, string path)
        {
            Get<ComboBox>(d, "fileNameComboBox").Text = path;
            Get<Button>(d, "openSaveButton").PerformClick();
        }
    }

    /// <summary>
    /// A new working folder with the program's database, as the start makes it.
    /// </summary>
    static class Db
    {
        public static string Dir;

        public static void New()
        {
            Master.disconnect();
            Dir = Path.Combine(Path.GetTempPath(), "inventory-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            Environment.CurrentDirectory = Dir;
            Master.langId = 0;
            Master.reselId = 0;
            Master.sz = new System.Drawing.Size(240, 268);
            MainForm.CreateDbTables(true);
        }

        public static void Sql(string sql)
        {
            System.Data.SqlServerCe.SqlCeCommand cmd = Master.createCommand();
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();
        }

        public static object Scalar(string sql)
        {
            System.Data.SqlServerCe.SqlCeCommand cmd = Master.createCommand();
            cmd.CommandText = sql;
            return cmd.ExecuteScalar();
        }

        public static void Move(int ftranid, int reselid, string icode, string isubcode, string iqua, int iwarehouse, string when)
        {
            Sql(string.Format("INSERT INTO ishop_transact (FTRANID, RESELID, ICODE, ISUBCODE, IUNIT, IQUA, ITRANSDAYTI, IWAREHOUSE, IPOSITION) " +
                "VALUES ({0}, {1}, '{2}', '{3}', 'PCS', {4}, '{5}', {6}, 'R1')", ftranid, reselid, icode, isubcode, iqua, when, iwarehouse));
        }
    }
}
