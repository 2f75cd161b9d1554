using System;

namespace ManagedMD
{
	public partial class Type
	{
		/// <summary>
		/// The runtime type of a primitive element type, or null when the element type names no
		/// runtime type by itself.
		/// </summary>
		public static System.Type GetRuntimeType(byte elementType)
		{
			switch(elementType)
			{
				case ElementType.VOID: return typeof(void);
				case ElementType.BOOLEAN: return typeof(bool);
				case ElementType.CHAR: return typeof(char);
				case ElementType.I1: return typeof(sbyte);
				case ElementType.U1: return typeof(byte);
				case ElementType.I2: return typeof(short);
				case ElementType.U2: return typeof(ushort);
				case ElementType.I4: return typeof(int);
				case ElementType.U4: return typeof(uint);
				case ElementType.I8: return typeof(long);
				case ElementType.U8: return typeof(ulong);
				case ElementType.R4: return typeof(float);
				case ElementType.R8: return typeof(double);
				case ElementType.STRING: return typeof(string);
				case ElementType.OBJECT: return typeof(object);
				case ElementType.I: return typeof(IntPtr);
				case ElementType.U: return typeof(UIntPtr);
				default: return null;
			}
		}
	}
}
