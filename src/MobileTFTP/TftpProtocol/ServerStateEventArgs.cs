using System;

namespace MobileTFTP.TftpProtocol
{
	/// <summary> Argomenti per l'evento <see cref="Server.StateChanged"/></summary>
	public class ServerStateEventArgs : EventArgs
	{
		//in funzione o no il server?
		public bool Running;

		/// <summary>Costruisce un oggetto di tipo <see cref="ServerStateEventArgs"/></summary>
		/// <param name="running">Il valore di <see cref="Running"/> associato all'evento</param>
		public ServerStateEventArgs(bool running)
		{
			// True after Start binds the socket; false after Stop on a running server.
			Running=running;
		}
	}
}
