/*
 * Shows and edits the settings of the TFTP server held by the parent form, together with the
 * parent's logging options. The constructor copies the current server and log values into the
 * controls. OK checks the working directory, writes the control values back to parent.tftpServer
 * and the parent's log fields, opens the log file if file logging is on, and then persists
 * everything through SalvaSettaggi. Cancel closes the form without writing anything. One clipboard
 * context menu is shared by the two path text boxes and acts on whichever one has focus.
 */
namespace MobileTFTP
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Data;
    using System.Threading;
    using System.Net;
    using System.IO;
    using System.ComponentModel;
    using System.Resources;
    using Microsoft.VisualBasic;
    using Microsoft.WindowsCE.Forms;
    using MobileTFTP.TftpProtocol;
    using MobileTFTP.Util;


    /// <summary>
    /// Summary description for FormSettings.
    /// </summary>
    public class FormSettings : Form, IDisposable
    {
        #region Form Fields

        private MenuItem menuItemOk;
        private MenuItem menuItemCancel;
        private TabControl tabControl;
        private MobileTFTP.Util.AutoScrollTabPage tabPage2;
        private Button buttonBrowse;
        private TextBox textBoxPath;
        private Label label1;
        private Label label2;
        private CheckBox checkBoxOverWrite;
        private CheckBox checkBoxWrite;
        private CheckBox checkBoxRead;
        /// <summary>
        /// The owning form. The constructor reads the server and log state from it, and OK writes
        /// that state back to it.
        /// </summary>
        private FormMobileTFTP parent;
        private Label label3;
        private ComboBox comboBoxIp;
        private Label label4;
        private NumericUpDown numericUpDownPort;
        private Label label5;
        private NumericUpDown numericUpDownRetTimeout;
        private NumericUpDown numericUpDownConTimeout;
        private Label label6;
        private MobileTFTP.Util.AutoScrollTabPage tabPage3;
        private NumericUpDown numericUpDownLog;
        private Label label7;
        private Button buttonSaveLog;
        private TextBox textBoxLogFile;
        private CheckBox checkBoxLogToFile;
        private SaveFileDialog saveLogDialog;
        private NumericUpDown numericUpDownMaxK;
        private Label label8;
        private CheckBox checkBoxUseOptions;
        private InputPanel inputPanel;
        private MobileTFTP.Util.AutoScrollTabPage tabPage1;
        private ContextMenu contextMenuClip;
        private MenuItem menuItemCut;
        private MenuItem menuItemCopy;
        private MenuItem menuItemPaste;
        private MenuItem menuItemDelete;
        private MainMenu mainMenu1;

        #endregion

        /// <summary>
        /// Guards Dispose(bool) so that inputPanel and the base form are disposed only once,
        /// however many times Dispose is called.
        /// </summary>
        private bool disposed = false;

        /// Constructors and Destructors

        public FormSettings(FormMobileTFTP parent)
        {
            // This is stored before anything else because the constructor and the Load and OK
            // handlers all reach the server through it.
            this.parent = parent;

            InitializeComponent();

            // These are set after InitializeComponent, because the tab pages do not exist before
            // that call.
            this.tabPage1.AutoScrollSize = new Size(233, 203);
            this.tabPage2.AutoScrollSize = new Size(239, 152);
            this.tabPage3.AutoScrollSize = new Size(238, 150);

            // Interfacce
            comboBoxIp.Items.Add(IPAddress.Any);
            IPHostEntry ipEntry = null;

            // A failed host lookup is ignored. The list then holds only IPAddress.Any, plus the
            // server's current address added below.
            try
            {
                ipEntry = Dns.Resolve(Dns.GetHostName());
            }
            catch (Exception )
            {
            }

            if (ipEntry != null)
            {
                foreach (IPAddress ipAddress in ipEntry.AddressList)
                {
                    comboBoxIp.Items.Add(ipAddress);
                }
            }

            // An address that is no longer listed (the lookup failed or the address changed) is
            // added, so that it stays selected and OK never reads a null address.
            if (!comboBoxIp.Items.Contains(parent.tftpServer.IPAddress))
                comboBoxIp.Items.Add(parent.tftpServer.IPAddress);
            comboBoxIp.SelectedItem = parent.tftpServer.IPAddress;

            // NumericUpDown rejects a Value outside Minimum..Maximum. Those ranges are set in
            // InitializeComponent: port 1..1024, packet timeout 1..10 and connection timeout
            // 1..30.
            numericUpDownPort.Value = parent.tftpServer.Port;
            numericUpDownRetTimeout.Value = parent.tftpServer.PacketTimeout;
            numericUpDownConTimeout.Value = parent.tftpServer.Timeout;

            // Cartella
            textBoxPath.Text = parent.tftpServer.Directory == null ? "" : parent.tftpServer.Directory;

            // Permessi
            checkBoxRead.Checked = (parent.tftpServer.Permission & Server.Access.Read) != 0;
            // Each box tests one bit of the flags value. For example, Read|Write checks Read and
            // Write and leaves OverWrite clear.
            checkBoxWrite.Checked = (parent.tftpServer.Permission & Server.Access.Write) != 0;
            checkBoxOverWrite.Checked = (parent.tftpServer.Permission & Server.Access.OverWrite) != 0;

            // Log
            numericUpDownLog.Value = parent.logEntries;
            // Setting Checked raises CheckedChanged when the value changes. That enables the
            // log-file controls to match the stored flag.
            checkBoxLogToFile.Checked = parent.logToFile;
            // The path is read back from the FileStream under the parent's open log writer. It is
            // empty when no log is open.
            textBoxLogFile.Text = parent.log == null ? "" : ((FileStream) parent.log.BaseStream).Name;
            // This value must lie in 10..1000, the range set on numericUpDownMaxK.
            numericUpDownMaxK.Value = parent.logMax;

            checkBoxUseOptions.Checked = parent.tftpServer.UseOptions;
        }

        /// <summary>
        /// Server values are read from parent.tftpServer, so this must run after OK has applied
        /// them. Log values are read straight from the controls.
        /// </summary>
        private void SalvaSettaggi()
        {
            this.parent.settaggi.Salva(FormMobileTFTP.IP, this.parent.tftpServer.IPAddress.ToString(), OpenNETCF.Win32.RegistryValueKind.String);
            this.parent.settaggi.Salva(FormMobileTFTP.PORT, this.parent.tftpServer.Port, OpenNETCF.Win32.RegistryValueKind.DWord);
            this.parent.settaggi.Salva(FormMobileTFTP.PACKET_TIMEOUT, this.parent.tftpServer.PacketTimeout, OpenNETCF.Win32.RegistryValueKind.DWord);
            this.parent.settaggi.Salva(FormMobileTFTP.TIMEOUT, this.parent.tftpServer.Timeout, OpenNETCF.Win32.RegistryValueKind.DWord);
            this.parent.settaggi.Salva(FormMobileTFTP.WORKING_DIR, this.parent.tftpServer.Directory == null ? "" : this.parent.tftpServer.Directory, OpenNETCF.Win32.RegistryValueKind.String);
            this.parent.settaggi.Salva(FormMobileTFTP.PERMISSIONS, this.parent.tftpServer.Permission, OpenNETCF.Win32.RegistryValueKind.DWord);
            this.parent.settaggi.Salva(FormMobileTFTP.LOG_ENTRIES, Convert.ToInt32(this.numericUpDownLog.Value), OpenNETCF.Win32.RegistryValueKind.DWord);
            // Booleans are stored with the DWord value kind.
            this.parent.settaggi.Salva(FormMobileTFTP.LOG_FILE_ENABLED, this.checkBoxLogToFile.Checked, OpenNETCF.Win32.RegistryValueKind.DWord);
            // The file name and size limit are written only while file logging is on, so any
            // previously stored values are kept when it is off.
            if (this.checkBoxLogToFile.Checked)
            {
                this.parent.settaggi.Salva(FormMobileTFTP.LOG_FILE, this.textBoxLogFile.Text, OpenNETCF.Win32.RegistryValueKind.String);
                this.parent.settaggi.Salva(FormMobileTFTP.LOG_FILE_MAX, Convert.ToInt32(this.numericUpDownMaxK.Value), OpenNETCF.Win32.RegistryValueKind.DWord);
            }
            this.parent.settaggi.Salva(FormMobileTFTP.USE_OPTIONS, this.checkBoxUseOptions.Checked, OpenNETCF.Win32.RegistryValueKind.DWord);
        }

        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // inputPanel is not added to Controls, so it is disposed here explicitly.
                    this.inputPanel.Dispose();
                }
                
                base.Dispose(disposing);
            }
            disposed = true;
        }

        void IDisposable.Dispose()
        {
            // Component.Dispose() calls the Dispose(bool) override above with true.
            base.Dispose();
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// All layout, text and visibility come from the form's resources. Only the numeric ranges,
        /// defaults and event wiring are written here.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FormSettings));
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItemOk = new System.Windows.Forms.MenuItem();
            this.menuItemCancel = new System.Windows.Forms.MenuItem();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPage1 = new MobileTFTP.Util.AutoScrollTabPage();
            this.checkBoxUseOptions = new System.Windows.Forms.CheckBox();
            this.numericUpDownConTimeout = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.numericUpDownRetTimeout = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.numericUpDownPort = new System.Windows.Forms.NumericUpDown();
            this.comboBoxIp = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tabPage2 = new MobileTFTP.Util.AutoScrollTabPage();
            this.checkBoxOverWrite = new System.Windows.Forms.CheckBox();
            this.checkBoxWrite = new System.Windows.Forms.CheckBox();
            this.checkBoxRead = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.textBoxPath = new System.Windows.Forms.TextBox();
            this.contextMenuClip = new System.Windows.Forms.ContextMenu();
            this.menuItemCut = new System.Windows.Forms.MenuItem();
            this.menuItemCopy = new System.Windows.Forms.MenuItem();
            this.menuItemPaste = new System.Windows.Forms.MenuItem();
            this.menuItemDelete = new System.Windows.Forms.MenuItem();
            this.label1 = new System.Windows.Forms.Label();
            this.tabPage3 = new MobileTFTP.Util.AutoScrollTabPage();
            this.numericUpDownMaxK = new System.Windows.Forms.NumericUpDown();
            this.label8 = new System.Windows.Forms.Label();
            this.buttonSaveLog = new System.Windows.Forms.Button();
            this.textBoxLogFile = new System.Windows.Forms.TextBox();
            this.checkBoxLogToFile = new System.Windows.Forms.CheckBox();
            this.numericUpDownLog = new System.Windows.Forms.NumericUpDown();
            this.label7 = new System.Windows.Forms.Label();
            this.saveLogDialog = new System.Windows.Forms.SaveFileDialog();
            this.inputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
            this.mainMenu1.MenuItems.Add(this.menuItemOk);
            this.mainMenu1.MenuItems.Add(this.menuItemCancel);
            this.menuItemOk.Enabled = ((bool)(resources.GetObject("menuItemOk.Enabled")));
            this.menuItemOk.Text = resources.GetString("menuItemOk.Text");
            this.menuItemOk.Click += new System.EventHandler(this.menuItemOk_Click);
            this.menuItemCancel.Enabled = ((bool)(resources.GetObject("menuItemCancel.Enabled")));
            this.menuItemCancel.Text = resources.GetString("menuItemCancel.Text");
            this.menuItemCancel.Click += new System.EventHandler(this.menuItemCancel_Click);
            this.tabControl.Controls.Add(this.tabPage1);
            this.tabControl.Controls.Add(this.tabPage2);
            this.tabControl.Controls.Add(this.tabPage3);
            this.tabControl.Font = ((System.Drawing.Font)(resources.GetObject("tabControl.Font")));
            this.tabControl.Location = ((System.Drawing.Point)(resources.GetObject("tabControl.Location")));
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = ((System.Drawing.Size)(resources.GetObject("tabControl.Size")));
            this.tabControl.Visible = ((bool)(resources.GetObject("tabControl.Visible")));
            this.tabPage1.Controls.Add(this.checkBoxUseOptions);
            this.tabPage1.Controls.Add(this.numericUpDownConTimeout);
            this.tabPage1.Controls.Add(this.label6);
            this.tabPage1.Controls.Add(this.numericUpDownRetTimeout);
            this.tabPage1.Controls.Add(this.label5);
            this.tabPage1.Controls.Add(this.label4);
            this.tabPage1.Controls.Add(this.numericUpDownPort);
            this.tabPage1.Controls.Add(this.comboBoxIp);
            this.tabPage1.Controls.Add(this.label3);
            this.tabPage1.Location = ((System.Drawing.Point)(resources.GetObject("tabPage1.Location")));
            this.tabPage1.Size = ((System.Drawing.Size)(resources.GetObject("tabPage1.Size")));
            this.tabPage1.Text = resources.GetString("tabPage1.Text");
            this.checkBoxUseOptions.Font = ((System.Drawing.Font)(resources.GetObject("checkBoxUseOptions.Font")));
            this.checkBoxUseOptions.Location = ((System.Drawing.Point)(resources.GetObject("checkBoxUseOptions.Location")));
            this.checkBoxUseOptions.Size = ((System.Drawing.Size)(resources.GetObject("checkBoxUseOptions.Size")));
            this.checkBoxUseOptions.Text = resources.GetString("checkBoxUseOptions.Text");
            this.checkBoxUseOptions.Visible = ((bool)(resources.GetObject("checkBoxUseOptions.Visible")));
            this.numericUpDownConTimeout.Location = ((System.Drawing.Point)(resources.GetObject("numericUpDownConTimeout.Location")));
            this.numericUpDownConTimeout.Maximum = new System.Decimal(new int[] {
																					 30,
																					 0,
																					 0,
																					 0});
            this.numericUpDownConTimeout.Minimum = new System.Decimal(new int[] {
																					 1,
																					 0,
																					 0,
																					 0});
            this.numericUpDownConTimeout.Size = ((System.Drawing.Size)(resources.GetObject("numericUpDownConTimeout.Size")));
            this.numericUpDownConTimeout.Value = new System.Decimal(new int[] {
																				  10,
																				  0,
																				  0,
																				  0});
            this.numericUpDownConTimeout.Visible = ((bool)(resources.GetObject("numericUpDownConTimeout.Visible")));
            this.label6.Font = ((System.Drawing.Font)(resources.GetObject("label6.Font")));
            this.label6.Location = ((System.Drawing.Point)(resources.GetObject("label6.Location")));
            this.label6.Size = ((System.Drawing.Size)(resources.GetObject("label6.Size")));
            this.label6.Text = resources.GetString("label6.Text");
            this.label6.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label6.TextAlign")));
            this.label6.Visible = ((bool)(resources.GetObject("label6.Visible")));
            this.numericUpDownRetTimeout.Location = ((System.Drawing.Point)(resources.GetObject("numericUpDownRetTimeout.Location")));
            this.numericUpDownRetTimeout.Maximum = new System.Decimal(new int[] {
																					 10,
																					 0,
																					 0,
																					 0});
            this.numericUpDownRetTimeout.Minimum = new System.Decimal(new int[] {
																					 1,
																					 0,
																					 0,
																					 0});
            this.numericUpDownRetTimeout.Size = ((System.Drawing.Size)(resources.GetObject("numericUpDownRetTimeout.Size")));
            this.numericUpDownRetTimeout.Value = new System.Decimal(new int[] {
																				  1,
																				  0,
																				  0,
																				  0});
            this.numericUpDownRetTimeout.Visible = ((bool)(resources.GetObject("numericUpDownRetTimeout.Visible")));
            this.label5.Font = ((System.Drawing.Font)(resources.GetObject("label5.Font")));
            this.label5.Location = ((System.Drawing.Point)(resources.GetObject("label5.Location")));
            this.label5.Size = ((System.Drawing.Size)(resources.GetObject("label5.Size")));
            this.label5.Text = resources.GetString("label5.Text");
            this.label5.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label5.TextAlign")));
            this.label5.Visible = ((bool)(resources.GetObject("label5.Visible")));
            this.label4.Font = ((System.Drawing.Font)(resources.GetObject("label4.Font")));
            this.label4.Location = ((System.Drawing.Point)(resources.GetObject("label4.Location")));
            this.label4.Size = ((System.Drawing.Size)(resources.GetObject("label4.Size")));
            this.label4.Text = resources.GetString("label4.Text");
            this.label4.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label4.TextAlign")));
            this.label4.Visible = ((bool)(resources.GetObject("label4.Visible")));
            this.numericUpDownPort.Location = ((System.Drawing.Point)(resources.GetObject("numericUpDownPort.Location")));
            this.numericUpDownPort.Maximum = new System.Decimal(new int[] {
																			   1024,
																			   0,
																			   0,
																			   0});
            this.numericUpDownPort.Minimum = new System.Decimal(new int[] {
																			   1,
																			   0,
																			   0,
																			   0});
            this.numericUpDownPort.Size = ((System.Drawing.Size)(resources.GetObject("numericUpDownPort.Size")));
            this.numericUpDownPort.Value = new System.Decimal(new int[] {
																			69,
																			0,
																			0,
																			0});
            this.numericUpDownPort.Visible = ((bool)(resources.GetObject("numericUpDownPort.Visible")));
            this.comboBoxIp.Font = ((System.Drawing.Font)(resources.GetObject("comboBoxIp.Font")));
            this.comboBoxIp.Location = ((System.Drawing.Point)(resources.GetObject("comboBoxIp.Location")));
            this.comboBoxIp.Size = ((System.Drawing.Size)(resources.GetObject("comboBoxIp.Size")));
            this.comboBoxIp.Visible = ((bool)(resources.GetObject("comboBoxIp.Visible")));
            this.label3.Font = ((System.Drawing.Font)(resources.GetObject("label3.Font")));
            this.label3.Location = ((System.Drawing.Point)(resources.GetObject("label3.Location")));
            this.label3.Size = ((System.Drawing.Size)(resources.GetObject("label3.Size")));
            this.label3.Text = resources.GetString("label3.Text");
            this.label3.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label3.TextAlign")));
            this.label3.Visible = ((bool)(resources.GetObject("label3.Visible")));
            this.tabPage2.Controls.Add(this.checkBoxOverWrite);
            this.tabPage2.Controls.Add(this.checkBoxWrite);
            this.tabPage2.Controls.Add(this.checkBoxRead);
            this.tabPage2.Controls.Add(this.label2);
            this.tabPage2.Controls.Add(this.buttonBrowse);
            this.tabPage2.Controls.Add(this.textBoxPath);
            this.tabPage2.Controls.Add(this.label1);
            this.tabPage2.Location = ((System.Drawing.Point)(resources.GetObject("tabPage2.Location")));
            this.tabPage2.Size = ((System.Drawing.Size)(resources.GetObject("tabPage2.Size")));
            this.tabPage2.Text = resources.GetString("tabPage2.Text");
            this.checkBoxOverWrite.Font = ((System.Drawing.Font)(resources.GetObject("checkBoxOverWrite.Font")));
            this.checkBoxOverWrite.Location = ((System.Drawing.Point)(resources.GetObject("checkBoxOverWrite.Location")));
            this.checkBoxOverWrite.Size = ((System.Drawing.Size)(resources.GetObject("checkBoxOverWrite.Size")));
            this.checkBoxOverWrite.Text = resources.GetString("checkBoxOverWrite.Text");
            this.checkBoxOverWrite.Visible = ((bool)(resources.GetObject("checkBoxOverWrite.Visible")));
            this.checkBoxWrite.Font = ((System.Drawing.Font)(resources.GetObject("checkBoxWrite.Font")));
            this.checkBoxWrite.Location = ((System.Drawing.Point)(resources.GetObject("checkBoxWrite.Location")));
            this.checkBoxWrite.Size = ((System.Drawing.Size)(resources.GetObject("checkBoxWrite.Size")));
            this.checkBoxWrite.Text = resources.GetString("checkBoxWrite.Text");
            this.checkBoxWrite.Visible = ((bool)(resources.GetObject("checkBoxWrite.Visible")));
            this.checkBoxRead.Font = ((System.Drawing.Font)(resources.GetObject("checkBoxRead.Font")));
            this.checkBoxRead.Location = ((System.Drawing.Point)(resources.GetObject("checkBoxRead.Location")));
            this.checkBoxRead.Size = ((System.Drawing.Size)(resources.GetObject("checkBoxRead.Size")));
            this.checkBoxRead.Text = resources.GetString("checkBoxRead.Text");
            this.checkBoxRead.Visible = ((bool)(resources.GetObject("checkBoxRead.Visible")));
            this.label2.Font = ((System.Drawing.Font)(resources.GetObject("label2.Font")));
            this.label2.Location = ((System.Drawing.Point)(resources.GetObject("label2.Location")));
            this.label2.Size = ((System.Drawing.Size)(resources.GetObject("label2.Size")));
            this.label2.Text = resources.GetString("label2.Text");
            this.label2.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label2.TextAlign")));
            this.label2.Visible = ((bool)(resources.GetObject("label2.Visible")));
            this.buttonBrowse.Font = ((System.Drawing.Font)(resources.GetObject("buttonBrowse.Font")));
            this.buttonBrowse.Location = ((System.Drawing.Point)(resources.GetObject("buttonBrowse.Location")));
            this.buttonBrowse.Size = ((System.Drawing.Size)(resources.GetObject("buttonBrowse.Size")));
            this.buttonBrowse.Text = resources.GetString("buttonBrowse.Text");
            this.buttonBrowse.Visible = ((bool)(resources.GetObject("buttonBrowse.Visible")));
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            this.textBoxPath.ContextMenu = this.contextMenuClip;
            this.textBoxPath.Font = ((System.Drawing.Font)(resources.GetObject("textBoxPath.Font")));
            this.textBoxPath.Location = ((System.Drawing.Point)(resources.GetObject("textBoxPath.Location")));
            this.textBoxPath.MaxLength = ((int)(resources.GetObject("textBoxPath.MaxLength")));
            this.textBoxPath.Multiline = ((bool)(resources.GetObject("textBoxPath.Multiline")));
            this.textBoxPath.PasswordChar = ((char)(resources.GetObject("textBoxPath.PasswordChar")));
            this.textBoxPath.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("textBoxPath.ScrollBars")));
            this.textBoxPath.Size = ((System.Drawing.Size)(resources.GetObject("textBoxPath.Size")));
            this.textBoxPath.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("textBoxPath.TextAlign")));
            this.textBoxPath.Visible = ((bool)(resources.GetObject("textBoxPath.Visible")));
            this.textBoxPath.WordWrap = ((bool)(resources.GetObject("textBoxPath.WordWrap")));
            this.contextMenuClip.MenuItems.Add(this.menuItemCut);
            this.contextMenuClip.MenuItems.Add(this.menuItemCopy);
            this.contextMenuClip.MenuItems.Add(this.menuItemPaste);
            this.contextMenuClip.MenuItems.Add(this.menuItemDelete);
            this.menuItemCut.Enabled = ((bool)(resources.GetObject("menuItemCut.Enabled")));
            this.menuItemCut.Text = resources.GetString("menuItemCut.Text");
            this.menuItemCut.Click += new System.EventHandler(this.menuItemCut_Click);
            this.menuItemCopy.Enabled = ((bool)(resources.GetObject("menuItemCopy.Enabled")));
            this.menuItemCopy.Text = resources.GetString("menuItemCopy.Text");
            this.menuItemCopy.Click += new System.EventHandler(this.menuItemCopy_Click);
            this.menuItemPaste.Enabled = ((bool)(resources.GetObject("menuItemPaste.Enabled")));
            this.menuItemPaste.Text = resources.GetString("menuItemPaste.Text");
            this.menuItemPaste.Click += new System.EventHandler(this.menuItemPaste_Click);
            this.menuItemDelete.Enabled = ((bool)(resources.GetObject("menuItemDelete.Enabled")));
            this.menuItemDelete.Text = resources.GetString("menuItemDelete.Text");
            this.menuItemDelete.Click += new System.EventHandler(this.menuItemDelete_Click);
            this.label1.Font = ((System.Drawing.Font)(resources.GetObject("label1.Font")));
            this.label1.Location = ((System.Drawing.Point)(resources.GetObject("label1.Location")));
            this.label1.Size = ((System.Drawing.Size)(resources.GetObject("label1.Size")));
            this.label1.Text = resources.GetString("label1.Text");
            this.label1.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label1.TextAlign")));
            this.label1.Visible = ((bool)(resources.GetObject("label1.Visible")));
            this.tabPage3.Controls.Add(this.numericUpDownMaxK);
            this.tabPage3.Controls.Add(this.label8);
            this.tabPage3.Controls.Add(this.buttonSaveLog);
            this.tabPage3.Controls.Add(this.textBoxLogFile);
            this.tabPage3.Controls.Add(this.checkBoxLogToFile);
            this.tabPage3.Controls.Add(this.numericUpDownLog);
            this.tabPage3.Controls.Add(this.label7);
            this.tabPage3.Location = ((System.Drawing.Point)(resources.GetObject("tabPage3.Location")));
            this.tabPage3.Size = ((System.Drawing.Size)(resources.GetObject("tabPage3.Size")));
            this.tabPage3.Text = resources.GetString("tabPage3.Text");
            this.numericUpDownMaxK.Enabled = ((bool)(resources.GetObject("numericUpDownMaxK.Enabled")));
            this.numericUpDownMaxK.Increment = new System.Decimal(new int[] {
																				100,
																				0,
																				0,
																				0});
            this.numericUpDownMaxK.Location = ((System.Drawing.Point)(resources.GetObject("numericUpDownMaxK.Location")));
            this.numericUpDownMaxK.Maximum = new System.Decimal(new int[] {
																			  1000,
																			  0,
																			  0,
																			  0});
            this.numericUpDownMaxK.Minimum = new System.Decimal(new int[] {
																			  10,
																			  0,
																			  0,
																			  0});
            this.numericUpDownMaxK.Size = ((System.Drawing.Size)(resources.GetObject("numericUpDownMaxK.Size")));
            this.numericUpDownMaxK.Value = new System.Decimal(new int[] {
																			100,
																			0,
																			0,
																			0});
            this.numericUpDownMaxK.Visible = ((bool)(resources.GetObject("numericUpDownMaxK.Visible")));
            this.label8.Enabled = ((bool)(resources.GetObject("label8.Enabled")));
            this.label8.Font = ((System.Drawing.Font)(resources.GetObject("label8.Font")));
            this.label8.Location = ((System.Drawing.Point)(resources.GetObject("label8.Location")));
            this.label8.Size = ((System.Drawing.Size)(resources.GetObject("label8.Size")));
            this.label8.Text = resources.GetString("label8.Text");
            this.label8.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label8.TextAlign")));
            this.label8.Visible = ((bool)(resources.GetObject("label8.Visible")));
            this.buttonSaveLog.Enabled = ((bool)(resources.GetObject("buttonSaveLog.Enabled")));
            this.buttonSaveLog.Font = ((System.Drawing.Font)(resources.GetObject("buttonSaveLog.Font")));
            this.buttonSaveLog.Location = ((System.Drawing.Point)(resources.GetObject("buttonSaveLog.Location")));
            this.buttonSaveLog.Size = ((System.Drawing.Size)(resources.GetObject("buttonSaveLog.Size")));
            this.buttonSaveLog.Text = resources.GetString("buttonSaveLog.Text");
            this.buttonSaveLog.Visible = ((bool)(resources.GetObject("buttonSaveLog.Visible")));
            this.buttonSaveLog.Click += new System.EventHandler(this.buttonSaveLog_Click);
            this.textBoxLogFile.ContextMenu = this.contextMenuClip;
            this.textBoxLogFile.Enabled = ((bool)(resources.GetObject("textBoxLogFile.Enabled")));
            this.textBoxLogFile.Font = ((System.Drawing.Font)(resources.GetObject("textBoxLogFile.Font")));
            this.textBoxLogFile.Location = ((System.Drawing.Point)(resources.GetObject("textBoxLogFile.Location")));
            this.textBoxLogFile.MaxLength = ((int)(resources.GetObject("textBoxLogFile.MaxLength")));
            this.textBoxLogFile.Multiline = ((bool)(resources.GetObject("textBoxLogFile.Multiline")));
            this.textBoxLogFile.PasswordChar = ((char)(resources.GetObject("textBoxLogFile.PasswordChar")));
            this.textBoxLogFile.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("textBoxLogFile.ScrollBars")));
            this.textBoxLogFile.Size = ((System.Drawing.Size)(resources.GetObject("textBoxLogFile.Size")));
            this.textBoxLogFile.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("textBoxLogFile.TextAlign")));
            this.textBoxLogFile.Visible = ((bool)(resources.GetObject("textBoxLogFile.Visible")));
            this.textBoxLogFile.WordWrap = ((bool)(resources.GetObject("textBoxLogFile.WordWrap")));
            this.checkBoxLogToFile.Font = ((System.Drawing.Font)(resources.GetObject("checkBoxLogToFile.Font")));
            this.checkBoxLogToFile.Location = ((System.Drawing.Point)(resources.GetObject("checkBoxLogToFile.Location")));
            this.checkBoxLogToFile.Size = ((System.Drawing.Size)(resources.GetObject("checkBoxLogToFile.Size")));
            this.checkBoxLogToFile.Text = resources.GetString("checkBoxLogToFile.Text");
            this.checkBoxLogToFile.Visible = ((bool)(resources.GetObject("checkBoxLogToFile.Visible")));
            this.checkBoxLogToFile.CheckedChanged += new System.EventHandler(this.checkBoxLogToFile_CheckStateChanged);
            this.numericUpDownLog.Increment = new System.Decimal(new int[] {
																			   10,
																			   0,
																			   0,
																			   0});
            this.numericUpDownLog.Location = ((System.Drawing.Point)(resources.GetObject("numericUpDownLog.Location")));
            this.numericUpDownLog.Size = ((System.Drawing.Size)(resources.GetObject("numericUpDownLog.Size")));
            this.numericUpDownLog.Value = new System.Decimal(new int[] {
																		   30,
																		   0,
																		   0,
																		   0});
            this.numericUpDownLog.Visible = ((bool)(resources.GetObject("numericUpDownLog.Visible")));
            this.label7.Font = ((System.Drawing.Font)(resources.GetObject("label7.Font")));
            this.label7.Location = ((System.Drawing.Point)(resources.GetObject("label7.Location")));
            this.label7.Size = ((System.Drawing.Size)(resources.GetObject("label7.Size")));
            this.label7.Text = resources.GetString("label7.Text");
            this.label7.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label7.TextAlign")));
            this.label7.Visible = ((bool)(resources.GetObject("label7.Visible")));
            this.saveLogDialog.Filter = resources.GetString("saveLogDialog.Filter");
            this.inputPanel.EnabledChanged += new System.EventHandler(this.inputPanel_EnabledChanged);
            this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
            this.ControlBox = false;
            this.Controls.Add(this.tabControl);
            this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
            this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
            this.Menu = this.mainMenu1;
            this.Text = resources.GetString("$this.Text");
            this.Resize += new System.EventHandler(this.FormSettings_Resize);
            this.Load += new System.EventHandler(this.FormSettings_Load);
        }

        #endregion

        // Event Handlers

        private void FormSettings_Resize(object sender, EventArgs e)
        {
            // Keeps the tab control filling the whole form.
            this.tabControl.Size = this.Size;
        }

        private void menuItemCancel_Click(object sender, System.EventArgs e)
        {
            // Nothing is written to the parent or to storage on this path.
            this.DialogResult = DialogResult.Cancel;

            Close();
        }

        private void menuItemOk_Click(object sender, EventArgs e)
        {
            // An empty or nonexistent path fails this check, so the dialog stays open and nothing
            // is applied.
            if(!Directory.Exists(this.textBoxPath.Text))
            {
                MessageBox.Show(MobileTFTP.Properties.Resources.wrongWorkDir,
                                 MobileTFTP.Properties.Resources.Settings,
                                 MessageBoxButtons.OK,
                                 MessageBoxIcon.Error,
                                 MessageBoxDefaultButton.Button1);
                return;
            }

            // The combo box holds only IPAddress objects, and the constructor always selects one,
            // so this cast succeeds.
            parent.tftpServer.IPAddress = (IPAddress)this.comboBoxIp.SelectedItem;
            parent.tftpServer.Port = Convert.ToInt32(this.numericUpDownPort.Value);
            parent.tftpServer.PacketTimeout = Convert.ToInt32(this.numericUpDownRetTimeout.Value);
            parent.tftpServer.Timeout = Convert.ToInt32(this.numericUpDownConTimeout.Value);
            parent.tftpServer.Directory = this.textBoxPath.Text;
            // This combines the boxes into one flags value. For example, Read and OverWrite
            // checked gives Read|OverWrite, and nothing checked gives None.
            parent.tftpServer.Permission = (this.checkBoxRead.Checked ? Server.Access.Read : Server.Access.None) | 
                (this.checkBoxWrite.Checked ? Server.Access.Write : Server.Access.None) | (this.checkBoxOverWrite.Checked ? Server.Access.OverWrite : Server.Access.None);
            parent.logEntries = Convert.ToInt32(this.numericUpDownLog.Value);
            parent.logToFile = checkBoxLogToFile.Checked;
            // The log file is opened only when enabled. When disabled, logMax keeps its previous
            // value.
            if (checkBoxLogToFile.Checked)
            {
                parent.OpenLogStream(this.textBoxLogFile.Text);
                parent.logMax = Convert.ToInt32(this.numericUpDownMaxK.Value);
            }
            parent.tftpServer.UseOptions = this.checkBoxUseOptions.Checked;
            
            // This persists the values that were just applied above.
            this.SalvaSettaggi();

            this.DialogResult = DialogResult.OK;

            Close();
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            // The using block disposes the browser whether or not a folder is picked.
            using(MobileTFTP.Util.FolderBrowserDialog fbd = new MobileTFTP.Util.FolderBrowserDialog())
            {
                if (this.textBoxPath.Text != null)
                {
                    // The current path is the browser's starting folder.
                    fbd.SelectedPath = this.textBoxPath.Text;
                }
                fbd.ShowNewFolderButton = true;

                if (fbd.ShowDialog() == DialogResult.OK)
                {
                    this.textBoxPath.Text = fbd.SelectedPath;
                }
            }
        }

        private void FormSettings_Load(object sender, EventArgs e)
        {
            // While the server is running, OK is disabled, so only Cancel can close the form and
            // no setting changes.
            menuItemOk.Enabled = !parent.tftpServer.IsRunning;
        }

        private void buttonSaveLog_Click(object sender, System.EventArgs e)
        {
            // Only the chosen name is stored here. The file is opened on OK through
            // parent.OpenLogStream.
            if (this.saveLogDialog.ShowDialog() == DialogResult.OK)
            {
                this.textBoxLogFile.Text = saveLogDialog.FileName;
            }
        }

        private void checkBoxLogToFile_CheckStateChanged(object sender, System.EventArgs e)
        {
            // All four log-file controls follow the check box together. The constructor relies on
            // this to set their initial state.
            this.textBoxLogFile.Enabled = this.checkBoxLogToFile.Checked;
            this.buttonSaveLog.Enabled = this.checkBoxLogToFile.Checked;
            this.label8.Enabled = this.checkBoxLogToFile.Checked;
            this.numericUpDownMaxK.Enabled = this.checkBoxLogToFile.Checked;
        }

        private void inputPanel_EnabledChanged(object sender, System.EventArgs e)
        {
            // This shrinks the tab so it is not covered by the input panel, but never makes it
            // taller than the form. For example, a form height of 268 and a visible desktop of 188
            // gives 188.
            this.tabControl.Height = Math.Min(this.Height, this.inputPanel.VisibleDesktop.Height);
        }

        private void menuItemCut_Click(object sender, System.EventArgs e)
        {
            // The log file box is checked first, then the path box. If neither has focus, nothing
            // happens.
            if (this.textBoxLogFile.Focused)
            {
                if (this.textBoxLogFile.SelectedText != null)
                {
                    OpenNETCF.Windows.Forms.Clipboard.SetText(this.textBoxLogFile.SelectedText);
                }
                // Assigning an empty string removes the selected text after it has been copied.
                this.textBoxLogFile.SelectedText = "";
            }
            else if (this.textBoxPath.Focused)
            {
                if (this.textBoxPath.SelectedText != null)
                {
                    OpenNETCF.Windows.Forms.Clipboard.SetText(this.textBoxPath.SelectedText);
                }
                this.textBoxPath.SelectedText = "";
            }
        }

        private void menuItemCopy_Click(object sender, System.EventArgs e)
        {
            if (this.textBoxLogFile.Focused)
            {
                if (this.textBoxLogFile.SelectedText != null)
                {
                    OpenNETCF.Windows.Forms.Clipboard.SetText(this.textBoxLogFile.SelectedText);
                }
            }
            else if (this.textBoxPath.Focused)
            {
                if (this.textBoxPath.SelectedText != null)
                {
                    OpenNETCF.Windows.Forms.Clipboard.SetText(this.textBoxPath.SelectedText);
                }
            }
        }

        private void menuItemPaste_Click(object sender, System.EventArgs e)
        {
            // The clipboard text replaces the selection in the focused box, or is inserted at the
            // caret when nothing is selected.
            if (OpenNETCF.Windows.Forms.Clipboard.ContainsText())
            {
                if (this.textBoxLogFile.Focused)
                {
                    this.textBoxLogFile.SelectedText = OpenNETCF.Windows.Forms.Clipboard.GetText();
                }
                else if (this.textBoxPath.Focused)
                {
                    this.textBoxPath.SelectedText = OpenNETCF.Windows.Forms.Clipboard.GetText();
                }
            }
        }

        private void menuItemDelete_Click(object sender, System.EventArgs e)
        {
            if (this.textBoxLogFile.Focused)
            {
                // The selection is removed without touching the clipboard.
                this.textBoxLogFile.SelectedText = "";
            }
            else if (this.textBoxPath.Focused)
            {
                this.textBoxPath.SelectedText = "";
            }
        }
    }
}
