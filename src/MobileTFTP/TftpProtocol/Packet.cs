/*
 * Builds and parses TFTP packets. The constructor copies the bytes, and Parse reads the big-endian
 * opcode and hands off to a per-type parser that sets IsValid only when the layout checks pass.
 * Requests may carry blksize, timeout and tsize options, which are exposed through their Contains
 * flags and values. The static factories build ACK, OACK, DATA and ERROR packets; each one except
 * OACK is parsed at once, so its properties are ready to use.
 */
using System;
using System.Collections;
using System.Text;
using MobileTFTP.Properties;

namespace MobileTFTP.TftpProtocol
{
	public class Packet
	{

		byte[] data;
		Opcode packetType;
		Mode modo;
		bool isValid;
		string filename;
		ushort blockN;
		int error;
		string errorMessage;

		bool containsBlockSizeOption, containsTimeoutOption, containsTSizeOption;
		ushort blockSize;
		byte timeout;
		long tSize;


		/// <summary>
		/// Copies the range, so later reuse of the source buffer, such as the server's receive
		/// buffer, cannot change this packet. blockSize defaults to 512.
		/// </summary>
		public Packet(byte[] data,int offset, int length)
		{
			containsBlockSizeOption=containsTimeoutOption=containsTSizeOption=false;
			isValid=false;
			blockSize=512;
			this.data=new byte[length];
			Buffer.BlockCopy(data,offset,this.data,0,length);
		}


		public void Parse()
		{
			if(data.Length<2)
				return;

			// Example: bytes 00 03 give 3, which is DATA. An OACK matches no case, so it keeps
			// IsValid false.
			ushort n=(ushort)((data[0]<<8)|(data[1]));
			if(Enum.IsDefined(typeof(Opcode),n))
				packetType=(Opcode)n;
			else
				return;

			switch(packetType)
			{
				case Opcode.RRQ:
				case Opcode.WRQ:
					ParseFirst();
					break;
				case Opcode.ACK:
					ParseAck();
					break;
				case Opcode.DATA:
					ParseData();
					break;
				case Opcode.ERROR:
					ParseError();
					break;
			}
		}


		/// <summary>
		/// Layout: filename\0 mode\0 then name\0 value\0 pairs. For example, with "a\0octet\0"
		/// GetString(data,2) stops at the zero at index 3 and returns 4, and data[3]==0 confirms
		/// the terminator. isValid is set before the options are read, so malformed options never
		/// invalidate the request.
		/// </summary>
		private void ParseFirst()
		{
			int i=GetString(data,2,out filename);
			if(i-1>=data.Length || data[i-1]!=0)
				return;
			string mode;
			i=GetString(data,i,out mode);
			if(i-1>=data.Length || data[i-1]!=0)
				return;

			if(mode.Length>0)
			{
				if(mode.ToLower().Equals("netascii"))
					modo=Mode.Netascii;
				else if(mode.ToLower().Equals("octet"))
					modo=Mode.Octet;
				else 
					return;
			}
			else 
				return;
			
			isValid=true;

			while(i<data.Length)
			{
				i=GetString(data,i,out mode);
				// Option names are matched case-insensitively. An unrecognized name is skipped on
				// its own, so its value is read as the next name.
				if(mode.ToLower().Equals("blksize") && i<data.Length)
				{
					i=GetString(data,i,out mode);
					try
					{
						blockSize=ushort.Parse(mode);
						// Values under 8 are stored but not flagged; values that cannot be parsed
						// leave blockSize unchanged.
						if(blockSize>=8)
							containsBlockSizeOption=true;
					}
					catch(Exception){}
				}
				else if(mode.ToLower().Equals("timeout") && i<data.Length)
				{
					i=GetString(data,i,out mode);
					try 
					{
						timeout=byte.Parse(mode);
						// Zero is not flagged; numbers over 255 throw and are ignored.
						if(timeout>0)
							containsTimeoutOption=true;
					}
					catch(Exception){}
				}
				else if(mode.ToLower().Equals("tsize") && i<data.Length)
				{
					i=GetString(data,i,out mode);
					try
					{
						tSize=long.Parse(mode);
						containsTSizeOption=true;
					}
					catch(Exception){}
				}
			}
		}


		private void ParseData()
		{
			if(data.Length<4)
				return;

			isValid=true;
			blockN=(ushort)((data[2]<<8)|(data[3]));
		}

		private void ParseError()
		{
			if(data.Length<4)
				return;

			error=(ushort)((data[2]<<8)|(data[3]));

			// The packet is valid only when the message's terminating zero is the final byte,
			// making the returned index equal to Length.
			int i=GetString(data,4,out errorMessage);
			if(i==data.Length)
				isValid=true;
		}

		private void ParseAck()
		{
			if(data.Length<4)
				return;

			isValid=true;
			blockN=(ushort)((data[2]<<8)|(data[3]));
		}


		/// <summary>
		/// Maps each byte to one char. It returns the index just past the terminator, or Length+1
		/// when no zero is found, which callers detect with i-1&gt;=Length.
		/// </summary>
		private int GetString(byte[] data, int offset, out string s)
		{
			s="";
			while(offset<data.Length)
			{
				if(data[offset]==0)
					break;

				s+=Convert.ToChar(data[offset++]);
			}

			return ++offset;
		}


		public bool IsValid
		{
			get {return isValid;}
		}

		public Opcode PacketType
		{
			get{return packetType;}
		}


		public Mode Modo
		{
			get{return modo;}
		}


		public string FileName
		{
			get{return filename;}
		}


		public ushort BlockNumber
		{
			get{return blockN;}
		}


		public byte[] DataSegment
		{
			get
			{
				// A copy of the payload after the 4-byte header.
				byte[] data=new byte[this.data.Length-4];
				Buffer.BlockCopy(this.data,4,data,0,this.data.Length-4);
				return data;
			}
		}

		public byte[] Data
		{
			get{return data;}
		}

		public int ErrorN
		{
			get{return error;}
			set
			{
				error=value;

				// Codes 0 to 8 also replace the message with the standard text for that code.
				if(error>=0 && error<ErrorString.Length)
					errorMessage=ErrorString[error];
			}
		}

		public string ErrorMessage
		{
			get{return errorMessage;}
			set{errorMessage=value;}
		}

		public bool ContainsBlkSizeOption
		{
			get{return containsBlockSizeOption;}
		}

		public ushort BlkSizeOption
		{
			get{return blockSize;}
			set{blockSize=value;}
		}


		public bool ContainsTimeoutOption
		{
			get{return containsTimeoutOption;}
		}

		public byte TimeoutOption
		{
			get{return timeout;}
			set{timeout=value;}
		}


		public bool ContainsTSizeOption
		{
			get{return containsTSizeOption;}
		}

		public long TSizeOption
		{
			get{return tSize;}
			set{tSize=value;}
		}



		/// <summary>
		/// Indexed by TFTP error code 0 to 8.
		/// </summary>
		public static readonly string[] ErrorString=
			new string[]
			{
				Resources.ErrNotDefined,
				Resources.ErrFileNotFound,
				Resources.ErrAccessViolation,
				Resources.ErrDiskFull,
				Resources.ErrIllegalOperation,
				Resources.ErrUnknownTID,
				Resources.ErrFileExists,
				Resources.ErrNoSuchUser,
				Resources.ErrOptionNegotiation
			};


		public static Packet AckPacket(ushort blockN)
		{
			byte[] data=new byte[4];
			data[0]=0;
			data[1]=(byte)Opcode.ACK;
			// Block number in big-endian order; for example, 258 becomes 01 02.
			data[2]=(byte)(blockN>>8);
			data[3]=(byte)blockN;

			Packet p=new Packet(data,0,data.Length);
			p.Parse();
			return p;
		}

		/// <summary>
		/// Writes opcode 6 followed by name\0value\0 for each flagged option, with values as
		/// decimal ASCII. The result is not parsed, so IsValid stays false.
		/// </summary>
		public static Packet OptionsAckPacket(ushort blockSize, byte timeout, long tSize, bool blksizeOption, bool timeoutOption, bool tSizeOption)
		{
			ArrayList data=new ArrayList();
			data.Add((byte)0);
			data.Add((byte)Opcode.OACK);

			if(blksizeOption)
			{
				data.AddRange(Encoding.ASCII.GetBytes("blksize"));
				data.Add((byte)0);
				data.AddRange(Encoding.ASCII.GetBytes(blockSize.ToString()));
				data.Add((byte)0);
			}
			if(timeoutOption)
			{
				data.AddRange(Encoding.ASCII.GetBytes("timeout"));
				data.Add((byte)0);
				data.AddRange(Encoding.ASCII.GetBytes(timeout.ToString()));
				data.Add((byte)0);
			}
			if(tSizeOption)
			{
				data.AddRange(Encoding.ASCII.GetBytes("tsize"));
				data.Add((byte)0);
				data.AddRange(Encoding.ASCII.GetBytes(tSize.ToString()));
				data.Add((byte)0);
			}

			return new Packet((byte[])data.ToArray(typeof(byte)),0,data.Count);
		}

		public static Packet DataPacket(ushort blockN,byte[] data, int offset, int count)
		{
			byte[] buffer=new byte[count+4];
			buffer[0]=0;
			buffer[1]=(byte)Opcode.DATA;
			buffer[2]=(byte)(blockN>>8);
			buffer[3]=(byte)(blockN);
			Buffer.BlockCopy(data,offset,buffer,4,count);
			Packet p=new Packet(buffer,0,buffer.Length);
			p.Parse();
			return p;
		}

		
		public static Packet ErrorPacket(ushort error, string message)
		{
			byte[] buffer;

			string txt;
			// Code 0 sends the caller's trimmed message. Any other code sends the table text and
			// ignores the message, so codes above 8 fall outside the table.
			if(error==0)
				txt=message.Trim();
			else
				txt=ErrorString[error];
			byte[] b=Encoding.ASCII.GetBytes(txt);

			// Layout is a 4-byte header, the text and a trailing zero; "abc" gives 8 bytes.
			buffer=new byte[b.Length+5];
			buffer[0]=0;
			buffer[1]=(byte)Opcode.ERROR;
			buffer[2]=(byte)(error>>8);
			buffer[3]=(byte)error;
			Buffer.BlockCopy(b,0,buffer,4,b.Length);
			buffer[buffer.Length-1]=0;

			Packet p=new Packet(buffer,0,buffer.Length);
			p.Parse();

			return p;
		}

		public enum Opcode:ushort
		{
			RRQ=1,
			WRQ,
			DATA,
			ACK,
			ERROR,
			OACK
		}


		public enum Mode
		{
			Netascii,
			Octet
		}

	}
}
