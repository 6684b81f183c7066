using System;
using System.Net;
using System.Net.Sockets;
using MobileTFTP.Properties;
using MobileTFTP.Util;
using OpenNETCF;

namespace MobileTFTP.TftpProtocol
{
	/// <summary> Un server TFTP (RFC 1350) </summary>
	public class Server: IDisposable
	{
		public const int DEFPORT = 69; // il numero della porta di default
		public const int BUFSIZE = 2048; // la dimensione di default del buffer

		internal IPEndPoint ipendpoint;
		private Socket s;
		private int bufSize;
		private byte[] buffer; //il buffer di lettura

		private ConnectionCollection tftpColl;

		private string workingDir;

		private IConnectionEventReceiver connEventSink;

		private Access accesso;

		/// <summary>I permessi di accesso al server</summary>
		[Flags]
		public enum Access:byte
		{
			None=0x00,
			Read=0x01,
			Write=0x02,
			OverWrite=0x04,
			AnyWrite=Write|OverWrite
		}

		//i parametri di timeout
		internal TimeSpan packetRetrTimeout;
		internal TimeSpan overallTimeout;


		private bool disposed=false;

		private System.Threading.Timer tim;


		/// <summary>Costruisce un server con i valori di default</summary>
		/// <param name="connEventSink">Il ricevitore degli eventi delle connessioni</param>
		/// <param name="settaggi">I settaggi del programma</param>
		public Server(IConnectionEventReceiver connEventSink, Settaggi settaggi)
		{
			this.connEventSink=connEventSink;
			this.settaggi=settaggi;
			tftpColl=new ConnectionCollection();
			ipendpoint=new IPEndPoint(IPAddress.Any,DEFPORT);
			// The socket is still null here, so the setter allocates the buffer instead of raising
			// Error.
			BufferSize=BUFSIZE;
			packetRetrTimeout=TimeSpan.FromSeconds(1);
			overallTimeout=TimeSpan.FromSeconds(10);
			accesso=Access.Read|Access.Write;
			useOptions=true;
		}


		/// <summary>Libera le risorse allocate</summary>
		public void Dispose()
		{
			if(!disposed)
			{
				Stop();
				tftpColl.Dispose();
				System.GC.SuppressFinalize(this);
			}

			disposed=true;
		}



		/// <summary>Determina se eseguire o meno il negoziamento delle opzioni</summary>
		[System.ComponentModel.DefaultValue(true)]
		public bool UseOptions
		{
			get{return useOptions;}
			set{useOptions=value;}
		}

		/// <summary>I secondi che attende il server prima di reinviare l'ultimo pacchetto</summary>
		[System.ComponentModel.DefaultValue(1)]
		public int PacketTimeout
		{
			// Truncated to whole seconds.
			get{	return (int)packetRetrTimeout.TotalSeconds;}
			set{packetRetrTimeout=TimeSpan.FromSeconds(value);}
		}

		/// <summary>I secondi dopo i quali viene interrotta la connessione con un cliente
		/// che non risponde</summary>
		[System.ComponentModel.DefaultValue(10)]
		public int Timeout
		{
			get{return (int)overallTimeout.TotalSeconds;}
			set{overallTimeout=TimeSpan.FromSeconds(value);}
		}

		/// <summary>La dimensione in byte del buffer di lettura (default 2048) </summary>
		[System.ComponentModel.DefaultValue(BUFSIZE)]
		public int BufferSize
		{
			get{return bufSize;}
			set
			{
				// Only while stopped, since the listening receive uses this buffer; each
				// Connection sizes its own buffer from it. Zero or negative raises Error.
				if(!IsRunning && value>0)
				{
					buffer=new byte[value];
					bufSize=value;
				}
				else
					this.OnError(new ErrorEventArgs(0,Resources.TftpServerRunning));
			}
		}

		/// <summary>Il server è in funzione?</summary>
		public bool IsRunning
		{
			// Every Stop path and failed receive resets s to null.
			get{return s!=null;}
		}

		/// <summary>L'indirizzo IP su sui viene effettuato il binding (default <see href="System.Net.IPAddress.Any"/>)</summary>
		public IPAddress IPAddress
		{
			get{return ipendpoint.Address;}
			// Takes effect on the next Start; connections also take their local address from here.
			set{ipendpoint.Address=value;}
		}

		/// <summary>La porta sulla quale viene effettuato il binding (default 69)</summary>
		[System.ComponentModel.DefaultValue(DEFPORT)]
		public int Port
		{
			get{return ipendpoint.Port;}
			set{ipendpoint.Port=value;}
		}

		/// <summary>La directory nella quale vengono letti e scritti i files</summary>
		public string Directory
		{
			get{return workingDir;}
			set{workingDir=value;}
		}

		/// <summary>I permessi di lettura e/o scrittura sui files (default <see cref="Access.Read"/>|<see cref="Access.Write"/>)</summary>
		[System.ComponentModel.DefaultValue(Access.Read|Access.Write)]
		public Access Permission
		{
			get{return accesso;}
			set{accesso=value;}
		}

		/// <summary>Fa partire il server</summary>
		public void Start()
		{
			// Does nothing if already running; StateChanged(true) is raised only when this call
			// started the server.
			bool eraInFunzione=IsRunning;
			if(eraInFunzione)
				return;
			try
			{
				s=new Socket(ipendpoint.AddressFamily,SocketType.Dgram,ProtocolType.Udp);
				s.Bind(ipendpoint);
				EndPoint ep=new IPEndPoint(IPAddress.Any,0);
				s.BeginReceiveFrom(buffer,0,buffer.Length,SocketFlags.None,ref ep,new AsyncCallback(TftpClientConnected),s);
			}
			catch(SocketException ex)
			{
				if(IsRunning)
					this.Stop();
				// Known native codes are reported by enum name, others by the exception message.
				if(Enum.IsDefined(typeof(Helper.SOCKET_ERROR),ex.NativeErrorCode))
					this.OnError(new ErrorEventArgs(0,EnumEx.GetName(typeof(Helper.SOCKET_ERROR),ex.NativeErrorCode)));
				else
					this.OnError(new ErrorEventArgs(0,ex.Message));
			}
			catch(Exception ex)
			{
				if(IsRunning)
					this.Stop();
				this.OnError(new ErrorEventArgs(0,ex.Message));
			}
			finally
			{
				if(!eraInFunzione && IsRunning)
					OnStateChanged(new ServerStateEventArgs(true));
			}
		}

		/// <summary>Ferma il server e termina tutte le connessioni</summary>
		public void Stop()
		{
			// Closing the socket ends the pending receive, whose callback then sees the server
			// stopped.
			bool eraInFunzione=IsRunning;
			try
			{
				if(eraInFunzione)
					s.Close();
				tftpColl.Stop();
			}
			catch(SocketException ex)
			{
				s=null;
				if(Enum.IsDefined(typeof(Helper.SOCKET_ERROR),ex.NativeErrorCode))
					this.OnError(new ErrorEventArgs(0,EnumEx.GetName(typeof(Helper.SOCKET_ERROR),ex.NativeErrorCode)));
				else
					this.OnError(new ErrorEventArgs(0,ex.Message));
			}
			catch(Exception ex)
			{
				this.OnError(new ErrorEventArgs(0,ex.Message));
			}
			finally
			{
				// Cleared on every path, so IsRunning is false even if Close threw.
				s=null;
				if(eraInFunzione)
					OnStateChanged(new ServerStateEventArgs(false));
			}
		}

		/// <summary>Callback che viene eseguita non appena il server riceve un pacchetto</summary>
		private void TftpClientConnected(IAsyncResult ar)
		{
			int count=-1;
			Packet ricevuto=null;
			EndPoint remEP=new IPEndPoint(IPAddress.Any,0);
			try
			{
				Socket sck=(Socket)ar.AsyncState;
				count=sck.EndReceiveFrom(ar,ref remEP);
				//il pacchetto viene copiato prima che il buffer torni in ricezione
				ricevuto=new Packet(buffer,0,count);
			}
			catch(SocketException ex)
			{
				if(IsRunning)
					this.Stop();
				if(Enum.IsDefined(typeof(Helper.SOCKET_ERROR),ex.NativeErrorCode))
					this.OnError(new ErrorEventArgs(0,EnumEx.GetName(typeof(Helper.SOCKET_ERROR),ex.NativeErrorCode)));
				else
					this.OnError(new ErrorEventArgs(0,ex.Message));
			}
			catch(ObjectDisposedException)
			{
				// A closed socket ends here; the server is marked stopped without raising Error.
				s=null;
			}
			catch(Exception ex)
			{
				if(IsRunning)
					this.Stop();
				this.OnError(new ErrorEventArgs(0,ex.Message));
			}
			finally
			{
				if(IsRunning)
				{
					try
					{
						s.BeginReceiveFrom(buffer,0,buffer.Length,SocketFlags.None,ref remEP,new AsyncCallback(TftpClientConnected),s);
					}
					catch(Exception)
					{
						// If rearming fails, the server stops instead of going deaf.
						this.Stop();
					}
				}
			}

			//se viene ricevuto un pacchetto, gestisco la connessione
			if(count>0)
				try
				{
					// Throws for anything but a valid RRQ or WRQ; such datagrams are dropped
					// silently.
					Connection conn=new Connection(this,connEventSink,remEP,
						ricevuto);
					tftpColl.Add(conn);
					conn.Start();
				}
				catch(UnexpectedPacketException){}
				catch(Exception){}
		}

		#region Eventi
		/// <summary>Gestore dell'evento <seealso cref="Server.StateChanged"/>.</summary>
		public event StateChangeEventHandler StateChanged;
		/// <summary>Gestore dell'evento <seealso cref="Server.Error"/>.</summary>
		public event ErrorEventHandler Error;

		/// <summary>
		/// Raised on the calling thread, which may be a socket callback thread.
		/// </summary>
		protected void OnStateChanged(ServerStateEventArgs e)
		{
			if(StateChanged!=null)
				StateChanged(this,e);
		}

		protected void OnError(ErrorEventArgs e)
		{
			if(Error!=null)
				Error(this,e);
		}
		#endregion

		private Settaggi settaggi;
		private bool useOptions;
	}
}
