/*
 * Holds a static table that describes every IL opcode slot, and uses it to measure and print
 * single instructions read from a byte pointer. The static constructor fills the table once, in
 * opcode order, and sets each entry's OpCode to its index. GetOperationLen and DasmOperation both
 * decode the opcode from one or two leading bytes and look the entry up by that index. Each then
 * walks the operand according to the entry's operand kind: GetOperationLen returns the
 * instruction's size in bytes, and DasmOperation returns the mnemonic plus operand text, resolving
 * tokens through the given Module. The two switches must agree on every operand size, so a change
 * to one needs the same change in the other.
 */
using System;
using ManagedMD.Utils;

namespace ManagedMD
{
	// represent a list of il operations
	public class ILOperations
	{
		/// <summary>
		/// Indexed by decoded opcode: slots 0 through 255 are one-byte opcodes keyed by their byte
		/// value, and slots 256 through 290 are two-byte opcodes keyed by 0x100 plus the second
		/// byte. The field reference is readonly but the entries are not, since the static
		/// constructor writes OpCode into each one after building it.
		/// </summary>
		public static readonly ILOperation[] Operations;

		// static constructor - initalize the array
		// params order: OperationCode, Name, Pop, Push, Params, Len, Value, Flow
		static ILOperations()
		{
			// The size is 256 one-byte slots plus 35 two-byte slots (second byte 0 through 34),
			// 291 in all. Lookups use an entry's position in this list, not its Len and Value
			// arguments, so each entry must sit at index Value when Len is 1 and at 0x100 + Value
			// when Len is 2. For example, ceq (Len 2, Value 1) must be element 257, and the loop
			// after the list gives it OpCode (ILOpCodes)257. Inserting, dropping or reordering an
			// entry shifts every later slot and makes both decoders use the wrong operand kind.
			// Placeholder slots with no operand keep the indices dense.
			Operations = new ILOperation[291]
			{
				new ILOperation("CEE_NOP", "nop", null, null, OperandParams.InlineNone, 1, 0, ControlFlow.NEXT), 
				new ILOperation("CEE_BREAK", "break", null, null, OperandParams.InlineNone, 1, 1, ControlFlow.BREAK), 
				new ILOperation("CEE_LDARG_0", "ldarg.0", null, new byte[]{ILOpTypes.Var},OperandParams.InlineNone, 1, 2, ControlFlow.NEXT), 
				new ILOperation("CEE_LDARG_1", "ldarg.1", null, new byte[]{ILOpTypes.Var}, OperandParams.InlineNone, 1, 3, ControlFlow.NEXT), 
				new ILOperation("CEE_LDARG_2", "ldarg.2", null, new byte[]{ILOpTypes.Var},OperandParams.InlineNone, 1, 4, ControlFlow.NEXT), 
				new ILOperation("CEE_LDARG_3", "ldarg.3", null, new byte[]{ILOpTypes.Var},OperandParams.InlineNone, 1, 5, ControlFlow.NEXT), 
				new ILOperation("CEE_LDLOC_0", "ldloc.0", null, new byte[]{ILOpTypes.Var},OperandParams.InlineNone, 1, 6, ControlFlow.NEXT), 
				new ILOperation("CEE_LDLOC_1", "ldloc.1", null, new byte[]{ILOpTypes.Var},OperandParams.InlineNone, 1, 7, ControlFlow.NEXT), 
				new ILOperation("CEE_LDLOC_2", "ldloc.2", null, new byte[]{ILOpTypes.Var}, OperandParams.InlineNone, 1, 8, ControlFlow.NEXT), 
				new ILOperation("CEE_LDLOC_3", "ldloc.3", null, new byte[]{ILOpTypes.Var},OperandParams.InlineNone, 1, 9, ControlFlow.NEXT), 
				new ILOperation("CEE_STLOC_0", "stloc.0", new byte[]{ILOpTypes.Var},null,OperandParams.InlineNone, 1, 10, ControlFlow.NEXT), 
				new ILOperation("CEE_STLOC_1", "stloc.1", new byte[]{ILOpTypes.Var},null, OperandParams.InlineNone, 1, 11, ControlFlow.NEXT), 
				new ILOperation("CEE_STLOC_2", "stloc.2", new byte[]{ILOpTypes.Var},null, OperandParams.InlineNone, 1, 12, ControlFlow.NEXT), 
				new ILOperation("CEE_STLOC_3", "stloc.3", new byte[]{ILOpTypes.Var}, null, OperandParams.InlineNone, 1, 13, ControlFlow.NEXT), 
				new ILOperation("CEE_LDARG_S", "ldarg.s", null, new byte[]{ILOpTypes.Var},OperandParams.ShortInlineVar, 1, 14, ControlFlow.NEXT), 
				new ILOperation("CEE_LDARGA_S", "ldarga.s", null, new byte[]{ILOpTypes.Byref},OperandParams.ShortInlineVar, 1, 15, ControlFlow.NEXT), 
				new ILOperation("CEE_STARG_S", "starg.s", new byte[]{ILOpTypes.Var}, null, OperandParams.ShortInlineVar, 1, 16, ControlFlow.NEXT), 
				new ILOperation("CEE_LDLOC_S", "ldloc.s", null, new byte[]{ILOpTypes.Var}, OperandParams.ShortInlineVar, 1, 17, ControlFlow.NEXT), 
				new ILOperation("CEE_LDLOCA_S", "ldloca.s", null, new byte[]{ILOpTypes.Byref},OperandParams.ShortInlineVar, 1, 18, ControlFlow.NEXT), 
				new ILOperation("CEE_STLOC_S", "stloc.s", new byte[]{ILOpTypes.Var}, null, OperandParams.ShortInlineVar, 1, 19, ControlFlow.NEXT), 
				new ILOperation("CEE_LDNULL", "ldnull", null, new byte[]{ILOpTypes.Obj}, OperandParams.InlineNone, 1, 20, ControlFlow.NEXT), 
				new ILOperation("CEE_LDC_I4_M1", "ldc.i4.m1", null, new byte[]{ILOpTypes.I4}, OperandParams.InlineNone, 1, 21, ControlFlow.NEXT), 
				new ILOperation("CEE_LDC_I4_0", "ldc.i4.0", null, new byte[]{ILOpTypes.I4}, OperandParams.InlineNone, 1, 22, ControlFlow.NEXT), 
				new ILOperation("CEE_LDC_I4_1", "ldc.i4.1", null, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 23, ControlFlow.NEXT), 
				new ILOperation("CEE_LDC_I4_2", "ldc.i4.2", null, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 24, ControlFlow.NEXT), 
				new ILOperation("CEE_LDC_I4_3", "ldc.i4.3", null, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 25, ControlFlow.NEXT), 
				new ILOperation("CEE_LDC_I4_4", "ldc.i4.4", null, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 26, ControlFlow.NEXT), 
				new ILOperation("CEE_LDC_I4_5", "ldc.i4.5", null, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 27, ControlFlow.NEXT), 
				new ILOperation("CEE_LDC_I4_6", "ldc.i4.6", null, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 28, ControlFlow.NEXT), 
				new ILOperation("CEE_LDC_I4_7", "ldc.i4.7", null, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 29, ControlFlow.NEXT), 
				new ILOperation("CEE_LDC_I4_8", "ldc.i4.8", null, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 30, ControlFlow.NEXT), 
				new ILOperation("CEE_LDC_I4_S", "ldc.i4.s", null, new byte[]{ILOpTypes.I4}, OperandParams.ShortInlineI, 1, 31, ControlFlow.NEXT), 
				new ILOperation("CEE_LDC_I4", "ldc.i4", null, new byte[]{ILOpTypes.I4}, OperandParams.InlineI, 1, 32, ControlFlow.NEXT), 
				new ILOperation("CEE_LDC_I8", "ldc.i8", null, new byte[]{ILOpTypes.I8}, OperandParams.InlineI8, 1, 33, ControlFlow.NEXT), 
				new ILOperation("CEE_LDC_R4", "ldc.r4", null, new byte[]{ILOpTypes.R},OperandParams.ShortInlineR, 1, 34, ControlFlow.NEXT), 
				new ILOperation("CEE_LDC_R8", "ldc.r8", null, new byte[]{ILOpTypes.R8}, OperandParams.InlineR, 1, 35, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED49", "unused", null, null, OperandParams.InlineNone, 1, 36, ControlFlow.NEXT), 
				new ILOperation("CEE_DUP", "dup", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.Var, ILOpTypes.Var},OperandParams.InlineNone, 1, 37, ControlFlow.NEXT), 
				new ILOperation("CEE_POP", "pop", new byte[]{ILOpTypes.Var}, null, OperandParams.InlineNone, 1, 38, ControlFlow.NEXT), 
				new ILOperation("CEE_JMP", "jmp", null, null,OperandParams.InlineMethod, 1, 39, ControlFlow.CALL), 
				new ILOperation("CEE_CALL", "call", new byte[]{19}, new byte[]{19},OperandParams.InlineMethod, 1, 40, ControlFlow.CALL), 
				new ILOperation("CEE_CALLI", "calli", new byte[]{ILOpTypes.I, 19}, new byte[]{19},OperandParams.InlineSig, 1, 41, ControlFlow.CALL), 
				new ILOperation("CEE_RET", "ret", new byte[]{19}, null, OperandParams.InlineNone, 1, 42, ControlFlow.RETURN), 
				new ILOperation("CEE_BR_S", "br.s", null, null, OperandParams.ShortInlineBrTarget, 1, 43, ControlFlow.BRANCH), 
				new ILOperation("CEE_BRFALSE_S", "brfalse.s", new byte[]{ILOpTypes.Var}, null, OperandParams.ShortInlineBrTarget, 1, 44, ControlFlow.COND_BRANCH), 
				new ILOperation("CEE_BRTRUE_S", "brtrue.s", new byte[]{ILOpTypes.Var}, null, OperandParams.ShortInlineBrTarget, 1, 45, ControlFlow.COND_BRANCH), 
				new ILOperation("CEE_BEQ_S", "beq.s", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, null, OperandParams.ShortInlineBrTarget, 1, 46, ControlFlow.COND_BRANCH), 
				new ILOperation("CEE_BGE_S", "bge.s", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, null, OperandParams.ShortInlineBrTarget, 1, 47, ControlFlow.COND_BRANCH), 
				new ILOperation("CEE_BGT_S", "bgt.s", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, null, OperandParams.ShortInlineBrTarget, 1, 48, ControlFlow.COND_BRANCH), 
				new ILOperation("CEE_BLE_S", "ble.s", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, null, OperandParams.ShortInlineBrTarget, 1, 49, ControlFlow.COND_BRANCH), 
				new ILOperation("CEE_BLT_S", "blt.s", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, null, OperandParams.ShortInlineBrTarget, 1, 50, ControlFlow.COND_BRANCH), 
				new ILOperation("CEE_BNE_UN_S", "bne.un.s", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, null, OperandParams.ShortInlineBrTarget, 1, 51,ControlFlow.COND_BRANCH), 
				new ILOperation("CEE_BGE_UN_S", "bge.un.s", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, null, OperandParams.ShortInlineBrTarget, 1, 52, ControlFlow.COND_BRANCH), 
				new ILOperation("CEE_BGT_UN_S", "bgt.un.s", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, null, OperandParams.ShortInlineBrTarget, 1, 53, ControlFlow.COND_BRANCH), 
				new ILOperation("CEE_BLE_UN_S", "ble.un.s", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, null, OperandParams.ShortInlineBrTarget, 1, 54, ControlFlow.COND_BRANCH), 
				new ILOperation("CEE_BLT_UN_S", "blt.un.s", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, null, OperandParams.ShortInlineBrTarget, 1, 55,ControlFlow.COND_BRANCH), 
				new ILOperation("CEE_BR", "br", null, null, OperandParams.InlineBrTarget, 1, 56, ControlFlow.BRANCH), 
				new ILOperation("CEE_BRFALSE", "brfalse", new byte[]{ILOpTypes.Var}, null, OperandParams.InlineBrTarget, 1, 57, ControlFlow.COND_BRANCH), 
				new ILOperation("CEE_BRTRUE", "brtrue", new byte[]{ILOpTypes.Var}, null, OperandParams.InlineBrTarget, 1, 58, ControlFlow.COND_BRANCH), 
				new ILOperation("CEE_BEQ", "beq", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, null, OperandParams.InlineBrTarget, 1, 59, ControlFlow.COND_BRANCH), 
				new ILOperation("CEE_BGE", "bge", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, null, OperandParams.InlineBrTarget, 1, 60, ControlFlow.COND_BRANCH), 
				new ILOperation("CEE_BGT", "bgt", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, null, OperandParams.InlineBrTarget, 1, 61, ControlFlow.COND_BRANCH), 
				new ILOperation("CEE_BLE", "ble", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, null, OperandParams.InlineBrTarget, 1, 62, ControlFlow.COND_BRANCH), 
				new ILOperation("CEE_BLT", "blt", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, null, OperandParams.InlineBrTarget, 1, 63, ControlFlow.COND_BRANCH), 
				new ILOperation("CEE_BNE_UN", "bne.un", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, null, OperandParams.InlineBrTarget, 1, 64, ControlFlow.COND_BRANCH), 
				new ILOperation("CEE_BGE_UN", "bge.un", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, null, OperandParams.InlineBrTarget, 1, 65,ControlFlow.COND_BRANCH), 
				new ILOperation("CEE_BGT_UN", "bgt.un", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, null, OperandParams.InlineBrTarget, 1, 66,ControlFlow.COND_BRANCH), 
				new ILOperation("CEE_BLE_UN", "ble.un", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, null, OperandParams.InlineBrTarget, 1, 67,ControlFlow.COND_BRANCH), 
				new ILOperation("CEE_BLT_UN", "blt.un", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, null, OperandParams.InlineBrTarget, 1, 68, ControlFlow.COND_BRANCH), 
				new ILOperation("CEE_SWITCH", "switch", new byte[]{ILOpTypes.I4}, null, OperandParams.InlineSwitch, 1, 69, ControlFlow.COND_BRANCH), 
				new ILOperation("CEE_LDIND_I1", "ldind.i1", new byte[]{ILOpTypes.Byref}, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 70, ControlFlow.NEXT), 
				new ILOperation("CEE_LDIND_U1", "ldind.u1", new byte[]{ILOpTypes.Byref}, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 71,ControlFlow.NEXT), 
				new ILOperation("CEE_LDIND_I2", "ldind.i2", new byte[]{ILOpTypes.Byref}, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 72,ControlFlow.NEXT), 
				new ILOperation("CEE_LDIND_U2", "ldind.u2", new byte[]{ILOpTypes.Byref}, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 73,ControlFlow.NEXT), 
				new ILOperation("CEE_LDIND_I4", "ldind.i4", new byte[]{ILOpTypes.Byref}, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 74,ControlFlow.NEXT), 
				new ILOperation("CEE_LDIND_U4", "ldind.u4", new byte[]{ILOpTypes.Byref}, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 75,ControlFlow.NEXT), 
				new ILOperation("CEE_LDIND_I8", "ldind.i8", new byte[]{ILOpTypes.Byref}, new byte[]{ILOpTypes.I8},OperandParams.InlineNone, 1, 76, ControlFlow.NEXT), 
				new ILOperation("CEE_LDIND_I", "ldind.i", new byte[]{ILOpTypes.Byref}, new byte[]{ILOpTypes.Byref},OperandParams.InlineNone, 1, 77, ControlFlow.NEXT), 
				new ILOperation("CEE_LDIND_R4", "ldind.r4", new byte[]{ILOpTypes.Byref}, new byte[]{ILOpTypes.R},OperandParams.InlineNone, 1, 78, ControlFlow.NEXT), 
				new ILOperation("CEE_LDIND_R8", "ldind.r8", new byte[]{ILOpTypes.Byref}, new byte[]{ILOpTypes.R8},OperandParams.InlineNone, 1, 79, ControlFlow.NEXT), 
				new ILOperation("CEE_LDIND_REF", "ldind.ref", new byte[]{ILOpTypes.Byref}, new byte[]{ILOpTypes.Obj},OperandParams.InlineNone, 1, 80, ControlFlow.NEXT), 
				new ILOperation("CEE_STIND_REF", "stind.ref", new byte[]{ILOpTypes.Obj, ILOpTypes.Byref}, null, OperandParams.InlineNone, 1, 81,ControlFlow.NEXT), 
				new ILOperation("CEE_STIND_I1", "stind.i1", new byte[]{ILOpTypes.I4, ILOpTypes.Byref}, null, OperandParams.InlineNone, 1, 82,ControlFlow.NEXT), 
				new ILOperation("CEE_STIND_I2", "stind.i2", new byte[]{ILOpTypes.I4, ILOpTypes.Byref}, null, OperandParams.InlineNone, 1, 83,ControlFlow.NEXT), 
				new ILOperation("CEE_STIND_I4", "stind.i4", new byte[]{ILOpTypes.I4, ILOpTypes.Byref}, null, OperandParams.InlineNone, 1, 84,ControlFlow.NEXT), 
				new ILOperation("CEE_STIND_I8", "stind.i8", new byte[]{ILOpTypes.I8, ILOpTypes.Byref}, null, OperandParams.InlineNone, 1, 85,ControlFlow.NEXT), 
				new ILOperation("CEE_STIND_R4", "stind.r4", new byte[]{ILOpTypes.R, ILOpTypes.Byref}, null, OperandParams.InlineNone, 1, 86,ControlFlow.NEXT), 
				new ILOperation("CEE_STIND_R8", "stind.r8", new byte[]{ILOpTypes.R8, ILOpTypes.Byref}, null, OperandParams.InlineNone, 1, 87, ControlFlow.NEXT), 
				new ILOperation("CEE_ADD", "add", new byte[]{ILOpTypes.Var, ILOpTypes.Var},new byte[]{ILOpTypes.Var},OperandParams.InlineNone, 1, 88, ControlFlow.NEXT), 
				new ILOperation("CEE_SUB", "sub", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, new byte[]{ILOpTypes.Var},OperandParams.InlineNone, 1, 89, ControlFlow.NEXT), 
				new ILOperation("CEE_MUL", "mul", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, new byte[]{ILOpTypes.Var},OperandParams.InlineNone, 1, 90, ControlFlow.NEXT), 
				new ILOperation("CEE_DIV", "div", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, new byte[]{ILOpTypes.Var},OperandParams.InlineNone, 1, 91, ControlFlow.NEXT), 
				new ILOperation("CEE_DIV_UN", "div.un", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, new byte[]{ILOpTypes.Var},OperandParams.InlineNone, 1, 92, ControlFlow.NEXT), 
				new ILOperation("CEE_REM", "rem", new byte[]{ILOpTypes.Var,ILOpTypes.Var}, new byte[]{ILOpTypes.Var}, OperandParams.InlineNone, 1, 93, ControlFlow.NEXT), 
				new ILOperation("CEE_REM_UN", "rem.un", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, new byte[]{ILOpTypes.Var},OperandParams.InlineNone,1, 94, ControlFlow.NEXT), 
				new ILOperation("CEE_AND", "and", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, new byte[]{ILOpTypes.Var},OperandParams.InlineNone, 1, 95, ControlFlow.NEXT), 
				new ILOperation("CEE_OR", "or", new byte[]{ILOpTypes.Var , ILOpTypes.Var}, new byte[]{ILOpTypes.Var},OperandParams.InlineNone, 1, 96, ControlFlow.NEXT), 
				new ILOperation("CEE_XOR", "xor", new byte[]{ILOpTypes.Var, ILOpTypes.Var},new byte[]{ILOpTypes.Var},OperandParams.InlineNone, 1, 97, ControlFlow.NEXT), 
				new ILOperation("CEE_SHL", "shl", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, new byte[]{ILOpTypes.Var},OperandParams.InlineNone, 1, 98, ControlFlow.NEXT), 
				new ILOperation("CEE_SHR", "shr", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, new byte[]{ILOpTypes.Var},OperandParams.InlineNone, 1, 99, ControlFlow.NEXT), 
				new ILOperation("CEE_SHR_UN", "shr.un", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, new byte[]{ILOpTypes.Var},OperandParams.InlineNone, 1, 100, ControlFlow.NEXT), 
				new ILOperation("CEE_NEG", "neg", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.Var}, OperandParams.InlineNone, 1, 101, ControlFlow.NEXT), 
				new ILOperation("CEE_NOT", "not", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.Var}, OperandParams.InlineNone, 1, 102, ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_I1", "conv.i1", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 103, ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_I2", "conv.i2", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 104, ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_I4", "conv.i4", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.I4},OperandParams.InlineNone,1, 105, ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_I8", "conv.i8", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.I8}, OperandParams.InlineNone, 1, 106, ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_R4", "conv.r4", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.R}, OperandParams.InlineNone, 1, 107, ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_R8", "conv.r8", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.R8}, OperandParams.InlineNone, 1, 108, ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_U4", "conv.u4", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 109, ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_U8", "conv.u8", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.I8},OperandParams.InlineNone, 1, 110, ControlFlow.NEXT), 
				new ILOperation("CEE_CALLVIRT", "callvirt", new byte[]{19}, new byte[]{19},OperandParams.InlineMethod, 1, 111, ControlFlow.CALL), 
				new ILOperation("CEE_CPOBJ", "cpobj", new byte[]{ILOpTypes.Byref, ILOpTypes.Byref}, null ,OperandParams.InlineType, 1, 112, ControlFlow.NEXT), 
				new ILOperation("CEE_LDOBJ", "ldobj", new byte[]{ILOpTypes.Byref}, new byte[]{ILOpTypes.Var},OperandParams.InlineType, 1, 113, ControlFlow.NEXT), 
				new ILOperation("CEE_LDSTR", "ldstr", null, new byte[]{ILOpTypes.Obj}, OperandParams.InlineString, 1, 114, ControlFlow.NEXT), 
				new ILOperation("CEE_NEWOBJ", "newobj", new byte[]{19}, new byte[]{ILOpTypes.Obj},OperandParams.InlineMethod, 1, 115, ControlFlow.CALL), 
				new ILOperation("CEE_CASTCLASS", "castclass", new byte[]{ILOpTypes.Obj}, new byte[]{ILOpTypes.Obj},OperandParams.InlineType, 1, 116, ControlFlow.NEXT), 
				new ILOperation("CEE_ISINST", "isinst", new byte[]{ILOpTypes.Obj}, new byte[]{ILOpTypes.I},OperandParams.InlineType, 1, 117, ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_R_UN", "conv.r.un", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.R8}, OperandParams.InlineNone, 1, 118,ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED58", "unused", null, null, OperandParams.InlineNone, 1, 119, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED1", "unused", null, null, OperandParams.InlineNone, 1, 120, ControlFlow.NEXT), 
				new ILOperation("CEE_UNBOX", "unbox", new byte[]{ILOpTypes.Obj}, new byte[]{ILOpTypes.Byref}, OperandParams.InlineType, 1, 121, ControlFlow.NEXT), 
				new ILOperation("CEE_THROW", "throw", new byte[]{ILOpTypes.Obj}, null, OperandParams.InlineNone, 1, 122, ControlFlow.THROW), 
				new ILOperation("CEE_LDFLD", "ldfld", new byte[]{ILOpTypes.Obj}, new byte[]{ILOpTypes.Var}, OperandParams.InlineField, 1, 123, ControlFlow.NEXT), 
				new ILOperation("CEE_LDFLDA", "ldflda", new byte[]{ILOpTypes.Obj}, new byte[]{ILOpTypes.Byref}, OperandParams.InlineField, 1, 124, ControlFlow.NEXT), 
				new ILOperation("CEE_STFLD", "stfld", new byte[]{ILOpTypes.Var, ILOpTypes.Obj}, null ,OperandParams.InlineField, 1, 125, ControlFlow.NEXT), 
				new ILOperation("CEE_LDSFLD", "ldsfld", null, new byte[]{ILOpTypes.Var},OperandParams.InlineField, 1, 126, ControlFlow.NEXT), 
				new ILOperation("CEE_LDSFLDA", "ldsflda", null, new byte[]{ILOpTypes.Byref},OperandParams.InlineField, 1, 127, ControlFlow.NEXT), 
				new ILOperation("CEE_STSFLD", "stsfld", new byte[]{ILOpTypes.Var}, null, OperandParams.InlineField, 1, 128, ControlFlow.NEXT), 
				new ILOperation("CEE_STOBJ", "stobj", new byte[]{ILOpTypes.Var, ILOpTypes.Byref},null ,OperandParams.InlineType, 1, 129, ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_OVF_I1_UN", "conv.ovf.i1.un", new byte[]{ILOpTypes.Var},new byte[]{ILOpTypes.I4},OperandParams.InlineNone,1, 130, ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_OVF_I2_UN", "conv.ovf.i2.un", new byte[]{ILOpTypes.Var},new byte[]{ILOpTypes.I4},OperandParams.InlineNone,1, 131, ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_OVF_I4_UN", "conv.ovf.i4.un", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 132, ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_OVF_I8_UN", "conv.ovf.i8.un", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.I8}, OperandParams.InlineNone, 1, 133, ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_OVF_U1_UN", "conv.ovf.u1.un", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 134, ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_OVF_U2_UN", "conv.ovf.u2.un", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 135, ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_OVF_U4_UN", "conv.ovf.u4.un", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 136, ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_OVF_U8_UN", "conv.ovf.u8.un", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.I8},OperandParams.InlineNone, 1, 137, ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_OVF_I_UN", "conv.ovf.i.un", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 138, ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_OVF_U_UN", "conv.ovf.u.un", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 139, ControlFlow.NEXT), 
				new ILOperation("CEE_BOX", "box", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.Obj}, OperandParams.InlineType, 1, 140, ControlFlow.NEXT), 
				new ILOperation("CEE_NEWARR", "newarr", new byte[]{ILOpTypes.I4}, new byte[]{ILOpTypes.Obj}, OperandParams.InlineType, 1, 141, ControlFlow.NEXT), 
				new ILOperation("CEE_LDLEN", "ldlen", new byte[]{ILOpTypes.Obj}, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 142, ControlFlow.NEXT), 
				new ILOperation("CEE_LDELEMA", "ldelema", new byte[]{ILOpTypes.I4, ILOpTypes.Obj}, new byte[]{ILOpTypes.I4},OperandParams.InlineType, 1, 143, ControlFlow.NEXT), 
				new ILOperation("CEE_LDELEM_I1", "ldelem.i1", new byte[]{ILOpTypes.I4, ILOpTypes.Obj}, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 144,ControlFlow.NEXT), 
				new ILOperation("CEE_LDELEM_U1", "ldelem.u1", new byte[]{ILOpTypes.I4, ILOpTypes.Obj}, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 145,ControlFlow.NEXT), 
				new ILOperation("CEE_LDELEM_I2", "ldelem.i2", new byte[]{ILOpTypes.I4, ILOpTypes.Obj}, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 146,ControlFlow.NEXT), 
				new ILOperation("CEE_LDELEM_U2", "ldelem.u2", new byte[]{ILOpTypes.I4, ILOpTypes.Obj}, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 147,ControlFlow.NEXT), 
				new ILOperation("CEE_LDELEM_I4", "ldelem.i4", new byte[]{ILOpTypes.I4, ILOpTypes.Obj}, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 148,ControlFlow.NEXT), 
				new ILOperation("CEE_LDELEM_U4", "ldelem.u4", new byte[]{ILOpTypes.I4, ILOpTypes.Obj}, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 149,ControlFlow.NEXT), 
				new ILOperation("CEE_LDELEM_I8", "ldelem.i8", new byte[]{ILOpTypes.I4, ILOpTypes.Obj}, new byte[]{ILOpTypes.I8}, OperandParams.InlineNone, 1, 150, ControlFlow.NEXT), 
				new ILOperation("CEE_LDELEM_I", "ldelem.i", new byte[]{ILOpTypes.I4, ILOpTypes.Obj}, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 151, ControlFlow.NEXT), 
				new ILOperation("CEE_LDELEM_R4", "ldelem.r4", new byte[]{ILOpTypes.I4, ILOpTypes.Obj}, new byte[]{ILOpTypes.R},OperandParams.InlineNone, 1, 152, ControlFlow.NEXT), 
				new ILOperation("CEE_LDELEM_R8", "ldelem.r8", new byte[]{ILOpTypes.I4, ILOpTypes.Obj}, new byte[]{ILOpTypes.R8},OperandParams.InlineNone, 1, 153,ControlFlow.NEXT), 
				new ILOperation("CEE_LDELEM_REF", "ldelem.ref", new byte[]{ILOpTypes.I4, ILOpTypes.Obj}, new byte[]{ILOpTypes.Obj},OperandParams.InlineNone,1, 154, ControlFlow.NEXT), 
				new ILOperation("CEE_STELEM_I", "stelem.i", new byte[]{ILOpTypes.I4, ILOpTypes.I4, ILOpTypes.Obj}, null, OperandParams.InlineNone, 1, 155,ControlFlow.NEXT), 
				new ILOperation("CEE_STELEM_I1", "stelem.i1", new byte[]{ILOpTypes.I4, ILOpTypes.I4, ILOpTypes.Obj}, null, OperandParams.InlineNone, 1, 156,ControlFlow.NEXT), 
				new ILOperation("CEE_STELEM_I2", "stelem.i2", new byte[]{ILOpTypes.I4, ILOpTypes.I4, ILOpTypes.Obj}, null, OperandParams.InlineNone, 1, 157,ControlFlow.NEXT), 
				new ILOperation("CEE_STELEM_I4", "stelem.i4", new byte[]{ILOpTypes.I4, ILOpTypes.I4, ILOpTypes.Obj}, null, OperandParams.InlineNone, 1, 158,ControlFlow.NEXT), 
				new ILOperation("CEE_STELEM_I8", "stelem.i8", new byte[]{ILOpTypes.I8, ILOpTypes.I4, ILOpTypes.Obj}, null, OperandParams.InlineNone, 1, 159,ControlFlow.NEXT), 
				new ILOperation("CEE_STELEM_R4", "stelem.r4", new byte[]{ILOpTypes.R, ILOpTypes.I4, ILOpTypes.Obj}, null, OperandParams.InlineNone, 1, 160,ControlFlow.NEXT), 
				new ILOperation("CEE_STELEM_R8", "stelem.r8", new byte[]{ILOpTypes.R8, ILOpTypes.I4, ILOpTypes.Obj}, null, OperandParams.InlineNone, 1, 161,ControlFlow.NEXT), 
				new ILOperation("CEE_STELEM_REF", "stelem.ref", new byte[]{ILOpTypes.Obj, ILOpTypes.I4, ILOpTypes.Obj}, null, OperandParams.InlineNone, 1, 162,ControlFlow.NEXT), 
				new ILOperation("CEE_LDELEM", "ldelem", new byte[]{ILOpTypes.I4, ILOpTypes.Obj}, new byte[]{ILOpTypes.Obj},OperandParams.InlineType, 1, 163,ControlFlow.NEXT), 
				new ILOperation("CEE_STELEM", "stelem", new byte[]{ILOpTypes.Obj, ILOpTypes.I4, ILOpTypes.Obj}, null, OperandParams.InlineType, 1, 164,ControlFlow.NEXT), 
				new ILOperation("CEE_UNBOX_ANY", "unbox.any", new byte[]{ILOpTypes.Obj}, new byte[]{ILOpTypes.Obj},OperandParams.InlineType, 1, 165,ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED5", "unused", null, null, OperandParams.InlineNone, 1, 166, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED6", "unused", null, null, OperandParams.InlineNone, 1, 167, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED7", "unused", null, null, OperandParams.InlineNone, 1, 168, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED8", "unused", null, null, OperandParams.InlineNone, 1, 169, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED9", "unused", null, null, OperandParams.InlineNone, 1, 170, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED10", "unused", null, null, OperandParams.InlineNone, 1, 171, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED11", "unused", null, null, OperandParams.InlineNone, 1, 172, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED12", "unused", null, null, OperandParams.InlineNone, 1, 173, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED13", "unused", null, null, OperandParams.InlineNone, 1, 174, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED14", "unused", null, null, OperandParams.InlineNone, 1, 175, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED15", "unused", null, null, OperandParams.InlineNone, 1, 176, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED16", "unused", null, null, OperandParams.InlineNone, 1, 177, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED17", "unused", null, null, OperandParams.InlineNone, 1, 178, ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_OVF_I1", "conv.ovf.i1", new byte[]{ILOpTypes.Var},new byte[]{ILOpTypes.I4},OperandParams.InlineNone,1,179,ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_OVF_U1", "conv.ovf.u1", new byte[]{ILOpTypes.Var},new byte[]{ILOpTypes.I4},OperandParams.InlineNone,1,180,ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_OVF_I2", "conv.ovf.i2", new byte[]{ILOpTypes.Var},new byte[]{ILOpTypes.I4},OperandParams.InlineNone,1,181,ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_OVF_U2", "conv.ovf.u2", new byte[]{ILOpTypes.Var},new byte[]{ILOpTypes.I4},OperandParams.InlineNone,1,182,ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_OVF_I4", "conv.ovf.i4", new byte[]{ILOpTypes.Var},new byte[]{ILOpTypes.I4},OperandParams.InlineNone,1,183,ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_OVF_U4", "conv.ovf.u4", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 184, ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_OVF_I8", "conv.ovf.i8", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.I8}, OperandParams.InlineNone, 1, 185, ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_OVF_U8", "conv.ovf.u8", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.I8}, OperandParams.InlineNone, 1, 186, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED50", "unused", null, null, OperandParams.InlineNone, 1, 187, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED18", "unused", null, null, OperandParams.InlineNone, 1, 188, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED19", "unused", null, null, OperandParams.InlineNone, 1, 189, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED20", "unused", null, null, OperandParams.InlineNone, 1, 190, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED21", "unused", null, null, OperandParams.InlineNone, 1, 191, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED22", "unused", null, null, OperandParams.InlineNone, 1, 192, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED23", "unused", null, null, OperandParams.InlineNone, 1, 193, ControlFlow.NEXT), 
				new ILOperation("CEE_REFANYVAL", "refanyval", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.Byref},OperandParams.InlineType, 1, 194,ControlFlow.NEXT), 
				new ILOperation("CEE_CKFINITE", "ckfinite", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.R8}, OperandParams.InlineNone, 1, 195, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED24", "unused", null, null, OperandParams.InlineNone, 1, 196, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED25", "unused", null, null, OperandParams.InlineNone, 1, 197, ControlFlow.NEXT), 
				new ILOperation("CEE_MKREFANY", "mkrefany", new byte[]{ILOpTypes.Byref},new byte[]{ILOpTypes.Var}, OperandParams.InlineType, 1, 198, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED59", "unused", null, null, OperandParams.InlineNone, 1, 199, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED60", "unused", null, null, OperandParams.InlineNone, 1, 200, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED61", "unused", null, null, OperandParams.InlineNone, 1, 201, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED62", "unused", null, null, OperandParams.InlineNone, 1, 202, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED63", "unused", null, null, OperandParams.InlineNone, 1, 203, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED64", "unused", null, null, OperandParams.InlineNone, 1, 204, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED65", "unused", null, null, OperandParams.InlineNone, 1, 205, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED66", "unused", null, null, OperandParams.InlineNone, 1, 206, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED67", "unused", null, null, OperandParams.InlineNone, 1, 207, ControlFlow.NEXT), 
				new ILOperation("CEE_LDTOKEN", "ldtoken", null, new byte[]{ILOpTypes.I}, OperandParams.InlineTok, 1, 208, ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_U2", "conv.u2", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 209, ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_U1", "conv.u1", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 210, ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_I", "conv.i", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1, 211, ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_OVF_I", "conv.ovf.i", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1,212,ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_OVF_U", "conv.ovf.u", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 1,213,ControlFlow.NEXT), 
				new ILOperation("CEE_ADD_OVF", "add.ovf", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, new byte[]{ILOpTypes.Var},OperandParams.InlineNone,1, 214, ControlFlow.NEXT), 
				new ILOperation("CEE_ADD_OVF_UN", "add.ovf.un", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, new byte[]{ILOpTypes.Var},OperandParams.InlineNone,1,215, ControlFlow.NEXT), 
				new ILOperation("CEE_MUL_OVF", "mul.ovf", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, new byte[]{ILOpTypes.Var},OperandParams.InlineNone,1,216, ControlFlow.NEXT), 
				new ILOperation("CEE_MUL_OVF_UN", "mul.ovf.un", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, new byte[]{ILOpTypes.Var},OperandParams.InlineNone,1,217,ControlFlow.NEXT), 
				new ILOperation("CEE_SUB_OVF", "sub.ovf", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, new byte[]{ILOpTypes.Var},OperandParams.InlineNone,1,218, ControlFlow.NEXT), 
				new ILOperation("CEE_SUB_OVF_UN", "sub.ovf.un", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, new byte[]{ILOpTypes.Var},OperandParams.InlineNone,1,219,ControlFlow.NEXT), 
				new ILOperation("CEE_ENDFINALLY", "endfinally", null, null, OperandParams.InlineNone, 1, 220,ControlFlow.RETURN), 
				new ILOperation("CEE_LEAVE", "leave", null, null, OperandParams.InlineBrTarget, 1, 221, ControlFlow.BRANCH), 
				new ILOperation("CEE_LEAVE_S", "leave.s", null, null, OperandParams.ShortInlineBrTarget, 1, 222,ControlFlow.BRANCH), 
				new ILOperation("CEE_STIND_I", "stind.i", new byte[]{ILOpTypes.I, ILOpTypes.Byref},null,OperandParams.InlineNone,1,223,ControlFlow.NEXT), 
				new ILOperation("CEE_CONV_U", "conv.u", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.I},OperandParams.InlineNone, 1, 224, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED26", "unused", null, null, OperandParams.InlineNone, 1, 225, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED27", "unused", null, null, OperandParams.InlineNone, 1, 226, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED28", "unused", null, null, OperandParams.InlineNone, 1, 227, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED29", "unused", null, null, OperandParams.InlineNone, 1, 228, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED30", "unused", null, null, OperandParams.InlineNone, 1, 229, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED31", "unused", null, null, OperandParams.InlineNone, 1, 230, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED32", "unused", null, null, OperandParams.InlineNone, 1, 231, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED33", "unused", null, null, OperandParams.InlineNone, 1, 232, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED34", "unused", null, null, OperandParams.InlineNone, 1, 233, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED35", "unused", null, null, OperandParams.InlineNone, 1, 234, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED36", "unused", null, null, OperandParams.InlineNone, 1, 235, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED37", "unused", null, null, OperandParams.InlineNone, 1, 236, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED38", "unused", null, null, OperandParams.InlineNone, 1, 237, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED39", "unused", null, null, OperandParams.InlineNone, 1, 238, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED40", "unused", null, null, OperandParams.InlineNone, 1, 239, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED41", "unused", null, null, OperandParams.InlineNone, 1, 240, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED42", "unused", null, null, OperandParams.InlineNone, 1, 241, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED43", "unused", null, null, OperandParams.InlineNone, 1, 242, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED44", "unused", null, null, OperandParams.InlineNone, 1, 243, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED45", "unused", null, null, OperandParams.InlineNone, 1, 244, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED46", "unused", null, null, OperandParams.InlineNone, 1, 245, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED47", "unused", null, null, OperandParams.InlineNone, 1, 246, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED48", "unused", null, null, OperandParams.InlineNone, 1, 247, ControlFlow.NEXT), 
				new ILOperation("CEE_PREFIX7", "prefix7", null, null, OperandParams.InlineNone, 1, 248, ControlFlow.META), 
				new ILOperation("CEE_PREFIX6", "prefix6", null, null, OperandParams.InlineNone, 1, 249, ControlFlow.META), 
				new ILOperation("CEE_PREFIX5", "prefix5", null, null, OperandParams.InlineNone, 1, 250, ControlFlow.META), 
				new ILOperation("CEE_PREFIX4", "prefix4", null, null, OperandParams.InlineNone, 1, 251, ControlFlow.META), 
				new ILOperation("CEE_PREFIX3", "prefix3", null, null, OperandParams.InlineNone, 1, 252, ControlFlow.META), 
				new ILOperation("CEE_PREFIX2", "prefix2", null, null, OperandParams.InlineNone, 1, 253, ControlFlow.META), 
				new ILOperation("CEE_PREFIX1", "prefix1", null, null, OperandParams.InlineNone, 1, 254, ControlFlow.META), 
				new ILOperation("CEE_PREFIXREF", "prefixref", null, null, OperandParams.InlineNone, 1, 255, ControlFlow.META), 
				new ILOperation("CEE_ARGLIST", "arglist", null, new byte[]{ILOpTypes.Vararg}, OperandParams.InlineNone, 2, 0, ControlFlow.NEXT), 
				new ILOperation("CEE_CEQ", "ceq", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, new byte[]{ILOpTypes.I4}, OperandParams.InlineNone, 2, 1, ControlFlow.NEXT), 
				new ILOperation("CEE_CGT", "cgt", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, new byte[]{ILOpTypes.I4}, OperandParams.InlineNone, 2, 2, ControlFlow.NEXT), 
				new ILOperation("CEE_CGT_UN", "cgt.un", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, new byte[]{ILOpTypes.I4}, OperandParams.InlineNone, 2, 3,ControlFlow.NEXT), 
				new ILOperation("CEE_CLT", "clt", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, new byte[]{ILOpTypes.I4}, OperandParams.InlineNone, 2, 4, ControlFlow.NEXT), 
				new ILOperation("CEE_CLT_UN", "clt.un", new byte[]{ILOpTypes.Var, ILOpTypes.Var}, new byte[]{ILOpTypes.I4}, OperandParams.InlineNone, 2, 5, ControlFlow.NEXT), 
				new ILOperation("CEE_LDFTN", "ldftn", null, new byte[]{ILOpTypes.F}, OperandParams.InlineMethod, 2, 6, ControlFlow.NEXT), 
				new ILOperation("CEE_LDVIRTFTN", "ldvirtftn", new byte[]{ILOpTypes.Obj}, new byte[]{ILOpTypes.F},OperandParams.InlineMethod, 2, 7, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED56", "unused", null, null, OperandParams.InlineNone, 2, 8, ControlFlow.NEXT), 
				new ILOperation("CEE_LDARG", "ldarg", null, new byte[]{ILOpTypes.Var}, OperandParams.InlineVar, 2, 9, ControlFlow.NEXT), 
				new ILOperation("CEE_LDARGA", "ldarga", null, new byte[]{ILOpTypes.Byref}, OperandParams.InlineVar, 2, 10, ControlFlow.NEXT), 
				new ILOperation("CEE_STARG", "starg", new byte[]{ILOpTypes.Var}, null, OperandParams.InlineVar, 2, 11, ControlFlow.NEXT), 
				new ILOperation("CEE_LDLOC", "ldloc", null, new byte[]{ILOpTypes.Var}, OperandParams.InlineVar, 2, 12, ControlFlow.NEXT), 
				new ILOperation("CEE_LDLOCA", "ldloca", null, new byte[]{ILOpTypes.Byref}, OperandParams.InlineVar, 2, 13, ControlFlow.NEXT), 
				new ILOperation("CEE_STLOC", "stloc", new byte[]{ILOpTypes.Var}, null, OperandParams.InlineVar, 2, 14, ControlFlow.NEXT), 
				new ILOperation("CEE_LOCALLOC", "localloc", new byte[]{ILOpTypes.I}, new byte[]{ILOpTypes.I},OperandParams.InlineNone, 2, 15, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED57", "unused", null, null, OperandParams.InlineNone, 2, 16, ControlFlow.NEXT), 
				new ILOperation("CEE_ENDFILTER", "endfilter", new byte[]{ILOpTypes.I4}, null, OperandParams.InlineNone, 2, 17, ControlFlow.RETURN), 
				new ILOperation("CEE_UNALIGNED", "unaligned.", null, null, OperandParams.ShortInlineI, 2, 18, ControlFlow.META), 
				new ILOperation("CEE_VOLATILE", "volatile.", null, null, OperandParams.InlineNone, 2, 19, ControlFlow.META), 
				new ILOperation("CEE_TAILCALL", "tail.", null, null, OperandParams.InlineNone, 2, 20, ControlFlow.META), 
				new ILOperation("CEE_INITOBJ", "initobj", new byte[]{ILOpTypes.Byref}, null,OperandParams.InlineType,2,21,ControlFlow.NEXT), 
				new ILOperation("CEE_CONSTRAINED", "constrained.", null, null, OperandParams.InlineType,2,22, ControlFlow.META),
				new ILOperation("CEE_CPBLK", "cpblk", new byte[]{ILOpTypes.I4, ILOpTypes.I4, ILOpTypes.Byref}, null, OperandParams.InlineNone, 2, 23, ControlFlow.NEXT), 
				new ILOperation("CEE_INITBLK", "initblk", new byte[]{ILOpTypes.I4, ILOpTypes.I4, ILOpTypes.Byref}, null, OperandParams.InlineNone,2,24,ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED69", "unused", null, null, OperandParams.InlineNone, 2, 25, ControlFlow.NEXT), 
				new ILOperation("CEE_RETHROW", "rethrow", null, null, OperandParams.InlineNone, 2, 26, ControlFlow.THROW), 
				new ILOperation("CEE_UNUSED51", "unused", null, null, OperandParams.InlineNone, 2, 27, ControlFlow.NEXT), 
				new ILOperation("CEE_SIZEOF", "sizeof", null, new byte[]{ILOpTypes.I4}, OperandParams.InlineType, 2, 28, ControlFlow.NEXT), 
				new ILOperation("CEE_REFANYTYPE", "refanytype", new byte[]{ILOpTypes.Var}, new byte[]{ILOpTypes.I4},OperandParams.InlineNone, 2, 29,ControlFlow.NEXT), 
				new ILOperation("CEE_READONLY", "readonly.", null, null, OperandParams.InlineNone, 2, 30, ControlFlow.META), 
				new ILOperation("CEE_UNUSED53", "unused", null, null, OperandParams.InlineNone, 2, 31, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED54", "unused", null, null, OperandParams.InlineNone, 2, 32, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED55", "unused", null, null, OperandParams.InlineNone, 2, 33, ControlFlow.NEXT), 
				new ILOperation("CEE_UNUSED70", "unused", null, null, OperandParams.InlineNone, 2, 34, ControlFlow.NEXT)
			};
			// initalize the opertion code
			for(short idx = 0; idx < Operations.Length; idx++)
				Operations[idx].OpCode = (ILOpCodes)idx;
		}

		/// <summary>
		/// Returns the size in bytes of the whole instruction at pOp, opcode plus inline operand,
		/// which is the offset of the next instruction from pOp. Beyond the opcode bytes it reads
		/// only the count fields of switch and phi operands; other operands are skipped by size
		/// alone. Example: ldc.i4.s (one-byte opcode, ShortInlineI) gives 1 + 1 = 2, and the
		/// two-byte ldarg (InlineVar, long form) gives 2 + 2 = 4. Throws ILMethodException with
		/// UnknownOperation if the entry's operand kind matches none of the handled cases.
		/// </summary>
		public static int GetOperationLen(SafePointer pOp)
		{
			// len counts the bytes consumed so far. Once decoding is done it equals the opcode
			// length and doubles as the offset of the first operand byte, which the switch and phi
			// cases rely on when they read their counts.
			int len = 0;
			// code is the table index, not the raw byte: it equals the byte for one-byte opcodes
			// and is 0x100 plus the second byte for two-byte opcodes.
			int code;

			// A lead byte below 0xF8 is a complete one-byte opcode. Every lead byte from 0xF8
			// through 0xFF, which the table lists as prefix entries, instead takes the two-byte
			// path below.
			if ((byte)pOp < 0xf8)
			{
				// Example: a lead byte of 0x2A maps straight to Operations[0x2A], the ret entry,
				// and its opcode is one byte long.
				code = (byte)pOp;
				len = 1;
			}
			else
			{
				// The byte after the lead byte picks the entry among the two-byte slots, so lead
				// bytes 0xFE then 0x01 give 0x101 = 257, the ceq entry. Which lead byte from 0xF8
				// to 0xFF came first does not affect the index. A second byte above 0x22 yields an
				// index of 291 or more, past the end of the table, and the array indexer throws
				// IndexOutOfRangeException rather than ILMethodException.
				code = 0x100 + (byte)(pOp + 1);
				// Two opcode bytes come before the operand, so operand reads start at pOp + 2.
				len = 2;
			}

			// Only the entry's operand kind matters for the length; its stack and flow columns are
			// not consulted.
			OperandParams oprdParams = Operations[code].Params;

			// A short form and its long form share a primary kind and differ only in the
			// ShortInline bit. That bit decides between the one-byte field and the wider field in
			// the cases below.
			bool shortParams = (oprdParams & OperandParams.ShortInline) != 0;
			// The switch dispatches on the primary kind with the short bit stripped. Every handled
			// case adds its operand size and then jumps to the InlineNone case, the single exit
			// that returns len. Some cases also jump into other cases with goto case to reuse a
			// size, so the order of the labels carries no meaning. The default label sits before
			// InlineNone but is reached only for kinds with no case of their own.
			switch(oprdParams & OperandParams.PrimaryMask)
			{
				// Argument and local indices take one byte in the short form (ldarg.s, stloc.s)
				// and two bytes in the long form (ldarg, stloc).
				case OperandParams.InlineVar:
					// ldarg.s measures 1 + 1 = 2 through this step.
					if (shortParams) { len++; goto case OperandParams.InlineNone; }
					// The long form is a two-byte opcode with a two-byte index, so ldloc measures
					// 2 + 2 = 4.
					len += 2; goto case OperandParams.InlineNone;
				// Integer and branch operands share their sizing. The short forms (ldc.i4.s, br.s,
				// leave.s, unaligned.) carry one byte, and the long forms take four.
				case OperandParams.InlineI:
				case OperandParams.InlineBrTarget:
					// Jumping to the InlineMethod label reuses its four-byte step, so br, with a
					// one-byte opcode, measures 1 + 4 = 5.
					if (!shortParams) goto case OperandParams.InlineMethod;
					// For the short forms, ldc.i4.s and br.s measure 1 + 1 = 2, and the two-byte
					// unaligned. prefix measures 2 + 1 = 3.
					len++; goto case OperandParams.InlineNone;
				// Every metadata-token operand, and the RVA kind, is a fixed four bytes. This
				// label also receives the long integer and branch forms from above.
				case OperandParams.InlineMethod:
				case OperandParams.InlineField:
				case OperandParams.InlineType:
				case OperandParams.InlineString:
				case OperandParams.InlineSig:
				case OperandParams.InlineRVA:
				case OperandParams.InlineTok:
					// callvirt and ldstr measure 1 + 4 = 5 here, and the two-byte ldftn measures 2
					// + 4 = 6.
					len += 4; goto case OperandParams.InlineNone;
				// For floating-point constants, the short form ldc.r4 holds a four-byte single,
				// while the long form ldc.r8 jumps to the InlineI8 case for eight bytes.
				case OperandParams.InlineR:
					if (!shortParams) goto case OperandParams.InlineI8;
					// ldc.r4 measures 1 + 4 = 5.
					len += 4; goto case OperandParams.InlineNone;
				case OperandParams.InlineI8:
					// ldc.i8 measures 1 + 8 = 9, and ldc.r8 reaches this step too and gets the
					// same size.
					len += 8; goto case OperandParams.InlineNone;
				// A switch operand is a four-byte case count followed by that many four-byte
				// targets, so the count is read first and the operand length is (1 + count) * 4.
				// Example: a count of 3 after the one-byte opcode gives 1 + (1 + 3) * 4 = 17.
				case OperandParams.InlineSwitch:
					// pOp + len points at the first operand byte only because len still holds just
					// the opcode length, so this read must happen before len grows.
					uint casesCount = (uint)(pOp + len);
					// The leading 1 accounts for the count field itself, which is part of the
					// operand.
					len += (1 + (int)casesCount) * 4;
					goto case OperandParams.InlineNone;
				// A phi operand is a one-byte count followed by that many two-byte entries, so the
				// operand length is count * 2 + 1. A count of 2 after a one-byte opcode gives 1 +
				// 2 * 2 + 1 = 6.
				case OperandParams.InlinePhi:
					// The count is read at the first operand byte before len advances, which is
					// why the + 1 below is needed for the count byte itself.
					byte Nargs = (byte)(pOp + len);
					len += Nargs * 2 + 1;
					goto case OperandParams.InlineNone;
				// Any primary kind not listed above lands here and throws instead of returning a
				// length. A new operand kind in OperandParams therefore needs a case here and a
				// matching one in DasmOperation.
				default:
					throw new ILMethodException(ILMethodException.Kind.UnknownOperation);
				// This is the shared exit that every handled case jumps to. Opcodes with no inline
				// operand, such as nop, ret or the placeholder slots, come here directly and
				// return just their opcode length of 1 or 2.
				case OperandParams.InlineNone:
					return len;
			}
		}

		/// <summary>
		/// Renders the instruction at pOp as text: the table's mnemonic, then a space and the
		/// operand. It decodes the opcode exactly as GetOperationLen does and uses the same operand
		/// sizes to find each field, but it does not return the length it tracks, so stepping
		/// through code needs GetOperationLen. Token operands are looked up through module; when a
		/// method, field or type lookup returns null, only the mnemonic is printed. Numeric
		/// operands print as raw values, so a branch shows the signed offset stored in the
		/// instruction, not an absolute target.
		/// </summary>
		public static string DasmOperation(SafePointer pOp, Module module)
		{
			// As in GetOperationLen, len ends up as the opcode length and then serves as the
			// offset of each operand field read below.
			int len = 0;
			int code;
			// This is the same decode as in GetOperationLen. Lead bytes 0xF8 and up select the
			// slot at 0x100 plus the second byte, and a second byte above 0x22 makes the indexer
			// throw in the same way.
			if ((byte)pOp < 0xf8)
			{
				code = (byte)pOp;
				len = 1;
			}
			else
			{
				// For two-byte opcodes the second byte selects among slots 256 to 290, so 0xFE
				// 0x06 gives 262, the ldftn entry.
				code = 0x100 + (byte)(pOp + 1);
				len = 2;
			}
			// This is the mnemonic from each entry's second constructor argument, such as
			// "ldc.i4.s". Any operand text is appended after a single space.
			string str = Operations[code].StringName;

			OperandParams oprdParams = Operations[code].Params;

			// The ShortInline bit chooses both the width of the field read and how it is formatted
			// below.
			bool shortParams = (oprdParams & OperandParams.ShortInline) != 0;
			// Each case appends its operand text, advances len past the operand and jumps to
			// InlineNone to return the string. Advancing len has an effect only in the switch and
			// phi cases, whose later fields sit after a count; elsewhere it is overwritten by
			// nothing and simply discarded on return.
			switch(oprdParams & OperandParams.PrimaryMask)
			{
				// Variable indices print as uppercase hexadecimal with no padding, so ldarg.s with
				// index 10 prints "ldarg.s A".
				case OperandParams.InlineVar:
					if (shortParams)
					{
						str = str + " " + ((byte)(pOp + len)).ToString("X");
						len++;
						goto case OperandParams.InlineNone;
					}
					// The long form reads two bytes as a ushort, so ldloc with index 300 prints
					// "ldloc 12C".
					str = str + " " + ((ushort)(pOp + len)).ToString("X");
					len += 2; goto case OperandParams.InlineNone;
				// Short integer and branch operands are read as one byte and reinterpreted as
				// signed, so 0xFE prints as -2. Long ones reinterpret four bytes as a signed int,
				// so 0xFFFFFFFF prints as -1. Both print in decimal.
				case OperandParams.InlineI:
				case OperandParams.InlineBrTarget:
					if (shortParams) 
					{
						// Casting to byte and then to sbyte keeps the bit pattern, so 0x80 becomes
						// -128 and 0x7F stays 127.
						str = str + " " + ((sbyte)(byte)(pOp + len)).ToString();
						len++;
						goto case OperandParams.InlineNone;
					}
					// Casting the uint to int keeps the bits, so values of 0x80000000 and above
					// print as negative numbers.
					str = str + " " + ((int)(uint)(pOp + len)).ToString();
					len += 4; goto case OperandParams.InlineNone;
				// The operand is a four-byte method token. A method that is found is passed
				// through ResolveReference and cast to Method, and the cast throws
				// InvalidCastException if the result is another kind of object. The text is then
				// the namespace and a dot (only when the namespace is non-empty), the type name, "
				// :: " and the signature, for example "call NS.Cls :: " followed by whatever
				// Signature yields.
				case OperandParams.InlineMethod:
					Method m = module.GetMethod((uint)(pOp + len));
					// If the token gives no method, nothing is appended, but len still moves past
					// the four-byte token.
					if (m != null)
					{
						m = (Method)m.ResolveReference();
						str += " ";
						// When the resolved method has no type, only the signature follows the
						// space.
						if(m.Type != null)
						{	
							// An empty namespace adds no leading dot, so a global type prints as
							// "Cls :: ...".
							if(m.Type.NameSpace.Length != 0) 
								str = str + m.m_Type.NameSpace + ".";
							str = str + m.Type.Name + " :: ";
						}
						str += m.Signature;
					}
					len += 4; goto case OperandParams.InlineNone;
				// Field tokens print like methods: the namespace with a dot when non-empty, the
				// type name, " :: " and the field's signature. No reference-resolving step is
				// applied to the field.
				case OperandParams.InlineField:
					Field f = module.GetField((uint)(pOp + len));
					// A token that gives no field leaves just the mnemonic, and the four-byte
					// token is still skipped.
					if(f != null)
					{
						str += " ";
						if(f.m_Type.NameSpace.Length != 0) str = str + f.m_Type.NameSpace + ".";
						str = str + f.m_Type.Name + " :: " + f.Signature;
					}
					len += 4; goto case OperandParams.InlineNone;
				// Type tokens always print the namespace, a dot and the name. A type with an empty
				// namespace therefore prints as ".Name", while the method and field cases drop the
				// dot.
				case OperandParams.InlineType:
					Type t = module.GetType((uint)(pOp + len));
					if(t != null) str = str + " " + t.NameSpace + "." + t.Name;						
					len += 4; goto case OperandParams.InlineNone;
				// The user string goes between double quotes exactly as the module returns it,
				// with embedded quotes written as they are. If the lookup yields null, string
				// concatenation treats it as empty and the output is two adjacent quotes.
				case OperandParams.InlineString:
					str = str + " \"" + module.GetUserString((uint)(pOp + len)) + "\"";
					len +=4; goto case OperandParams.InlineNone;
				// Signature tokens, which the table gives only to calli, print through ToString on
				// whatever GetSignature returns.
				case OperandParams.InlineSig:
					str = str + " " + module.GetSignature((uint)(pOp+len)).ToString();
					len += 4; goto case OperandParams.InlineNone;
				// RVA and general token operands print as raw uppercase hex with no lookup, so
				// ldtoken shows the token number rather than a name.
				case OperandParams.InlineRVA:
				case OperandParams.InlineTok:
					str = str + " " + ((uint)(pOp + len)).ToString("X"); 
					len += 4; goto case OperandParams.InlineNone;
				// For the short form (ldc.r4), the four bytes are reinterpreted bit for bit as a
				// float. GetBytes and ToSingle use the same machine byte order, so a stored
				// pattern of 0x3F800000 prints as 1.
				case OperandParams.InlineR:
					if(shortParams) 
					{
						str = str + " " + BitConverter.ToSingle(BitConverter.GetBytes((uint)(pOp + len)), 0).ToString();
						len += 4; goto case OperandParams.InlineNone;
					}
					// For the long form (ldc.r8), the eight bytes are reinterpreted as a double
					// through Int64BitsToDouble, so 0x3FF0000000000000 prints as 1.
					str = str + " " + BitConverter.Int64BitsToDouble((long)(ulong)(pOp + len)).ToString();
					len += 8; goto case OperandParams.InlineNone;
				// ldc.i4 prints its operand in signed decimal, but ldc.i8 prints its eight bytes
				// as unsigned uppercase hex, so -1 shows as FFFFFFFFFFFFFFFF.
				case OperandParams.InlineI8:
					str = str + " " + ((ulong)(pOp + len)).ToString("X");
					len += 8; goto case OperandParams.InlineNone;
				// Only the targets are printed, each as uppercase hex; the count itself is not.
				// Example: a count of 2 followed by targets 0x10 and 0x20 prints "switch 10 20".
				case OperandParams.InlineSwitch:
					// The count is read while len still points at it, and the step that follows
					// moves len to the first target.
					uint casesCount = (uint)(pOp + len);
					len+=4;
					// A count of zero runs no iterations and prints just the mnemonic. Each
					// iteration reads the target at the current len before stepping four bytes.
					for(uint i=0; i < casesCount; i++)
					{
						str = str + " " + ((uint)(pOp + len)).ToString("X");
						len+=4;
					}
					goto case OperandParams.InlineNone;
				// The one-byte count is consumed but not printed. It is followed by that many
				// two-byte values, each printed in hex.
				case OperandParams.InlinePhi:
					byte Nargs = (byte)(pOp + len);
					len++;
					// The loop counter is a byte like Nargs, and it stops at Nargs, which is at
					// most 255, so the counter never wraps.
					for(byte i=0;i<Nargs;i++)
					{
						str = str + " " + ((ushort)(pOp + len)).ToString("X");
						len += 2;
					}
					goto case OperandParams.InlineNone;
				// Unhandled kinds throw the same UnknownOperation exception as GetOperationLen, so
				// the two methods fail on the same opcodes.
				default:
					throw new ILMethodException(ILMethodException.Kind.UnknownOperation);
				// Only the text is returned; the operand length accumulated in len is discarded
				// here.
				case OperandParams.InlineNone:
					return str;
			}
		}
	}
}
