/*
 * Makes a tab page scroll content larger than itself: children go into an inner panel whose size
 * is AutoScrollSize, and two scroll bars move that panel by negative offsets. On each resize the
 * bars are shown only when the content overflows. The page's own child list holds just the panel,
 * the bars and a corner filler, while the Controls property gives callers the panel's list
 * instead.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MobileTFTP.Util
{
    public class AutoScrollTabPage : TabPage 
    {
        /// <summary>
        /// Content panel; its Location is the scroll offset, so Left and Top stay at zero or below.
        /// </summary>
        Panel pannellos = new Panel();
        /// <summary>
        /// Filler for the square where both bars meet, painted in the scroll bar colour and kept on
        /// top so content does not show through that corner.
        /// </summary>
        Panel quadratino = new Panel();
        HScrollBar hScrollBar = new HScrollBar();
        VScrollBar vScrollBar = new VScrollBar();

        public AutoScrollTabPage()
        {
            pannellos.Location = new Point(0, 0);
            
            quadratino.Size = new Size(vScrollBar.Width, hScrollBar.Height);
            quadratino.Visible = false;
            quadratino.BackColor = SystemColors.ScrollBar;
            hScrollBar.Visible = false;
            vScrollBar.Visible = false;
            hScrollBar.ValueChanged += new EventHandler(hScrollBar_ValueChanged);
            vScrollBar.ValueChanged += new EventHandler(vScrollBar_ValueChanged);
            
            // base.Controls is used because the Controls property below redirects to the panel.
            base.Controls.Add(pannellos);
            base.Controls.Add(quadratino);
            base.Controls.Add(hScrollBar);
            base.Controls.Add(vScrollBar);
        }

        void vScrollBar_ValueChanged(object sender, EventArgs e)
        {
            // Negated value: Value 30 moves the panel up 30 pixels, so its content from row 30
            // shows at the top edge.
            pannellos.Top = -vScrollBar.Value;
        }

        void hScrollBar_ValueChanged(object sender, EventArgs e)
        {
            pannellos.Left = -hScrollBar.Value;
        }
        
        /// <summary>
        /// Hides TabPage.Controls, so code that adds children to this page places them inside the
        /// scrolling panel.
        /// </summary>
        new public Control.ControlCollection Controls
        {
            get
            {
                return pannellos.Controls;
            }
        }

        new public Size AutoScrollSize
        {
            get
            {
                return pannellos.Size;
            }

            set
            {
                pannellos.Size = value;
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // First pass decides each bar from its own dimension alone; hiding a bar also resets
            // its Value to zero, which through ValueChanged moves the panel back to the edge.
            if (this.AutoScrollSize.Width > this.Width)
            {
                hScrollBar.Visible = true;
            }
            else
            {
                hScrollBar.Visible = false;
                hScrollBar.Value = 0;
            }
            if (this.AutoScrollSize.Height > this.Height )
            {
                vScrollBar.Visible = true;
            }
            else
            {
                vScrollBar.Visible = false;
                vScrollBar.Value = 0;
            }

            // Second pass: a visible bar takes space from the other dimension, so content that
            // just fit may now need the other bar too.
            if (vScrollBar.Visible) 
            {
                if (this.AutoScrollSize.Width > this.Width - vScrollBar.Width)
                {
                    hScrollBar.Visible = true;
                }
            }
            if (hScrollBar.Visible) 
            {
                if (this.AutoScrollSize.Height > this.Height - hScrollBar.Height)
                {
                    vScrollBar.Visible = true;
                }
            }

            if (hScrollBar.Visible)
            {
                hScrollBar.BringToFront();
                // A bar's Value can reach Maximum minus LargeChange plus one, so adding
                // LargeChange makes the travel match the overflow; with content 400 wide, page 240
                // and a 13-pixel vertical bar, the overflow is 173, so the panel can move to about
                // Left -173, which puts its right edge near 227, just beside the vertical bar.
                hScrollBar.Maximum = this.AutoScrollSize.Width - this.Width + (vScrollBar.Visible ? vScrollBar.Width : 0) + hScrollBar.LargeChange;
                hScrollBar.Width = this.Width - (vScrollBar.Visible ? vScrollBar.Width : 0);
                hScrollBar.Left = 0;
                hScrollBar.Top = this.Height - hScrollBar.Height;
            }
            if (vScrollBar.Visible)
            {
                vScrollBar.BringToFront();
                vScrollBar.Maximum = this.AutoScrollSize.Height - this.Height + (hScrollBar.Visible ? hScrollBar.Height : 0) + vScrollBar.LargeChange;
                vScrollBar.Height = this.Height - (hScrollBar.Visible ? hScrollBar.Height : 0);
                vScrollBar.Top = 0;
                vScrollBar.Left = this.Width - vScrollBar.Width;
            }

            if (hScrollBar.Visible && vScrollBar.Visible)
            {
                quadratino.Visible = true;
                quadratino.BringToFront();
                // The point where the horizontal bar ends and the vertical bar ends is the
                // bottom-right corner.
                quadratino.Location = new Point(hScrollBar.Width, vScrollBar.Height);
            }
            else
            {
                quadratino.Visible = false;
            }
        }
    }
}
