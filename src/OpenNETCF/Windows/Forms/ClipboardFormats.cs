/*
 * Clipboard format identifiers; the unnumbered members count up from Text and from SymbolicLink.
 */
namespace OpenNETCF.Windows.Forms
{
	internal enum ClipboardFormats
	{
		Text = 1,
		Bitmap,
		SymbolicLink = 4,
		Dif,
		Tiff,
		OemText,
		Dib,
		Palette,
		PenData,
		Riff,
		WaveAudio,
		UnicodeText
	}
}
