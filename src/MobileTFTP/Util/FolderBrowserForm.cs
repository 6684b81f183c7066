/*
 * Lets the user pick a folder from a tree of the logical drives, loaded lazily. Each folder node
 * gets an empty child with no Tag so it shows as expandable, and expanding it swaps that
 * placeholder for the real subfolders. Every real node keeps its full path in Tag. On load the
 * tree opens down to SelectedPath, and OK copies the selected node's Tag back into it. The
 * new-folder command creates a subfolder of the selected node, reloads that node and selects the
 * new folder.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using MobileTFTP.Properties;

namespace MobileTFTP.Util
{
    /// <summary>
    /// Finestra che mostra l'albero delle cartelle e permette di sceglierne una
    /// </summary>
    public class FolderBrowserForm : Form
    {
        private TreeView treeView;
        private MainMenu mainMenu1;
        private MenuItem menuItemOk;
        private MenuItem menuItemCancel;
        private MenuItem menuItemNewFolder;

        /// <summary>
        /// An empty path, or one that does not exist, leaves the tree closed with nothing selected.
        /// </summary>
        private string selectedPath = "";

        public FolderBrowserForm()
        {
            InitializeComponent();
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItemOk = new System.Windows.Forms.MenuItem();
            this.menuItemCancel = new System.Windows.Forms.MenuItem();
            this.menuItemNewFolder = new System.Windows.Forms.MenuItem();
            this.treeView = new System.Windows.Forms.TreeView();
            this.mainMenu1.MenuItems.Add(this.menuItemOk);
            this.mainMenu1.MenuItems.Add(this.menuItemCancel);
            this.mainMenu1.MenuItems.Add(this.menuItemNewFolder);
            this.menuItemOk.Text = "OK";
            this.menuItemOk.Click += new System.EventHandler(this.menuItemOk_Click);
            this.menuItemCancel.Text = "Annulla";
            this.menuItemCancel.Click += new System.EventHandler(this.menuItemCancel_Click);
            this.menuItemNewFolder.Text = Resources.StringNewFolder;
            this.menuItemNewFolder.Click += new System.EventHandler(this.menuItemNewFolder_Click);
            this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView_BeforeExpand);
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.ControlBox = false;
            this.Controls.Add(this.treeView);
            this.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.Menu = this.mainMenu1;
            this.Text = "Cartella";
            this.Load += new System.EventHandler(this.FolderBrowserForm_Load);
        }
        #endregion

        /// <summary>La cartella scelta, percorso completo</summary>
        public string SelectedPath
        {
            get { return selectedPath; }
            set { selectedPath = value; }
        }

        /// <summary>Mostra il comando per creare una nuova cartella</summary>
        public bool ShowNewFolderButton
        {
            get { return menuItemNewFolder.Visible; }
            set { menuItemNewFolder.Visible = value; }
        }

        /// <summary>
        /// Restores the defaults so one instance can be shown again for another choice.
        /// </summary>
        public void Reset()
        {
            selectedPath = "";
            ShowNewFolderButton = true;
        }

        private void FolderBrowserForm_Load(object sender, EventArgs e)
        {
            // Radici del file system
            treeView.Nodes.Clear();
            foreach (string radice in Directory.GetLogicalDrives())
                treeView.Nodes.Add(NuovoNodo(radice, radice));

            // Apre l'albero fino alla cartella selezionata
            if (selectedPath.Length == 0 || !Directory.Exists(selectedPath))
                return;
            DirectoryInfo cartella = new DirectoryInfo(selectedPath);
            // Splits the path below its root into folder names: /tmp/a/b gives the root / and the
            // names tmp, a and b.
            string[] nomi = cartella.FullName.Substring(cartella.Root.FullName.Length).Split(
                new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            TreeNode nodo = Cerca(treeView.Nodes, cartella.Root.FullName);
            // Each step loads and opens the current node, then looks up the next name. A name that
            // is not found ends the walk with nothing selected, and an empty list selects the root
            // itself.
            for (int i = 0; i < nomi.Length && nodo != null; i++)
            {
                Apri(nodo);
                nodo.Expand();
                nodo = Cerca(nodo.Nodes, nomi[i]);
            }
            treeView.SelectedNode = nodo;
        }

        private TreeNode NuovoNodo(string nome, string percorso)
        {
            // The empty child's null Tag is what treeView_BeforeExpand checks to know the real
            // children are not loaded yet.
            TreeNode nodo = new TreeNode(nome);
            nodo.Tag = percorso;
            // nodo vuoto, perché la cartella si possa aprire
            nodo.Nodes.Add(new TreeNode());
            return nodo;
        }

        private TreeNode Cerca(TreeNodeCollection nodi, string nome)
        {
            // Matches the node text exactly and case-sensitively; the first hit wins.
            foreach (TreeNode nodo in nodi)
                if (nodo.Text == nome)
                    return nodo;
            return null;
        }

        /// <summary>Elenca le sottocartelle di un nodo</summary>
        private void Apri(TreeNode nodo)
        {
            nodo.Nodes.Clear();
            // A folder that cannot be listed simply ends up with no children.
            try
            {
                string[] cartelle = Directory.GetDirectories((string)nodo.Tag);
                Array.Sort(cartelle);
                foreach (string cartella in cartelle)
                    nodo.Nodes.Add(NuovoNodo(Path.GetFileName(cartella), cartella));
            }
            catch (Exception)
            {
            }
        }

        private void treeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // Loads only while the placeholder is present. A loaded folder with one subfolder has
            // a Tag there, and an empty one has no children, so neither is loaded again.
            if (e.Node.Nodes.Count == 1 && e.Node.Nodes[0].Tag == null)
                Apri(e.Node);
        }

        private void menuItemOk_Click(object sender, EventArgs e)
        {
            // Without a selection, OK does nothing and the dialog stays open.
            if (treeView.SelectedNode == null)
                return;
            selectedPath = (string)treeView.SelectedNode.Tag;
            this.DialogResult = DialogResult.OK;

            Close();
        }

        private void menuItemCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;

            Close();
        }

        private void menuItemNewFolder_Click(object sender, EventArgs e)
        {
            TreeNode padre = treeView.SelectedNode;
            if (padre == null)
                return;
            string nome = Interaction.InputBox(Resources.StringNewFoldNam, this.Text, Resources.StringNewFolder, -1, -1);
            // InputBox returns an empty string when cancelled.
            if (nome.Length == 0)
                return;

            string percorso = Path.Combine((string)padre.Tag, nome);
            try
            {
                // Fails when a file with that name already exists; an existing folder raises no
                // error.
                Directory.CreateDirectory(percorso);
            }
            catch (Exception)
            {
                MessageBox.Show(String.Format(Resources.StringErrorcreatingfolder, nome), this.Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                return;
            }
            // Reloading the parent shows the new folder, which is then selected by its name.
            Apri(padre);
            padre.Expand();
            treeView.SelectedNode = Cerca(padre.Nodes, Path.GetFileName(percorso));
        }
    }
}
