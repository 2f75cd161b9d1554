/*
 * Represents one metadata table as a run of fixed-width rows starting at a pointer, with the row
 * width taken from its columns through the parent StreamParser. ReadRecord decodes a row into
 * objects, turning table and coded-index columns into tokens and heap indices into strings, bytes
 * or GUIDs. ReadRawRecord returns the stored numbers unchanged. Rows are numbered from 1.
 */
using System;
using System.Text;
using ManagedMD.Utils;

namespace ManagedMD
{
	public class Table
	{

		/// <summary>
		/// The type of the table as predefined in a constant, a direct index into <seealso cref="StreamParser.Tables"/>
		/// </summary>
		public readonly TableType TableType;

		private SafePointer m_spStart;
		/// <summary>
		/// The number of entries (records) present in the table
		/// </summary>
		private uint m_nRecords;
		private Column[] m_acColumns;

		/// <summary>
		/// Our parent stream
		/// </summary>
		private StreamParser m_spParentStream;

		/// <summary>
		/// The size in bytes a single record of our table constitutes
		/// </summary>
		private uint m_RowSizeInBytes;

		public Table(TableType type, SafePointer start, uint records, Column[] columns, StreamParser parent)
		{
			TableType = type;
			m_spStart = start;
			m_nRecords = records;
			m_acColumns = columns;
			m_spParentStream = parent;
			// Row width is fixed at construction, so the parent's heap flags and row counts must
			// already be final.
			m_RowSizeInBytes = calculateRowSize();
		}

		private uint calculateRowSize()
		{
			uint nSize = 0;
			foreach(Column column in m_acColumns)
			{
				nSize += column.GetSize(m_spParentStream);
			}
			return nSize;
		}

		public uint SizeInBytes { get { return m_RowSizeInBytes * m_nRecords; } }
		public uint RowSize { get { return m_RowSizeInBytes; } }
		public SafePointer Start { get { return m_spStart; } }
		public uint Length { get { return m_nRecords; } }
		/// <summary>
		/// Returns a copy of the array, so callers cannot reorder or replace this table's columns.
		/// </summary>
		public Column[] Columns { get { return (Column[])m_acColumns.Clone(); } }

		public object[] ReadRecord(uint n)
		{
			// Row numbers start at 1; 0 and anything past Length are rejected.
			if(n == 0 || n > m_nRecords)
				throw new ArgumentOutOfRangeException("n");
			n--;
			// Row n begins (n - 1) row widths from the start, e.g. row 3 of a 6-byte-wide table at
			// offset 12.
			SafePointer sp = m_spStart + m_RowSizeInBytes * n;
			int nTotalColumns = m_acColumns.Length;
			object[] tbLocalBuffer = new Object[nTotalColumns];
			object objValue = null;
			Column cColumn = null;
			uint nColSize = 0;
			uint nValue = 0;

			byte valByte = 0;
			ushort valShort = 0;
			uint valUInt32 = 0;
			for(int j = 0; j < nTotalColumns; j++)
			{
				cColumn = m_acColumns[j];
				// Widths are fetched per column with the same call calculateRowSize summed, so the
				// pointer stays in step across the row.
				nColSize = cColumn.GetSize(m_spParentStream);
				switch(nColSize)
				{
					case 1:
						valByte = (byte)sp;
						sp += 1;
						objValue = valByte;
						nValue = valByte;
						break;
					case 2:
						valShort = (ushort)sp;
						sp += 2;
						objValue = valShort;
						nValue = valShort;
						break;
					default:
						valUInt32 = (uint)sp;
						sp += 4;
						objValue = valUInt32;
						nValue = valUInt32;
						break;
				}
				// Coded index: the tag picks the table, and the result becomes a token for that
				// table and row.
				if(cColumn.Type >= (int)CodedIndex.Min && cColumn.Type < (int)CodedIndex.Max)
				{
					TableType t;
					uint i;
					m_spParentStream.DecodeCodedIndex((CodedIndex)cColumn.Type, nValue, out t, out i);
					nValue = ToToken(t,i);
					objValue = nValue;
				}

				// A plain table index becomes a token for the column's table.
				if(cColumn.Type < (int)TableType.Max && cColumn.Type >= (int)TableType.Min)
				{
					nValue = ToToken((TableType)cColumn.Type, nValue);
					objValue = nValue;
				}

				// Heap-index columns replace the number with the heap entry; other columns keep
				// the number or token.
				switch(cColumn.Type)
				{
					case (int)ColumnType.IndexString:
						objValue = m_spParentStream.StringStream.GetString(nValue);
						break;
					case (int)ColumnType.IndexUS:
						objValue = m_spParentStream.USStream.GetString(nValue);
						break;
					case (int)ColumnType.IndexBlob:
						objValue = m_spParentStream.BlobStream.GetBytes(nValue);
						break;
					case (int)ColumnType.IndexGuid:
						objValue = m_spParentStream.GuidStream.GetGuid(nValue);
						break;
				}
				tbLocalBuffer[j] = objValue;
			}

			return tbLocalBuffer;
		}

		public uint[] ReadRawRecord(uint n)
		{
			if(n == 0 || n > m_nRecords)
				throw new ArgumentOutOfRangeException("n");
			n--;
			SafePointer sp = m_spStart + m_RowSizeInBytes * n;
			int nTotalColumns = m_acColumns.Length;
			uint[] tbLocalBuffer = new uint[nTotalColumns];
			Column cColumn = null;
			uint nColSize = 0;
			uint nValue = 0;

			for(int j = 0; j < nTotalColumns; j++)
			{
				cColumn = m_acColumns[j];
				nColSize = cColumn.GetSize(m_spParentStream);
				switch(nColSize)
				{
					case 1:
						nValue = (byte)sp;
						sp += 1;
						break;
					case 2:
						nValue = (ushort)sp;
						sp += 2;
						break;
					default:
						nValue = (uint)sp;
						sp += 4;
						break;
				}

				tbLocalBuffer[j] = nValue;
			}
			return tbLocalBuffer;
		}

		public object ReadItem(uint nRow, string sColumn)
		{
			// Decodes the whole row, then returns the first column whose name matches exactly;
			// null when none does.
			object[] columns = ReadRecord(nRow);
			for (int i = 0; i < m_acColumns.Length; i++)
			{
				if(String.Compare(m_acColumns[i].Name, sColumn) == 0)
					return columns[i];
			}
			return null;
		}

		private uint ToToken(TableType table, uint index)
		{
			// Table value in the top byte, row in the low 24 bits; e.g. a table value of 2 and row
			// 5 give 0x02000005.
			return ((uint)table << 24) | index;
		}
	}
}
