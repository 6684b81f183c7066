/*
 * Registry value types; MultiString is set explicitly to 7, skipping the values between.
 */
using System;

namespace OpenNETCF.Win32
{
	public enum RegistryValueKind
	{
		Unknown,
		String,
		ExpandString,
		Binary,
		DWord,
		MultiString = 7
	}
}
