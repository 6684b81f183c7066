using System;
using OpenNETCF.Win32;

namespace MobileTFTP.Util
{
	/// <summary> Classe che gestisce i settaggi presenti nel registro </summary>
	public sealed class Settaggi : IDisposable
	{
		private const string CHIAVE_PROGRAMMA="Software\\MobileTFTP";

		private RegistryKey rkMobileTFTP;
		private bool disposed=false;

		/// <summary>Inizializza una nuova istanza di <see cref="Settaggi"/> </summary>
		public Settaggi()
		{
			try
			{
				// Opens the key or creates it. On failure the key stays null and Salva returns
				// false.
				rkMobileTFTP=Registry.LocalMachine.CreateSubKey(CHIAVE_PROGRAMMA);
			}
			catch(Exception){}
		}

		/// <summary>Salva un settaggio nel registro</summary>
		/// <param name="name">Il nome del settaggio</param>
		/// <param name="value">Il valore del settaggio</param>
		/// <param name="valueKind">Il tipo del settaggio</param>
		/// <returns>Il valore viene settato?</returns>
		public bool Salva(string name, object value, RegistryValueKind valueKind)
		{
			try
			{
				// Null if the constructor failed or after Dispose.
				if(rkMobileTFTP==null)
					return false;
				rkMobileTFTP.SetValue(name,value,valueKind);
				rkMobileTFTP.Flush();
			}
			catch(Exception)
			{
				return false;
			}

			return true;
		}

		/// <summary>Carica un settaggio dal registro</summary>
		/// <param name="name">Il nome del settaggio</param>
		/// <returns>Il valore del settaggio o null</returns>
		public object Carica(string name)
		{
			try
			{
				// With a null key the exception is caught and null is returned, as for a missing
				// value.
				return rkMobileTFTP.GetValue(name);
			}
			catch(Exception)
			{
				return null;
			}
		}

		/// <summary>Libera le risorse allocate</summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		//metodo standard per liberare le risorse
		private void Dispose(bool disposing)
		{
			if(!disposed)
			{
				if(rkMobileTFTP!=null)
				{
					rkMobileTFTP.Close();
					rkMobileTFTP=null;
				}
			}
			// Later calls do nothing.
			disposed=true;
		}
	}
}
