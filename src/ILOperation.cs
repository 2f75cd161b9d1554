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
}
