namespace MobileTFTP.TftpProtocol
{
	/// <summary>Rappresenta il metodo che gestisce l'evento <see cref="Server.StateChanged"/>.</summary>
	/// <param name="sender">La sorgente dell'evento</param>
	/// <param name="e">Gli argomenti dell'evento</param>
	public delegate void StateChangeEventHandler(object sender, ServerStateEventArgs e);
}
