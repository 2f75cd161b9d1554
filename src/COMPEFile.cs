/*
 * Reads the managed parts of a PE image. Cor20Header finds the CLI header through data directory
 * 14 of the optional header and maps its RVA to an address in the image. MetaData follows that
 * header's metadata directory to a MetaDataHeader. ImageCor20Header describes the header's layout
 * as a static field table that the Header base class reads fields through.
 */
using System;
using ManagedMD.Utils;
using uTypes = ManagedMD.Utils.Type;

namespace ManagedMD
{
	/// <summary>
	/// PEFile that also contains managed metadata.
	/// </summary>
	public class COMPEFile: PEFile
	{
		public COMPEFile( string fileName ): base( fileName )
		{
		}
		public COMPEFile( byte[] fileBytes ): base( fileBytes )
		{
		}
		/// <summary>
		/// Builds on the same image array and stream that peFile already holds.
		/// </summary>
		public COMPEFile( PEFile peFile ): base(peFile.m_pImage._array, peFile.m_pImage._stream)
		{
		}

		public ImageCor20Header Cor20Header 
		{
			get
			{
				// Returns null when there is no optional header or when the CLI directory address
				// is zero.
				if( OptionalHeader == null )
					return null;

				SafePointer sp = (SafePointer) OptionalHeader.DirectoryEntries[ 14 ].GetField( ImageDataDirectory.Fields.VirtualAddress );
				if( sp.Address == 0 )
				{
					return null; // no com plus def, this is a native dll
				}
				sp = RVA2VA( sp ); 
				return new ImageCor20Header( sp );
			}
		}
		public MetaDataHeader MetaData
		{
			get 
			{
				// Expects a managed image: Cor20Header must be non-null here, and its metadata
				// address is an RVA that is converted before reading.
				SafePointer sp = RVA2VA(Cor20Header.MetaData); 
				return new MetaDataHeader( sp );
			}
		}
	}
	/// <summary>
	/// IMAGE_COR20_HEADER is the first element in the Cor20 section of a managed
	/// PE file
	/// </summary>
	public class ImageCor20Header : Header
	{
		static FieldInfo[] m_Fields;

		public enum Fields
		{
			cb = 0,
			MajorRuntimeVersion = 1,
			MinorRuntimeVersion = 2,
			MetaData = 3,
			Flags = 4,
			EntryPointToken = 5,
			Resources = 6,
			StrongNameSignature = 7,
			CodeManagerTable = 8,
			VTableFixups = 9,
			ExportAddressTableJumps = 10,
			ManagedNativeHeader = 11
		}


		public ImageCor20Header( SafePointer sp ) : base(sp)
		{
		}
		/// <summary>
		/// The metadata section extracted from the MetaData ImageDataDirectory
		/// </summary>
		public SafePointer MetaData
		{
			get
			{
				ImageDataDirectory idd = (ImageDataDirectory)GetField( Fields.MetaData );
				return (SafePointer)idd.GetField( ImageDataDirectory.Fields.VirtualAddress );
			}
		}

		/// <summary>
		/// All instances share the one static layout built by the static constructor.
		/// </summary>
		protected override FieldInfo[] GetFields()
		{
			return m_Fields;
		}

		public override Header Create(SafePointer sp )
		{
			return new ImageCor20Header(sp);
		}
		/// <summary>
		/// Each entry sits at the index equal to its Fields value, so the enum can address it. Each
		/// offset comes from Header.ShiftOffset, given the array and the index of the previous
		/// entry. Because offset++ passes the old value, entry 1 receives 0 and entry 11 receives
		/// 10.
		/// </summary>
		static ImageCor20Header()
		{
			int offset = 0;
			m_Fields = new FieldInfo[12];
			m_Fields[0] = new FieldInfo( offset, "cb", uTypes.UINT32, 1);
			m_Fields[1] = new FieldInfo( Header.ShiftOffset(m_Fields, offset++ ), "MajorRuntimeVersion", uTypes.UINT16, 1);
			m_Fields[2] = new FieldInfo( Header.ShiftOffset(m_Fields, offset++ ), "MinorRuntimeVersion", uTypes.UINT16, 1);
			m_Fields[3] = new FieldInfo( Header.ShiftOffset(m_Fields, offset++ ), "MetaData", uTypes.HEADER, 1, new ImageDataDirectory() );
			m_Fields[4] = new FieldInfo( Header.ShiftOffset(m_Fields, offset++ ), "Flags", uTypes.UINT32, 1);
			m_Fields[5] = new FieldInfo( Header.ShiftOffset(m_Fields, offset++ ), "EntryPointToken", uTypes.UINT32, 1);
			m_Fields[6] = new FieldInfo( Header.ShiftOffset(m_Fields, offset++ ), "Resources", uTypes.HEADER, 1, new ImageDataDirectory() );
			m_Fields[7] = new FieldInfo( Header.ShiftOffset(m_Fields, offset++ ), "StrongNameSignature", uTypes.HEADER, 1, new ImageDataDirectory() );
			m_Fields[8] = new FieldInfo( Header.ShiftOffset(m_Fields, offset++ ), "CodeManagerTable", uTypes.HEADER, 1, new ImageDataDirectory() );
			m_Fields[9] = new FieldInfo( Header.ShiftOffset(m_Fields, offset++ ), "VTableFixups", uTypes.HEADER, 1, new ImageDataDirectory() );
			m_Fields[10] = new FieldInfo( Header.ShiftOffset(m_Fields, offset++ ), "ExportAddressTableJumps", uTypes.HEADER, 1, new ImageDataDirectory() );
			m_Fields[11] = new FieldInfo( Header.ShiftOffset(m_Fields, offset++ ), "ManagedNativeHeader", uTypes.HEADER, 1, new ImageDataDirectory() );
		}
	}
}
