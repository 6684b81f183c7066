/*
 * xUnit tests for the settings dialog and for the about and folder dialogs it leads to. Each test
 * gets its own main form and a temporary folder holding a subfolder sotto and an empty file.txt,
 * both removed in Dispose. Modal windows are answered by callbacks set before the click that opens
 * them: Gui.Quando for a form matching a predicate and Gui.MessageBox for a message box, with
 * Gui.Verifica called after the click. The settings dialog itself is shown modeless, so the test
 * can set its controls and press its menu items directly.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using MobileTFTP.Properties;
using MobileTFTP.TftpProtocol;
using MobileTFTP.Util;
using Xunit;

namespace MobileTFTP.Tests
{
    public class FormSettingsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a distinct folder and a
        /// distinct form.
        /// </summary>
        readonly string cartella = Path.Combine(Path.GetTempPath(), "tftp-" + Guid.NewGuid().ToString("N"));
        readonly FormMobileTFTP f = Gui.Principale();

        public FormSettingsTests()
        {
            Directory.CreateDirectory(Path.Combine(cartella, "sotto"));
            File.WriteAllText(Path.Combine(cartella, "file.txt"), "");
        }

        public void Dispose()
        {
            f.Dispose();
            Directory.Delete(cartella, true);
        }

        static T C<T>(object o, string nome) { return Gui.Campo<T>(o, nome); }

        /// <summary>
        /// Show returns at once, unlike ShowDialog, so the test keeps control while the dialog is
        /// open.
        /// </summary>
        FormSettings Impostazioni()
        {
            FormSettings dlg = new FormSettings(f);
            dlg.Show();
            return dlg;
        }

        [Fact]
        public void SettingsButtonAsksToStopARunningServer()
        {
            // la porta deve stare nell'intervallo del dialogo, fino a 1024
            f.tftpServer.IPAddress = IPAddress.Loopback;
            // Counts down from 1024 until a port starts, skipping any already in use, so the value
            // stays within the dialog's range.
            for (int porta = 1024; !f.tftpServer.IsRunning; porta--)
            {
                f.tftpServer.Port = porta;
                f.tftpServer.Start();
            }
            // No must come first, since it leaves the server running for the Yes round. No keeps
            // the server running and opens the dialog with OK disabled; Yes stops the server and
            // enables OK.
            foreach (string risposta in new[] { "No", "Yes" })
            {
                string domanda = null;
                bool ok = false;
                Gui.MessageBox(risposta, t => domanda = t);
                Gui.Quando(x => x is FormSettings, x =>
                {
                    ok = C<MenuItem>(x, "menuItemOk").Enabled;
                    C<MenuItem>(x, "menuItemCancel").PerformClick();
                });
                Gui.Premi(f, "toolBarButtonConfig");
                Gui.Verifica();
                Assert.Equal(Resources.StopServQ, domanda);
                Assert.Equal(risposta == "Yes", ok);
                Assert.Equal(risposta == "No", f.tftpServer.IsRunning);
            }
        }

        [Fact]
        public void OkAppliesAndSavesEveryValueAndCancelChangesNothing()
        {
            string log = Path.Combine(cartella, "tftp.log");
            FormSettings dlg = Impostazioni();
            // The any address is listed and selected, matching the saved default 0.0.0.0.
            Assert.Contains(IPAddress.Any, C<ComboBox>(dlg, "comboBoxIp").Items.Cast<object>());
            Assert.Equal(IPAddress.Any, C<ComboBox>(dlg, "comboBoxIp").SelectedItem);
            Assert.Equal(69, C<NumericUpDown>(dlg, "numericUpDownPort").Value);
            Assert.True(C<CheckBox>(dlg, "checkBoxWrite").Checked);
            Assert.False(C<CheckBox>(dlg, "checkBoxOverWrite").Checked);

            C<NumericUpDown>(dlg, "numericUpDownPort").Value = 1000;
            C<NumericUpDown>(dlg, "numericUpDownRetTimeout").Value = 3;
            C<NumericUpDown>(dlg, "numericUpDownConTimeout").Value = 20;
            C<TextBox>(dlg, "textBoxPath").Text = cartella;
            // With write unchecked, only Read permission remains.
            C<CheckBox>(dlg, "checkBoxWrite").Checked = false;
            C<NumericUpDown>(dlg, "numericUpDownLog").Value = 50;
            C<CheckBox>(dlg, "checkBoxLogToFile").Checked = true;
            C<TextBox>(dlg, "textBoxLogFile").Text = log;
            C<NumericUpDown>(dlg, "numericUpDownMaxK").Value = 200;
            C<CheckBox>(dlg, "checkBoxUseOptions").Checked = false;
            C<MenuItem>(dlg, "menuItemOk").PerformClick();

            Assert.Equal(DialogResult.OK, dlg.DialogResult);
            Action<FormMobileTFTP> applicati = x =>
            {
                Assert.Equal(1000, x.tftpServer.Port);
                Assert.Equal(3, x.tftpServer.PacketTimeout);
                Assert.Equal(20, x.tftpServer.Timeout);
                Assert.Equal(cartella, x.tftpServer.Directory);
                Assert.Equal(Server.Access.Read, x.tftpServer.Permission);
                Assert.Equal(50, x.logEntries);
                Assert.Equal(200, x.logMax);
                // OK must also open the log at the chosen path.
                Assert.Equal(log, ((FileStream)x.log.BaseStream).Name);
                Assert.False(x.tftpServer.UseOptions);
            };
            applicati(f);

            // A second dialog shows the log file box enabled, and cancelling it leaves the port at
            // 1000.
            dlg = Impostazioni();
            Assert.True(C<TextBox>(dlg, "textBoxLogFile").Enabled);
            C<NumericUpDown>(dlg, "numericUpDownPort").Value = 900;
            C<MenuItem>(dlg, "menuItemCancel").PerformClick();
            Assert.Equal(1000, f.tftpServer.Port);
            Gui.Premi(f, "toolBarButtonClose");

            // il prossimo avvio carica i valori salvati
            FormMobileTFTP dopo = Gui.Principale(false);
            // A new start must read back every value that OK saved.
            applicati(dopo);
            Gui.Premi(dopo, "toolBarButtonClose");
        }

        [Fact]
        public void OkKeepsAStoredAddressThatIsNotListed()
        {
            // An address outside the dialog's list survives OK and is saved as it is.
            IPAddress salvato = IPAddress.Parse("127.0.0.2");
            f.tftpServer.IPAddress = salvato;
            FormSettings dlg = Impostazioni();
            C<TextBox>(dlg, "textBoxPath").Text = cartella;
            C<MenuItem>(dlg, "menuItemOk").PerformClick();
            Assert.Equal(salvato, f.tftpServer.IPAddress);
            Assert.Equal("127.0.0.2", Gui.Salvato("ip"));
        }

        [Fact]
        public void OkWithAMissingFolderShowsWrongWorkDirAndStaysOpen()
        {
            FormSettings dlg = Impostazioni();
            // A missing folder stops OK: the message is shown, the dialog stays open, and neither
            // the port nor its saved value changes.
            C<TextBox>(dlg, "textBoxPath").Text = Path.Combine(cartella, "manca");
            C<NumericUpDown>(dlg, "numericUpDownPort").Value = 1000;
            string testo = null;
            Gui.MessageBox("OK", t => testo = t);
            C<MenuItem>(dlg, "menuItemOk").PerformClick();
            Gui.Verifica();
            Assert.Equal(Resources.wrongWorkDir, testo);
            Assert.True(dlg.Visible);
            Assert.Equal(69, f.tftpServer.Port);
            Assert.Equal(69, Gui.Salvato("port"));
            dlg.Close();
        }

        [Fact]
        public void LogToFileEnablesItsControlsAndSaveLogFillsTheBox()
        {
            FormSettings dlg = Impostazioni();
            // These four controls are enabled only while the log-to-file box is checked.
            string[] nomi = { "textBoxLogFile", "buttonSaveLog", "label8", "numericUpDownMaxK" };
            Assert.All(nomi, n => Assert.False(C<Control>(dlg, n).Enabled));
            C<CheckBox>(dlg, "checkBoxLogToFile").Checked = true;
            Assert.All(nomi, n => Assert.True(C<Control>(dlg, n).Enabled));

            string log = Path.Combine(cartella, "nuovo.log");
            // The save dialog is found by its type name; its editable combo box takes the path
            // before Save is clicked.
            Gui.Quando(x => x.GetType().Name == "DialogForm", x =>
            {
                x.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = log;
                x.Controls.OfType<Button>().First(b => b.Text == "Save").PerformClick();
            });
            C<TabControl>(dlg, "tabControl").SelectedIndex = 2;
            C<Button>(dlg, "buttonSaveLog").PerformClick();
            Gui.Verifica();
            Assert.Equal(log, C<TextBox>(dlg, "textBoxLogFile").Text);
            dlg.Close();
        }

        [Fact]
        public void ClipboardMenuActsOnTheFocusedBox()
        {
            FormSettings dlg = Impostazioni();
            C<TabControl>(dlg, "tabControl").SelectedIndex = 1;
            TextBox path = C<TextBox>(dlg, "textBoxPath");
            C<TextBox>(dlg, "textBoxLogFile").Text = "log";
            path.Text = "/tmp/cartella";
            path.Focus();
            Gui.Attendi(() => path.Focused);

            // Select(5, 8) covers cartella in /tmp/cartella. Cut then leaves /tmp/ in the box,
            // with the clipboard still holding cartella.
            path.Select(5, 8);
            C<MenuItem>(dlg, "menuItemCopy").PerformClick();
            Assert.Equal("cartella", Clipboard.GetText());
            C<MenuItem>(dlg, "menuItemCut").PerformClick();
            Assert.Equal("/tmp/", path.Text);
            // With nothing selected, Copy leaves the clipboard as it was, so Paste at position 0
            // gives cartella/tmp/.
            C<MenuItem>(dlg, "menuItemCopy").PerformClick();
            path.Select(0, 0);
            C<MenuItem>(dlg, "menuItemPaste").PerformClick();
            Assert.Equal("cartella/tmp/", path.Text);
            // Select(8, 5) covers the trailing /tmp/, which Delete removes; the other box stays
            // untouched.
            path.Select(8, 5);
            C<MenuItem>(dlg, "menuItemDelete").PerformClick();
            Assert.Equal("cartella", path.Text);
            Assert.Equal("log", C<TextBox>(dlg, "textBoxLogFile").Text);
            dlg.Close();
        }

        [Fact]
        public void TabPagesScrollContentLargerThanThePage()
        {
            FormSettings dlg = Impostazioni();
            AutoScrollTabPage pagina = C<AutoScrollTabPage>(dlg, "tabPage1");
            VScrollBar barra = C<VScrollBar>(pagina, "vScrollBar");
            Panel contenuto = C<Panel>(pagina, "pannellos");

            // At 150 pixels the content no longer fits, so the bar appears and a value of 30
            // shifts the panel up by 30. At 320 the bar hides again and the panel returns to 0.
            dlg.Size = new Size(240, 150);
            Assert.True(barra.Visible);
            barra.Value = 30;
            Assert.Equal(-30, contenuto.Top);

            dlg.Size = new Size(300, 320);
            Assert.False(barra.Visible);
            Assert.Equal(0, contenuto.Top);
            dlg.Close();
        }

        [Fact]
        public void AboutShowsTheNameAndVersion()
        {
            string nome = null, versione = null;
            Gui.Quando(x => x is FormAbout, x =>
            {
                nome = C<Label>(x, "labelNome").Text;
                versione = C<Label>(x, "labelVersione").Text;
                C<MenuItem>(x, "menuItemOk").PerformClick();
            });
            Gui.Premi(f, "toolBarButtonAbout");
            Gui.Verifica();
            Assert.Equal("MobileTFTP", nome);
            // Contains rather than Equal, because the label puts Versione before the number.
            Assert.Contains(typeof(FormAbout).Assembly.GetName().Version.ToString(), versione);
        }

        /// <summary>
        /// Answers the next plain Form, the input box window, by filling its only text box and
        /// pressing OK.
        /// </summary>
        static void InputBox(string nome)
        {
            Gui.Quando(x => x.GetType() == typeof(Form), x =>
            {
                x.Controls.OfType<TextBox>().Single().Text = nome;
                x.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
            });
        }

        [Fact]
        public void BrowseOpensAtTheFolderAndCreatesNewFolders()
        {
            FormSettings dlg = Impostazioni();
            TextBox path = C<TextBox>(dlg, "textBoxPath");
            path.Text = cartella;
            C<TabControl>(dlg, "tabControl").SelectedIndex = 1;
            string aperta = null, errore = null;

            // Annulla: la cartella resta quella di prima
            Gui.Quando(x => x is FolderBrowserForm, x =>
            {
                // The browser must open with cartella selected; choosing sotto and then cancelling
                // leaves the path box unchanged.
                TreeNode scelta = C<TreeView>(x, "treeView").SelectedNode;
                aperta = (string)scelta.Tag;
                scelta.Expand();
                C<TreeView>(x, "treeView").SelectedNode = scelta.Nodes.Cast<TreeNode>().Single(n => n.Text == "sotto");
                C<MenuItem>(x, "menuItemCancel").PerformClick();
            });
            C<Button>(dlg, "buttonBrowse").PerformClick();
            Gui.Verifica();
            Assert.Equal(cartella, aperta);
            Assert.Equal(cartella, path.Text);

            // Creating file.txt fails because a file already has that name, and the error message
            // is shown. nuova is then created under the selected cartella and selected, and OK
            // returns it into the path box.
            Gui.Quando(x => x is FolderBrowserForm, x =>
            {
                InputBox("file.txt");
                Gui.MessageBox("OK", t => errore = t);
                C<MenuItem>(x, "menuItemNewFolder").PerformClick();
                InputBox("nuova");
                C<MenuItem>(x, "menuItemNewFolder").PerformClick();
                C<MenuItem>(x, "menuItemOk").PerformClick();
            });
            C<Button>(dlg, "buttonBrowse").PerformClick();
            Gui.Verifica();
            Assert.Equal(String.Format(Resources.StringErrorcreatingfolder, "file.txt"), errore);
            Assert.True(File.Exists(Path.Combine(cartella, "file.txt")));
            Assert.True(Directory.Exists(Path.Combine(cartella, "nuova")));
            Assert.Equal(Path.Combine(cartella, "nuova"), path.Text);
            dlg.Close();
        }
    }
}
