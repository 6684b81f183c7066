// Stand-in for OpenNETCF.Windows.Forms.Clipboard (the device's clipboard), as FormSettings'
// Cut, Copy and Paste call it; it hands on to System.Windows.Forms.Clipboard.
namespace OpenNETCF.Windows.Forms
{
	public sealed class Clipboard
	{
		public static void SetText(string text)
		{
			// nothing selected: nothing to copy
			if(text.Length>0)
				System.Windows.Forms.Clipboard.SetText(text);
		}

		public static string GetText()
		{
			return System.Windows.Forms.Clipboard.GetText();
		}

		public static bool ContainsText()
		{
			return System.Windows.Forms.Clipboard.ContainsText();
		}
	}
}
