/*
 * Runs a TFTP server behind a small window and shows its connection activity as rows in a list
 * view. The constructor loads the server and log settings from device storage through settaggi,
 * then hooks the server's state and error events. The IConnectionEventReceiver callbacks never
 * touch controls; they put rows, or a Connection followed by a byte count, into listViewItems
 * under its SyncRoot lock. A 300 ms UI timer drains that queue, updates progress rows kept in
 * progressEntry, writes them to an optional log file and trims the list to logEntries rows. Server
 * state and error events reach the UI through Invoke, with the values handed over in fields.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Net;

using MobileTFTP.Util;
using MobileTFTP.TftpProtocol;
using MobileTFTP.Properties;
using OpenNETCF.Win32;

namespace MobileTFTP
{
    /// <summary>
    /// Windows Form
    /// </summary>
    public class FormMobileTFTP : Form, IConnectionEventReceiver
    {
        #region Costanti
        /// <summary>
        /// Keys under which CaricaSettaggi reads each setting through settaggi.Carica and writes a
        /// missing one with settaggi.Salva.
        /// </summary>
        internal const string IP = "ip";
        internal const string PORT = "port";
        internal const string PACKET_TIMEOUT = "packet-timeout";
        internal const string TIMEOUT = "timeout";
        internal const string WORKING_DIR = "working-dir";
        internal const string PERMISSIONS = "permissions";
        internal const string LOG_ENTRIES = "log-entries";
        internal const string LOG_FILE = "log-file";
        internal const string LOG_FILE_MAX = "log-file-max";
        internal const string LOG_FILE_ENABLED = "log-file-enabled";
        internal const string TICKS = "thread";
        internal const string USE_OPTIONS = "tftp-options";
        #endregion
        private ToolBarButton toolBarButtonService;
        private ImageList imageList;
        private ToolBarButton toolBarButtonConfig;
        private ToolBar toolBar;
        private ListView listView;
        private ColumnHeader columnHeaderRemote;
        private ColumnHeader columnHeaderDescription;
        private ToolBarButton toolBarButtonClose;
        private StatusBar statusBar;
        private ColumnHeader columnHeaderTime;
        private ContextMenu contextMenuLV;
        private MenuItem menuItemClear;
        /// <summary>
        /// TFTP server
        /// </summary>
        internal Server tftpServer;
        /// <summary>
        /// Maps a Connection to the ListViewItem that shows its running byte count, so later
        /// progress for the same connection updates one row instead of adding rows. Entries are
        /// removed when the connection closes or when the list is cleared.
        /// </summary>
        private Hashtable progressEntry;
        /// <summary>
        /// Log Entries Max
        /// </summary>
        internal int logEntries = 30;
        /// <summary>
        /// Set after the first Dispose call, so later calls skip releasing resources and skip
        /// base.Dispose.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Set by the server event handlers just before Invoke, then read on the UI thread by
        /// UpdateStatusBarText.
        /// </summary>
        private String statusBarText;
        private Timer timer;
        /// <summary>
        /// Image index handed from tftpServer_StateChanged to UpdateServiceButtonImage: 1 while
        /// running, 0 while stopped.
        /// </summary>
        private int toolBarButtonServiceImageIndex;
        /// <summary>
        /// Holds either whole ListViewItem objects or an update pair, a Connection then its byte
        /// count as two consecutive entries. timer_Tick depends on the pair staying adjacent.
        /// </summary>
        private Queue listViewItems;

        internal Settaggi settaggi;

        internal bool logToFile = false;
        /// <summary>
        /// Log file size limit in kilobytes; timer_Tick compares it times 1024 against the stream
        /// length.
        /// </summary>
        internal int logMax = 100;
        internal StreamWriter log;

        private ToolBarButton toolBarButtonAbout;

        /// <summary>
        /// Form constructor
        /// </summary>
        public FormMobileTFTP( )
        {
            // Created first because the Server constructor takes it and CaricaSettaggi reads
            // through it.
            settaggi = new Settaggi();

            InitializeComponent();

            this.progressEntry = new Hashtable();
            this.listViewItems = new Queue();

            // The server must exist before CaricaSettaggi, which reads its defaults and writes
            // loaded values back into it.
            tftpServer = new Server(this, settaggi);
            CaricaSettaggi();

            // Handlers are attached after the settings are applied.
            tftpServer.StateChanged += new StateChangeEventHandler(tftpServer_StateChanged);
            tftpServer.Error += new MobileTFTP.TftpProtocol.ErrorEventHandler(tftpServer_Error);
        }
        #region caricaSettaggi

        /// <summary>
        /// Carica i settaggi dalla memoria del dispositivo
        /// </summary>
        private void CaricaSettaggi()
        {
            // Each key follows one pattern: a stored value is applied, a missing one is seeded
            // with the current default. On a first run with no stored port, the server's default
            // port is saved and read back on the next start. One try covers every key, so an
            // exception such as an unparsable IP stops all later keys silently. Keys already
            // applied keep their values.
            try
            {
                Object v;

                v = settaggi.Carica(FormMobileTFTP.IP);
                if (v == null)
                    settaggi.Salva(FormMobileTFTP.IP, this.tftpServer.IPAddress.ToString(), RegistryValueKind.String);
                else
                    this.tftpServer.IPAddress = IPAddress.Parse(Convert.ToString(v));
                v = settaggi.Carica(FormMobileTFTP.PORT);
                if (v == null)
                    settaggi.Salva(FormMobileTFTP.PORT, this.tftpServer.Port, RegistryValueKind.DWord);
                else
                    this.tftpServer.Port = Convert.ToInt32(v);
                v = settaggi.Carica(FormMobileTFTP.PACKET_TIMEOUT);
                if (v == null)
                    settaggi.Salva(FormMobileTFTP.PACKET_TIMEOUT, this.tftpServer.PacketTimeout, RegistryValueKind.DWord);
                else
                    this.tftpServer.PacketTimeout = Convert.ToInt32(v);
                v = settaggi.Carica(FormMobileTFTP.TIMEOUT);
                if (v == null)
                    settaggi.Salva(FormMobileTFTP.TIMEOUT, this.tftpServer.Timeout, RegistryValueKind.DWord);
                else
                    this.tftpServer.Timeout = Convert.ToInt32(v);
                v = settaggi.Carica(FormMobileTFTP.WORKING_DIR);
                // A null directory is stored as an empty string, because the registry value needs
                // a string.
                if (v == null)
                    settaggi.Salva(FormMobileTFTP.WORKING_DIR,
                        (this.tftpServer.Directory == null ? "" : this.tftpServer.Directory), RegistryValueKind.String);
                else
                    this.tftpServer.Directory = Convert.ToString(v);
                v = settaggi.Carica(FormMobileTFTP.PERMISSIONS);
                if (v == null)
                    settaggi.Salva(FormMobileTFTP.PERMISSIONS, this.tftpServer.Permission, RegistryValueKind.DWord);
                else
                    this.tftpServer.Permission = (Server.Access)Convert.ToInt32(v);
                v = settaggi.Carica(FormMobileTFTP.LOG_ENTRIES);
                if (v == null)
                    settaggi.Salva(FormMobileTFTP.LOG_ENTRIES, this.logEntries, RegistryValueKind.DWord);
                else
                    this.logEntries = Convert.ToInt32(v);
                v = settaggi.Carica(FormMobileTFTP.LOG_FILE_MAX);
                if (v == null)
                    settaggi.Salva(FormMobileTFTP.LOG_FILE_MAX, this.logMax, RegistryValueKind.DWord);
                else
                    this.logMax = Convert.ToInt32(v);
                // Read before LOG_FILE because the log stream is opened only when logging is
                // enabled.
                v = settaggi.Carica(FormMobileTFTP.LOG_FILE_ENABLED);
                if (v == null)
                    settaggi.Salva(FormMobileTFTP.LOG_FILE_ENABLED, this.logToFile, RegistryValueKind.DWord);
                else
                    this.logToFile = Convert.ToBoolean(v);
                // Unlike the other keys, a missing log file path is not seeded. Logging then stays
                // without a stream until one is opened elsewhere.
                v = settaggi.Carica(FormMobileTFTP.LOG_FILE);
                if (v != null && this.logToFile)
                    OpenLogStream(Convert.ToString(v));
                v = settaggi.Carica(FormMobileTFTP.USE_OPTIONS);
                if (v == null)
                    settaggi.Salva(FormMobileTFTP.USE_OPTIONS, this.tftpServer.UseOptions, RegistryValueKind.DWord);
                else
                    this.tftpServer.UseOptions = Convert.ToBoolean(v);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Tenta l'apertura dello stream sul file di log
        /// </summary>
        /// <param name="filename">percorso del file</param>
        internal void OpenLogStream(String filename)
        {
            // An empty path does nothing, so any stream already open stays in use.
            if (filename.Length > 0)
            {
                // The previous stream is closed before it is replaced. Errors while closing are
                // ignored so the new file can still be opened.
                if (this.log != null)
                {
                    try
                    {
                        this.log.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
                try
                {
                    // OpenOrCreate keeps existing content, and the seek to the end makes new lines
                    // append.
                    this.log = new System.IO.StreamWriter(System.IO.File.Open(filename,
                        FileMode.OpenOrCreate, FileAccess.ReadWrite));
                    this.log.BaseStream.Seek(0, SeekOrigin.End);
                }
                catch (Exception)
                {
                    // A null stream turns off writing, since every writer checks log for null
                    // first.
                    this.log = null;
                }
            }
        }
        #endregion

        #region tftpServer_Error/StateChanged
        private void tftpServer_Error(object sender, MobileTFTP.TftpProtocol.ErrorEventArgs e)
        {
            this.statusBarText = e.Message;

            // Invoke runs UpdateStatusBarText on the UI thread and blocks this caller until it
            // returns.
            this.Invoke(
                new EventHandler(UpdateStatusBarText)
            );
        }
        private void tftpServer_StateChanged(object sender, ServerStateEventArgs e)
        {
            if (e.Running)
            {
                this.toolBarButtonServiceImageIndex = 1;
                // The running text shows the server's endpoint through the localized serviceRunonX
                // format.
                this.statusBarText = String.Format(Resources.serviceRunonX, this.tftpServer.ipendpoint);
            }
            else
            {
                this.toolBarButtonServiceImageIndex = 0;
                this.statusBarText = Resources.serviceStopped;
            }
            // The button image is updated first, then the status text, which is also copied to the
            // log file when logging is on.
            this.Invoke(
                new EventHandler(UpdateServiceButtonImage)
            );
            this.Invoke(
                new EventHandler(UpdateStatusBarText)
            );
        }
        #endregion

        #region UpdateStatusBarText/UpdateServiceButtonImage
        private void UpdateStatusBarText(object sender, EventArgs e)
        {
            statusBar.Text = statusBarText;
            // Status changes go to the log file as well as list rows, each prefixed with the
            // current time.
            if (this.logToFile && this.log != null)
                this.log.WriteLine("{0:G} - {1}", DateTime.Now, statusBarText);
        }
        private void UpdateServiceButtonImage(object sender, EventArgs e)
        {
            this.toolBarButtonService.ImageIndex = this.toolBarButtonServiceImageIndex;
        }
        #endregion

        #region Dispose
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Managed parts are released only when called with disposing true. The
                    // settings store, the timer and the server are released here.
                    this.settaggi.Dispose();

                    this.timer.Dispose();
                    this.tftpServer.Dispose();
                }
                base.Dispose(disposing);
            }
            disposed = true;
        }
        #endregion

        #region InitializeComponent
        /// <summary>
        /// Builds the controls from localized resources. It also starts the 300 ms drain timer at
        /// once and hooks the Resize and Closing handlers.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMobileTFTP));
            this.toolBar = new System.Windows.Forms.ToolBar();
            this.toolBarButtonService = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonConfig = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonAbout = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonClose = new System.Windows.Forms.ToolBarButton();
            this.imageList = new System.Windows.Forms.ImageList();
            this.listView = new System.Windows.Forms.ListView();
            this.columnHeaderTime = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderRemote = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderDescription = new System.Windows.Forms.ColumnHeader();
            this.contextMenuLV = new System.Windows.Forms.ContextMenu();
            this.menuItemClear = new System.Windows.Forms.MenuItem();
            this.statusBar = new System.Windows.Forms.StatusBar();
            this.timer = new System.Windows.Forms.Timer();
            // 
            // toolBar
            // 
            this.toolBar.Buttons.Add(this.toolBarButtonService);
            this.toolBar.Buttons.Add(this.toolBarButtonConfig);
            this.toolBar.Buttons.Add(this.toolBarButtonAbout);
            this.toolBar.Buttons.Add(this.toolBarButtonClose);
            this.toolBar.ImageList = this.imageList;
            this.toolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar_ButtonClick);
            // 
            // toolBarButtonService
            // 
            this.toolBarButtonService.Enabled = ((bool)(resources.GetObject("toolBarButtonService.Enabled")));
            this.toolBarButtonService.ImageIndex = ((int)(resources.GetObject("toolBarButtonService.ImageIndex")));
            this.toolBarButtonService.Visible = ((bool)(resources.GetObject("toolBarButtonService.Visible")));
            // 
            // toolBarButtonConfig
            // 
            this.toolBarButtonConfig.Enabled = ((bool)(resources.GetObject("toolBarButtonConfig.Enabled")));
            this.toolBarButtonConfig.ImageIndex = ((int)(resources.GetObject("toolBarButtonConfig.ImageIndex")));
            this.toolBarButtonConfig.Visible = ((bool)(resources.GetObject("toolBarButtonConfig.Visible")));
            // 
            // toolBarButtonAbout
            // 
            this.toolBarButtonAbout.Enabled = ((bool)(resources.GetObject("toolBarButtonAbout.Enabled")));
            this.toolBarButtonAbout.ImageIndex = ((int)(resources.GetObject("toolBarButtonAbout.ImageIndex")));
            this.toolBarButtonAbout.Visible = ((bool)(resources.GetObject("toolBarButtonAbout.Visible")));
            // 
            // toolBarButtonClose
            // 
            this.toolBarButtonClose.Enabled = ((bool)(resources.GetObject("toolBarButtonClose.Enabled")));
            this.toolBarButtonClose.ImageIndex = ((int)(resources.GetObject("toolBarButtonClose.ImageIndex")));
            this.toolBarButtonClose.Visible = ((bool)(resources.GetObject("toolBarButtonClose.Visible")));
            // 
            // imageList
            // 
            this.imageList.Images.Clear();
            this.imageList.Images.Add(((System.Drawing.Icon)(resources.GetObject("resource"))));
            this.imageList.Images.Add(((System.Drawing.Icon)(resources.GetObject("resource1"))));
            this.imageList.Images.Add(((System.Drawing.Icon)(resources.GetObject("resource2"))));
            this.imageList.Images.Add(((System.Drawing.Icon)(resources.GetObject("resource3"))));
            this.imageList.Images.Add(((System.Drawing.Icon)(resources.GetObject("resource4"))));
            // 
            // listView
            // 
            this.listView.Columns.Add(this.columnHeaderTime);
            this.listView.Columns.Add(this.columnHeaderRemote);
            this.listView.Columns.Add(this.columnHeaderDescription);
            this.listView.ContextMenu = this.contextMenuLV;
            this.listView.Font = ((System.Drawing.Font)(resources.GetObject("listView.Font")));
            this.listView.FullRowSelect = true;
            this.listView.Location = ((System.Drawing.Point)(resources.GetObject("listView.Location")));
            this.listView.Size = ((System.Drawing.Size)(resources.GetObject("listView.Size")));
            this.listView.View = System.Windows.Forms.View.Details;
            this.listView.Visible = ((bool)(resources.GetObject("listView.Visible")));
            // 
            // columnHeaderTime
            // 
            this.columnHeaderTime.Text = resources.GetString("columnHeaderTime.Text");
            this.columnHeaderTime.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("columnHeaderTime.TextAlign")));
            this.columnHeaderTime.Width = ((int)(resources.GetObject("columnHeaderTime.Width")));
            // 
            // columnHeaderRemote
            // 
            this.columnHeaderRemote.Text = resources.GetString("columnHeaderRemote.Text");
            this.columnHeaderRemote.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("columnHeaderRemote.TextAlign")));
            this.columnHeaderRemote.Width = ((int)(resources.GetObject("columnHeaderRemote.Width")));
            // 
            // columnHeaderDescription
            // 
            this.columnHeaderDescription.Text = resources.GetString("columnHeaderDescription.Text");
            this.columnHeaderDescription.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("columnHeaderDescription.TextAlign")));
            this.columnHeaderDescription.Width = ((int)(resources.GetObject("columnHeaderDescription.Width")));
            // 
            // contextMenuLV
            // 
            this.contextMenuLV.MenuItems.Add(this.menuItemClear);
            // 
            // menuItemClear
            // 
            this.menuItemClear.Enabled = ((bool)(resources.GetObject("menuItemClear.Enabled")));
            this.menuItemClear.Text = resources.GetString("menuItemClear.Text");
            this.menuItemClear.Click += new System.EventHandler(this.menuItemClear_Click);
            // 
            // statusBar
            // 
            this.statusBar.Font = ((System.Drawing.Font)(resources.GetObject("statusBar.Font")));
            this.statusBar.Location = ((System.Drawing.Point)(resources.GetObject("statusBar.Location")));
            this.statusBar.Size = ((System.Drawing.Size)(resources.GetObject("statusBar.Size")));
            this.statusBar.Visible = ((bool)(resources.GetObject("statusBar.Visible")));
            // 
            // timer
            // 
            this.timer.Enabled = true;
            this.timer.Interval = 300;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // FormMobileTFTP
            // 
            this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.listView);
            this.Controls.Add(this.toolBar);
            this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
            this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
            this.Text = resources.GetString("$this.Text");
            this.Resize += new System.EventHandler(this.FormMobileTFTP_Resize);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormMobileTFTP_Closing);
        }
        #endregion

        /// <summary>
        /// Entry point: runs the message loop on this form until it closes.
        /// </summary>
        static void Main( )
        {
            Application.Run(new FormMobileTFTP( ));
        }

        #region Interfaccia IConnectionEventReceiver
        /// <summary>
        /// Accoda errori
        /// </summary>
        /// <param name="conn">Connessione con errore</param>
        /// <param name="e">Errore ricevuto</param>
        public void OnError(Connection conn, MobileTFTP.TftpProtocol.ErrorEventArgs e)
        {
            // The queue is locked because timer_Tick drains it on the UI thread while connections
            // report events.
            lock ( this.listViewItems.SyncRoot )
            {
                this.listViewItems.Enqueue(new ListViewItem(new string[] { DateTime.Now.ToLongTimeString( ), conn.ToString( ), e.Message }));
            }
        }

        /// <summary>
        /// Accoda eventi di progresso
        /// </summary>
        /// <param name="conn">Connessione</param>
        /// <param name="pe"></param>
        public void OnProgress(Connection conn, ProgressEventArgs pe)
        {
            // Takes the queue lock and then the progressEntry lock, in the same order as
            // timer_Tick. Keep that order when changing either method.
            lock ( this.listViewItems.SyncRoot )
            {
                // A positive byte count is a progress update. Zero or less is a plain status
                // message shown as its own row.
                if ( pe.Bytes > 0 )
                {   // Evento di progresso
                    lock ( this.progressEntry.SyncRoot )
                    {
                        // The first progress event for a connection creates its row. For example,
                        // 512 bytes gives "Received 512 bytes", and a later event with 1024 bytes
                        // enqueues only the connection and 1024.
                        if ( !this.progressEntry.ContainsKey(conn) )
                        {   // Nuova connessione
                            String result = String.Format("{0} {1} bytes", ( conn.Direction == Connection.Directions.Receive ? Resources.Received : Resources.Sent ), pe.Bytes);
                            ListViewItem lvi = new ListViewItem(new string[] { DateTime.Now.ToLongTimeString( ), conn.ToString( ), result });
                            this.progressEntry.Add(conn, lvi);
                            this.listViewItems.Enqueue(lvi);
                        }
                        else
                        {   // Connessione già esistente
                            // Both values are enqueued under the same queue lock, so no other
                            // entry can land between the connection and its byte count.
                            this.listViewItems.Enqueue(conn);
                            this.listViewItems.Enqueue(pe.Bytes);
                        }
                    }
                }
                else
                {   // Evento normale
                    this.listViewItems.Enqueue(new ListViewItem(new string[] { DateTime.Now.ToLongTimeString( ), conn.ToString( ), pe.Status }));
                }
            }
        }

        /// <summary>
        /// Accoda eventi di trasferimento 
        /// </summary>
        /// <param name="conn">Connessione</param>
        /// <param name="pe"></param>
        public void OnTransferComplete(Connection conn, ProgressEventArgs pe)
        {
            // The message is formatted outside the lock to keep the locked section short.
            String result = String.Format(Resources.TransXY, ( conn.Direction == Connection.Directions.Receive ? Resources.Received : Resources.Sent ), pe.Bytes);
            lock ( listViewItems.SyncRoot )
            {
                this.listViewItems.Enqueue(new ListViewItem(new string[] { DateTime.Now.ToLongTimeString( ), conn.ToString( ), result }));
            }
        }

        /// <summary>
        /// Accoda conessioni terminate
        /// </summary>
        /// <param name="conn">Connessione</param>
        /// <param name="e"></param>
        public void OnConnectionClosed(Connection conn, EventArgs e)
        {
            lock ( this.listViewItems.SyncRoot )
            {
                // The closing row is queued before the progress entry is dropped. Any update pair
                // still queued for this connection then finds no row and is skipped.
                this.listViewItems.Enqueue(new ListViewItem(new string[] {DateTime.Now.ToLongTimeString( ), conn.ToString( ), Resources.ConnClosed}));
            }
            lock ( this.progressEntry.SyncRoot )
            {
                if ( this.progressEntry.ContainsKey(conn) )
                    this.progressEntry.Remove(conn);
            }
        }
        #endregion

        #region Event Handler
        #region toolBar_ButtonClick
        private void toolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
        {
            if ( e.Button == this.toolBarButtonService )
            {
                // The service button toggles the server between running and stopped.
                if ( this.tftpServer.IsRunning )
                    this.tftpServer.Stop( );
                else
                    this.tftpServer.Start( );
            }
            else if ( e.Button == this.toolBarButtonConfig )
            {
                using ( FormSettings dlg = new FormSettings(this) )
                {
                    // Only a running server raises the question, and the default answer is No. The
                    // settings dialog opens whatever the answer.
                    if ( this.tftpServer.IsRunning && MessageBox.Show(Resources.StopServQ, Resources.Settings, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) == DialogResult.Yes )
                        this.tftpServer.Stop( );
                    dlg.ShowDialog( );
                }
            }
            else if ( e.Button == this.toolBarButtonClose )
            {
                // Closing the form raises FormMobileTFTP_Closing, which closes the log and
                // disposes the server.
                this.Close( );
            }
            else if ( e.Button == this.toolBarButtonAbout )
            {
                using ( FormAbout dlg = new FormAbout(this.settaggi) )
                {
                    dlg.ShowDialog( );
                }
            }
        }
        #endregion

        #region FormMobileTFTP_Closing
        private void FormMobileTFTP_Closing(object sender, CancelEventArgs e)
        {
            // The log is closed first and set to null even if Close throws, so later writers see
            // no stream.
            if ( this.log != null )
            {
                try
                {
                    this.log.Close( );
                }
                catch ( Exception )
                {
                }
                finally
                {
                    this.log = null;
                }
            }
            // The timer is stopped so no tick drains the queue or writes to the closed log while
            // the form shuts down.
            this.timer.Enabled = false;
            this.tftpServer.Dispose( );
        }
        #endregion

        private void menuItemClear_Click(object sender, EventArgs e)
        {
            // Clearing the map means later progress from still-open connections starts new rows
            // instead of updating removed ones.
            lock ( this.progressEntry.SyncRoot )
            {
                this.progressEntry.Clear( );
            }
            this.listView.Items.Clear( );
        }

        private void FormMobileTFTP_Resize(object sender, EventArgs e)
        {
            // The list fills the form except for the status bar height.
            this.listView.Height = this.Height - this.statusBar.Height;
            this.listView.Width = this.Width;
        }
        #endregion

        #region Timer
        private void timer_Tick(object sender, EventArgs e)
        {
            ListViewItem lvi;
            Connection conn;
            long bytes;

            // The whole drain runs under the queue lock, so callbacks block until the tick
            // finishes.
            lock ( this.listViewItems.SyncRoot )
            {
                while ( this.listViewItems.Count > 0 )
                {
                    // A ListViewItem is a finished row. Anything else is the Connection half of an
                    // update pair.
                    if ( this.listViewItems.Peek( ) is ListViewItem )
                    {
                        lvi = (ListViewItem)this.listViewItems.Dequeue( );
                        this.listView.Items.Add(lvi);
                        if ( this.logToFile && this.log != null )
                        {
                            try
                            {
                                this.log.WriteLine("{0:G} - {1} - {2}",
                                    DateTime.Now,
                                    lvi.SubItems[1].Text,
                                    lvi.SubItems[2].Text);
                                // The log wraps to its start once both its length and write
                                // position reach logMax KB. With logMax 100, that is 102400 bytes,
                                // and later lines then overwrite the oldest content from the
                                // beginning.
                                if ( this.log.BaseStream.Length >= this.logMax * 1024 &&
                                    this.log.BaseStream.Position >= this.logMax * 1024 )
                                {
                                    this.log.BaseStream.Seek(0, SeekOrigin.Begin);
                                }
                            }
                            catch ( Exception )
                            {
                            }
                        }
                    }
                    else if ( this.listViewItems.Count > 1 )
                    {
                        // Reached only when at least two entries remain. With fewer, the loop
                        // breaks and waits for the next tick.
                        conn = (Connection)this.listViewItems.Dequeue( );
                        bytes = Convert.ToInt64(this.listViewItems.Dequeue( ));
                        // aggiorna lvi destinato al progresso
                        lock ( this.progressEntry.SyncRoot )
                        {
                            // The Hashtable indexer gives null for an unknown key, which happens
                            // after the connection closed or the list was cleared.
                            lvi = (ListViewItem)this.progressEntry[conn];
                        }
                        if ( lvi != null )
                        {
                            // The row is updated in place: its time column and byte count are
                            // refreshed, and no new row is added.
                            lvi.SubItems[0].Text = DateTime.Now.ToLongTimeString( );
                            lvi.SubItems[2].Text = String.Format("{0} {1} bytes",
                                ( conn.Direction == Connection.Directions.Receive ? Resources.Received : Resources.Sent ), bytes);
                        }
                    }
                    else
                        break;
                }
            }
            // The oldest rows are dropped until the list holds at most logEntries. With the
            // default 30 and 32 rows, the first two go.
            while ( this.listView.Items.Count > this.logEntries )
                this.listView.Items.RemoveAt(0);
        }
        #endregion
    }
}
