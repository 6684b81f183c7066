// Plain stand-in for Microsoft.WindowsCE.Forms.InputPanel, the device's soft keyboard, as
// FormSettings uses it: no keyboard is shown; Enabled only raises EnabledChanged and takes the
// panel's height off VisibleDesktop.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
	public class InputPanel : Component
	{
		const int ALTEZZA=80; // l'altezza del pannello

		private bool enabled;

		public event EventHandler EnabledChanged;

		public bool Enabled
		{
			get{return enabled;}
			set
			{
				enabled=value;
				if(EnabledChanged!=null)
					EnabledChanged(this,EventArgs.Empty);
			}
		}

		public Rectangle VisibleDesktop
		{
			get
			{
				Rectangle area=Screen.PrimaryScreen.WorkingArea;
				if(enabled)
					area.Height-=ALTEZZA;
				return area;
			}
		}
	}
}
