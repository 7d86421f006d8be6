/*
 * Tests the licence dialog opened by cOF_LICENSE.show_form, with Ui.Run answering its windows. The
 * tests paste malformed licence texts and check the refusal messages, and they write a request
 * file and read a licence file through the form's file dialogs. They also send a request to the
 * licence server, read a licence from the registry or from a load handler, and switch the dialog's
 * language. The registry lives in a per-run temporary folder, and some tests write keys that
 * others read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace com.bratanix.tests
{
    public class LicenseTests
    {
        /// <summary>
        /// A static constructor runs before the first test of the class creates an instance, so the
        /// variable is set before any Registry call.
        /// </summary>
        static LicenseTests()
        {
            // mono's registry in a folder of the tests' own
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "registry-" + Guid.NewGuid().ToString("N")));
        }

        /// <summary>
        /// Runs show_form inside Ui.Run, appends every message box text to messages and returns
        /// show_form's result. A non-null load selects the overload that takes an event handler.
        /// </summary>
        static cOF_LICRET show(bool always, int lang, Action<Form> onForm, List<string> messages, EventHandler load = null)
        {
            cOF_LICRET ret = cOF_LICRET.Ok;
            messages.AddRange(Ui.Run(() => ret = load == null
                ? cOF_LICENSE.show_form(always, lang, "InventoryCE", "1.0", null, null)
                : cOF_LICENSE.show_form(always, lang, "InventoryCE", "1.0", null, null, load, null),
                onForm));
            return ret;
        }

        // A field of the licence text under a zero key: its length, then its bytes, in hex.
        static string field(string s)
        {
            // For example, "ID" becomes "02ID" and then hex 30324944. The length is two hex
            // digits, so the helper fits strings of up to 255 characters.
            string hex = BitConverter.ToString(Encoding.ASCII.GetBytes(s.Length.ToString("X2") + s)).Replace("-", "");
            return hex;
        }

        /// <summary>
        /// 256 '0' characters, placed in front of each crafted field sequence.
        /// </summary>
        static readonly string key = new string('0', 256);

        [Fact]
        public void DecoderRefusesBadLicenses()
        {
            List<string> messages = new List<string>();
            cOF_LICRET ret = show(false, 0, f =>
            {
                // Five texts, each pasted and checked with cm4. They are, in order: too short; 300
                // characters; two fields followed by an empty length; a field whose stated length
                // exceeds its data; and five well-formed fields with a trailing byte, which should
                // fail only on the checksum.
                foreach (string text in new[] { "ABC", new string('z', 300), key + field("A") + field("B") + "00", key + "3039414243",
                    key + field("ID") + field("P") + field("V") + field("0") + field("T") + "1" })
                {
                    Ui.Get<TextBox>(f, "textBoxLic").Text = text;
                    Ui.Click(f, "cm4");
                }
            }, messages);
            // No text was accepted, so closing the dialog returns Expired.
            Assert.Equal(cOF_LICRET.Expired, ret);
            Assert.Equal(5, messages.Count);
            Assert.Equal("The license text is too short!", messages[0]);
            // The 300-character text draws a message that differs from the other four. Its wording
            // is not fixed here.
            Assert.DoesNotContain(messages[1], new[] { messages[0], messages[2], messages[3], messages[4] });
            Assert.Equal(new[] { "The license has no field length!", "License field data missing!", "The license checksum is wrong!" }, messages.Skip(2));
            // No refused text may be stored as the License value.
            Assert.Null(Registry.LocalMachine.CreateSubKey("SOFTWARE\\ZALTALIN Hellas\\InventoryCE\\1.0").GetValue("License"));
        }

        [Fact]
        public void ImportAndExportFiles()
        {
            string dir = Path.Combine(Path.GetTempPath(), "lic-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllLines(Path.Combine(dir, "in.txt"), new[] { "0A1B", "2C3D" });
            Registry.LocalMachine.CreateSubKey("SOFTWARE\\ZALTALIN HELLAS").SetValue("Device ID", "DEV-7");
            FileDialog pending = null;
            string imported = null;
            show(false, 0, f =>
            {
                // The callback is called again for each file dialog that opens while a click is
                // still running. The pending field tells it which dialog this is: save gets
                // request.txt and open gets in.txt.
                if (pending != null) { Ui.Answer(pending, Path.Combine(dir, pending is SaveFileDialog ? "request.txt" : "in.txt")); return; }
                pending = Ui.Get<FileDialog>(f, "saveFileDialog1");
                Ui.Click(f, "cm3");
                pending = Ui.Get<FileDialog>(f, "openFileDialog1");
                Ui.Click(f, "cm1");
                imported = Ui.Get<TextBox>(f, "textBoxLic").Text;
                pending = null;
            }, new List<string>());
            // The request file holds the program name, the version and the Device ID written
            // above, one key=value pair per line, with the keys spelled as shown.
            Assert.Equal(new[] { "prog=InventoryCE", "verion=1.0", "devid=DEV-7" }, File.ReadAllLines(Path.Combine(dir, "request.txt")));
            // The lines of the imported file are joined with no separator.
            Assert.Equal("0A1B2C3D", imported);
        }

        [Fact]
        public void LicenseServerRefuses()
        {
            // Reading Host.Address runs Host's static constructor, which sets the proxy and the
            // certificate check before the request is made.
            Assert.NotNull(Host.Address);
            List<string> messages = new List<string>();
            show(false, 0, f =>
            {
                // cm2 asks the licence server. The refusal moves the form to the second tab, shows
                // REFUSED, leaves the licence box empty and disables buttonApp.
                Ui.Click(f, "cm2");
                Assert.Equal(1, Ui.Get<TabControl>(f, "tabControl1").SelectedIndex);
                Assert.Equal("REFUSED", Ui.Get<TextBox>(f, "textBoxStatus").Text);
                Assert.Equal("", Ui.Get<TextBox>(f, "textBoxLicSrc").Text);
                Assert.False(Ui.Get<Button>(f, "buttonApp").Enabled);
                // This Close does not end the dialog: it returns to the first tab and stays
                // visible.
                f.Close();
                Assert.Equal(0, Ui.Get<TabControl>(f, "tabControl1").SelectedIndex);
                Assert.True(f.Visible);
            }, messages);
            // Exactly one message box appears over the whole run, naming the program and version
            // that have no licence.
            Assert.Single(messages);
            Assert.StartsWith("No license is given for InventoryCE 1.0", messages[0]);
        }

        [Fact]
        public void StoredLicenseIsReadBothWays()
        {
            Registry.LocalMachine.CreateSubKey("SOFTWARE\\ZALTALIN Hellas\\InventoryCE\\1.0").SetValue("License", "ABC");
            List<string> messages = new List<string>();
            string shown = null;
            // Opened with always set to true, the form shows the License value stored in the
            // registry. The key is removed afterwards so that later tests start without it.
            show(true, 0, f => shown = Ui.Get<TextBox>(f, "textBoxLic").Text, messages);
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\ZALTALIN Hellas");
            Assert.Equal("ABC", shown);

            object sender = null;
            // The load handler receives the LicForm as sender. What it sets in License is what the
            // text box shows when onForm reads it.
            show(false, 0, f => shown = Ui.Get<TextBox>(f, "textBoxLic").Text, messages, (s, e) =>
            {
                sender = s;
                ((LicForm)s).License = "DEF";
            });
            Assert.IsType<LicForm>(sender);
            Assert.Equal("DEF", shown);
            // Both texts are three characters long, so each run records one too-short message.
            Assert.Equal(new[] { "The license text is too short!", "The license text is too short!" }, messages);
        }

        [Fact]
        public void GreekTextsAndLanguageSwitch()
        {
            List<string> texts = new List<string>();
            // Language 1 builds the dialog in Greek. UpdateLanguage(0) then retitles the form that
            // is already open.
            show(false, 1, f =>
            {
                texts.Add(f.Text);
                texts.Add(Ui.Get<Button>(f, "buttonOK").Text);
                texts.Add(Ui.Get<Label>(f, "label2").Text);
                cOF_LICENSE.UpdateLanguage(0);
                texts.Add(f.Text);
            }, new List<string>());
            Assert.Equal(new[] { "Αδεια Χρήσης", "Αποδοχή", "Νέα άδεια", "License" }, texts);
        }
    }
}
