/*
 * Defines the one-byte element type codes that tag each type in a metadata signature blob, and a
 * table of display names indexed by those codes. Signature compares blob bytes against these
 * constants while decoding, and prints each element type by indexing Names with its byte value.
 */
namespace ManagedMD
{
    /// <summary>
    /// A class that handles all the metadata builtin data types. The enums are defined the same as in the 
    /// Ecma 335 spec.
    /// </summary>
    public class ElementType
    {
        public const byte END       = ((byte)0x00);
        public const byte VOID      = ((byte)0x01);
        public const byte BOOLEAN   = ((byte)0x02);
        public const byte CHAR      = ((byte)0x03);
        public const byte I1        = ((byte)0x04);
        public const byte U1        = ((byte)0x05);
        public const byte I2        = ((byte)0x06);
        public const byte U2        = ((byte)0x07);
        public const byte I4        = ((byte)0x08);
        public const byte U4        = ((byte)0x09);
        public const byte I8        = ((byte)0x0a);
        public const byte U8        = ((byte)0x0b);
        public const byte R4        = ((byte)0x0c);
        public const byte R8        = ((byte)0x0d);
        public const byte STRING    = ((byte)0x0e);
        public const byte PTR       = ((byte)0x0f);
        public const byte BYREF     = ((byte)0x10);
        public const byte VALUETYPE = ((byte)0x11);
        public const byte CLASS     = ((byte)0x12);
        public const byte VAR       = ((byte)0x13);
        public const byte ARRAY     = ((byte)0x14);
        public const byte GENERICINST = ((byte)0x15);
        public const byte TYPEDBYREF  = ((byte)0x16);
        /// <summary>
        /// Codes 0x17 and 0x1a have no constant here; their Names slots read "&lt;unassigned&gt;".
        /// </summary>
        public const byte I         = ((byte)0x18);
        public const byte U         = ((byte)0x19);
        public const byte FNPTR     = ((byte)0x1b);
        public const byte OBJECT    = ((byte)0x1c);
        public const byte SZARRAY   = ((byte)0x1d);
        public const byte MVAR      = ((byte)0x1e);
        public const byte CMOD_REQD = ((byte)0x1f);
        public const byte CMOD_OPT  = ((byte)0x20);
        public const byte INTERNAL  = ((byte)0x21);
        /// <summary>
        /// MODIFIER, SENTINEL and PINNED skip past runs of codes with no constant. Names pads those
        /// slots, 0x22 through 0x3f and 0x42 through 0x44, with empty strings so that later names
        /// still sit at their codes.
        /// </summary>
        public const byte MODIFIER  = ((byte)0x40);
        public const byte SENTINEL  = ((byte)0x41);
        public const byte PINNED    = ((byte)0x45);

        // Extended Element Types
        public const byte DFA_ANY   = ((byte)0x46);
        public const byte DFA_VAR   = ((byte)0x47);
        public const byte DFA_REF   = ((byte)0x48);

        /// <summary>
        /// The index is the code itself, so Names[0x0e] is "string" and Names[0x45] is "pinned".
        /// The table has 73 entries and ends at DFA_REF, so looking up any code above 0x48 throws
        /// IndexOutOfRangeException. VAR and MVAR print as "!" and "!!", and Signature appends the
        /// generic parameter index to them.
        /// </summary>
        public static readonly string[] Names = new string[]{"end","void", "bool", "char", "sbyte", "byte", "short", "ushort", "int", "uint",
                                                            "int64", "uint64", "float", "double", "string", "*", "&", "struct", "class", "!",
                                                            "[...]", "genericinst", "typedbyref", "<unassigned>", "intptr", "uintptr", "<unassigned>", "*()", "object", "[]",
                                                            "!!", "MOD_REQD", "MOD_OPT", "internal", "", "", "", "", "", "",
                                                            "", "", "", "", "", "", "", "", "", "",
                                                            "", "", "", "", "", "", "", "", "", "",
                                                            "", "", "", "", "modifier", "...", "", "", "", "pinned", "DFA_ANY", "DFA_VAR", "DFA_REF"
                                                           };
    }
}
