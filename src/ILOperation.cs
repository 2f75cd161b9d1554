using System;

namespace ManagedMD {
    /// <summary>
    /// Contains data on a given IL operation code.
    /// </summary>
    public struct ILOperation {

        /// <summary>
        /// Length counts operand bytes after the opcode; opcode is stored as given through a cast
        /// to ILOpCodes.
        /// </summary>
        public ILOperation(string cn, string sn, byte[] spop, byte[] spush, 
            OperandParams prms, int len, short opcode, ControlFlow flow) {
            OpCode        = (ILOpCodes) opcode;
            CanonicalName = cn;
            StringName    = sn;
            StackPop      = spop;
            StackPush     = spush;
            Params        = prms;
            Length        = len;
            Flow          = flow;
        }
        
        public ILOpCodes OpCode;     // ILDASM code
        public readonly string CanonicalName;// IL ASM ECMA-335 Canonical name (shortest)
        public readonly string StringName;   // IL ASM ECMA-335 String name (preferred/all encompassing)
        public readonly byte[] StackPop;     // Number of elements on the stack this particular code removes
                                    // 0xFF means all elements on the stack are removed
                                    // OR any code that uses a function token, the number on the stack must be
                                    // extracted from the sig in the token.
        public readonly byte[] StackPush;    // Number of elements on the stack this particular code adds
        public readonly OperandParams Params; // Parameters for the code, type of data visually
        public readonly int Length;          // Length of data following the opcode. Several opcodes have a 0 length,
                                    // but have a sig following them indicating a token prefix. The length
                                    // then is the TOKEN, including the token prefix in the count!
        public readonly ControlFlow Flow;    // How the code affects the flow of the instructions

    }
    /// <summary>
    /// Opcodes by their slot in ILOperations.Operations: the opcode byte, or 0x100 plus the
    /// second byte after 0xFE.
    /// </summary>
    public enum ILOpCodes {
        CEE_LDARG_0 = 0x2,
        CEE_LDARG_1 = 0x3,
        CEE_LDARG_2 = 0x4,
        CEE_LDARG_3 = 0x5,
        CEE_LDLOC_0 = 0x6,
        CEE_LDLOC_1 = 0x7,
        CEE_LDLOC_2 = 0x8,
        CEE_LDLOC_3 = 0x9,
        CEE_STLOC_0 = 0xA,
        CEE_STLOC_1 = 0xB,
        CEE_STLOC_2 = 0xC,
        CEE_STLOC_3 = 0xD,
        CEE_LDARG_S = 0xE,
        CEE_STARG_S = 0x10,
        CEE_LDLOC_S = 0x11,
        CEE_STLOC_S = 0x13,
        CEE_LDNULL = 0x14,
        CEE_LDC_I4_M1 = 0x15,
        CEE_LDC_I4_0 = 0x16,
        CEE_LDC_I4_1 = 0x17,
        CEE_LDC_I4_2 = 0x18,
        CEE_LDC_I4_3 = 0x19,
        CEE_LDC_I4_4 = 0x1A,
        CEE_LDC_I4_5 = 0x1B,
        CEE_LDC_I4_6 = 0x1C,
        CEE_LDC_I4_7 = 0x1D,
        CEE_LDC_I4_8 = 0x1E,
        CEE_LDC_I4_S = 0x1F,
        CEE_LDC_I4 = 0x20,
        CEE_LDC_I8 = 0x21,
        CEE_LDC_R4 = 0x22,
        CEE_LDC_R8 = 0x23,
        CEE_DUP = 0x25,
        CEE_CALL = 0x28,
        CEE_CALLI = 0x29,
        CEE_RET = 0x2A,
        CEE_CALLVIRT = 0x6F,
        CEE_LDSTR = 0x72,
        CEE_NEWOBJ = 0x73,
        CEE_THROW = 0x7A,
        CEE_LDFLD = 0x7B,
        CEE_STFLD = 0x7D,
        CEE_LDSFLD = 0x7E,
        CEE_STSFLD = 0x80,
        CEE_LDFTN = 0x106,
        CEE_LDVIRTFTN = 0x107,
        CEE_LDARG = 0x109,
        CEE_STARG = 0x10B,
        CEE_LDLOC = 0x10C,
        CEE_STLOC = 0x10E
    }

    /// <summary>
    /// Kinds of stack slot in the pop and push columns of the opcode table; 19 there means a
    /// count taken from the signature.
    /// </summary>
    public class ILOpTypes {
        public const byte Var    = ElementType.DFA_VAR;
        public const byte Byref  = ElementType.BYREF;
        public const byte Obj    = ElementType.OBJECT;
        public const byte I4     = ElementType.I4;
        public const byte I8     = ElementType.I8;
        public const byte R      = ElementType.R4;
        public const byte R8     = ElementType.R8;
        public const byte I      = ElementType.I;
        public const byte F      = ElementType.FNPTR;
        public const byte Vararg = ElementType.SENTINEL;
    }
}
