/*
 * Reads a metadata root from memory. MetaDataHeader describes its fixed fields and a list of
 * StreamHeader entries through field tables that the Header base class receives from GetFields. It
 * turns each entry into a Stream that holds a name, a data pointer and a size.
 * CreateMainStreamParser picks the table stream and wraps the string, user-string, blob and GUID
 * streams in HeapParser objects. HeapParser reads entries by byte index as zero-terminated UTF-8
 * strings, length-prefixed blobs and user strings, or 16-byte GUIDs, and checks each read against
 * the heap's size.
 */
using System;
using System.IO;
using System.Text;
using ManagedMD.Utils;

namespace ManagedMD
{
    public class MetaDataHeader : ManagedMD.Utils.Header
    {
        /// <summary>
        /// Validate compares the Signature field with this value, and a header whose first four
        /// bytes differ is rejected.
        /// </summary>
        public const uint MAGIC_SIGNATURE = 0x424A5342;

        /// <summary>
        /// One field table is shared by every MetaDataHeader. It is built once in the static
        /// constructor and handed to the base through GetFields.
        /// </summary>
        private static Header.FieldInfo[] m_Fields;

        static MetaDataHeader()
        {
            // offset++ yields the index of the field just before, so field 1 passes 0 to
            // ShiftOffset, field 2 passes 1, and so on. Only Signature has a literal offset of 0.
            int offset = 0;
            m_Fields = new Header.FieldInfo[9];
            m_Fields[0] = new Header.FieldInfo(0, "Signature", Utils.Type.UINT32, 1);
            m_Fields[1] = new Header.FieldInfo(ShiftOffset(m_Fields, offset++), "MajorVersion", Utils.Type.UINT16, 1);
            m_Fields[2] = new Header.FieldInfo(ShiftOffset(m_Fields, offset++), "MinorVersion", Utils.Type.UINT16, 1);
            m_Fields[3] = new Header.FieldInfo(ShiftOffset(m_Fields, offset++), "Reserved", Utils.Type.UINT32, 1);
            m_Fields[4] = new Header.FieldInfo(ShiftOffset(m_Fields, offset++), "Length", Utils.Type.UINT32, 1);
            // Version has a count of -1 and is padded to a 4-byte boundary.
            m_Fields[5] = new Header.FieldInfo(ShiftOffset(m_Fields, offset++), "Version", Utils.Type.BYTE, -1);
            m_Fields[5].PadTo = 4;
            // The three fields after the variable-length Version are given -1 in place of a
            // ShiftOffset result.
            m_Fields[6] = new Header.FieldInfo(-1, "Flags", Utils.Type.UINT16, 1);
            m_Fields[7] = new Header.FieldInfo(-1, "Streams", Utils.Type.UINT16, 1);
            // A blank StreamHeader is supplied for this HEADER field, and StreamHeader's Create
            // override builds instances from a pointer.
            m_Fields[8] = new Header.FieldInfo(-1, "StreamHeaders", Utils.Type.HEADER, -1, new StreamHeader());
        }

        /// <summary>
        /// The values 0 to 8 match the positions in m_Fields, so adding or reordering a field means
        /// changing both.
        /// </summary>
        public enum Fields
        {
            Signature = 0,
            MajorVersion,
            MinorVersion,
            Reserved,
            Length,
            Version,
            Flags,
            Streams,
            StreamHeaders
        };

        /// <summary>
        /// Validate runs after the base constructor, so a wrong signature makes construction throw.
        /// </summary>
        public MetaDataHeader(SafePointer sp):base(sp)
        {
            Validate();
        }

        private void Validate()
        {
            if ((uint)GetField(Fields.Signature) != MAGIC_SIGNATURE)
                throw new Exception("Malformed MetaData header");
        }

        public string Version
        {
            get
            {
                // GetField returns the elements as boxed objects, and Array.Copy unboxes each one
                // into the byte array before UTF-8 decoding.
                object[] tmp = (object[])GetField(Fields.Version);
                byte[] arr = new byte[tmp.Length];
                Array.Copy(tmp, 0, arr, 0, arr.Length);
                return new UTF8Encoding().GetString(arr);
            }
        }

        public StreamHeader[] StreamHeaders
        {
            get
            {
                // The elements are copied from the object array into a typed StreamHeader array.
                object[] tmp = (object[])GetField(Fields.StreamHeaders);
                StreamHeader[] headers = new StreamHeader[tmp.Length];
                Array.Copy(tmp, 0, headers, 0, headers.Length);
                return headers;
            }
        }

        public Stream[] Streams
        {
            get
            {
                StreamHeader[] h = this.StreamHeaders;
                Stream[] s = new Stream[h.Length];
                for (int i = 0; i < h.Length; i++)
                {
                    // The name bytes are decoded as ASCII, and findStream later matches them by
                    // prefix.
                    object[] tmp = (object[])h[i].GetField(StreamHeader.Fields.Name);
                    byte[] name = new byte[tmp.Length];
                    Array.Copy(tmp, 0, name, 0, name.Length);
                    string strName = new ASCIIEncoding().GetString(name);

                    // Each stream's Offset counts from m_pHeader, so its data starts at that
                    // address plus Offset, and its Size comes straight from the entry.
                    SafePointer sp = m_pHeader;
                    sp.Address += (int)(uint)h[i].GetField(StreamHeader.Fields.Offset);

                    s[i] = new Stream(strName, sp, (uint)h[i].GetField(StreamHeader.Fields.Size));
                }
                return s;
            }
        }

        public StreamParser CreateMainStreamParser()
        {
            // "#~" is tried first, and "#-" only when no "#~" stream exists; if neither is found,
            // StreamParser receives null.
            Stream[] streams = this.Streams;
            Stream s = findStream(streams, "#~");
            if (s == null)
                s = findStream(streams, "#-");
            StreamParser p = new StreamParser(s);
            p.StringStream = new HeapParser(findStream(streams, "#Strings"));
            p.USStream = new HeapParser(findStream(streams, "#US"));
            p.BlobStream = new HeapParser(findStream(streams, "#Blob"));
            p.GuidStream = new HeapParser(findStream(streams, "#GUID"));
            return p;
        }

        /// <summary>
        /// Returns the first stream whose name starts with name, so trailing bytes after a stream's
        /// name do not stop a match. A missing "#Blob" or "#US" gives a one-byte stream holding a
        /// zero, so index 0 reads as an empty entry; other missing names give null.
        /// </summary>
        private Stream findStream(Stream[] streams, string name)
        {
            Stream s = null;
            foreach (Stream stream in streams)
                if (stream.Name.StartsWith(name))
                {
                    s = stream;
                    break;
                }
            if(s == null)
            {
                if(name == "#Blob" || name == "#US")
                {
                    // Means no blobs ... Empty blob
                    return new Stream(name, new SafePointer(new byte[]{0}), 1);
                }
            }
            return s;
        }

        protected override Header.FieldInfo[] GetFields()
        {
            return m_Fields;
        }

        /// <summary>
        /// Builds a new MetaDataHeader at sp, which is validated like any other.
        /// </summary>
        public override Header Create(SafePointer sp)
        {
            return new MetaDataHeader(sp);
        }
    }
    public class StreamHeader : Utils.Header
    {
        /// <summary>
        /// Offset comes first, then Size, then Name, a variable-length byte run that ends in a zero
        /// byte and is padded to a 4-byte boundary.
        /// </summary>
        private static Header.FieldInfo[] m_Fields;

        static StreamHeader()
        {
            int offset = 0;
            m_Fields = new Header.FieldInfo[3];
            m_Fields[0] = new Header.FieldInfo(0, "Offset", Utils.Type.UINT32, 1);
            m_Fields[1] = new Header.FieldInfo(ShiftOffset(m_Fields, offset++), "Size", Utils.Type.UINT32, 1);
            m_Fields[2] = new Header.FieldInfo(ShiftOffset(m_Fields, offset++), "Name", Utils.Type.BYTE, 1);
            m_Fields[2].VarLen = true;
            m_Fields[2].TrailingByte = 0;
            m_Fields[2].PadTo = 4;
        }

        public enum Fields
        {
            Offset = 0,
            Size,
            Name
        };
        public StreamHeader(SafePointer sp):base(sp)
        {}
        
        /// <summary>
        /// This is the blank instance that MetaDataHeader supplies for its StreamHeaders field.
        /// </summary>
        public StreamHeader(){}
        protected override Header.FieldInfo[] GetFields()
        {
            return m_Fields;
        }

        public override Header Create(SafePointer sp)
        {
            return new StreamHeader(sp);
        }

    }
    public class Stream
    {
        public string Name;
        /// <summary>
        /// Data points at the stream's first byte and Size is its length in bytes; HeapParser
        /// treats Data plus Size as the end of the heap.
        /// </summary>
        public SafePointer Data;
        public uint Size;
        public Stream(string name, SafePointer data, uint size)
        {
            Name = name;
            Data = data;
            Size = size;
        }
        public override string ToString()
        {
            // The name is left-aligned in 16 columns, followed by the pointer and the size in
            // brackets.
            return String.Format("{0,-16}: {1}", Name, Data.ToString() + " [ " + Size.ToString() + " ]");            
        }
    }
    /// <summary>
    /// The kind of heap is chosen by name prefix, and a null stream leaves all three flags false.
    /// </summary>
    public class HeapParser
    {
        private Stream m_Stream;
        private bool m_bString, m_bBlob, m_bGuid;
        public HeapParser(Stream s)
        {
            m_Stream = s;
            if (s != null)
            {
                if (m_Stream.Name.StartsWith("#Strings"))
                    m_bString = true;
                if (m_Stream.Name.StartsWith("#US") || m_Stream.Name.StartsWith("#Blob"))
                    m_bBlob = true;
                if (m_Stream.Name.StartsWith("#GUID"))
                    m_bGuid = true;
            }
        }
        /// <summary>
        /// index is a byte offset into the heap, and one at or past the end is rejected before
        /// anything is read. A GUID heap is refused here.
        /// </summary>
        public String GetString(uint index)
        {
            SafePointer sp = m_Stream.Data + index;
            if (sp.Address >= m_Stream.Data.Address + m_Stream.Size)
                throw new Exception("<Index is out of range : 0x"+index.ToString("X") + ">");
            if (m_bString)
            {
                // Strings
                SafePointer end = FindStringEnd(sp);
                byte[] strBytes = sp.GetBytes(end - sp);
                return System.Text.Encoding.UTF8.GetString(strBytes);
            }
            else if (m_bBlob)
            {
                // Blobs, UserStrings
                int length = DecodeBlobLen(ref sp);
                // DecodeBlobLen has moved sp past the length prefix. For a prefix of 0x0B, 10 of
                // the 11 bytes are decoded, giving 5 UTF-16 characters.
                CheckLength(sp, length);
                // A user string ends with one extra byte after its UTF-16 characters.
                byte[] arr = sp.GetBytes(length & ~1);
                return System.Text.Encoding.Unicode.GetString(arr);
            }
            else
                throw new Exception("Can not get a string from heap " + m_Stream.Name);
        }
        /// <summary>
        /// Returns raw bytes: a string without its terminator, a blob without its length prefix, or
        /// the 16 bytes at a GUID heap offset.
        /// </summary>
        public ManagedMD.Utils.SubArray GetBytes(uint index)
        {
            SafePointer sp = m_Stream.Data + index;
            if (sp.Address >= m_Stream.Data.Address + m_Stream.Size)
                throw new Exception("Index is out of range : " + index);
            if (m_bString)
            {
                // Strings
                SafePointer end = FindStringEnd(sp);
                int length = end - sp;
                return sp.GetSubArray(length);
            }
            else if (m_bBlob)
            {
                // Blobs, UserStrings
                int length = DecodeBlobLen(ref sp);
                CheckLength(sp, length);
                return sp.GetSubArray(length);
            }
            else if (m_bGuid)
            {
                // Guid
                CheckLength(sp, 16);
                return sp.GetSubArray(16);
            }
            else
                throw new Exception("Can not get bytes from heap " + m_Stream.Name);
        }
        public Guid GetGuid(uint index)
        {
            // GUID indexes count 16-byte entries from 1, and 0 means no GUID.
            if (index == 0)
                return Guid.Empty;
            // For example, index 3 gives byte offset 32, the third 16-byte entry.
            byte[] arr = GetBytes((index - 1) * 16).ToArray();
            return new Guid(arr);
        }

        /// <summary>
        /// The sum is taken as a long, so adding Size to the address cannot overflow an int.
        /// </summary>
        private long HeapEnd()
        {
            return (long)m_Stream.Data.Address + m_Stream.Size;
        }

        /// <summary>
        /// length must not be negative, and sp plus length may reach the heap end exactly but not
        /// pass it.
        /// </summary>
        private void CheckLength(SafePointer sp, int length)
        {
            if (length < 0 || (long)sp.Address + length > HeapEnd())
                throw new Exception("Length is out of range : " + length);
        }

        /// <summary>
        /// The scan stops on the zero byte itself, so end minus sp is the string length without the
        /// terminator. No zero byte before the heap end means an exception.
        /// </summary>
        private SafePointer FindStringEnd(SafePointer sp)
        {
            long limit = HeapEnd();
            SafePointer end = sp;
            while (end.Address < limit && ((byte)end) != 0) { end++; };
            if (end.Address >= limit)
                throw new Exception("Unterminated string in heap " + m_Stream.Name);
            return end;
        }

        /// <summary>
        /// sp is passed by ref and left on the first data byte after the prefix. The top bits of
        /// the first byte pick the form: 0x03 gives 3 in one byte, 0x81 0x02 gives 258 in two, and
        /// 0xC0 0x00 0x01 0x00 gives 256 in four. The one-byte form needs no bounds check because
        /// the callers have already checked sp.
        /// </summary>
        private int DecodeBlobLen(ref SafePointer sp)
        {
            if (((byte)sp & 0x80) == 0){                        
                // Single byte length
                int v = (byte)sp;
                sp++;                
                return v;
            }
            if (((byte)sp & 0x40) == 0)
            {
                // Two byte
                if ((long)sp.Address + 2 > HeapEnd())
                    throw new Exception("Invalid length encoding in heap at address " + sp);
                // C# evaluates operands left to right, so the first byte is masked before ++sp
                // moves to the second.
                uint value = (uint)((((byte)sp & 0x7F) << 8) + (byte)(++sp));                
                sp++;
                return (int)value;
            }
            if (((byte)sp & 0x20) == 0)
            {
                // Four byte
                if ((long)sp.Address + 4 > HeapEnd())
                    throw new Exception("Invalid length encoding in heap at address " + sp);
                uint value = (uint)((((byte)sp & 0x3F) << 24) + ((byte)(++sp) << 16) + ((byte)(++sp) << 8) + (byte)(++sp));
                sp++;
                return (int)value;
            }
            // A first byte whose top three bits are all set matches none of the three forms.
            throw new Exception("Invalid length encoding in heap at address " + sp);
        }
    }
}
