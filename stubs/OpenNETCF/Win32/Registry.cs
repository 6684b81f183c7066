// Stand-in for OpenNETCF.Win32.Registry and RegistryKey (the device's registry API), as
// Settaggi calls them; it hands on to the Microsoft.Win32 registry (Mono's registry on Linux).
using System;

namespace OpenNETCF.Win32
{
	public sealed class Registry
	{
		public static readonly RegistryKey LocalMachine=new RegistryKey(Microsoft.Win32.Registry.LocalMachine);
	}

	public sealed class RegistryKey
	{
		private Microsoft.Win32.RegistryKey chiave;

		internal RegistryKey(Microsoft.Win32.RegistryKey chiave)
		{
			this.chiave=chiave;
		}

		public RegistryKey CreateSubKey(string subkey)
		{
			return new RegistryKey(chiave.CreateSubKey(subkey));
		}

		// DWord values are stored as ints, so ints, bools and enums come back as ints
		public void SetValue(string name, object value, RegistryValueKind valueKind)
		{
			if(valueKind==RegistryValueKind.DWord)
				value=Convert.ToInt32(value);
			chiave.SetValue(name,value,(Microsoft.Win32.RegistryValueKind)valueKind);
		}

		public object GetValue(string name)
		{
			return chiave.GetValue(name);
		}

		public void Flush()
		{
			chiave.Flush();
		}

		public void Close()
		{
			chiave.Close();
		}
	}
}
