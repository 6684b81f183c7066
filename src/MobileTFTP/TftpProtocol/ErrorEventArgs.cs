using System;

namespace MobileTFTP.TftpProtocol
{
	/// <summary> Argomenti per l'evento <see cref="Server.Error"/></summary>
	public class ErrorEventArgs : EventArgs
	{
		//l'errore
		public int ErrorN;

		//la stringa che dà ulteriori delucidazioni sull'errore
		public string Message;

		/// <summary>Costruisce un oggetto di tipo <see>ErrorEventArgs</see>.</summary>
		/// <param name="errorNumber">Il valore di <see cref="ErrorN"/> associato all'evento</param>
		/// <param name="message">Il valore di <see cref="Message"/> associato all'evento</param>
		public ErrorEventArgs(int errorNumber, string message)
		{
			// The server code passes 0 here, so Message carries the actual text.
			ErrorN=errorNumber;
			Message=message;
		}
	}
}
