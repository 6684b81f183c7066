/*
 * Runs one TFTP transfer on its own thread as a state machine over stato, using a fresh UDP socket
 * bound to locIpEndp. A read request opens the file and sends it in blkSize blocks, waiting for
 * the ACK of each one; a write request creates the file, then acknowledges and writes each DATA
 * block in turn. Replies arrive asynchronously: Ricevi starts a receive with PacketReceived as its
 * callback, and Attendi polls the shared field p under lock(this), which Invia clears before every
 * send. The catch blocks map each failure to a TFTP error code, and the finally block sends the
 * ERROR packet, closes the file and socket, and raises the closing events.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using MobileTFTP.Properties;

namespace MobileTFTP.TftpProtocol
{
	public sealed partial class Connection
	{
		/// <summary>Il corpo del thread: esegue il trasferimento richiesto dal primo pacchetto</summary>
		private void ProcessPackets()
		{
			DateTime ultimaOperazione=DateTime.Now, ultimoInvio=DateTime.Now;
			ushort blocco=0;
			int letti=0;
			long bytes=0;
			byte[] dati=null;
			// -1 means no ERROR packet is sent. The catch blocks set 0, 1, 2, 4 or 6, which serves
			// both as the TFTP error code and as the index into Packet.ErrorString.
			int errore=-1;
			string messaggio=null;
			Packet q;

			try
			{
				s=new Socket(locIpEndp.AddressFamily,SocketType.Dgram,ProtocolType.Udp);
				//senza SO_REUSEADDR (Mono lo imposta) ogni connessione ha una porta sua
				s.SetSocketOption(SocketOptionLevel.Socket,SocketOptionName.ReuseAddress,false);
				s.Bind(locIpEndp);
				string percorso=Path.Combine(parent.Directory,filename);

				while(stato!=ConnState.end)
				{
					// Throwing here lands in the generic catch, so a stopped connection reports
					// error 0 with the ClosingConn text.
					if(stato==ConnState.stopping)
						throw new Exception(Resources.ClosingConn);

					switch(stato)
					{
						case ConnState.startSend:
						case ConnState.startSendOptions:
							if((parent.Permission & Server.Access.Read)==0)
								throw new UnauthorizedAccessException();
							fstream=new FileStream(percorso,FileMode.Open,FileAccess.Read,FileShare.Read);
							// With options, the OACK carries the file length as tsize, and the
							// client's ACK 0 must arrive before block 1 is sent; without options,
							// block 1 goes out at once.
							if(stato==ConnState.startSendOptions)
							{
								Invia(Opzioni(fstream.Length),ref ultimoInvio);
								stato=ConnState.waitAckOptions;
							}
							else
								stato=ConnState.send;
							// The buffer is allocated only after Opzioni, which may have lowered
							// blkSize.
							dati=new byte[blkSize];
							break;

						case ConnState.send:
							// A file whose length is a multiple of blkSize ends with a Read of 0
							// bytes: 1024 bytes at 512 go out as blocks of 512, 512 and 0.
							letti=fstream.Read(dati,0,blkSize);
							Invia(Packet.DataPacket(++blocco,dati,0,letti),ref ultimoInvio);
							stato=ConnState.waitAck;
							break;

						case ConnState.waitAckOptions:
						case ConnState.waitAck:
							q=Attendi(ref ultimaOperazione,ref ultimoInvio,Packet.Opcode.ACK);
							if(q==null)
								break;
							// While waiting for the ACK of the OACK, blocco is still 0. Any other
							// block number only restarts the receive and keeps the state, so a
							// duplicate ACK never causes a resend.
							if(q.BlockNumber!=blocco)
							{
								//un ACK duplicato non fa reinviare il blocco
								Ricevi();
								break;
							}
							if(stato==ConnState.waitAck)
							{
								bytes+=letti;
								if(eventSink!=null)
									eventSink.OnProgress(this,new ProgressEventArgs(bytes));
								// An acknowledged short block ends the transfer: 1500 bytes at 512
								// give blocks of 512, 512 and 476, and ACK 3 completes with bytes
								// at 1500.
								if(letti<blkSize)
								{
									Completato(bytes);
									break;
								}
							}
							stato=ConnState.send;
							break;

						case ConnState.startReceive:
						case ConnState.startReceiveOptions:
							if((parent.Permission & Server.Access.Write)==0)
								throw new UnauthorizedAccessException();
							if(File.Exists(percorso) && (parent.Permission & Server.Access.OverWrite)==0)
								throw new FileExistsException();
							fstream=new FileStream(percorso,FileMode.Create,FileAccess.Write);
							if(stato==ConnState.startReceiveOptions)
							{
								// p still holds the request here, because the argument is
								// evaluated before Invia clears p.
								Invia(Opzioni(p.TSizeOption),ref ultimoInvio);
								stato=ConnState.waitFirstData;
							}
							else
							{
								// ACK 0 tells the client to start with block 1.
								Invia(Packet.AckPacket(0),ref ultimoInvio);
								stato=ConnState.waitData;
							}
							break;

						case ConnState.waitFirstData:
						case ConnState.waitData:
							q=Attendi(ref ultimaOperazione,ref ultimoInvio,Packet.Opcode.DATA);
							if(q==null)
								break;
							// The cast wraps the expected number from 65535 back to 0, matching
							// blocco++ on a ushort.
							if(q.BlockNumber==(ushort)(blocco+1))
							{
								dati=q.DataSegment;
								fstream.Write(dati,0,dati.Length);
								blocco++;
								bytes+=dati.Length;
								stato=ConnState.ackData;
							}
							else if(q.BlockNumber==blocco && stato==ConnState.waitData)
								//il cliente non ha ricevuto l'ACK: lo rinvio senza riscrivere il blocco
								Invia(oldp,ref ultimoInvio);
							else
								Ricevi();
							break;

						case ConnState.ackData:
							Invia(Packet.AckPacket(blocco),ref ultimoInvio);
							if(eventSink!=null)
								eventSink.OnProgress(this,new ProgressEventArgs(bytes));
							if(dati.Length<blkSize)
								Completato(bytes);
							else
								stato=ConnState.waitData;
							break;
					}
				}
			}
			catch(FileNotFoundException)
			{
				errore=1;
			}
			catch(DirectoryNotFoundException)
			{
				errore=1;
			}
			catch(UnauthorizedAccessException)
			{
				errore=2;
			}
			catch(FileExistsException)
			{
				errore=6;
			}
			catch(UnexpectedPacketException ex)
			{
				// An ERROR from the client leaves errore at -1, so no ERROR is sent back, but its
				// message still reaches OnError.
				if(ex.packet.PacketType==Packet.Opcode.ERROR)
					messaggio=ex.packet.ErrorMessage;
				else
				{
					errore=4;
					messaggio=Resources.RecMalfPacket;
				}
			}
			catch(Exception ex)
			{
				errore=0;
				messaggio=ex.Message;
			}
			finally
			{
				lock(this)
				{
					// No ERROR packet is sent when no code was chosen, when the transfer has
					// already ended, or when the socket was never created.
					if(errore>=0 && stato!=ConnState.end && s!=null)
					{
						if(messaggio==null)
							messaggio=Packet.ErrorString[errore];
						Errore((ushort)errore,messaggio);
					}
					if(fstream!=null)
						fstream.Close();
					if(s!=null)
						s.Close();
					stato=ConnState.end;
				}

				if(eventSink!=null)
				{
					if(messaggio!=null)
						eventSink.OnError(this,new ErrorEventArgs(errore,messaggio));
					eventSink.OnConnectionClosed(this,EventArgs.Empty);
				}
			}
		}


		/// <summary>Prepara l'OACK con le opzioni accettate e ne ricava blkSize e negotiatedTimeout</summary>
		/// <param name="tSize">La dimensione del file</param>
		private Packet Opzioni(long tSize)
		{
			if(p.ContainsBlkSizeOption)
			{
				reqBlkSize=p.BlkSizeOption;
				// The block size is capped to fit the receive buffer less the 4-byte DATA header:
				// a request of 8192 with BufferSize 1468 yields 1464.
				blkSize=(ushort)Math.Min(reqBlkSize,parent.BufferSize-4);
			}
			if(p.ContainsTimeoutOption)
				negotiatedTimeout=TimeSpan.FromSeconds(p.TimeoutOption);

			return Packet.OptionsAckPacket(blkSize,p.TimeoutOption,tSize,
				p.ContainsBlkSizeOption,p.ContainsTimeoutOption,p.ContainsTSizeOption);
		}


		/// <summary>Invia un pacchetto al cliente e si mette in attesa della risposta</summary>
		private void Invia(Packet pacchetto, ref DateTime lastPacketSentTime)
		{
			// Clearing p under the lock drops any packet received earlier, so Attendi sees only a
			// reply to this send.
			lock(this)
				p=null;
			// The packet is kept so it can be sent again when the client repeats its block.
			oldp=pacchetto;
			s.SendTo(oldp.Data,remIpEndp);
			lastPacketSentTime=DateTime.Now;
			Ricevi();
		}


		private void Ricevi()
		{
			s.BeginReceiveFrom(inbuf,0,inbuf.Length,SocketFlags.None,ref remEndp,new AsyncCallback(PacketReceived),s);
		}


		/// <summary>Attende il prossimo pacchetto, reinviando l'ultimo se il cliente tace</summary>
		/// <returns>Il pacchetto del tipo atteso, o null se la connessione si deve chiudere</returns>
		private Packet Attendi(ref DateTime lastOperationTime, ref DateTime lastPacketSentTime, Packet.Opcode tipo)
		{
			Packet q=null;
			// Polls every 10 ms and calls Timeout on each empty round with both times, so the
			// client's silence is measured from the last packet and the last send.
			while(q==null)
			{
				if(stato==ConnState.stopping)
					return null;
				lock(this)
				{
					q=p;
					p=null;
				}
				if(q==null)
				{
					Timeout(ref lastOperationTime,ref lastPacketSentTime);
					Thread.Sleep(10);
				}
			}

			lastOperationTime=DateTime.Now;
			// An invalid packet or one of the wrong type becomes UnexpectedPacketException.
			// ProcessPackets turns it into error 4, unless it is the client's own ERROR.
			if(!q.IsValid || q.PacketType!=tipo)
				throw new UnexpectedPacketException(q,Resources.RecMalfPacket);
			return q;
		}


		/// <summary>Il trasferimento è terminato</summary>
		private void Completato(long bytes)
		{
			if(eventSink!=null)
				eventSink.OnTransferComplete(this,new ProgressEventArgs(bytes));
			// Setting end exits the loop and stops the finally block from sending an ERROR.
			stato=ConnState.end;
		}
	}
}
