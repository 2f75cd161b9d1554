using System;

namespace ManagedMD
{
	/// <summary>
	/// Describes one column of a metadata table. Type holds a ColumnType, a TableType or a
	/// CodedIndex value, so these three value ranges must not overlap for GetSize and reading to
	/// tell them apart.
	/// </summary>
	public class Column
	{
		public int Type;
		public string Name;

		public Column(string name, ColumnType type)
		{
			Type = (int)type;
			Name = name;
		}

		public Column(string name, TableType type)
		{
			Type = (int)type;
			Name = name;
		}

		public Column(string name, CodedIndex type)
		{
			Type = (int)type;
			Name = name;
		}

		/// <summary>
		/// Collapses this type into a number applicable for computing its size in memory
		/// </summary>
		/// <returns>2 or 4 depending on the column type, the heap sizes and the referenced table lengths</returns>
		public uint GetSize(StreamParser stream)
		{
			switch(Type)
			{
				case (int)ColumnType.TwoBytes:
					return 2;
				case (int)ColumnType.FourBytes:
					return 4;
				case (int)ColumnType.IndexBlob:
					if(stream.bBlobHeapShort)
						return 2;
					return 4;
				case (int)ColumnType.IndexGuid:
					if(stream.bGUIDHeapShort)
						return 2;
					return 4;
				case (int)ColumnType.IndexString:
					if(stream.bStringsHeapShort)
						return 2;
					return 4;
				default:
					// A simple index into another table is 2 bytes when that table's row count
					// fits in 16 bits, and 4 bytes otherwise.
					if(Type < (int)TableType.Max && Type >= (int)TableType.Min)
					{
						if(stream.GetTableLength((TableType)Type) <= UInt16.MaxValue)
							return 2;
					}
					else if(Type >= (int)CodedIndex.Min && Type < (int)CodedIndex.Max)
					{
						return stream.GetCodedIndexSize((CodedIndex)Type);
					}
					// Also used for any type value outside the known ranges.
					return 4;
			}
		}
	}
}
