/*
 * Provides a bounded view over part of a shared byte buffer, plus the two conversions used when
 * reading header fields: turning the bytes at a SafePointer into a typed value, and giving a
 * field's width in bytes. The two switches cover the same field kinds and must be kept in step.
 * The width of native-int fields depends on whether the parent header is a 64-bit optional header,
 * and fields flagged as 32-bit only take no space in such an image.
 */
using System;
using FieldInfo = ManagedMD.Utils.Header.FieldInfo;

namespace ManagedMD.Utils
{
	/// <summary>
	/// Indexes relative to _index without copying, so any change to the underlying array shows
	/// through the view.
	/// </summary>
	public class SubArray
	{
		internal byte[] _array;
		internal int _index, _length;

		internal SubArray(byte[] array, int index, int length)
		{
			_array = array;
			_index = index;
			_length = length;
		}
		public byte this[int i]
		{
			get
			{
				// Only the upper bound is checked, and offsets count from the start of the view.
				if(i >= _length)
					throw new ArgumentException("Index is beyound array boudary", "index");
				return _array[_index+i];
			}
		}

		public byte[] ToArray()
		{
			byte[] ret = new byte[_length];
			Array.Copy(_array, _index, ret, 0, _length);
			return ret;
		}

		public override string ToString()
		{
			// Gives the bytes as hex pairs separated by hyphens, e.g. "0A-1B".
			return BitConverter.ToString(_array, _index, _length);
		}

		public int Length { get { return _length; } }
		public SafePointer Beginning { get { return new SafePointer(_array, _index); } }
	}
	public class UtilFunctions
	{

		public static Object SafePointerToType(SafePointer sp, FieldInfo fi)
		{
			Object result = null;
			switch(fi.Type)
			{
				case Type.BYTE:
					result = (byte)sp;
					break;
				case Type.SBYTE:
					// Signed kinds read the unsigned value and reinterpret its bits.
					result = (sbyte)((byte)sp);
					break;
				case Type.UINT16:
					result = ((ushort)sp);
					break;
				case Type.INT16:
					result = ((short)((ushort)sp));
					break;
				case Type.UINT32:
					result = (uint)sp;
					break;
				case Type.UINT64:
					result = (ulong)sp;
					break;
				case Type.INT32:
					result = ((int)((uint)sp));
					break;
				case Type.INT64:
					result = ((long)((ulong)sp));
					break;
				case Type.POINTER://just store an ulong
					// Reads a 32-bit offset and returns a new pointer at that offset into the same
					// array and stream.
					result = new SafePointer(sp._array, sp._stream, (int)(uint)sp);
					break;
				case Type.HEADER:
					result = fi.Header.Create(sp);
					break;
				case Type.NATIVEINT:
					ImageOptionalHeader hdr = fi.ParentHeader as ImageOptionalHeader;
					// Only a 64-bit optional header makes a native int eight bytes; any other
					// parent reads four.
					if(hdr != null && hdr.m_bIs64BitImage)
						result = (ulong)sp;
					else
						result = ((uint)sp);
					break;
				default:
					throw new Exception("Unknown type");
			}
			return result;
		}
		public static int GetTypeLen(FieldInfo fi)
		{
			int result = 0;
			bool is64Bit = false;
			ImageOptionalHeader hdr = fi.ParentHeader as ImageOptionalHeader;
			if(hdr != null)
				is64Bit = hdr.m_bIs64BitImage;

			// Returning 0 means 32-bit-only fields take up no bytes in a 64-bit image.
			if(is64Bit && fi.Is32BitOnly)
				return 0;

			switch(fi.Type)
			{
				case Type.BYTE:
					result = 1;
					break;
				case Type.SBYTE:
					result = 1;
					break;
				case Type.UINT16:
					result = 2;
					break;
				case Type.INT16:
					result = 2;
					break;
				case Type.UINT32:
					result = 4;
					break;
				case Type.INT32:
					result = 4;
					break;
				case Type.UINT64:
					result = 8;
					break;
				case Type.INT64:
					result = 8;
					break;
				case Type.POINTER:
					// Pointer fields are four bytes in every image, matching the 32-bit read in
					// SafePointerToType.
					result = 4;
					break;
				case Type.HEADER:
					result = fi.Header.Size;
					break;
				case Type.NATIVEINT:
					if(is64Bit)
						result = 8;
					else
						result = 4;
					break;
				default:
					throw new Exception("Unknown type");
			}
			return result;
		}
		
	}
}
