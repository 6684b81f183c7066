// Stand-in for OpenNETCF.EnumEx, as Server calls it for the names of socket errors.
using System;

namespace OpenNETCF
{
	public sealed class EnumEx
	{
		public static string GetName(Type enumType, object value)
		{
			return Enum.GetName(enumType,value);
		}
	}
}
