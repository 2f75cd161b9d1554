using System;

namespace ManagedMD.Utils
{
	/// <summary>
	/// The kinds of value a header field holds.
	/// </summary>
	public enum Type
	{
		BYTE, SBYTE, UINT16, INT16, UINT32, INT32, UINT64, INT64, POINTER, HEADER, NATIVEINT
	}

	/// <summary>
	/// A structure in the image read through a table of FieldInfo. A field's offset is fixed, or
	/// -1 for "right after the previous field, as read"; its count is fixed, or -1 for "the
	/// previous field's value".
	/// </summary>
	public abstract class Header
	{
		public class FieldInfo
		{
			public readonly int Offset;
			public readonly string Name;
			public readonly Type Type;
			public readonly int Count;
			public readonly Header Header;
			public Header ParentHeader;
			public bool Is32BitOnly;
			public int PadTo;
			public bool VarLen;
			public byte TrailingByte;

			public FieldInfo(int offset, string name, Type type, int count) : this(offset, name, type, count, null)
			{
			}

			public FieldInfo(int offset, string name, Type type, int count, Header header)
			{
				Offset = offset;
				Name = name;
				Type = type;
				Count = count;
				Header = header;
			}
		}

		protected internal SafePointer m_pHeader;

		protected Header()
		{
		}

		protected Header(SafePointer sp)
		{
			m_pHeader = sp;
		}

		protected abstract FieldInfo[] GetFields();

		public abstract Header Create(SafePointer sp);

		/// <summary>
		/// Reads a field given by a member of the header's Fields enum or by its index. A field
		/// whose count is not 1, or that runs to a trailing byte, comes back as object[].
		/// </summary>
		public object GetField(object field)
		{
			int i = Convert.ToInt32(field);
			FieldInfo fi = GetFields()[i];
			fi.ParentHeader = this;
			SafePointer sp = m_pHeader + GetOffset(i);
			if (!fi.VarLen && fi.Count == 1)
				return UtilFunctions.SafePointerToType(sp, fi);
			int count = fi.VarLen ? CountToTrailingByte(sp, fi) : GetCount(i);
			object[] values = new object[count];
			for (int j = 0; j < count; j++)
			{
				values[j] = UtilFunctions.SafePointerToType(sp, fi);
				sp += fi.Type == Type.HEADER ? ((Header)values[j]).Size : UtilFunctions.GetTypeLen(fi);
			}
			return values;
		}

		/// <summary>
		/// The length of the header as read: the offset just past its last field.
		/// </summary>
		public int Size
		{
			get
			{
				int last = GetFields().Length - 1;
				return GetOffset(last) + GetLength(last);
			}
		}

		/// <summary>
		/// The offset just past field i, worked out from the table alone.
		/// </summary>
		public static int ShiftOffset(FieldInfo[] fields, int i)
		{
			return fields[i].Offset + Pad(UtilFunctions.GetTypeLen(fields[i]) * fields[i].Count, fields[i].PadTo);
		}

		private static int Pad(int length, int padTo)
		{
			if (padTo > 0 && length % padTo != 0)
				length += padTo - length % padTo;
			return length;
		}

		private int GetOffset(int i)
		{
			FieldInfo fi = GetFields()[i];
			if (fi.Offset != -1)
				return fi.Offset;
			return GetOffset(i - 1) + GetLength(i - 1);
		}

		private int GetCount(int i)
		{
			if (GetFields()[i].Count != -1)
				return GetFields()[i].Count;
			return Convert.ToInt32(GetField(i - 1));
		}

		private int CountToTrailingByte(SafePointer sp, FieldInfo fi)
		{
			int count = 0;
			while ((byte)(sp + count) != fi.TrailingByte)
				count++;
			return count;
		}

		private int GetLength(int i)
		{
			FieldInfo fi = GetFields()[i];
			fi.ParentHeader = this;
			int length;
			if (fi.VarLen)
				length = CountToTrailingByte(m_pHeader + GetOffset(i), fi) + 1;
			else if (fi.Type == Type.HEADER && !m_pHeader.IsNull)
			{
				length = 0;
				if (fi.Count == 1)
					length = ((Header)GetField(i)).Size;
				else
					foreach (Header h in (object[])GetField(i))
						length += h.Size;
			}
			else
				length = UtilFunctions.GetTypeLen(fi) * GetCount(i);
			return Pad(length, fi.PadTo);
		}
	}
}
