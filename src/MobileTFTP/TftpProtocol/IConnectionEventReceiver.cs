/*
 * Callbacks a Connection uses to report errors, progress, completion and closure.
 */
using System;

namespace MobileTFTP.TftpProtocol
{
	public interface IConnectionEventReceiver
	{
		void OnError(Connection source,ErrorEventArgs e);

		void OnProgress(Connection source, ProgressEventArgs e);

		void OnTransferComplete(Connection source,ProgressEventArgs e);

		void OnConnectionClosed(Connection source,EventArgs e);
	}
}
