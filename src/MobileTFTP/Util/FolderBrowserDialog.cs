/*
 * Presents a FolderBrowserForm through the CommonDialog shape: the form is created once in the
 * constructor, and showing, resetting, the selected path, the new-folder button flag and disposal
 * all forward to it.
 */
using System;
using System.Windows.Forms;

namespace MobileTFTP.Util
{
    public class FolderBrowserDialog : CommonDialog, IDisposable
    {

        FolderBrowserForm m_dialog;
        public FolderBrowserDialog()
        { 
            m_dialog = new FolderBrowserForm();
        }

        public DialogResult ShowDialog()
        {
            return m_dialog.ShowDialog(); 
        }

        public override void Reset()
        {
            m_dialog.Reset();
        }

        /// <summary>
        /// Returns true only when the form closes with OK; the owner handle is not passed on.
        /// </summary>
        protected override bool RunDialog(IntPtr hwndOwner)
        {
            return ShowDialog() == DialogResult.OK;
        }

        public string SelectedPath
        {
            get
            {
                return m_dialog.SelectedPath;
            }
            set
            {
                m_dialog.SelectedPath = value;
            }
        }

        public bool ShowNewFolderButton
        {
            get
            {
                return m_dialog.ShowNewFolderButton;
            }
            set
            {
                m_dialog.ShowNewFolderButton = value;
            }
        }

        public void Dispose()
        {
            m_dialog.Dispose();
        }
    }
}
