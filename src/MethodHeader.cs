/*
 * Reads a method body header over a byte pointer and finds the IL code and any extra data sections
 * after it. The field table describes the fat layout: a flags-and-size word, max stack, code size
 * and local signature token. Tiny bodies use only the low byte of that first field. GetIL chooses
 * the layout from the two low format bits, and GetDataSection calls GetIL to find where the code
 * ends.
 */
using System;
using ManagedMD.Utils;

namespace ManagedMD {
    public class MethodHeader : Header {
        private static FieldInfo[] m_Fields;

        static MethodHeader() {
            int offset = 0;
            m_Fields = new FieldInfo[4];
            m_Fields[0] = new FieldInfo(0,                                 "FlagsSize", Utils.Type.UINT16, 1);
            m_Fields[1] = new FieldInfo(ShiftOffset(m_Fields, offset++),   "MaxStack", Utils.Type.UINT16, 1);
            m_Fields[2] = new FieldInfo(ShiftOffset(m_Fields, offset++),   "CodeSize", Utils.Type.UINT32, 1);
            m_Fields[3] = new FieldInfo(ShiftOffset(m_Fields, offset++),   "LocalVarSigTok", Utils.Type.UINT32, 1);
        }
        
        public MethodHeader(SafePointer sp) : base(sp) { }

        public MethodHeader() { }

        // Fields in source code are defined sequentially
        public enum Fields {
            FlagsSize = 0,
            MaxStack = 1,
            CodeSize = 2,
            LocalVarSigTok = 3
        }

        public enum Flags {
            /// <summary>
            /// FatFormat sets both low bits, so the masked value must equal 0x3 exactly;
            /// TinyFormat, 0x2, is a different value of those same two bits.
            /// </summary>
            FatFormat   = 0x3,
            TinyFormat  = 0x2,
            MoreSects   = 0x8,
            InitLocals  = 0x10
        }

        protected override FieldInfo[] GetFields() {
            return m_Fields;
        }

        public override Header Create(SafePointer sp) {
            return new MethodHeader(sp);
        }

        public bool IsFat() {
            ushort FlagsSize = (ushort) GetField(Fields.FlagsSize);
            return ((FlagsSize & (int)Flags.FatFormat) == (int)Flags.FatFormat);
        }
        
        public SubArray GetIL() {
            ushort FlagsSize = (ushort) GetField(Fields.FlagsSize);
            if ((FlagsSize & (int)Flags.FatFormat) == (int)Flags.FatFormat) {
                // The top four bits of the fat flags word give the header length in 4-byte units;
                // for example 0x3013 gives 3 × 4 = 12 bytes before the code.
                int Header = ((FlagsSize & 0xF000) >> 12) * 4;
                int CodeSize = (int) ((uint) GetField(Fields.CodeSize));
                
                return new SubArray(m_pHeader._array, m_pHeader._index + Header, CodeSize);
            } else {
                // Tiny form keeps the code size in bits 2 to 7 of the first byte. Masking with
                // 0xFC also drops the second byte that the 16-bit read pulls in. For example 0x2E
                // gives 0x2C >> 2 = 11 bytes of IL.
                int CodeSize = (FlagsSize & 0xFC) >> 2; // Header size is fixed at 1 byte
                return new SubArray(m_pHeader._array, m_pHeader._index + 1, CodeSize);
            }
        }

        // MetaDataSection must always be 4-aligned from start of function. Kinda sucks.
        public MethodDataSection GetDataSection() {
            ushort FlagsSize = (ushort) GetField(Fields.FlagsSize);
            if ((FlagsSize & 0x3) == (int)Flags.TinyFormat) { // Tiny format has no data sections
                return null;
            }
            if ((FlagsSize & (int)Flags.MoreSects) == 0x0) { // MoreSects bit must be on
                return null;
            }

            SubArray il = GetIL();
            // The section starts at the first 4-aligned offset counted from the start of the IL;
            // for example, 11 bytes of code give 11 % 4 = 3, which rounds up to offset 12.
            int CurrentIndex = il.Length;
            int Align4Remainder = CurrentIndex % 4;
            if (Align4Remainder != 0) { // Round up
                CurrentIndex += 4 - Align4Remainder;
            }
            return new MethodDataSection(new SafePointer(il._array, il._index + CurrentIndex));
        }
    }
}
