/*
 * Holds the active Connections in an ArrayList that a timer cleans: first after 10 s, then every 5
 * s, it removes every connection whose IsClosed is true. The typed Add, the indexer and Stop lock
 * SyncRoot so they do not race with the cleanup.
 */
using System.Collections;
using System.Threading;

namespace MobileTFTP.TftpProtocol
{
	public class ConnectionCollection: ArrayList, System.IDisposable
	{
		Timer timer;
		Stack s;
		bool disposed=false;

		public ConnectionCollection()
		{
			s=new Stack();

			//faccio partire il timer che di tanto in tanto ripulisce la collezione
			timer=new Timer(new TimerCallback(Repulisti),null,10000,5000);
		}

		/// <summary>
		/// Closed connections are gathered on a stack first and removed afterwards, because
		/// removing during the foreach would break the enumeration.
		/// </summary>
		private void Repulisti(object stato)
		{
			lock(SyncRoot)
			{
				foreach(Connection conn in this)
					if(conn.IsClosed)
						s.Push(conn);

				while(s.Count>0)
					Remove(s.Pop());
			}
		}

		/// <summary> Libera le risorse e ferma il timer</summary>
		public void Dispose()
		{
			if(!disposed)
			{
				timer.Dispose();
				Stop();
				System.GC.SuppressFinalize(this);
			}

			disposed=true;
		}

		public int Add(Connection value)
		{
			lock(SyncRoot)
				return base.Add(value);
		}

		private int Add(object o)
		{
			return base.Add(o);
		}

		public new Connection this[int index]
		{
			get
			{
				lock(SyncRoot)
					return (Connection)base[index];
			}
			set
			{
				lock(SyncRoot)
					base[index]=value;
			}
		}

		public void Stop()
		{
			lock(SyncRoot)
			{
				foreach(Connection conn in this)
					conn.Stop();
			}
		}
	}
}
