/*
 * Shows a dialog with the running program's assembly name and "Versione " followed by its version.
 * Its OK menu item sets DialogResult.OK and closes the dialog.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using MobileTFTP.Util;

namespace MobileTFTP
{
    /// <summary>
    /// Mostra il nome e la versione del programma
    /// </summary>
    public class FormAbout : Form
    {
        private Label labelNome;
        private Label labelVersione;
        private MainMenu mainMenu1;
        private MenuItem menuItemOk;

        public FormAbout(Settaggi settaggi)
        {
            InitializeComponent();

            AssemblyName assembly = Assembly.GetExecutingAssembly().GetName();
            this.labelNome.Text = assembly.Name;
            this.labelVersione.Text = "Versione " + assembly.Version;
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItemOk = new System.Windows.Forms.MenuItem();
            this.labelNome = new System.Windows.Forms.Label();
            this.labelVersione = new System.Windows.Forms.Label();
            this.mainMenu1.MenuItems.Add(this.menuItemOk);
            this.menuItemOk.Text = "OK";
            this.menuItemOk.Click += new System.EventHandler(this.menuItemOk_Click);
            this.labelNome.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.labelNome.Location = new System.Drawing.Point(8, 40);
            this.labelNome.Size = new System.Drawing.Size(224, 24);
            this.labelNome.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.labelVersione.Location = new System.Drawing.Point(8, 72);
            this.labelVersione.Size = new System.Drawing.Size(224, 20);
            this.labelVersione.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.ControlBox = false;
            this.Controls.Add(this.labelVersione);
            this.Controls.Add(this.labelNome);
            this.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.Menu = this.mainMenu1;
            this.Text = "Informazioni";
        }
        #endregion

        private void menuItemOk_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;

            Close();
        }
    }
}
