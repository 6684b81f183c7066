namespace MobileTFTP.TftpProtocol
{
	/// <summary>Rappresenta il metodo che gestisce l'evento <seealso cref="Server.Error"/>.</summary>
	/// <param name="sender">La sorgente dell'evento</param>
	/// <param name="e">Gli argomenti dell'evento</param>
	public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);
}
