namespace ManagedMD {
using System;
using System.Collections;

/// <summary>
/// One evaluation-stack slot: a kind byte, an optional type and an optional known value. Bits 0-7
/// of m_flags hold the kind and bit 8 (0x100) holds ValueKnown.
/// </summary>
public class StackElement {
    private uint   m_flags;
    private Type   m_type;
    private object m_value;
      
    // singleton value that denotes unknown stack element
    private static StackElement s_unknown;
    public static StackElement Unknown 
    {
        get 
        {
            // Created on first use, and every caller then shares this one instance. That is why
            // each setter compares against it.
            if (s_unknown == null)
            {
                s_unknown = new StackElement();
            }
            return s_unknown;
        }
    }

    // Note that s_unknown is not immutable because certain
    // properties (such as Val) can be set.  We check for
    // this case and throw if anybody tries to make a modification.
    
    private StackElement() 
    {
        // These setters run before s_unknown is assigned, so the Unknown guard inside them does
        // not trip here.
        Kind       = ElementType.DFA_ANY;
        ValueKnown = false;
        Type       = null;
        m_value    = null;
    }

    public StackElement(byte kind, Type type)
    {
        Kind       = kind;
        ValueKnown = false;
        Type       = type;
        // The field is written directly rather than through Val, so ValueKnown stays false.
        m_value    = null;
    }

    public StackElement(byte kind, Type type, Object val)
    {
        Kind       = kind;
        Type       = type;
        Val        = val; // set Val property so that ValueKnown is set
    }

    public StackElement Clone()
    {
        // Unknown is handed back as itself so that identity checks against the singleton keep
        // working. Other elements get a new object that shares the same Type and Val references.
        if (this == s_unknown)
            return s_unknown;
        StackElement copy = new StackElement();
        copy.Kind       = Kind;
        copy.Type       = Type;
        copy.Val        = Val;
        copy.ValueKnown = ValueKnown;
        return copy;
    }
    
    public byte Kind
    {
        get { return (byte)(m_flags & 0xff); } 
        set {
            if (this == s_unknown)
                throw new Exception("can't modify \"Unknown\" StackElement");
            // Only the low byte is replaced, which keeps the ValueKnown bit. Example: flags 0x1A5
            // with kind set to 0x07 become 0x107.
            m_flags &= 0xffffff00;
            m_flags |= (0xffu & value);
        }
    }
    
    public bool ValueKnown
    {
        get { return (m_flags & 0x100) == 0x100;}
        set {
            if (this == s_unknown)
                throw new Exception("can't modify \"Unknown\" StackElement");
            if (value)
                m_flags |= 0x100;
            else
                m_flags &= ~0x100u;
        }
    }

    public object Val 
    {
        get { return m_value; }
        set {
            if (this == s_unknown)
                throw new Exception("can't modify \"Unknown\" StackElement");
            m_value = value;
            ValueKnown = true;
        }
    }
    
    public Type Type 
    { 
        get { return m_type; }
        set {
            if (this == s_unknown)
                throw new Exception("can't modify \"Unknown\" StackElement");
            m_type = value;
        } 
    }

    public override string ToString()
    {
        System.Text.StringBuilder s = new System.Text.StringBuilder();
        // Kind is used as an index into ElementType.Names, so it must fall inside that table.
        s.Append(ElementType.Names[Kind]);
        if (Type != null)
            s.Append(" ").Append(Type.ToString());
        if (ValueKnown)
            s.Append(" (value=").Append(Val).Append(")");
        return s.ToString();
    }
}

/// <summary>
/// One possible evaluation stack reaching an instruction. The list is created only when first
/// needed.
/// </summary>
public class PossibleStack 
{
    private Stack m_Elements;

    public int   PreviousOffset;
    
    // When a valid call is made, CallTarget will be set to the Method that
    // is being called.  If we are unable to to find a consistent call or
    // can't parse the arguments for some reason, this property will be
    // null.
    public Method CallTarget; 

    // Set by newobj, which creates |this| rather than popping it.
    public bool NewObj;

    public PossibleStack() 
    {
    }

    public PossibleStack Clone() 
    {
        PossibleStack res = new PossibleStack();
        
        // Stack.Clone is shallow, so both stacks share the same StackElement objects.
        if (m_Elements != null)
            res.m_Elements = (Stack)m_Elements.Clone(); 
        res.PreviousOffset = PreviousOffset;
        return res;
    }

    public Stack Elements 
    {
        get 
        {
            if (m_Elements == null)
                // 
                // 99% of stacks have less than two elements, so that's what we
                // set the default capacity to.
                m_Elements = new Stack(2);
            return m_Elements; 
        }
    }

    public int Count 
    {
        get 
        {
            // Reads the count without allocating the list.
            if (m_Elements == null)
                return 0;
            return m_Elements.Count; 
        }
    }

    // assumes CallTarget has already been set
    //
    // returns an array of StackElements in the order they'd be pushed for the call
    // note that the coder must handle resolving the |this| object if the method
    // is not static.
    //
    // returns null if CallTarget is null, or if it can't figure out
    // the stack for the call
    public StackElement[] GetCallArgs() 
    {
        if (CallTarget == null)
            return null;
        // An instance method needs one extra slot for |this|. Example: two declared arguments give
        // argcount 3.
        uint argcount = (uint)CallTarget.Sig.ArgCount;
        if (!CallTarget.IsStatic() && !NewObj) 
            argcount += 1u; // add |this| pointer to the argcount
        
        // we pop the stack, so we clone argcount items
        Stack elements = null;
        if (argcount > 0) 
        {
            // Too few elements yields null rather than a partial array.
            if (Count < argcount)
                return null;
            // Popping from a copy leaves this stack unchanged.
            elements = (Stack)m_Elements.Clone();
        }

        // With argcount 0, elements stays null and the loop never runs, so an empty array is
        // returned.
        StackElement[] retval = new StackElement[(int)argcount];
        while (argcount > 0)
        {
            argcount -= 1u;
            // Pops come off top first, so the array is filled from the end. Example: pushes of
            // this, a, b give [this, a, b].
            retval[(int)argcount] = (StackElement)elements.Pop();
        }
        
        return retval;
    }    
}

/// <summary>
/// One decoded IL instruction: its offset, byte length, operands, the stacks that may reach it, and
/// the steps that branch to it.
/// </summary>
public class ProgramStep 
{
    private int m_Offset;
    private ILOperation m_Operation;
    private Object m_Operand;
    private Object m_RawOperand; // this is a key used to index
    // into collections, used to set up branches
    private uint[] m_Operands; // used for switch and phi statements
    private ArrayList m_stacks; // possible stacks
    private int m_Length;
    private ArrayList m_branches; // Program Steps that branch to this point
        
    public CallSite CallSite; // may be null

    public bool Hit; // used for offline analysis
        
    // Constructor
    public ProgramStep(int offset, Utils.SafePointer pOp, Module module)
    {
        m_Offset = offset;
        m_Operand = null;
        m_RawOperand = null;
        m_Operands = null;
        CallSite = null;
        int opcode;
        // A byte at or above 0xF8 is read as the first byte of a two-byte opcode. Example: bytes
        // FE 01 map to table index 0x101.
        if ((byte)pOp < 0xF8)
        {
            opcode = (byte)pOp;
            m_Length = 1;
        } 
        else // two-byte opcode
        {
            opcode = 0x100 + (byte)(pOp + 1);
            m_Length = 2;
        }
        // Every index reachable here, up to 0x1FF, needs an entry in the table.
        m_Operation = ILOperations.Operations[opcode];
        // Operands are read at pOp + m_Length, so m_Length must hold the opcode size before this
        // call.
        ParseOperands(pOp, module);
    }

    // Read-only properties
    public int Offset 
    {
        get { return m_Offset; }
    }
    
    public int Length
    {
        get { return m_Length; }
    }

    public ILOperation Operation 
    {
        get { return m_Operation; }
    }

    public Object Operand 
    {
        get { return m_Operand; }
    }
    
    public uint[] Operands
    {
        get { return m_Operands; }
    }

    public Object RawOperand
    {
        get { return m_RawOperand; }
    }
    
    public ArrayList Stacks 
    {
        get 
        {
            if (m_stacks == null)
                // 
                // 95% of stacks have less than three elements
                //
                m_stacks = new ArrayList(3); // add them
            return m_stacks;
        }
    }

    public ArrayList Branches 
    {
        get 
        {
            if (m_branches == null)
                // 
                // 95% of branch counts are 2 or less
                //
                m_branches = new ArrayList(2);
            return m_branches;
        }
    } // Read-only properties
    
    // Helper functions
    
    // Sets operands based on m_Operation.Params
    // The if statement switches between InlineVar/InlineI and the Switch/Phi statements
    void ParseOperands(Utils.SafePointer pOp, Module module)
    {
        OperandParams param = m_Operation.Params; 
        bool shortinline = ((param & OperandParams.ShortInline) != 0);
        switch (param & OperandParams.PrimaryMask)
        {
        case OperandParams.InlineVar:
            if (shortinline)
            {
                m_Operand = (byte)(pOp + m_Length);
                m_Length++;
            } 
            else 
            {
                m_Operand = (ushort)(pOp + m_Length);
                m_Length += 2;
            }
            break;
        case OperandParams.InlineI:
        case OperandParams.InlineBrTarget:
            if (shortinline) 
            { 
                // cast to sbyte for SIGNED value
                m_Operand = (sbyte)(byte)(pOp + m_Length);
                m_Length++;
            } else
            {
                // Going through uint keeps the sign of the 4-byte value. Example: 0xFFFFFFFE gives
                // -2.
                m_Operand = (int)(uint)(pOp + m_Length);
                m_Length += 4;
            }
            break;
        case OperandParams.InlineMethod: 
            // The raw token is kept for use as a key. Without a module, control jumps to the
            // InlineRVA case, which stores the token as the operand.
            m_RawOperand = (uint)(pOp + m_Length);
            if (module != null) 
            {
                m_Operand = module.GetMethod((uint)m_RawOperand);
                // Length is advanced only in this branch because the InlineRVA case adds its own
                // 4. Moving the increment outside the if would count the token twice.
                m_Length += 4;
            }
            else
                goto case OperandParams.InlineRVA;
            break;
        case OperandParams.InlineField:
            m_RawOperand = (uint)(pOp + m_Length);
            if (module != null)
            {
                m_Operand = module.GetField((uint)m_RawOperand);
                m_Length += 4;
            }
            else
                goto case OperandParams.InlineRVA;
            break;
        case OperandParams.InlineType:
            m_RawOperand = (uint)(pOp + m_Length);
            if (module != null)
            {
                m_Operand = module.GetType((uint)m_RawOperand);
                m_Length += 4;
            }
            else
                goto case OperandParams.InlineRVA;
            break;
        case OperandParams.InlineString:
            m_RawOperand = (uint)(pOp + m_Length);
            if (module != null)
            {
                m_Operand = module.GetUserString((uint)m_RawOperand);
                m_Length += 4;
            }
            else
                goto case OperandParams.InlineRVA;
            break;
        case OperandParams.InlineSig:
            m_RawOperand = (uint)(pOp + m_Length);
            if (module != null)
            {
                m_Operand = module.GetSignature((uint)m_RawOperand);
                m_Length += 4;
            }
            else
                goto case OperandParams.InlineRVA;
            break;
        case OperandParams.InlineRVA:
        case OperandParams.InlineTok:
            m_Operand = (uint)(pOp + m_Length); 
            m_Length += 4;
            break;
        case OperandParams.InlineR:
            if (shortinline)
            {
                // reinterpret the bits as a float
                m_Operand = BitConverter.ToSingle(BitConverter.GetBytes((uint)(pOp + m_Length)), 0);
                m_Length += 4;
            } else 
            {
                m_Operand = BitConverter.Int64BitsToDouble((long)(ulong)(pOp + m_Length));
                m_Length += 8;
            }
            break; 
        case OperandParams.InlineI8:
            m_Operand = (ulong)(pOp + m_Length);
            m_Length += 8;
            break;
        // The layout is a 4-byte count N followed by N 4-byte targets. Example: N = 3 on a
        // one-byte opcode gives length 1 + 4 + 12 = 17.
        case OperandParams.InlineSwitch:
            m_Operand = (uint)(pOp + m_Length);
            m_Length += 4;
            ArrayList ints = new ArrayList();
            for (uint i = 0; i < (uint)m_Operand; i++) 
            {
                ints.Add((uint)(pOp + m_Length));
                m_Length += 4;
            }
            m_Operands = (uint[])ints.ToArray(typeof(uint));
            break;
        case OperandParams.InlinePhi:
            m_Operand = (uint)(byte)(pOp + m_Length);
            m_Length += 1;
            ints = new ArrayList();
            for (byte i = 0; i < (uint)m_Operand; i++) 
            {
                ints.Add((uint)(ushort)(pOp + m_Length));
                m_Length += 2;
            }
            m_Operands = (uint[])ints.ToArray(typeof(uint));
            break;
        case OperandParams.InlineNone:
            break;
        default:
            // An operand kind with no case here stops decoding of the method.
            throw new ILMethodException(ILMethodException.Kind.UnknownOperation); 
        } // switch
    }

    public ProgramStep Clone() 
    {
        // MemberwiseClone shares Branches, CallSite and the operand objects. Only Operands and
        // each PossibleStack are copied.
        ProgramStep copy = (ProgramStep)MemberwiseClone();
        if (this.Operands != null)
            copy.m_Operands = (uint[])this.Operands.Clone();
        if (m_stacks != null)
        {
            copy.m_stacks = new ArrayList();
            foreach (PossibleStack stack in m_stacks) {
                copy.m_stacks.Add(stack.Clone());
            }
        }
        return copy;
    }
    
    // input:
    //   param nDepth : the depth of our index on the stack. Can be -1, 0, or any positive number
    //   param nCount : tells us the total number of elements consumed on the stack, given the
    //                  depth we began with.
    // output:
    //   nDepth is updated (will be 0 or positive after calling)
    // all output params must be set
    public void GetInstructionStats( ref int nDepth, ref int nCount, out int nPops, out int nPushes) 
    {
        // make sure this is set
        nPops   = 0;
        nPushes = 0;

        // Indexing by opcode must return the same operation, so the table has to be ordered by
        // opcode value.
        ILOperation op = ILOperations.Operations[(int)Operation.OpCode];
        if (op.OpCode != Operation.OpCode)
            throw new Exception("table indexing problem");
        
        bool fVariableSize = false;
        if (op.StackPop != null)
        {
            foreach (byte pop in op.StackPop)
            {
                ++nPops;
                // A 19 in the pop or push list marks a count that depends on the operand. Such
                // counts are recomputed from the signature below.
                if (pop == 19)
                    fVariableSize = true;
            }
        }

        if (op.StackPush != null)
        {
            foreach (byte val in op.StackPush)
            {
                ++nPushes;
                if (val == 19)
                    fVariableSize = true;
            }
        }

        if (fVariableSize) 
        {
            CountVariablePushesAndPops(out nPops, out nPushes);
        }
        
        // now do the retval maths:
        
        // first, do the stack maths:
        // note that we need to do the could-be-this-or-something-else maths first

        if (nPushes > 0) 
        {
            // Depth changes by the net effect of the instruction. Example: depth 3 with 1 push and
            // 2 pops gives 4.
            if (nDepth > 0) 
            {
                // note that we update depth based on the *net change* in values 
                nDepth -= nPushes;
                nDepth += nPops;
                if (nDepth < 0)
                    throw new Exception("Can't have a negative depth");
            } 
            else if (nDepth == 0) 
            {
                // Example: count 2 with 1 push and 2 pops gives 3. The count is then kept at least
                // nPops.
                nCount -= nPushes;
                nCount += nPops;
                if (nCount < nPops)
                    // we always at least pop nPops, since depth was zero
                    nCount = nPops; 
            } 
            else // (nDepth < 0) 
            {
                throw new Exception("Can't have a negative depth");
            }
        } 
        else // nPushes <= 0
        {
            if (nPushes < 0)
                throw new Exception("Can't have negative pushes");
            // An instruction that only pops moves the tracked index deeper by its pops.
            nDepth += nPops;
        }
        // done with retval maths
        
        // confirm quick sanity check of mine:
        if (nPops > (nDepth + nCount))
            throw new Exception("inconsistent results");
    }

    private void CountVariablePushesAndPops(out int nPops, out int nPushes)
    {
        // initialize return values
        nPops   = 0;
        nPushes = 0;

        // could be Call/CallI/CallVirt/Ret/NewObj

        // first, get the pops

        Signature sig;
        
        // Only a token operand gives a signature to count pops from. Otherwise nPops stays 0.
        if (RawOperand != null && RawOperand is uint) // we have a token to look up
        {
            sig = null;

            Method target = this.Operand as Method;
            if (target == null)
            {
                // maybe we're doing a CALLI or something else that has indirect target
                // in which case operand will be a signature
                sig = this.Operand as Signature;
            } 
            else 
            {
                if (target.IsMethodSpec)
                {
                    // resolve to MethodDef or MemberRef
                    target = (Method)target.ResolveReference();
                }
                sig = target.Sig;
            }

            // newobj creates its own object, so only the declared arguments are popped and no
            // |this| is counted.
            if (Operation.OpCode == ILOpCodes.CEE_NEWOBJ)
            {
                // 
                // ECMA standard says NEWOBJ always has arg field of 0
                //
                nPops = (int)sig.ArgCount;
            } else {
                nPops = (int)sig.Pops;
            }
            // calli pops the function pointer after the arguments
            if (Operation.OpCode == ILOpCodes.CEE_CALLI)
                nPops += 1;
        }

        switch (Operation.OpCode) {
        case ILOpCodes.CEE_CALL:
        case ILOpCodes.CEE_CALLI:
        case ILOpCodes.CEE_CALLVIRT:
            // first, should point to the full signature
            sig = null; 
            // The return type sits at element 2, or at 3 after resolving a MethodSpec. This index
            // must change if signature parsing changes.
            int index_ret = 2; // index of the return type in the signature
            if (Operand is Signature)
            {
                sig = (Signature)Operand;
            } 
            else if (Operand is Method)
            {
                Method target = (Method)Operand;
                if (target.IsMethodSpec) // instantiated methods have extra bytes in their sigs
                {
                    // resolve to MethodDef or MemberRef
                    target = (Method)target.ResolveReference();
                    index_ret = 3;
                }
                sig = target.Sig;
                if ((byte)sig.Elements[index_ret].Value == ElementType.VOID) 
                {
                    nPushes = 0;
                    return;
                }
            }            
            
            // A Signature operand is not inspected, so it always counts as one push.
            nPushes = 1;
            break;
        case ILOpCodes.CEE_RET:
            
            // we've already done our nPops check above...
            // RET has nothing to push

            break;
        default:
            //
            // this case should've been handled when we checked op.
            //
            if (Operation.OpCode == ILOpCodes.CEE_NEWOBJ) 
                nPushes = 1;
            else
                throw new Exception("unexpected opcode");
            break;
        } // switch
    }    
} // class ProgramStep
} // namespace ManagedMD
