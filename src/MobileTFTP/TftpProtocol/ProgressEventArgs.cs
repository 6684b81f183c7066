using System;

namespace MobileTFTP.TftpProtocol
{
	/// <summary> Argomenti per l'evento <see cref="Server.Progress"/></summary>
	public class ProgressEventArgs : EventArgs
	{
		/// <summary>Il numero di byte trasferiti</summary>
		public long Bytes;

		/// <summary>La stringa che contiene lo stato dell'operazione</summary>
		public string Status;

		/// <summary>Costruisce un oggetto di tipo ProgressEventArgs</summary>
		/// <param name="bytes">Il valore di <see cref="Bytes"/> associato all'evento</param>
		public ProgressEventArgs(long bytes)
		{
			// Status stays null with this constructor.
			Bytes=bytes;
		}

		/// <summary>Costruisce un oggetto di tipo ProgressEventArgs</summary>
		/// <param name="status">Il valore di <see cref="Status"/> associato all'evento</param>
		public ProgressEventArgs(string status)
		{
			// Bytes stays 0 with this constructor.
			Status=status;
		}
	}
}
