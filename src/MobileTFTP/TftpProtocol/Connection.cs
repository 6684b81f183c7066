/*
 * Runs one TFTP transfer with a single client. The constructor parses the first request and reads
 * its direction and starting state from the opcode (RRQ sends, WRQ receives) and from whether
 * options were requested while the server allows them. It then prepares a worker thread that Start
 * launches. The worker, Stop, Errore, Timeout and PacketReceived share the socket s, the current
 * packet p and the state field stato, and lock(this) guards changes to p and the socket. Timeout
 * resends oldp and re-arms an asynchronous receive, and PacketReceived then replaces p with the
 * newly parsed datagram.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MobileTFTP.Properties;

namespace MobileTFTP.TftpProtocol
{
	public sealed partial class Connection
	{
		enum ConnState
		{
			startSend,
			startSendOptions,
			waitAckOptions,
			waitAck,
			send,
			startReceive,
			startReceiveOptions,
			ackData,
			waitFirstData,
			waitData,
			stopping,
			end,
			error
		}

		ConnState stato;
		IPEndPoint remIpEndp, locIpEndp;
		EndPoint remEndp;
		Socket s;
		Packet p, oldp;
		Thread t;
		byte[] inbuf;
		string filename;
		FileStream fstream;
		Server parent;
		IConnectionEventReceiver eventSink;

		public readonly Directions Direction;
		private Packet.Mode modo;
		/// <summary>
		/// Data block size in bytes; 512 holds until an option negotiation changes it.
		/// </summary>
		private ushort blkSize = 512;
		private ushort reqBlkSize = 0;
		/// <summary>
		/// Zero means no timeout was negotiated, so Timeout falls back to the server's
		/// packetRetrTimeout.
		/// </summary>
		private TimeSpan negotiatedTimeout = TimeSpan.Zero;

		public enum Directions
		{
			Send,
			Receive
		}


		public Connection(Server parent, IConnectionEventReceiver eventReceiver, EndPoint remoteEndPoint, Packet firstPacket)
		{
			this.parent=parent;
			eventSink=eventReceiver;

			if(!(remoteEndPoint is IPEndPoint))
				throw new ArgumentException(Resources.rmepmustIpep);

			p=firstPacket;
			stato=ConnState.end;
			// Port 0 lets the system choose a free local port on the server's own address.
			locIpEndp=new IPEndPoint(parent.ipendpoint.Address,0);
			remIpEndp=(IPEndPoint)remoteEndPoint;
			remEndp=remoteEndPoint;
			// The receive buffer takes the server's BufferSize, so datagrams longer than that are
			// cut short.
			inbuf=new byte[parent.BufferSize];

			p.Parse();
			if(p.IsValid)
			{
				modo=p.Modo;
				if(p.PacketType==Packet.Opcode.RRQ)
				{
					filename=p.FileName;
					Direction=Directions.Send;
					// The option states are used only when the server has UseOptions on and the
					// request carries at least one of blksize, timeout or tsize.
					if(parent.UseOptions && 
						(p.ContainsBlkSizeOption || p.ContainsTimeoutOption || p.ContainsTSizeOption))
						stato=ConnState.startSendOptions;
					else
						stato=ConnState.startSend;
					if(eventReceiver!=null)
						eventReceiver.OnProgress(this,new ProgressEventArgs(Resources.ReadReq+filename));
				}	
				else if(p.PacketType==Packet.Opcode.WRQ)
				{
					filename=p.FileName;
					Direction=Directions.Receive;
					if(parent.UseOptions && 
						(p.ContainsBlkSizeOption || p.ContainsTimeoutOption || p.ContainsTSizeOption))
						stato=ConnState.startReceiveOptions;
					else
						stato=ConnState.startReceive;
					if(eventReceiver!=null)
						eventReceiver.OnProgress(this,new ProgressEventArgs(Resources.WriteReq+filename));
				}
				else
				{
					// The packet is valid but is neither RRQ nor WRQ, so it is rejected; Server's
					// TftpClientConnected catches this and creates no connection.
					throw new UnexpectedPacketException(p,Resources.isNotROrWRQ);
				}
			}
			else
				throw new UnexpectedPacketException(p,Resources.isNotTFTPPacket);

			// The thread is created here but runs only after Start is called.
			t=new Thread(new ThreadStart(ProcessPackets));
		}


		public void Start()
		{
			t.Start();
		}


		/// <summary>
		/// Sets stopping up to three times, 50 ms apart (about 150 ms), so the worker can reach
		/// end. It then forces end and closes the socket and file under the lock. Errors from
		/// closing the file are swallowed, including a null stream when no file was opened.
		/// </summary>
		public void Stop()
		{
			if(stato!=ConnState.end)
			{
				int i=3;
				while(stato!=ConnState.end && i>0)
				{
					stato=ConnState.stopping;
					i--;
					Thread.Sleep(50);
				}

				lock(this)
				{
					stato=ConnState.end;
					s.Close();
					try
					{
						fstream.Close();
					}
					catch(Exception){}
				}
			}
		}


		public bool IsClosed
		{
			get{return stato==ConnState.end;}
		}


		/// <summary>
		/// Sends a TFTP error packet to the client, overwriting p, and ignores send failures. The
		/// error state is set after the lock is released.
		/// </summary>
		private void Errore(ushort n, string messaggio)
		{
			lock(this)
			{
				p=Packet.ErrorPacket(n,messaggio);
				try
				{
					s.SendTo(p.Data,remIpEndp);
				}
				catch(Exception){}
			}

			stato=ConnState.error;
		}


		/// <summary>
		/// Two limits apply. Past parent.overallTimeout since lastOperationTime it throws; past the
		/// per-packet timeout since lastPacketSentTime it resends oldp, resets that time and
		/// returns true. With the defaults of 1 s and 10 s, a silent client gets a resend about
		/// once a second until the tenth second, when the exception ends the transfer.
		/// </summary>
		private bool Timeout(ref DateTime lastOperationTime,ref DateTime lastPacketSentTime)
		{
			if((DateTime.Now-lastOperationTime)>parent.overallTimeout)
				throw new Exception(Resources.ConnTimeout);

			if((DateTime.Now-lastPacketSentTime)>(negotiatedTimeout==TimeSpan.Zero? parent.packetRetrTimeout: negotiatedTimeout))
			{
				s.SendTo(oldp.Data,remIpEndp);
				lastPacketSentTime=DateTime.Now;
				s.BeginReceiveFrom(inbuf,0,inbuf.Length,SocketFlags.None,ref remEndp,new AsyncCallback(PacketReceived),s);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Empty datagrams are ignored. Exceptions such as a socket closed by Stop are swallowed,
		/// so p stays unchanged.
		/// </summary>
		private void PacketReceived(IAsyncResult ar)
		{
			try
			{
				int count=s.EndReceiveFrom(ar,ref remEndp);
				if(count>0)
					lock(this)
					{
						p=new Packet(inbuf,0,count);
						p.Parse();
					}
				
			}
			catch(Exception){}
		}

		public override string ToString()
		{
			return remIpEndp.Address.ToString();
		}
	}
}
