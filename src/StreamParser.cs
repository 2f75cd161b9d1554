/*
 * Parses the header of the metadata tables stream and lays out the tables that follow it. The
 * constructor reads the HeapSizes byte to decide whether string, GUID and blob heap indices take
 * two or four bytes, and counts the set bits of the Valid mask to learn how many row counts follow
 * the fixed header. The Tables property builds the Table objects lazily on first access. It reads
 * every present table's row count before computing any row width, because a column's width can
 * depend on the row counts of other tables. Column.GetSize and Table.ReadRecord call back into
 * GetTableLength, GetCodedIndexSize and DecodeCodedIndex to size and decode index columns.
 */
using System;
using ManagedMD.Utils;

namespace ManagedMD
{
	public class StreamParser : Header
	{
		/// <summary>
		/// Field layout shared by all instances, filled once in the static constructor and handed
		/// to the Header base through GetFields.
		/// </summary>
		private static FieldInfo[] m_Fields = null;
		/// <summary>
		/// For each coded-index kind, counted from CodedIndex.Min, the tables its tag values
		/// select, in tag order; a None entry marks a tag value that has no table.
		/// </summary>
		private static TableType[][] m_IndexDecodeTable;
		/// <summary>
		/// Number of low tag bits for each kind, parallel to m_IndexDecodeTable; the bits must be
		/// enough to number every entry of that kind's list, e.g. 22 tables need 5 bits.
		/// </summary>
		private static int[] m_IndexDecodeTableSizes;
		/// <summary>
		/// Null until the Tables property first runs constructTables; afterwards indexed by
		/// TableType, with null for tables absent from the Valid mask.
		/// </summary>
		private Table[] m_Tables;
		/// <summary>
		/// The stream this parser was built from; set only by the Stream constructor.
		/// </summary>
		private Stream m_Stream;
		/// <summary>
		/// Bit mask from the Valid field: bit k set means the table whose TableType value is k is
		/// present.
		/// </summary>
		private UInt64 m_mapValid;
		/// <summary>
		/// The number of tables present in this stream
		/// </summary>
		private int m_nTables;
		/// <summary>
		/// Row counts indexed by TableType, zero for absent tables; allocated and filled at the
		/// start of constructTables, so GetTableLength needs that to have run.
		/// </summary>
		private uint[] m_auiTableLens;
		/// <summary>
		/// True when the matching HeapSizes bit is clear, meaning indices into that heap are two
		/// bytes wide; set only by the SafePointer constructor, so an instance made with the
		/// parameterless constructor keeps all three false and uses four-byte indices.
		/// </summary>
		public readonly bool bBlobHeapShort, bStringsHeapShort, bGUIDHeapShort;
		/// <summary>
		/// Heap readers that Table.ReadRecord uses to turn heap-index columns into strings, byte
		/// arrays and GUIDs; no constructor here sets them, so they must be assigned before reading
		/// records that contain such columns.
		/// </summary>
		public HeapParser USStream;
		public HeapParser StringStream;
		public HeapParser BlobStream;
		public HeapParser GuidStream;

		public StreamParser(SafePointer sp) : base(sp)
		{
			// HeapSizes flags: 0x1 for the strings heap, 0x2 for the GUID heap, 0x4 for the blob
			// heap; e.g. 0x05 leaves only GUID indices short.
			Byte sizes = (Byte)GetField(Fields.HeapSizes);
			if((sizes & 0x1) == 0)
				bStringsHeapShort = true;
			if((sizes & 0x2) == 0)
				bGUIDHeapShort = true;
			if((sizes & 0x4) == 0)
				bBlobHeapShort = true;

			// Counts the set bits of Valid, one per present table, by shifting through all 64
			// bits; e.g. a mask of 0x1B (bits 0, 1, 3, 4) gives four tables, and so four 4-byte
			// row counts after the fixed header.
			this.m_mapValid = (UInt64)GetField(Fields.Valid);
			int c = 0;
			UInt64 m = m_mapValid;
			for(int i=0; i<64; i++)
			{
				if((m & 0x1) == 1)
					c++;
				m >>= 1;
			}
			m_nTables = c;
		}
		/// <summary>
		/// Parses the stream's data and also keeps the Stream itself.
		/// </summary>
		public StreamParser(Stream s) : this(s.Data)
		{
			this.m_Stream = s;
		}

		public StreamParser() { }

		protected override FieldInfo[] GetFields()
		{
			return m_Fields;
		}

		/// <summary>
		/// Factory used through the Header base to parse a new instance at the given pointer.
		/// </summary>
		public override Header Create(SafePointer sp)
		{
			return new StreamParser(sp);
		}

		static StreamParser()
		{
			m_IndexDecodeTable = new TableType[13][];
			m_IndexDecodeTable [0] = new TableType[] { TableType.Field, TableType.Param, TableType.Property };
			m_IndexDecodeTable [1] = new TableType[] { TableType.MethodDef , TableType.Field , TableType.TypeRef , TableType.TypeDef ,
			                                          TableType.Param , TableType.InterfaceImpl , TableType.MemberRef , TableType.None , TableType.DeclSecurity ,
			                                          TableType.Property , TableType.Event , TableType.StandAloneSig , TableType.ModuleRef ,
			                                          TableType.TypeSpec , TableType.Assembly , TableType.AssemblyRef , TableType.File ,
			                                          TableType.ExportedType , TableType.ManifestResource, TableType.GenericParam, TableType.GenericParamConstraint, TableType.MethodSpec };
			m_IndexDecodeTable [2] = new TableType[] { TableType.None, TableType.None, TableType.MethodDef, TableType.MemberRef, TableType.None };
			m_IndexDecodeTable [3] = new TableType[] { TableType.TypeDef, TableType.MethodDef, TableType.Assembly };
			m_IndexDecodeTable [4] = new TableType[] { TableType.TypeDef , TableType.TypeRef , TableType.TypeSpec };
			m_IndexDecodeTable [5] = new TableType[] { TableType.File, TableType.AssemblyRef, TableType.ExportedType };
			m_IndexDecodeTable [6] = new TableType[] { TableType.Field, TableType.Param };
			m_IndexDecodeTable [7] = new TableType[] { TableType.Field, TableType.MethodDef };
			m_IndexDecodeTable [8] = new TableType[] { TableType.TypeDef, TableType.TypeRef, TableType.ModuleRef, TableType.MethodDef, TableType.TypeSpec };
			m_IndexDecodeTable [9] = new TableType[] { TableType.MethodDef, TableType.MemberRef };
			m_IndexDecodeTable [10] = new TableType[] { TableType.Event, TableType.Property };
			m_IndexDecodeTable [11] = new TableType[] { TableType.None, TableType.ModuleRef, TableType.AssemblyRef, TableType.TypeRef };
			m_IndexDecodeTable [12] = new TableType[] { TableType.TypeDef, TableType.MethodDef };
			// Tag widths must match the lists above: each list's entry count has to fit in its
			// number of bits, e.g. the list at position 8 has 5 tables and 3 bits.
			m_IndexDecodeTableSizes = new int[] { 2, 5, 3, 2, 2, 2, 1, 1, 3, 1, 1, 2, 1 };

			// Fixed header layout: a 4-byte Reserved0 at offset 0, four single bytes, then the
			// 8-byte Valid and Sorted masks, 24 bytes in all, which is the 24 used in
			// constructTables. Each later offset comes from the field before it through
			// ShiftOffset, with i naming that earlier field.
			int i = 0;
			m_Fields = new FieldInfo[7];
			m_Fields[0] = new FieldInfo(0, "Reserved0", Utils.Type.UINT32, 1);
			m_Fields[1] = new FieldInfo(ShiftOffset(m_Fields, i++), "MajorVersion", Utils.Type.BYTE, 1);
			m_Fields[2] = new FieldInfo(ShiftOffset(m_Fields, i++), "MinorVersion", Utils.Type.BYTE, 1);
			m_Fields[3] = new FieldInfo(ShiftOffset(m_Fields, i++), "HeapSizes", Utils.Type.BYTE, 1);
			m_Fields[4] = new FieldInfo(ShiftOffset(m_Fields, i++), "Reserved1", Utils.Type.BYTE, 1);
			m_Fields[5] = new FieldInfo(ShiftOffset(m_Fields, i++), "Valid", Utils.Type.UINT64, 1);
			m_Fields[6] = new FieldInfo(ShiftOffset(m_Fields, i++), "Sorted", Utils.Type.UINT64, 1);
		}

		/// <summary>
		/// Order matches m_Fields, so a member's value is the index GetField looks up.
		/// </summary>
		public enum Fields
		{
			Reserved0, MajorVersion, MinorVersion, HeapSizes, Reserved1, Valid, Sorted
		}

		/// <summary>
		/// Built on first access; later accesses return the same array.
		/// </summary>
		public Table[] Tables
		{
			get
			{
				if(m_Tables == null)
				{
					constructTables();
				}
				return m_Tables;
			}
		}

		/// <summary>
		/// Constructs an array of tables with their records, to be used at a later time.
		/// This function should only be called by its parent <seealso cref="StreamParser.Tables"/>, when it is accessed,
		/// in case it is null.
		/// </summary>
		private void constructTables()
		{
			Table[] aTables = new Table[(int)TableType.Max];
			Column[] aColumn = null;
			m_auiTableLens = new uint[(int)TableType.Max];

			// Row data starts right after the 24-byte fixed header and one 4-byte row count per
			// present table; with 4 tables that is offset 40.
			SafePointer spRecordsLocation = m_pHeader + (24 + 4 * m_nTables);
			int bitIndex = 0;
			// First pass: row counts appear in ascending table order, one per set bit, so the k-th
			// present table reads its count at offset 24 + 4k. This has to finish before any Table
			// is built, because column widths query the counts of other tables, including ones
			// later in the order.
			for(TableType i=TableType.Module; (int)i < (int)TableType.Max; i++)
			{

				if(IsPresent(i))
				{
					// The uint conversion of the pointer reads the value at that position, as
					// Table.ReadRecord does with its pointer.
					m_auiTableLens[(int)i] = (uint)(m_pHeader + 24 + bitIndex * 4);
					bitIndex++;
				}
			}

			// Second pass: choose each present table's columns, then place the table; tables
			// follow one another with no gap, so each starts where the previous one's rows end.
			for(TableType i=0; (int)i < (int)TableType.Max; i++)
			{
				if(IsPresent(i))
				{
					// For each table we handle its columns
					if(i == TableType.Assembly)
						aColumn = new Column[] { new Column("HashAlgId", ColumnType.FourBytes),
												 new Column("MajorVersion", ColumnType.TwoBytes),
												 new Column("MinorVersion", ColumnType.TwoBytes),
												 new Column("BuildNumber", ColumnType.TwoBytes),
												 new Column("RevisionNumber", ColumnType.TwoBytes),
												 new Column("Flags", ColumnType.FourBytes),
												 new Column("PublicKey", ColumnType.IndexBlob),
												 new Column("Name", ColumnType.IndexString),
												 new Column("Culture", ColumnType.IndexString)};
					if(i == TableType.AssemblyOS)
						aColumn = new Column[] { new Column("OSPlatformID", ColumnType.FourBytes),
												 new Column("OSMajorVersion", ColumnType.FourBytes),
												 new Column("OSMinorVersion", ColumnType.FourBytes)};
					if(i == TableType.AssemblyProcessor)
						aColumn = new Column[] { new Column("Processor", ColumnType.FourBytes) };
					if(i == TableType.AssemblyRef)
						aColumn = new Column[] { new Column("MajorVersion", ColumnType.TwoBytes),
												 new Column("MinorVersion", ColumnType.TwoBytes),
												 new Column("BuildNumber", ColumnType.TwoBytes),
												 new Column("RevisionNumber", ColumnType.TwoBytes),
												 new Column("Flags", ColumnType.FourBytes),
												 new Column("PublicKeyOrToken", ColumnType.IndexBlob),
												 new Column("Name", ColumnType.IndexString),
												 new Column("Culture", ColumnType.IndexString),
												 new Column("HashValue", ColumnType.IndexBlob)};
					if(i == TableType.AssemblyRefOS)
						aColumn = new Column[] { new Column("OSPlatformID", ColumnType.FourBytes),
												 new Column("OSMajorVersion", ColumnType.FourBytes),
												 new Column("OSMinorVersion", ColumnType.FourBytes),
												 new Column("AssemblyRef", TableType.AssemblyRef)};
					if(i == TableType.AssemblyRefProcessor)
						aColumn = new Column[] { new Column("Processor", ColumnType.FourBytes),
												 new Column("AssemblyRef", TableType.AssemblyRef)};
					if(i == TableType.ClassLayout)
						aColumn = new Column[] { new Column("PackingSize", ColumnType.TwoBytes),
												 new Column("ClassSize", ColumnType.FourBytes),
												 new Column("Parent", TableType.TypeDef)};
					if(i == TableType.Constant)
						aColumn = new Column[] { new Column("Type", ColumnType.TwoBytes),
												 new Column("Parent", CodedIndex.HasConst),
												 new Column("Value", ColumnType.IndexBlob)};
					if(i == TableType.CustomAttribute)
						aColumn = new Column[] { new Column("Parent", CodedIndex.HasCustomAttribute),
												 new Column("Type", CodedIndex.CustomAttributeType),
												 new Column("Value", ColumnType.IndexBlob)};
					if(i == TableType.DeclSecurity)
						aColumn = new Column[] { new Column("Action", ColumnType.TwoBytes),
												 new Column("Parent", CodedIndex.HasDeclSecurity),
												 new Column("PermissionSet", ColumnType.IndexBlob)};
					if(i == TableType.EventMap)
						aColumn = new Column[] { new Column("Parent", TableType.TypeDef),
												 new Column("EventList", TableType.Event)};
					if(i == TableType.Event)
						aColumn = new Column[] { new Column("EventFlags", ColumnType.TwoBytes),
												 new Column("Name", ColumnType.IndexString),
												 new Column("EventType", CodedIndex.TypeDefOrRef)};
					if(i == TableType.ExportedType)
						aColumn = new Column[] { new Column("Flags", ColumnType.FourBytes),
												 new Column("TypeDefId", ColumnType.FourBytes),
												 new Column("TypeName", ColumnType.IndexString),
												 new Column("TypeNameSpace", ColumnType.IndexString),
												 new Column("Implementation", CodedIndex.Implementation)};
					if(i == TableType.Field)
						aColumn = new Column[] { new Column("Flags", ColumnType.TwoBytes),
												 new Column("Name", ColumnType.IndexString),
												 new Column("Signature", ColumnType.IndexBlob)};
					if(i == TableType.FieldLayout)
						aColumn = new Column[] { new Column("Offset", ColumnType.FourBytes),
												 new Column("Field", TableType.Field)};
					if(i == TableType.FieldMarshal)
						aColumn = new Column[] { new Column("Parent", CodedIndex.HasFieldMarshal),
												 new Column("NativeType", ColumnType.IndexBlob)};
					if(i == TableType.FieldRVA)
						aColumn = new Column[] { new Column("RVA", ColumnType.FourBytes),
												 new Column("Field", TableType.Field)};
					if(i == TableType.File)
						aColumn = new Column[] { new Column("Flags", ColumnType.FourBytes),
												 new Column("Name", ColumnType.IndexString),
												 new Column("HashValue", ColumnType.IndexBlob)};
					if(i == TableType.ImplMap)
						aColumn = new Column[] { new Column("MappingFlags", ColumnType.TwoBytes),
												 new Column("MemberForwarded", CodedIndex.MemberForwarded),
												 new Column("ImportName", ColumnType.IndexString),
												 new Column("ImportScope", TableType.ModuleRef)};
					if(i == TableType.InterfaceImpl)
						aColumn = new Column[] { new Column("Class", TableType.TypeDef),
												 new Column("Interface", CodedIndex.TypeDefOrRef)};
					if(i == TableType.ManifestResource)
						aColumn = new Column[] { new Column("Offset", ColumnType.FourBytes),
												 new Column("Flags", ColumnType.FourBytes),
												 new Column("Name", ColumnType.IndexString),
												 new Column("Implementation", CodedIndex.Implementation)};
					if(i == TableType.MemberRef)
						aColumn = new Column[] { new Column("Class", CodedIndex.MemberRefParent),
												 new Column("Name", ColumnType.IndexString),
												 new Column("Signature", ColumnType.IndexBlob)};
					if(i == TableType.MethodDef)
						aColumn = new Column[] { new Column("RVA", ColumnType.FourBytes),
													new Column("ImplFlags", ColumnType.TwoBytes),
													new Column("Flags", ColumnType.TwoBytes),
													new Column("Name", ColumnType.IndexString),
													new Column("Signature", ColumnType.IndexBlob),
													new Column("ParamList", TableType.Param)};
					if(i == TableType.MethodImpl)
						aColumn = new Column[] { new Column("Class", TableType.TypeDef),
												 new Column("MethodBody", CodedIndex.MethodDefOrRef),
												 new Column("MethodDeclaration", CodedIndex.MethodDefOrRef)};
					if(i == TableType.MethodSemantics)
						aColumn = new Column[] { new Column("Semantics", ColumnType.TwoBytes),
												 new Column("Method", TableType.MethodDef),
												 new Column("Association", CodedIndex.HasSemantics) };
					if(i == TableType.Module)
						aColumn = new Column[] { new Column("Generation", ColumnType.TwoBytes),
												 new Column("Name", ColumnType.IndexString),
												 new Column("Mvid", ColumnType.IndexGuid),
												 new Column("EncId", ColumnType.IndexGuid),
												 new Column("EncBaseId", ColumnType.IndexGuid) };
					if(i == TableType.ModuleRef)
						aColumn = new Column[] { new Column("Name", ColumnType.IndexString) };
					if(i == TableType.NestedClass)
						aColumn = new Column[] { new Column("NestedClass", TableType.TypeDef),
												 new Column("EnclosingClass", TableType.TypeDef) };
					if(i == TableType.Param)
						aColumn = new Column[] { new Column("Flags", ColumnType.TwoBytes),
												 new Column("Sequence", ColumnType.TwoBytes),
												 new Column("Name", ColumnType.IndexString) };
					if(i == TableType.Property)
						aColumn = new Column[] { new Column("Flags", ColumnType.TwoBytes),
												 new Column("Name", ColumnType.IndexString),
												 new Column("Type", ColumnType.IndexBlob) };
					if(i == TableType.PropertyMap)
						aColumn = new Column[] { new Column("Parent", TableType.TypeDef),
												 new Column("PropertyList", TableType.Property) };
					if(i == TableType.StandAloneSig)
						aColumn = new Column[] { new Column("Signature", ColumnType.IndexBlob) };
					if(i == TableType.TypeDef)
						aColumn = new Column[] { new Column("Flags", ColumnType.FourBytes),
												 new Column("Name", ColumnType.IndexString),
												 new Column("NameSpace", ColumnType.IndexString),
												 new Column("Extends", CodedIndex.TypeDefOrRef),
												 new Column("FieldList", TableType.Field),
												 new Column("MethodList", TableType.MethodDef) };
					if(i == TableType.TypeRef)
						aColumn = new Column[] { new Column("ResolutionScope", CodedIndex.ResolutionScope),
												 new Column("Name", ColumnType.IndexString),
												 new Column("NameSpace", ColumnType.IndexString) };
					if(i == TableType.TypeSpec)
						aColumn = new Column[] { new Column("Signature", ColumnType.IndexBlob) };
					if(i == TableType.FieldPtr)
						aColumn = new Column[] { new Column("Field", TableType.Field) };
					if(i == TableType.MethodPtr)
						aColumn = new Column[] { new Column("Method", TableType.MethodDef) };
					if(i == TableType.ParamPtr)
						aColumn = new Column[] { new Column("Param", TableType.Param) };
					if(i == TableType.EventPtr)
						aColumn = new Column[] { new Column("Event", TableType.Event) };
					if(i == TableType.PropertyPtr)
						aColumn = new Column[] { new Column("Property", TableType.Property) };
					if(i == TableType.ENCLog)
						aColumn = new Column[] { new Column("Token", ColumnType.FourBytes),
												 new Column("FuncCode", ColumnType.FourBytes)};
					if(i == TableType.ENCMap)
						aColumn = new Column[] { new Column("Token", ColumnType.FourBytes) };
					if(i == TableType.GenericParam)
						aColumn = new Column[] { new Column("Number", ColumnType.TwoBytes),
												 new Column("Flags", ColumnType.TwoBytes),
												 new Column("Owner", CodedIndex.TypeOrMethodDef),
												 new Column("Name", ColumnType.IndexString)};
					if(i == TableType.GenericParamConstraint)
						aColumn = new Column[] { new Column("Owner", TableType.GenericParam),
												 new Column("Constraint", CodedIndex.TypeDefOrRef)};
					if(i == TableType.MethodSpec)
						aColumn = new Column[] { new Column("Method", CodedIndex.MethodDefOrRef),
												 new Column("Instantiation", ColumnType.IndexBlob)};

					// Then we create the table containing the column info, its type and the location it starts at
					Table t = new Table(i, spRecordsLocation, m_auiTableLens[(int)i], aColumn, this);
					aTables[(int)i] = t;
					// Advance by row width times row count, e.g. 10 rows of 14 bytes move the
					// pointer 140 bytes.
					spRecordsLocation += (int)t.SizeInBytes;
				}
			}
			// Stored only once every table is built, so Tables never sees a partial array.
			m_Tables = aTables;
		}

		
		/// <summary>
		/// Shifts a single bit left once per unit of the table value, so a table with value 2 tests
		/// mask 0x4 against Valid; a set bit means present.
		/// </summary>
		private bool IsPresent(TableType i)
		{
			UInt64 mask = 0x1;
			while(i-- > 0)
				mask <<= 1;

			if((m_mapValid & mask) == 0)
				return false;
			return true;
		}

		/// <summary>
		/// Returns the number of records present in the given table
		/// </summary>
		/// <param name="table">The table to acquire the size of</param>
		/// <returns>The size of the requested table (or 0 if empty)</returns>
		public uint GetTableLength(TableType table)
		{
			// Table values past the end of the array report zero rows instead of throwing.
			return (int)table < m_auiTableLens.Length ? m_auiTableLens[(int)table] : 0;
		}

		/// <summary>
		/// Splits a stored coded index into its table and row: the low tagBits bits select an entry
		/// of the kind's table list and the remaining bits are the row. E.g. with 2 tag bits,
		/// 0x0009 has tag 1 and row 2. The return value is the index width in bytes, worked out the
		/// same way as in GetCodedIndexSize.
		/// </summary>
		public int DecodeCodedIndex(CodedIndex type, uint index, out TableType table, out uint indexInTable)
		{
			int kind = type - CodedIndex.Min;
			int tagBits = m_IndexDecodeTableSizes[kind];
			int retVal = 2;
			uint tableMax = 1;
			// With 2 tag bits this shifts 14 times, giving a limit of 16384 rows for a two-byte
			// index.
			for(int i=0; i<16 - tagBits; i++)
			{
				tableMax <<= 1;
			}
			foreach(TableType t in m_IndexDecodeTable[kind])
			{
				if(GetTableLength(t) >= tableMax)
				{
					retVal = 4;
					break;
				}
			}

			uint mask = 0;
			for(int i=0; i<tagBits; i++)
			{
				mask <<= 1;
				mask |= 1;
			}

			uint tag = index & mask;
			// A tag past the end of the kind's list cannot be decoded; tags mapping to None are
			// still returned as None.
			if(tag >= m_IndexDecodeTable[kind].Length)
				throw new BadImageFormatException("Coded index tag out of range.");
			table = m_IndexDecodeTable[kind][tag];
			// The bits above the tag are the row number within the selected table.
			indexInTable = index >> tagBits;
			return retVal;
		}

		/// <summary>
		/// A coded index is two bytes only while every table it can refer to has fewer than 2^(16 -
		/// tagBits) rows; one table at or above that limit makes it four bytes. E.g. with 5 tag
		/// bits the limit is 2048 rows.
		/// </summary>
		public UInt32 GetCodedIndexSize(CodedIndex type)
		{
			int kind = type - CodedIndex.Min;
			int tagBits = m_IndexDecodeTableSizes[kind];
			UInt32 retVal = 2;
			UInt32 tableMax = 1;
			for(int i=0; i<16 - tagBits; i++)
			{
				tableMax <<= 1;
			}
			foreach(TableType t in m_IndexDecodeTable[kind])
			{
				if(GetTableLength(t) >= tableMax)
				{
					retVal = 4;
					break;
				}
			}
			return retVal;
		}
	}
}
