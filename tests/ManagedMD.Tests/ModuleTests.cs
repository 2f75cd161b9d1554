/*
 * Tests the low-level reader beneath Module. It covers loading a PE image from a path or from
 * bytes, the CLI and metadata headers, stream layout, table rows and heaps, PE32+ images, a large
 * module with four-byte heap indexes, and inputs that must be refused. Some inputs are compiled
 * with mcs at test time; others are patched copies of the fixture or hand-built byte arrays. The
 * heap and coded-index cases drive HeapParser and StreamParser directly to check length prefixes,
 * tag decoding and index widths.
 */
using System;
using System.IO;
using System.Linq;
using ManagedMD.Utils;
using Xunit;

namespace ManagedMD.Tests
{
	// PE images, headers, metadata tables and heaps.
	public class ModuleTests
	{
		[Fact]
		public void OpensTheFixtureFromAPathAndFromBytes()
		{
			Module fromPath = new Module(Files.Fixture);
			Module fromBytes = new Module(File.ReadAllBytes(Files.Fixture));
			Assert.Equal("Fixture.dll", fromPath.Name);
			// Mvid is read from the image, so both sources give the same value.
			Assert.Equal(fromPath.Mvid, fromBytes.Mvid);
			Assert.NotEqual(Guid.Empty, fromPath.Mvid);
			Assert.Equal(0, fromPath.Generation);

			MetaDataHeader md = fromPath.PEFile.MetaData;
			Assert.StartsWith("v4.0.30319", md.Version);
			// Stream names are stored padded with nulls, hence the trim. The expected order is the
			// order of the stream headers.
			Assert.Equal(new[] { "#~", "#Strings", "#US", "#GUID", "#Blob" },
				md.Streams.Select(s => s.Name.TrimEnd('\0')).ToArray());

			ImageCor20Header cor = fromPath.PEFile.Cor20Header;
			// The cb field of the CLI header is its own size, 72 bytes.
			Assert.Equal(72u, (uint)cor.GetField(ImageCor20Header.Fields.cb));
			Assert.Equal((ushort)2, (ushort)cor.GetField(ImageCor20Header.Fields.MajorRuntimeVersion));
			// Fields can also be read by numeric index.
			Assert.Equal(0u, (uint)cor.GetField(5));

			Table typeDefs = fromPath.GetTable(TableType.TypeDef);
			Assert.Equal((uint)fromPath.Types.Length, typeDefs.Length);
			// ReadItem takes a 1-based row and a column name. Row 2 is GlobalType because row 1 is
			// <Module>, which Types also counts.
			Assert.Equal("GlobalType", typeDefs.ReadItem(2, "Name"));
			Assert.Equal(typeDefs.Columns.Length, typeDefs.ReadRawRecord(2).Length);
			// 0x02 is the TypeDef table, so this token names the same row 2.
			Assert.Equal("GlobalType", fromPath.GetName(0x02000002));

			Method greetCaller = fromPath.FindType("Fixture", "Calls").Methods.First(m => m.Name == "CallGreet");
			ProgramStep ldstr = greetCaller.ShallowSteps.First(s => s.Operation.StringName == "ldstr");
			// The ldstr operand is a whole user-string token, and GetUserString takes it as it is.
			Assert.Equal("world", fromPath.GetUserString((uint)ldstr.RawOperand));
			Assert.IsType<StreamParser>(fromPath.MainStream.Create(new SafePointer(new byte[24])));
		}

		[Fact]
		public void ReadsAPE32PlusImage()
		{
			string dir = Files.Temp("x64");
			File.WriteAllText(Path.Combine(dir, "a.cs"), "public class Wide { public static int F() { return 1; } }");
			Files.Run(dir, "mcs", "-target:library -platform:x64 -out:Wide.dll a.cs");
			Module wide = new Module(Path.Combine(dir, "Wide.dll"));
			// ImageBase is eight bytes in a PE32+ optional header and four in PE32, so GetField
			// returns ulong here and uint for the fixture.
			Assert.IsType<ulong>(wide.PEFile.OptionalHeader.GetField(ImageOptionalHeader.Fields.ImageBase));
			Assert.Equal("Wide", wide.FindType("", "Wide").Name);
			Assert.Contains("ldc.i4.1", wide.FindType("", "Wide").Methods.First(m => m.Name == "F").Disassembly);
			Assert.IsType<uint>(new Module(Files.Fixture).PEFile.OptionalHeader.GetField(ImageOptionalHeader.Fields.ImageBase));
		}

		[Fact]
		public void ReadsALargeModuleWithFourByteIndexes()
		{
			Module corlib = new Module(Files.Corlib);
			// Corlib's heaps and tables are big enough that the heap indexes and this coded index
			// take four bytes, whereas the same coded index takes two in the fixture.
			Assert.False(corlib.MainStream.bStringsHeapShort);
			Assert.False(corlib.MainStream.bBlobHeapShort);
			Assert.Equal(4u, corlib.MainStream.GetCodedIndexSize(CodedIndex.HasCustomAttribute));
			Type obj = corlib.FindType("System", "Object");
			Assert.Contains(obj.Methods, m => m.Name == "ToString");
			Assert.Contains(corlib.FindType("System", "String").Fields, f => f.Name == "Empty");
		}

		[Fact]
		public void AnImageWithoutACliHeaderHasNoCor20Header()
		{
			byte[] bytes = File.ReadAllBytes(Files.Fixture);
			COMPEFile pe = new COMPEFile(bytes);
			// Data directory 14 is the CLI header entry. Its address comes back as a SafePointer
			// into the image.
			SafePointer entry = (SafePointer)pe.OptionalHeader.DirectoryEntries[14].GetField(ImageDataDirectory.Fields.VirtualAddress);
			int offset = FindDirectory14(bytes, (uint)entry.Address);
			// Zeroing the entry's address and size makes the image a plain PE file with no CLI
			// header.
			Array.Clear(bytes, offset, 8);
			Assert.Null(new COMPEFile(bytes).Cor20Header);
		}

		/// <summary>
		/// Scans the first 0x200 bytes in 4-byte steps for the directory entry: the header's RVA
		/// followed by 72, the size of a CLI header.
		/// </summary>
		static int FindDirectory14(byte[] bytes, uint rva)
		{
			for (int i = 0; i < 0x200; i += 4)
				if (BitConverter.ToUInt32(bytes, i) == rva && BitConverter.ToUInt32(bytes, i + 4) == 72)
					return i;
			throw new Exception("no CLI header entry");
		}

		[Fact]
		public void AFileThatIsNoPEImageIsRefused()
		{
			// Two hundred bytes with no MZ signature.
			byte[] text = System.Text.Encoding.ASCII.GetBytes(new string('x', 200));
			Assert.Throws<BadImageFormatException>(() => new Module(text));
			byte[] mzOnly = new byte[200];
			mzOnly[0] = (byte)'M';
			mzOnly[1] = (byte)'Z';
			// An MZ stub whose e_lfanew points to offset 0x80, where no PE signature follows.
			mzOnly[0x3C] = 0x80;
			Assert.Throws<BadImageFormatException>(() => new Module(mzOnly));
		}

		[Fact]
		public void ReadsALoadConfigDirectory()
		{
			// Hand-built 112-byte directory. Each value is written at the offset where the 64-bit
			// layout keeps the field read back below.
			byte[] bytes = new byte[112];
			BitConverter.GetBytes(112).CopyTo(bytes, 0);
			BitConverter.GetBytes((ushort)7).CopyTo(bytes, 8);
			BitConverter.GetBytes(0x1122334455667788UL).CopyTo(bytes, 64);
			BitConverter.GetBytes(0xABCDu).CopyTo(bytes, 72);
			BitConverter.GetBytes(0x140003000UL).CopyTo(bytes, 88);
			ImageLoadConfigDirectory64 lc = new ImageLoadConfigDirectory64(new SafePointer(bytes));
			Assert.Equal(112, lc.GetField(ImageLoadConfigDirectory64.Fields.Size));
			Assert.Equal((ushort)7, lc.GetField(ImageLoadConfigDirectory64.Fields.MajorVersion));
			Assert.Equal(0x1122334455667788UL, lc.GetField(ImageLoadConfigDirectory64.Fields.ProcessAffinityMask));
			Assert.Equal(0xABCDu, lc.GetField(ImageLoadConfigDirectory64.Fields.ProcessHeapFlags));
			Assert.Equal(0x140003000UL, lc.GetField(ImageLoadConfigDirectory64.Fields.SecurityCookie));
			Assert.Equal(112, lc.Size);
		}

		[Fact]
		public void DecodesBlobLengthsOfOneTwoAndFourBytes()
		{
			byte[] heap = new byte[300];
			// A blob length byte below 0x80 is the length itself, so offset 1 holds the two bytes
			// AA BB.
			heap[1] = 2; heap[2] = 0xAA; heap[3] = 0xBB;
			// 0x81 0x02 is a two-byte length: ((0x81 & 0x3F) << 8) | 0x02 = 258.
			heap[4] = 0x81; heap[5] = 0x02;
			// 0xC0 starts a four-byte length. The low 29 bits of C0 00 00 10 give 16.
			heap[10] = 0xC0; heap[11] = 0; heap[12] = 0; heap[13] = 0x10;
			// 0xE0 matches no length form, so reading it throws.
			heap[40] = 0xE0;
			HeapParser blobs = new HeapParser(new Stream("#Blob", new SafePointer(heap), (uint)heap.Length));
			Assert.Equal(new byte[] { 0xAA, 0xBB }, blobs.GetBytes(1).ToArray());
			Assert.Equal(258, blobs.GetBytes(4).Length);
			Assert.Equal(16, blobs.GetBytes(10).Length);
			Assert.Throws<Exception>(() => blobs.GetBytes(40));
			// Offset 300 lies past the end of the heap.
			Assert.Throws<Exception>(() => blobs.GetBytes(300));
			// BF FF decodes to 0x3FFF = 16383, more than the bytes left after offset 50, so it
			// throws.
			heap[50] = 0xBF; heap[51] = 0xFF;
			Assert.Throws<Exception>(() => blobs.GetBytes(50));
		}

		[Fact]
		public void DecodesCodedIndexes()
		{
			StreamParser sp = new Module(Files.Fixture).MainStream;
			TableType table;
			uint row;
			// TypeDefOrRef has a two-bit tag. 0x0D is tag 1, TypeRef, and row 0x0D >> 2 = 3.
			Assert.Equal(2, sp.DecodeCodedIndex(CodedIndex.TypeDefOrRef, 0x0D, out table, out row));
			Assert.Equal(TableType.TypeRef, table);
			Assert.Equal(3u, row);
			// CustomAttributeType has a three-bit tag, and tag 3 is MemberRef.
			sp.DecodeCodedIndex(CodedIndex.CustomAttributeType, (5 << 3) | 3, out table, out row);
			Assert.Equal(TableType.MemberRef, table);
			Assert.Equal(5u, row);
			// Value 6 is tag 6 with row 0. Tag 6 names no table, so it is refused.
			Assert.Throws<BadImageFormatException>(() => sp.DecodeCodedIndex(CodedIndex.CustomAttributeType, 6, out table, out row));
			Assert.Equal(2u, sp.GetCodedIndexSize(CodedIndex.HasCustomAttribute));
			// TableType.None has no rows.
			Assert.Equal(0u, sp.GetTableLength(TableType.None));
		}
	}
}
