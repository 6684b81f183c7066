using System;

namespace MobileTFTP.TftpProtocol
{
	public class UnexpectedPacketException : ApplicationException
	{
		/// <summary>Il pacchetto che non ci si aspettava</summary>
		public Packet packet;

		/// <summary>
		/// Connection throws this for datagrams that are not a valid RRQ or WRQ.
		/// </summary>
		public UnexpectedPacketException(Packet p, string message):base (message)
		{
			packet=p;
		}
	}
}
