using System;
using ManagedMD.Utils;
using uTypes = ManagedMD.Utils.Type;

namespace ManagedMD
{
	/// <summary>
	/// A PE image, PE32 or PE32+, held in memory: its headers, its section table and the mapping
	/// of relative virtual addresses to places in the file.
	/// </summary>
	public class PEFile
	{
		internal SafePointer m_pImage;
		SafePointer m_pFileHeader;

		public PEFile( string fileName ): this( System.IO.File.ReadAllBytes( fileName ) )
		{
		}
		public PEFile( byte[] fileBytes ): this( fileBytes, null )
		{
		}
		public PEFile( byte[] fileBytes, System.IO.Stream stream )
		{
			m_pImage = new SafePointer( fileBytes, stream, 0 );
			// The DOS header starts with "MZ" and holds the offset of "PE\0\0" at 0x3C; the file
			// header follows that signature.
			if( fileBytes.Length < 0x40 || (ushort)m_pImage != 0x5A4D )
				throw new BadImageFormatException( "The file is not a PE image: no MZ header" );
			m_pFileHeader = m_pImage + (uint)(m_pImage + 0x3C);
			if( !(m_pFileHeader + 24).IsValid || (uint)m_pFileHeader != 0x00004550 )
				throw new BadImageFormatException( "The file is not a PE image: no PE signature" );
			m_pFileHeader += 4;
		}

		int NumberOfSections { get { return (ushort)(m_pFileHeader + 2); } }
		int SizeOfOptionalHeader { get { return (ushort)(m_pFileHeader + 16); } }

		public ImageOptionalHeader OptionalHeader
		{
			get
			{
				if( SizeOfOptionalHeader == 0 )
					return null;
				return new ImageOptionalHeader( m_pFileHeader + 20 );
			}
		}

		/// <summary>
		/// Maps an RVA, held as the Address of sp, to its place in the file through the section
		/// table.
		/// </summary>
		public SafePointer RVA2VA( SafePointer sp )
		{
			uint rva = (uint)sp.Address;
			SafePointer section = m_pFileHeader + 20 + SizeOfOptionalHeader;
			for( int i = 0; i < NumberOfSections; i++, section += 40 )
			{
				uint virtualSize = (uint)(section + 8);
				uint virtualAddress = (uint)(section + 12);
				uint sizeOfRawData = (uint)(section + 16);
				if( rva >= virtualAddress && rva < virtualAddress + Math.Max( virtualSize, sizeOfRawData ) )
					return new SafePointer( m_pImage._array, m_pImage._stream, (int)(rva - virtualAddress + (uint)(section + 20)) );
			}
			throw new BadImageFormatException( "RVA 0x" + rva.ToString( "X" ) + " is in no section" );
		}
	}

	/// <summary>
	/// IMAGE_OPTIONAL_HEADER32 or IMAGE_OPTIONAL_HEADER64, told apart by Magic: PE32+ has no
	/// BaseOfData and 8-byte native ints.
	/// </summary>
	public class ImageOptionalHeader : Header
	{
		static FieldInfo[] m_Fields;
		internal bool m_bIs64BitImage;

		public enum Fields
		{
			Magic, MajorLinkerVersion, MinorLinkerVersion, SizeOfCode, SizeOfInitializedData, SizeOfUninitializedData,
			AddressOfEntryPoint, BaseOfCode, BaseOfData, ImageBase, SectionAlignment, FileAlignment,
			MajorOperatingSystemVersion, MinorOperatingSystemVersion, MajorImageVersion, MinorImageVersion,
			MajorSubsystemVersion, MinorSubsystemVersion, Win32VersionValue, SizeOfImage, SizeOfHeaders, CheckSum,
			Subsystem, DllCharacteristics, SizeOfStackReserve, SizeOfStackCommit, SizeOfHeapReserve, SizeOfHeapCommit,
			LoaderFlags, NumberOfRvaAndSizes, DataDirectory
		}

		public ImageOptionalHeader( SafePointer sp ) : base(sp)
		{
			m_bIs64BitImage = (ushort)GetField( Fields.Magic ) == 0x20B;
		}

		public ImageDataDirectory[] DirectoryEntries
		{
			get
			{
				object[] tmp = (object[])GetField( Fields.DataDirectory );
				ImageDataDirectory[] entries = new ImageDataDirectory[tmp.Length];
				Array.Copy( tmp, entries, tmp.Length );
				return entries;
			}
		}

		protected override FieldInfo[] GetFields()
		{
			return m_Fields;
		}

		public override Header Create( SafePointer sp )
		{
			return new ImageOptionalHeader( sp );
		}

		/// <summary>
		/// Every field but the first sits right after the previous one as read, since the
		/// widths differ between PE32 and PE32+.
		/// </summary>
		static ImageOptionalHeader()
		{
			string[] names = Enum.GetNames( typeof(Fields) );
			uTypes[] types = { uTypes.UINT16, uTypes.BYTE, uTypes.BYTE, uTypes.UINT32, uTypes.UINT32, uTypes.UINT32,
				uTypes.UINT32, uTypes.UINT32, uTypes.UINT32, uTypes.NATIVEINT, uTypes.UINT32, uTypes.UINT32,
				uTypes.UINT16, uTypes.UINT16, uTypes.UINT16, uTypes.UINT16, uTypes.UINT16, uTypes.UINT16,
				uTypes.UINT32, uTypes.UINT32, uTypes.UINT32, uTypes.UINT32, uTypes.UINT16, uTypes.UINT16,
				uTypes.NATIVEINT, uTypes.NATIVEINT, uTypes.NATIVEINT, uTypes.NATIVEINT, uTypes.UINT32, uTypes.UINT32 };
			m_Fields = new FieldInfo[names.Length];
			for( int i = 0; i < types.Length; i++ )
				m_Fields[i] = new FieldInfo( i == 0 ? 0 : -1, names[i], types[i], 1 );
			m_Fields[(int)Fields.BaseOfData].Is32BitOnly = true;
			// The number of data directories is the value of the field before them.
			m_Fields[(int)Fields.DataDirectory] = new FieldInfo( -1, "DataDirectory", uTypes.HEADER, -1, new ImageDataDirectory() );
		}
	}

	/// <summary>
	/// IMAGE_DATA_DIRECTORY: the RVA and size of a table in the image.
	/// </summary>
	public class ImageDataDirectory : Header
	{
		static FieldInfo[] m_Fields;

		public enum Fields
		{
			VirtualAddress = 0,
			Size = 1
		}

		public ImageDataDirectory()
		{
		}

		public ImageDataDirectory( SafePointer sp ) : base(sp)
		{
		}

		protected override FieldInfo[] GetFields()
		{
			return m_Fields;
		}

		public override Header Create( SafePointer sp )
		{
			return new ImageDataDirectory( sp );
		}

		static ImageDataDirectory()
		{
			m_Fields = new FieldInfo[2];
			m_Fields[0] = new FieldInfo( 0, "VirtualAddress", uTypes.POINTER, 1 );
			m_Fields[1] = new FieldInfo( Header.ShiftOffset( m_Fields, 0 ), "Size", uTypes.UINT32, 1 );
		}
	}
}
