/*
 * Wraps a byte array, an optional stream and an index so that header code can walk an image with
 * pointer-like arithmetic and casts. Arithmetic and comparison operators touch only the index.
 * Every typed read goes through Read, which checks the whole span against the array before it
 * builds the value, so a bad offset surfaces as an exception rather than a wrong number.
 */
using System;

namespace ManagedMD.Utils
{
	/// <summary>
	/// A bounds-checked cursor over a byte array. It is a struct, so a copy moves on its own and
	/// never moves the original. Reads are little-endian and throw past the end of the array.
	/// </summary>
	public struct SafePointer
	{
		internal byte[] _array;
		internal int _index;
		internal System.IO.Stream _stream;

		public SafePointer(byte[] array) : this(array, null, 0)
		{
		}

		public SafePointer(byte[] array, int index) : this(array, null, index)
		{
		}

		public SafePointer(byte[] array, System.IO.Stream stream, int index)
		{
			_array = array;
			_stream = stream;
			_index = index;
		}

		public int Address
		{
			get { return _index; }
			set { _index = value; }
		}

		public bool IsNull
		{
			get { return _array == null; }
		}

		public bool IsValid
		{
			get { return _array != null && _index >= 0 && _index < _array.Length; }
		}

		/// <summary>
		/// Builds the value from the highest byte down, shifting left eight bits each time: for
		/// bytes 01 02 at the index, a two-byte read gives 0x0201. The bounds sum is done in long,
		/// so an index near int.MaxValue plus size cannot wrap.
		/// </summary>
		private ulong Read(int size)
		{
			if (_array == null || _index < 0 || (long)_index + size > _array.Length)
				throw new IndexOutOfRangeException("Read of " + size + " bytes at " + ToString() + " is outside the array");
			ulong value = 0;
			for (int i = size - 1; i >= 0; i--)
				value = (value << 8) | _array[_index + i];
			return value;
		}

		public static explicit operator byte(SafePointer sp)
		{
			return (byte)sp.Read(1);
		}

		public static explicit operator ushort(SafePointer sp)
		{
			return (ushort)sp.Read(2);
		}

		public static explicit operator uint(SafePointer sp)
		{
			return (uint)sp.Read(4);
		}

		public static explicit operator ulong(SafePointer sp)
		{
			return sp.Read(8);
		}

		/// <summary>
		/// sp is a copy, so moving its index and returning it leaves the caller's pointer where it
		/// was.
		/// </summary>
		public static SafePointer operator +(SafePointer sp, int offset)
		{
			sp._index += offset;
			return sp;
		}

		public static SafePointer operator +(SafePointer sp, uint offset)
		{
			sp._index += (int)offset;
			return sp;
		}

		public static SafePointer operator ++(SafePointer sp)
		{
			sp._index++;
			return sp;
		}

		/// <summary>
		/// Gives the byte distance between two pointers; the arrays themselves are not compared.
		/// </summary>
		public static int operator -(SafePointer a, SafePointer b)
		{
			return a._index - b._index;
		}

		public static bool operator <(SafePointer a, SafePointer b)
		{
			return a._index < b._index;
		}

		public static bool operator >(SafePointer a, SafePointer b)
		{
			return a._index > b._index;
		}

		public byte[] GetBytes(int count)
		{
			return GetSubArray(count).ToArray();
		}

		public SubArray GetSubArray(int count)
		{
			// A negative count is refused here, as well as a span that runs past the end of the
			// array.
			if (_array == null || _index < 0 || count < 0 || (long)_index + count > _array.Length)
				throw new IndexOutOfRangeException(count + " bytes at " + ToString() + " are outside the array");
			return new SubArray(_array, _index, count);
		}

		/// <summary>
		/// A read-only stream over the array from this pointer to its end.
		/// </summary>
		public System.IO.Stream GetStream()
		{
			return new System.IO.MemoryStream(_array, _index, _array.Length - _index, false);
		}

		public override string ToString()
		{
			return "0x" + _index.ToString("X8");
		}
	}
}
