/*
 * Walks the extra data sections that follow a method's IL body and reads exception-handling
 * clauses out of them. A MethodDataSection sits on a pointer to a section header: the low byte
 * holds the kind flags and the upper 24 bits the section size, counting the 4-byte header. Next
 * chains on to the following section while the MoreSects flag is set. A section yields either
 * small 12-byte clauses or fat 24-byte clauses, chosen by the FatFormat flag. Each clause is a
 * Header view over its bytes, with a field table built once in a static constructor.
 */
using System;
using ManagedMD.Utils;

namespace ManagedMD {
    // I define the following structure too:
    /*
     * struct MethodDataSection
     * {
     *     uint8_t          kind;
     *     union
     *     {
     *         struct
     *         {
     *             uint8_t  dataSize;
     *             uint16_t reserved;
     *         };
     *         uint24_t dataSize;
     *     };
     *     union
     *     {
     *         small_exception_clause small_exception_clauses[];
     *         fat_exception_clause   fat_exception_clauses[];
     *         uint32_t               ehHeader;
     *     };
     * };
     */
    public class MethodDataSection {
        /// <summary>
        /// Bit masks tested against Kind, and several can be set at once: 0x41 is a fat EH table,
        /// and 0xC1 is a fat EH table followed by another section.
        /// </summary>
        public enum Flags {
            EHTable     = 0x1,
            OptILTable  = 0x2,
            FatFormat   = 0x40,
            MoreSects   = 0x80
        }

        private SafePointer m_sp;
        /// <summary>
        /// The whole 4-byte section header is kept so that Size can be taken from its upper 24
        /// bits.
        /// </summary>
        private uint m_KindSize;
        public readonly byte Kind;
        public MethodDataSection(SafePointer sp) {
            m_sp = sp;
            m_KindSize = (uint) sp;
            Kind = (byte)sp;
        }
        /// <summary>
        /// Shifting out the low byte removes Kind; the result counts the 4-byte header, which is
        /// why the clause getters subtract 4 and Next steps over the full amount.
        /// </summary>
        private int Size {
            get {
                return (int)(m_KindSize >> 8);
            }
        }
        public MethodDataSection Next {
            get {
                // Without MoreSects this is the last section; otherwise the next one begins Size
                // bytes on, for example 28 bytes after a section of size 0x1C.
                if ((Kind & (uint)Flags.MoreSects) == 0) return null;
                else return new MethodDataSection(m_sp + Size);
            }
        }

        public TinyExceptionClause[] TinyExceptionClauses {
            get {
                // Only a small-form EH table is read here; any other kind, including a fat table,
                // returns an empty array instead of misreading the bytes.
                if (((Kind & (byte)Flags.EHTable) == 0) || ((Kind & (byte)Flags.FatFormat) != 0)) return new TinyExceptionClause[0]; // Wrong type, return empty array

                SafePointer sp = m_sp + 4;
                // In small form only the byte after Kind is the size, and the two bytes after it
                // are reserved. For example, header bytes 01 1C 00 00 give a Size of 28, leaving
                // 24 bytes, which is two 12-byte clauses.
                int Remaining = (Size & 0x00FF) - 4; // Remove 0x4 for header, then get total
                int Count = Remaining / 12; // Get count
                TinyExceptionClause[] list = new TinyExceptionClause[Count];

                for (int i = 0; i < Count; i++) {
                    list[i] = new TinyExceptionClause(sp);
                    sp += 12;
                }

                return list;
            }
        }

        public FatExceptionClause[] FatExceptionClauses {
            get {
                if (((Kind & (byte)Flags.EHTable) == 0) || ((Kind & (byte)Flags.FatFormat) == 0)) return new FatExceptionClause[0]; // Wrong type, return empty array

                SafePointer sp = m_sp + 4;
                // Fat form uses the full 24-bit size; for example 0x34 (52) less the header leaves
                // 48 bytes, which is two 24-byte clauses.
                int Remaining = Size - 4; // Remove 0x4 for header, then get total
                int Count = Remaining / 24; // Get count
                FatExceptionClause[] list = new FatExceptionClause[Count];

                for (int i = 0; i < Count; i++) {
                    list[i] = new FatExceptionClause(sp);
                    sp += 24;
                }

                return list;
            }
        }
    }

    /// <summary>
    /// Small clause view whose field widths add up to 12 bytes (2+2+1+2+1+4), matching the stride
    /// that TinyExceptionClauses steps by.
    /// </summary>
    public class TinyExceptionClause : Header {
        static FieldInfo[] m_Fields;

        static TinyExceptionClause() {
            int offset = 0;
            m_Fields = new FieldInfo[7];
            m_Fields[0] = new FieldInfo(0,                               "Flags",        Utils.Type.UINT16, 1);
            m_Fields[1] = new FieldInfo(ShiftOffset(m_Fields, offset++), "TryOffset",    Utils.Type.UINT16, 1);
            m_Fields[2] = new FieldInfo(ShiftOffset(m_Fields, offset++), "TryLength",    Utils.Type.BYTE,   1);
            m_Fields[3] = new FieldInfo(ShiftOffset(m_Fields, offset++), "HandlerOffset",Utils.Type.UINT16, 1);
            m_Fields[4] = new FieldInfo(ShiftOffset(m_Fields, offset++), "HandlerLength",Utils.Type.BYTE,   1);
            m_Fields[5] = new FieldInfo(ShiftOffset(m_Fields, offset++), "ClassToken",   Utils.Type.UINT32, 1);
            // FilterOffset reuses ClassToken's offset instead of a shifted one, so both names read
            // the same four bytes.
            m_Fields[6] = new FieldInfo(m_Fields[5].Offset,             "FilterOffset", Utils.Type.UINT32, 1);
        }
        public TinyExceptionClause(SafePointer sp) : base(sp) { }
        protected override FieldInfo[] GetFields() {
            return m_Fields;
        }
        /// <summary>
        /// Each value indexes m_Fields, so it must match the slot the static constructor fills.
        /// </summary>
        public enum Fields {
            Flags           = 0,
            TryOffset       = 1,
            TryLength       = 2,
            HandlerOffset   = 3,
            HandlerLength   = 4,
            ClassToken      = 5,
            FilterOffset    = 6
        }
        public override Header Create(SafePointer sp) {
            return new TinyExceptionClause(sp);
        }
    }

    /// <summary>
    /// Fat clause: six 4-byte slots, 24 bytes in all per clause; ClassToken and FilterOffset share
    /// the last one, as in the small clause.
    /// </summary>
    public class FatExceptionClause : Header {
        static FieldInfo[] m_Fields;

        /// <summary>
        /// The offsets are built the same way as in the small clause; only the field widths differ,
        /// each here being four bytes.
        /// </summary>
        static FatExceptionClause() {
            int offset = 0;
            m_Fields = new FieldInfo[7];
            m_Fields[0] = new FieldInfo(0,                               "Flags",        Utils.Type.UINT32, 1);
            m_Fields[1] = new FieldInfo(ShiftOffset(m_Fields, offset++), "TryOffset",    Utils.Type.UINT32, 1);
            m_Fields[2] = new FieldInfo(ShiftOffset(m_Fields, offset++), "TryLength",    Utils.Type.UINT32, 1);
            m_Fields[3] = new FieldInfo(ShiftOffset(m_Fields, offset++), "HandlerOffset",Utils.Type.UINT32, 1);
            m_Fields[4] = new FieldInfo(ShiftOffset(m_Fields, offset++), "HandlerLength",Utils.Type.UINT32, 1);
            m_Fields[5] = new FieldInfo(ShiftOffset(m_Fields, offset++), "ClassToken",   Utils.Type.UINT32, 1);
            m_Fields[6] = new FieldInfo(m_Fields[5].Offset,             "FilterOffset", Utils.Type.UINT32, 1);
        }
        public FatExceptionClause(SafePointer sp) : base(sp) { }
        protected override FieldInfo[] GetFields() {
            return m_Fields;
        }
        public enum Fields {
            Flags = 0,
            TryOffset = 1,
            TryLength = 2,
            HandlerOffset = 3,
            HandlerLength = 4,
            ClassToken = 5,
            FilterOffset = 6
        }

        public override Header Create(SafePointer sp) {
            return new FatExceptionClause(sp);
        }
    }
}
