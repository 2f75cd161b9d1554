/*
 * Reads a method's IL into ProgramStep objects and simulates the evaluation stack along each
 * control path. GetSteps decodes the body into a list keyed by byte offset. Analyze starts
 * AnalyzeBranch at offset 0, which for each instruction records the incoming stack, pops inputs
 * with EvaluateOperationInput, computes pushed values with EvaluateOperationOutput and picks the
 * successor with MoveToNextInstruction. Each conditional target is walked by a nested call with
 * its own copies of the stack and of the local and field tables. Call targets come from the
 * operand or, for virtual calls, the receiver's known type, and the optional AnalyzeCall hook can
 * supply call results.
 */
using System;
using System.Collections;
using ManagedMD.Utils;

namespace ManagedMD
{
	/// <summary>
	/// Represents method that cannot be disassembled and analyzed.
	/// </summary>
	public class ILMethodException : Exception
	{
		/// <summary>
		/// Kind of failure; the constructor that takes only a message leaves it Undefined.
		/// </summary>
		public Kind ExceptionKind;

		/// <summary>
		/// Initializes a new instance of the <see cref="ManagedMD.ILMethodException"/> class
		/// </summary>
		public ILMethodException(Kind kind)
		{
			ExceptionKind = kind;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ManagedMD.ILMethodException"/> class
		/// </summary>
		public ILMethodException(string s) : base(s)
		{
			ExceptionKind = Kind.Undefined;
		}

		public ILMethodException(Kind kind, string s) : base(s)
		{
			ExceptionKind = kind;
		}

		public enum Kind
		{
			Undefined,
			NoManagedBody,
			Unverifiable,
			InternalError,
			UnknownOperation
		}
	}

	/// <summary>
	/// Analyzes the method body, analyzes the flow
	/// and provides arguments popped and pushed on the evaluation stack
	/// by each instruction in the method.
	/// </summary>
	public class ILMethod
	{
		internal class ProcessingNode
		{
			public ProgramStep m_ps;
			public int m_nDepth;
			public int m_nCount;

			public ProcessingNode(ProgramStep ps,int nDepth,int nCount)
			{
				m_ps=ps;
				m_nDepth=nDepth;
				m_nCount=nCount;
			}
		}

		/// <summary>
		/// Optional hook for newobj, call and callvirt once a target is resolved. When it returns
		/// true, obRetVal becomes the value of the pushed result; otherwise the result carries only
		/// its type. Being static, it applies to every ILMethod.
		/// </summary>
		public delegate bool AnalyzeCallDelegate(Method callTarget, StackElement[] args, ref object obRetVal);
		public static AnalyzeCallDelegate AnalyzeCall;

		// Stack element of the declared type of a field or an argument:
		const byte ElementTypeDeclared=ElementType.DFA_REF;
		// Return type assumed when the call signature is not known:
		const byte ElementTypeUnresolved=ElementType.DFA_ANY;

		/// <summary>
		/// Tested against Method.Flags in IsEarlyBoundCall; a target with this bit set is treated
		/// as early bound.
		/// </summary>
		const ushort MethodRTSpecialName=0x1000;
		
		Method m_Method;
		Module m_Module;

		/// <summary>
		/// Initializes a new instance of the <see cref="ManagedMD.ILMethod"/> class
		/// </summary>
		public ILMethod ( Method m )
		{
			m_Method=m;
			m_Module=m.Module;
			m_bBranchesHookedUp=false;
		}

        internal static void Assert (bool b, string s)
        {
            if (!b) {
                throw new Exception (s);
            }
        }

		/// <summary>
		/// Decodes the body from its first byte, one line per instruction: IL_, the hex offset from
		/// the body start, a tab and the DasmOperation text. Each step advances by GetOperationLen.
		/// Example: a 1-byte instruction at 0 and a 5-byte one after it give IL_0 and IL_1, and the
		/// next line is IL_6.
		/// </summary>
		public string Disassemble()
		{
			SubArray safecilBody = m_Method.Header.GetIL ();
			SafePointer baseAddress = new SafePointer(safecilBody._array, safecilBody._index);
			SafePointer IL = baseAddress;
			SafePointer end = new SafePointer(safecilBody._array, safecilBody._index+safecilBody._length);
			string result="";
			while (IL<end)
			{
				string asmLang=ILOperations.DasmOperation(IL, m_Module);
				result+=
					"IL_"+(IL-baseAddress).ToString("x")+"\t"+asmLang+Environment.NewLine;
				IL+=ILOperations.GetOperationLen(IL);
			}
			return result;
		}

		/// <summary>
		/// Builds a new ProgramStep for every instruction, keyed by its offset from the body start,
		/// so branch targets can be looked up by byte offset and enumeration is in address order.
		/// Each call makes new steps, separate from Method.ShallowSteps.
		/// </summary>
		public SortedList GetSteps()
		{
			SubArray safecilBody = m_Method.Header.GetIL ();
			SafePointer baseAddress = new SafePointer(safecilBody._array, safecilBody._index);
			SafePointer IL = baseAddress;
			SafePointer end = new SafePointer(safecilBody._array, safecilBody._index+safecilBody._length);
			SortedList sl=new SortedList();
			while (IL<end)
			{
				ProgramStep ps = new ProgramStep (IL-baseAddress, IL, m_Module);
				sl.Add(ps.Offset, ps);
				IL+=ILOperations.GetOperationLen(IL);
			}
			return sl;
		}

		bool m_bBranchesHookedUp;

		public void EnsureBranchesAreHookedUp()
		{
			if (m_bBranchesHookedUp)
				return;
			// The flag is set before linking, so each instance links its steps once and later
			// calls return immediately.
			m_bBranchesHookedUp=true;

			// Links the steps of ShallowSteps; steps built by GetSteps or Analyze get nothing
			// added to their Branches here.
			ProgramStep[] aSteps=m_Method.ShallowSteps;
			SortedList sl=new SortedList(aSteps.Length);
			for (int j=0;j<aSteps.Length; j++)
			{
				sl.Add(aSteps[j].Offset, aSteps[j]);
			}

			//Decorating block:
			for (int j=0; j<sl.Count; j++)
			{
				ProgramStep ps=(ProgramStep)sl.GetByIndex(j);
				// A step that does not end in a branch, throw or return is added as a predecessor
				// of the instruction right after it; conditional branches link both their targets
				// and the fall-through.
				bool bFallUntilNextInstruction=true;
				if (ps.Operation.Flow==ControlFlow.BRANCH)
				{
					// Targets are relative to the end of the branch: a short branch at offset 10
					// of length 2 with operand -6 targets 10+2-6 = 6.
					int nOffsetNextInstruction=ps.Offset+ps.Length;
					if (ps.Operation.Params==OperandParams.InlineBrTarget)
						nOffsetNextInstruction+=(int)ps.Operand;
					else
						nOffsetNextInstruction+=(sbyte)ps.Operand;
					bFallUntilNextInstruction=false;
					((ProgramStep)sl[nOffsetNextInstruction]).Branches.Add(ps);
				}
				else if (ps.Operation.Flow==ControlFlow.THROW)
				{
					bFallUntilNextInstruction=false;
				}
				else if (ps.Operation.Flow==ControlFlow.RETURN)
				{
					bFallUntilNextInstruction=false;
				}
				else if (ps.Operation.Flow==ControlFlow.BREAK)
					throw new ILMethodException ("ATTENTION: 'BREAK' control flow incurred!");
				else if (ps.Operation.Flow==ControlFlow.PHI)
					throw new ILMethodException ("ATTENTION: 'PHI' control flow incurred!");
				else if (ps.Operation.Flow==ControlFlow.COND_BRANCH)
				{
					// Conditional targets use the same end-relative rule, with a 4-byte or a
					// 1-byte signed operand.
					if 	(ps.Operation.Params==OperandParams.InlineBrTarget)
						((ProgramStep)sl[ps.Offset+ps.Length+(int)ps.Operand]).Branches.Add(ps);
					else
					if 	(ps.Operation.Params==OperandParams.ShortInlineBrTarget)
						((ProgramStep)sl[ps.Offset+ps.Length+(sbyte)ps.Operand]).Branches.Add(ps);
					else
					if (ps.Operation.Params==OperandParams.InlineSwitch)
					{
						// Each switch entry is cast from uint to int, so large values act as
						// negative, backward offsets; each target gets this step as a predecessor.
						foreach(uint ux in ps.Operands)
						{
							int x=(int)ux;
							((ProgramStep)sl[ps.Offset+ps.Length+x]).Branches.Add(ps);
						}
					}
					else
						throw new ILMethodException ("COND_BRANCH instruction with unknown operands incurred");
				}
				if (bFallUntilNextInstruction)
				{
					// A step that can fall through but is last in the method has no successor,
					// which is reported as an exception.
					if (j==sl.Count-1)
						throw new Exception("Fell through end of method");
					((ProgramStep)sl[ps.Offset+ps.Length]).Branches.Add(ps);
				}
			}
		}

		/// <summary>
		/// Arguments supplies known values for ldarg; when null or too short, ldarg falls back to
		/// the parameter's declared type. The walk starts at offset 0 with an empty stack and empty
		/// tables, and the result lists every step in offset order; steps no path reached were
		/// never marked Hit.
		/// </summary>
		public ProgramStep[] Analyze(PossibleStack Arguments)
		{
			PossibleStack currStack=new PossibleStack();
			Hashtable htLocals=new Hashtable(); //ILSignIndex->StackElement
			Hashtable htFields=new Hashtable(); //ProgramStep->StackElement
			SortedList sl=GetSteps();
			AnalyzeBranch(sl, Arguments, 0, currStack, htLocals, htFields);

			ProgramStep[] result=new ProgramStep[sl.Count];
			sl.Values.CopyTo(result, 0);

			return result;
		}

		/// <summary>
		/// Walks one path from Offset until MoveToNextInstruction returns false, changing
		/// CurrentStack, htLocals and htFields in place. Conditional targets met on the way are
		/// walked by nested calls before this path continues, so recursion deepens with each
		/// conditional branch along a path.
		/// </summary>
		public void AnalyzeBranch(
			SortedList ProgramSteps,
			PossibleStack Arguments, 
			int Offset, 
			PossibleStack CurrentStack,
			Hashtable htLocals,
			Hashtable htFields)
		{
			ArrayList alOperationInput=new ArrayList();
			ArrayList alOperationOutput=new ArrayList();

			if (CurrentStack==null)
				CurrentStack=new PossibleStack();

			ProgramStep CurrentStep=(ProgramStep)ProgramSteps[Offset];
			do
			{
				// The snapshot is taken before inputs are popped, so each entry of Stacks shows
				// the stack on entry. Its PreviousOffset still holds the offset of the instruction
				// that led here, which MoveToNextInstruction uses to recognise edges already
				// walked.
				PossibleStack psInstrSt=CurrentStack.Clone();
				CurrentStep.Stacks.Add(psInstrSt);

				CurrentStep.Hit=true;
				// From here on, CurrentStack carries this instruction's offset as the predecessor
				// for the next snapshot.
				CurrentStack.PreviousOffset=Offset;

				alOperationInput.Clear();
				EvaluateOperationInput(alOperationInput,CurrentStep, CurrentStack);

				alOperationOutput.Clear();
				// psInstrSt receives CallTarget and NewObj for calls; pushed values collect in
				// alOperationOutput and then go onto CurrentStack in list order.
				EvaluateOperationOutput(CurrentStep, psInstrSt, alOperationInput, alOperationOutput, htLocals, htFields, Arguments);

				foreach (StackElement se in alOperationOutput)
					CurrentStack.Elements.Push(se);

				//Move to the next instruction:
				if (MoveToNextInstruction(
					ProgramSteps,
					Arguments,
					ref Offset,
					ref CurrentStep,
					CurrentStack,
					htLocals,
					htFields)==false)
					break;
			} while (true);
		}

		/// <summary>
		/// Moves Offset and CurrentStep to the successor on this path and returns true. It returns
		/// false when the path ends: on return, on a throw with no covering try block, or when a
		/// branch leads to a step already entered from that same branch.
		/// </summary>
		private bool MoveToNextInstruction(
			SortedList ProgramSteps,
			PossibleStack Arguments, 
			ref int Offset, 
			ref ProgramStep CurrentStep,
			PossibleStack CurrentStack,
			Hashtable htLocals,
			Hashtable htFields
			)
		{
			// 1. Special cases:
			if (CurrentStep.Operation.Flow==ControlFlow.NEXT
				|| CurrentStep.Operation.Flow==0
				|| CurrentStep.Operation.Flow==ControlFlow.CALL
				|| CurrentStep.Operation.Flow==ControlFlow.COND_BRANCH
				|| CurrentStep.Operation.Flow==ControlFlow.BRANCH)
			{
				// Offset is moved past the instruction first, because branch operands are relative
				// to the next instruction's address.
				Offset=Offset+CurrentStep.Length;
			}

			if (CurrentStep.Operation.Flow==ControlFlow.BRANCH)
			{
				if 	(CurrentStep.Operation.Params==OperandParams.InlineBrTarget)
					Offset=Offset+(int)CurrentStep.Operand;
				else
					Offset=Offset+(sbyte)CurrentStep.Operand;
			}
			if (CurrentStep.Operation.Flow==ControlFlow.BREAK)
				throw new ILMethodException ("ATTENTION: 'BREAK' control flow incurred!");
			if (CurrentStep.Operation.Flow==ControlFlow.PHI)
				throw new ILMethodException ("ATTENTION: 'PHI' control flow incurred!");
			if (CurrentStep.Operation.Flow==ControlFlow.COND_BRANCH)
			{
				if 	(CurrentStep.Operation.Params==OperandParams.InlineBrTarget)
				{
					int branchOffset=Offset+(int)CurrentStep.Operand;
					// Each edge is walked once: a target that already holds a snapshot whose
					// PreviousOffset is this branch's offset was reached by this edge before,
					// which keeps loops finite.
					bool bHit=false;
					foreach(PossibleStack ps in ((ProgramStep)ProgramSteps[branchOffset]).Stacks)
					{
						if (ps.PreviousOffset==Offset-CurrentStep.Length)
						{
							bHit=true;
						}
					}
					if (!bHit)
					{
						// The branch path gets copies of the stack and of both tables, so its
						// stores don't reach the fall-through path walked after it returns.
						PossibleStack ps=CurrentStack.Clone();
						ps.PreviousOffset=CurrentStep.Offset;
						AnalyzeBranch(ProgramSteps, Arguments, branchOffset, ps, (Hashtable)htLocals.Clone(), (Hashtable)htFields.Clone());
					}
				}
				else
					if 	(CurrentStep.Operation.Params==OperandParams.ShortInlineBrTarget)
				{
					int branchOffset=Offset+(sbyte)CurrentStep.Operand;
					bool bHit=false;
					foreach(PossibleStack ps in ((ProgramStep)ProgramSteps[branchOffset]).Stacks)
					{
						if (ps.PreviousOffset==Offset-CurrentStep.Length)
						{
							bHit=true;
						}
					}
					if (!bHit)
					{
						PossibleStack ps=CurrentStack.Clone();
						ps.PreviousOffset=CurrentStep.Offset;
						AnalyzeBranch(ProgramSteps, Arguments, branchOffset, ps, (Hashtable)htLocals.Clone(), (Hashtable)htFields.Clone());
					}
				}
				else
					if (CurrentStep.Operation.Params==OperandParams.InlineSwitch)
				{
					// Each switch case is treated as a separate conditional target; the
					// fall-through after the table is then followed by this path.
					foreach(uint ux in CurrentStep.Operands)
					{
						int x=(int)ux;
						int branchOffset=Offset+x;
						bool bHit=false;
						foreach(PossibleStack ps in ((ProgramStep)ProgramSteps[branchOffset]).Stacks)
						{
							if (ps.PreviousOffset==Offset-CurrentStep.Length)
							{
								bHit=true;
							}
						}
						if (!bHit)
						{
							PossibleStack ps=CurrentStack.Clone();
							ps.PreviousOffset=CurrentStep.Offset;
							AnalyzeBranch(ProgramSteps, Arguments, branchOffset, ps, (Hashtable)htLocals.Clone(), (Hashtable)htFields.Clone());
						}
					}
				}
				else
					throw new ILMethodException ("COND_BRANCH instruction with unknown operands incurred");
			}
			if (CurrentStep.Operation.Flow==ControlFlow.THROW)
			{
				if (m_Method.ExceptionClauses==null || m_Method.ExceptionClauses.Length==0)
					return false;
				// try to find innermost try block:
				ExceptionHandlingClause CurrentClause=new ExceptionHandlingClause();
				foreach(ExceptionHandlingClause EHC in m_Method.ExceptionClauses)
				{
					// Keeps the clause with the largest try start that covers the throw, which is
					// taken as the innermost one. The try range ends before TryOffset+TryLength.
					if (EHC.TryOffset<=CurrentStep.Offset
						&& EHC.TryOffset+EHC.TryLength>CurrentStep.Offset
						&& EHC.TryOffset>=CurrentClause.TryOffset)
						CurrentClause=EHC;
				}
				if (CurrentClause.TryOffset==0 && CurrentClause.TryLength==0)
					return false;
				// Control moves to the handler without stepping past the throw. The throw case in
				// EvaluateOperationOutput pushed the thrown value back, so the handler starts with
				// it on the stack.
				Offset=(int)CurrentClause.HandlerOffset;
			}
			if (CurrentStep.Operation.Flow==ControlFlow.RETURN)
			{
				return false;
			}

			// 2. Find stack that contains predecessor
			ProgramStep nextStep=(ProgramStep)ProgramSteps[Offset];
			{
				// Only branches can stop the walk here: if the successor already holds a snapshot
				// entered from this branch, the path repeats an earlier walk and ends. For a
				// conditional branch this checks the fall-through edge.
				bool bOldParent=false;
				// Exit from the cycle:
				if (CurrentStep.Operation.Flow==ControlFlow.COND_BRANCH
					|| CurrentStep.Operation.Flow==ControlFlow.BRANCH)
				{
					foreach (PossibleStack ps in nextStep.Stacks)
					{
						if (ps.PreviousOffset==CurrentStep.Offset)
						{
							bOldParent=true;
							break;
						}
					}
					if (bOldParent)
						return false;
				}
				CurrentStep=nextStep;
				return true;
			}
		}

		/// <summary>
		/// Pops one element per StackPop entry into alOpInput, topmost first, so alOpInput[0] is
		/// the former top. An entry of 19 pops a count taken from the call operand's signature:
		/// ArgCount for newobj, Pops otherwise. When the stack runs out, popping stops early
		/// instead of failing.
		/// </summary>
		private void EvaluateOperationInput(ArrayList alOpInput, ProgramStep CurrentStep, PossibleStack CurrentStack)
		{
			if (CurrentStep.Operation.StackPop == null) {
                return;
            }
            foreach (byte curPop in CurrentStep.Operation.StackPop) {
                if (curPop == 19) {
                    uint nArgCount = 0;
                    // The signature count is used only when the raw operand is a uint; otherwise
                    // this entry pops nothing.
                    if (CurrentStep.RawOperand != null && 
                        CurrentStep.RawOperand is uint) {
                        Signature sig = null;
                        Method mdef = CurrentStep.Operand as Method;
                        if (mdef == null) {
                            sig = CurrentStep.Operand as Signature;
                        } else {
                            // A method spec is resolved to the method it refers to, and that
                            // method's Sig gives the count.
                            if (mdef.IsMethodSpec) {
								mdef=(Method)mdef.ResolveReference();
                            }
                            sig = mdef.Sig;
                        }
                        if (CurrentStep.Operation.OpCode == ILOpCodes.CEE_NEWOBJ) {
                            nArgCount = sig.ArgCount;
                        } else {
                            nArgCount = sig.Pops;
                        }
                        while (nArgCount != 0) {
                            if (CurrentStack.Count == 0) {
                                break;
                            }
                            StackElement se = (StackElement)CurrentStack.Elements.Pop();

                            alOpInput.Add(se);
                            nArgCount--;
                        }
                    }
                } else {
                    // An empty stack ends input evaluation, so the remaining pop entries are
                    // skipped.
                    if (CurrentStack.Elements.Count == 0) {
                        return;
                    }
                    StackElement se = (StackElement)CurrentStack.Elements.Pop();
                    alOpInput.Add(se);
                }
            }
            return;
	    }

		// Reverses input
		StackElement[] ReverseArgs(ArrayList input)
		{
			// Input arrives top first, and reversing puts the first-pushed value at index 0.
			// Example: pushing a then b pops as [b, a] and returns [a, b], so for an instance call
			// args[0] is the receiver.
			int nArg=input.Count;
			StackElement[] args=new StackElement[nArg];
			for (int j=0;j<input.Count;j++)
				args[--nArg]=(StackElement)input[j];
			return args;
		}

		// Pushes
		public void EvaluateOperationOutput(
			ProgramStep CurrentStep, 
			PossibleStack instrStack,
			ArrayList input, 
			ArrayList output, 
			Hashtable htLocals,
			Hashtable htFields,
			PossibleStack Arguments)
		{
			// Computes the values the instruction pushes, in push order, into output, and updates
			// htLocals and htFields for stores. input is in pop order, so input[0] is the former
			// top. Opcodes without a case push one Unknown per non-void StackPush entry.
			Param pDef=null;
			Field fDef=null;
			int intArg=0;
			int argNumber=0;
			object ArgIndex=0;
			switch (CurrentStep.Operation.OpCode)
			{
				
				case ILOpCodes.CEE_DUP:
					// dup pushes the popped value twice; with an empty stack both copies are
					// Unknown.
					output.Add(input.Count>0?(StackElement)input[0]:StackElement.Unknown);
					output.Add(input.Count>0?(StackElement)input[0]:StackElement.Unknown);
					break;
				case ILOpCodes.CEE_LDLOC_0:
				case ILOpCodes.CEE_LDLOC_1:
				case ILOpCodes.CEE_LDLOC_2:
				case ILOpCodes.CEE_LDLOC_3:
				case ILOpCodes.CEE_LDLOC_S:
				case ILOpCodes.CEE_LDLOC:
					switch (CurrentStep.Operation.OpCode)
					{
						case ILOpCodes.CEE_LDLOC_0:
							ArgIndex=0;
							break;
						case ILOpCodes.CEE_LDLOC_1:
							ArgIndex=1;
							break;
						case ILOpCodes.CEE_LDLOC_2:
							ArgIndex=2;
							break;
						case ILOpCodes.CEE_LDLOC_3:
							ArgIndex=3;
							break;
						default:
							ArgIndex=CurrentStep.Operand;
							break;
					}
					// A local is known only if it was stored earlier on this path; its key is the
					// opcode's implicit number or the operand.
					output.Add(htLocals.ContainsKey(ArgIndex)?(StackElement)htLocals[ArgIndex]:StackElement.Unknown);
					break;


				// Stores keep the popped element itself; a store on an empty stack is ignored.
				case ILOpCodes.CEE_STLOC_0:
					if (input.Count>0)
						htLocals[0]=input[0];
					break;
				case ILOpCodes.CEE_STLOC_1:
					if (input.Count>0)
						htLocals[1]=input[0];
					break;
				case ILOpCodes.CEE_STLOC_2:
					if (input.Count>0)
						htLocals[2]=input[0];
					break;
				case ILOpCodes.CEE_STLOC_3:
					if (input.Count>0)
						htLocals[3]=input[0];
					break;
				case ILOpCodes.CEE_STLOC:
				case ILOpCodes.CEE_STLOC_S:
					if (input.Count>0)
						htLocals[CurrentStep.Operand]=input[0];
					break;

				case ILOpCodes.CEE_LDFLD:
				case ILOpCodes.CEE_LDSFLD:
					fDef=CurrentStep.Operand as Field;
					// Fields are keyed by Field alone, not by object, so a store on one object is
					// seen by loads of that field from any object on the same path. A field not
					// stored yet pushes an element of its declared return type.
					if (htFields.Contains(fDef))
					{
						output.Add(htFields[fDef]);
					}
					else
					{
						output.Add(new StackElement (ElementTypeDeclared, fDef.ReturnType));
					}
					break;
				case ILOpCodes.CEE_STFLD:
				case ILOpCodes.CEE_STSFLD:
					fDef=CurrentStep.Operand as Field;
					// The stored value is the top of stack, input[0]; for an instance store the
					// object below it plays no part.
					htFields[fDef]=input[0];
					break;

				case ILOpCodes.CEE_LDARG_0:
				case ILOpCodes.CEE_LDARG_1:
				case ILOpCodes.CEE_LDARG_2:
				case ILOpCodes.CEE_LDARG_3:
				case ILOpCodes.CEE_LDARG_S:
				case ILOpCodes.CEE_LDARG:
					switch (CurrentStep.Operation.OpCode)
					{
						case ILOpCodes.CEE_LDARG_0:
							argNumber=0;
							break;
						case ILOpCodes.CEE_LDARG_1:
							argNumber=1;
							break;
						case ILOpCodes.CEE_LDARG_2:
							argNumber=2;
							break;
						case ILOpCodes.CEE_LDARG_3:
							argNumber=3;
							break;
						case ILOpCodes.CEE_LDARG_S:
							argNumber=(byte)CurrentStep.Operand;
							break;
						default:
							argNumber=(int)CurrentStep.Operand;
							break;
					}
					// The same number indexes Params and Arguments; an Arguments element at that
					// index is cloned and pushed.
					pDef=m_Method.Params[argNumber];
					if (Arguments!=null && Arguments.Elements.Count>argNumber)
					{
						StackElement se=(StackElement)Arguments.Elements.ToArray()[argNumber];
						output.Add(se.Clone());
					}
					else
					{
						output.Add(new StackElement (ElementTypeDeclared, pDef.Type));
					}
					break;
				// Argument stores only look up the parameter; the value is not recorded, so later
				// loads still read Arguments or the declared type.
				case ILOpCodes.CEE_STARG_S:
					pDef=m_Method.Params[(byte)CurrentStep.Operand];
					break;
				case ILOpCodes.CEE_STARG:
					pDef=m_Method.Params[(int)CurrentStep.Operand];
					break;

				case ILOpCodes.CEE_LDC_I4_S:
				case ILOpCodes.CEE_LDC_I4:
					// Constants keep their value, so later steps and AnalyzeCall can see it.
					output.Add(new StackElement (ElementType.I4, null, CurrentStep.Operand));
					break;
				case ILOpCodes.CEE_LDC_I4_M1:
				case ILOpCodes.CEE_LDC_I4_0:
				case ILOpCodes.CEE_LDC_I4_1:
				case ILOpCodes.CEE_LDC_I4_2:
				case ILOpCodes.CEE_LDC_I4_3:
				case ILOpCodes.CEE_LDC_I4_4:
				case ILOpCodes.CEE_LDC_I4_5:
				case ILOpCodes.CEE_LDC_I4_6:
				case ILOpCodes.CEE_LDC_I4_7:
				case ILOpCodes.CEE_LDC_I4_8:
					switch (CurrentStep.Operation.OpCode)
					{
						case ILOpCodes.CEE_LDC_I4_M1:
							intArg=-1;
							break;
						case ILOpCodes.CEE_LDC_I4_0:
							intArg=0;
							break;
						case ILOpCodes.CEE_LDC_I4_1:
							intArg=1;
							break;
						case ILOpCodes.CEE_LDC_I4_2:
							intArg=2;
							break;
						case ILOpCodes.CEE_LDC_I4_3:
							intArg=3;
							break;
						case ILOpCodes.CEE_LDC_I4_4:
							intArg=4;
							break;
						case ILOpCodes.CEE_LDC_I4_5:
							intArg=5;
							break;
						case ILOpCodes.CEE_LDC_I4_6:
							intArg=6;
							break;
						case ILOpCodes.CEE_LDC_I4_7:
							intArg=7;
							break;
						case ILOpCodes.CEE_LDC_I4_8:
							intArg=8;
							break;
					}
					output.Add(new StackElement (ElementType.I4, null, intArg));
					break;
				case ILOpCodes.CEE_LDC_I8:
					output.Add(new StackElement (ElementType.I8, null, CurrentStep.Operand));
					break;
				case ILOpCodes.CEE_LDC_R4:
					output.Add(new StackElement (ElementType.R4, null, CurrentStep.Operand));
					break;
				case ILOpCodes.CEE_LDC_R8:
					output.Add(new StackElement (ElementType.R8, null, CurrentStep.Operand));
					break;
				case ILOpCodes.CEE_LDNULL:
					// null is an OBJECT element with no type and a null value.
					output.Add(new StackElement(ElementType.OBJECT, null, null));
					break;
				case ILOpCodes.CEE_LDSTR:
					output.Add(new StackElement(ElementType.STRING, null, CurrentStep.Operand));
					break;
				case ILOpCodes.CEE_NEWOBJ:
					// Arguments:
					StackElement[] args=ReverseArgs(input);

					// Callee's name:
					instrStack.CallTarget=ResolveCallTarget(CurrentStep, args);
					// Marks this step's snapshot so a construction can be told apart from an
					// ordinary call.
					instrStack.NewObj=true;

					object retVal=null;
					bool bIsRetVal=false;
					if (AnalyzeCall!=null && instrStack.CallTarget!=null)
						bIsRetVal=AnalyzeCall(instrStack.CallTarget, args, ref retVal);
					// The new object takes the call target's Type, or none when no target was
					// resolved.
					Type retType=instrStack.CallTarget==null?null:instrStack.CallTarget.Type;
					if (bIsRetVal)
						output.Add(new StackElement(ElementType.OBJECT, retType, retVal));
					else
						output.Add(new StackElement(ElementType.OBJECT, retType));
					break;
				case ILOpCodes.CEE_THROW:
					output.Add(input[0]);
					break;
				case ILOpCodes.CEE_LDFTN:
				case ILOpCodes.CEE_LDVIRTFTN:
				case ILOpCodes.CEE_CALL:
				case ILOpCodes.CEE_CALLVIRT:
					if (CurrentStep.Operation.OpCode==ILOpCodes.CEE_LDFTN
						|| CurrentStep.Operation.OpCode==ILOpCodes.CEE_LDVIRTFTN)
					{
						// Load function first argument:
						output.Add(StackElement.Unknown);
					}

					// Arguments:
					StackElement[] argsc=ReverseArgs(input);

					// Callee's name:
					instrStack.CallTarget=ResolveCallTarget(CurrentStep, argsc);

					// ldftn and ldvirtftn only load the pointer pushed above; nothing is called.
					if (CurrentStep.Operation.OpCode==ILOpCodes.CEE_LDFTN
						|| CurrentStep.Operation.OpCode==ILOpCodes.CEE_LDVIRTFTN)
						break;

					object retValC=null;
					bool bIsRetValC=false;
					if (AnalyzeCall!=null && instrStack.CallTarget!=null)
						bIsRetValC=AnalyzeCall(instrStack.CallTarget, argsc, ref retValC);

					// What will be returned:
					byte type=ElementTypeUnresolved;
					Signature comSig=null;
					// The return type is read from signature element 2, or 3 for a method spec; a
					// Signature operand leaves the type unresolved, so the result has no Type.
					int offset=2;

					if (CurrentStep.Operand is Signature)
					{
						comSig=(Signature)CurrentStep.Operand;
					}
					else if (CurrentStep.Operand is Method)
					{
						Method mDef=(Method)CurrentStep.Operand;
						if (mDef.IsMethodSpec)
						{
							mDef=(Method)mDef.ResolveReference();
							comSig=mDef.Sig;
							offset=3;
							type=(byte)comSig.Elements[offset].Value;
						}
						else
						{
							comSig=mDef.Sig;
							type=(byte)comSig.Elements[offset].Value;
						}
					}


					Type retTypeC=null;
					// For a value type or class return, the next element is a token that the
					// module turns into a Type.
					if (type==ElementType.VALUETYPE || type==ElementType.CLASS)
					{
						retTypeC=m_Module.GetType(comSig.Elements[offset+1].Value);
					}

					// Void calls push nothing; every other return is pushed as an OBJECT element,
					// whatever its element type.
					if (type==ElementType.VOID)
						break;

					if (bIsRetValC)
						output.Add(new StackElement(ElementType.OBJECT, retTypeC, retValC));
					else
						output.Add(new StackElement(ElementType.OBJECT, retTypeC));
					break;

				// Pushes and pops not defined in the operation table:
				default:
					if (CurrentStep.Operation.StackPush==null)
						return;
					// An entry of 19 maps to the unresolved type, which is not void, so it still
					// pushes one Unknown.
					foreach(byte Push in CurrentStep.Operation.StackPush)
					{
						byte pushType=ElementTypeUnresolved;
						if (Push!=19)
							pushType=Push;
						if (pushType!=ElementType.VOID)
							output.Add(StackElement.Unknown);
					}
					break;
			}
		}

		/// <summary>
		/// True for targets without HASTHIS, for ldftn, for targets with the MethodRTSpecialName
		/// bit and for call with a resolved target, as well as for signature operands without
		/// HASTHIS and for newobj. Other cases, such as callvirt or ldvirtftn on an instance
		/// target, return false and are resolved through the receiver.
		/// </summary>
		public static bool IsEarlyBoundCall(ProgramStep ps, Method mTarget)
		{
			if (mTarget!=null)
			{
				if ((mTarget.Sig.Flags & Signature.Constants.HASTHIS)==0)
					return true;

				if (ps.Operation.OpCode==ILOpCodes.CEE_LDFTN)
					return true;

				if ((mTarget.Flags & MethodRTSpecialName)!=0)
					return true;

				if (ps.Operation.OpCode==ILOpCodes.CEE_CALL)
					return true;
			}

			if 	(ps.Operand is Signature && (((Signature)ps.Operand).Flags & Signature.Constants.HASTHIS)==0)
				return true;

			if 	(ps.Operation.OpCode==ILOpCodes.CEE_NEWOBJ)
				return true;

			return false;
		}

		/// <summary>
		/// Resolves the operand to its definition, then for late-bound calls tries to find the
		/// method on the receiver's type.
		/// </summary>
		static Method ResolveCallTarget(ProgramStep ps, StackElement[] args)
		{
			Method mTarget=ps.Operand as Method;
			if (mTarget!=null)
				mTarget=(Method)mTarget.ResolveReference();
			if (IsEarlyBoundCall(ps, mTarget))
				return mTarget;
			return TryToResolveLateBoundCallTarget(mTarget, args);
		}

		static Method TryToResolveLateBoundCallTarget(Method m, StackElement[] args)
		{
			// args[0] is the receiver after ReverseArgs; without a typed receiver the declared
			// target is kept.
			if (args==null || args.Length==0 || args[0].Type==null)
				return m;
			Type to=(Type)args[0].Type.ResolveReference();
			if (to.IsTypeSpec) //Don't want to bother with type specs at all
				return m;
			// FindMethod on the receiver's resolved type picks the matching method there; when it
			// finds none, the declared target stands.
			Method found=to.FindMethod(m);
			if (found==null)
				return m;
			return found;
		}
	}
}
