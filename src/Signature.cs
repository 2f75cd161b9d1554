/*
 * Decodes a metadata signature blob into a flat array of tagged elements and renders it as text. A
 * Signature holds its Module and a pointer to the blob. The first read of Elements takes the
 * leading byte, classifies the blob when Kind is Unknown, and runs one of the Decode methods,
 * which walk the bytes recursively and append elements in blob order. Parameters and generic
 * arguments are bracketed by ParamStart and ParamEnd markers, which both ToString overloads and
 * GetArgumentInfo use to find list boundaries. The decoded array is cached, and each public query
 * reads it; the Module turns tokens into names and types.
 */
using System;
using System.Collections;
using ManagedMD.Utils;

namespace ManagedMD
{
    /// <summary>
    /// This class handles the signatures in the module's blob heap.
    /// </summary>
    public class Signature
    {
        /// <summary>
        /// For element types.
        /// </summary>
        public class Constants
        {
            /// <summary>
            /// The low three bits of a method's leading byte hold the calling convention, and
            /// DecodeFlags masks them with 0x7. HASTHIS, EXPLICITTHIS and GENERIC are separate bits
            /// OR-ed on top, so 0x20 is an instance method with the default convention.
            /// </summary>
            public const byte HASTHIS           = 0x20;     // Call convention flags
            public const byte EXPLICITTHIS      = 0x40;
            public const byte DEFAULT           = 0x0;
            public const byte VARARG            = 0x5;
            public const byte SENTINEL          = ElementType.SENTINEL;
            public const byte C                 = 0x1;
            public const byte STDCALL           = 0x2;
            public const byte THISCALL          = 0x3;
            public const byte FASTCALL          = 0x4;

            /// <summary>
            /// Elements compares the whole leading byte against FIELD, PROPERTY and LOCAL_SIG when
            /// it classifies an Unknown blob; any other value decodes as a method.
            /// </summary>
            public const byte FIELD             = 0x6;      // Field sig
            public const byte PROPERTY          = 0x8;      // Property sig
            public const byte LOCAL_SIG         = 0x7;      // Local var sig
            /// <summary>
            /// When this bit is set in a method's leading byte, a generic parameter count comes
            /// before the ordinary parameter count. That is why ArgCount and GetArgumentInfo skip
            /// the first Count element.
            /// </summary>
            public const byte GENERIC           = 0x10;     // Generic signature marker
            public const byte GENERICINST       = 0x0A;     // A generic instance of a type
            public const ushort CUSTOMATTRIB    = 0x0001;   // Custom attrib sig marker
        }

        /// <summary>
        /// One decoded unit of a signature. Kind says how to read Value: an element type byte, a
        /// metadata token, a count or type-variable index, the leading flags byte, an array-shape
        /// number, or a ParamStart/ParamEnd marker whose Value is 0.
        /// </summary>
        public class Element
        {
            public enum ElementKind
            {
                ElementType, 
                Token, 
                Count,
                Flags,
                Const,
                ParamStart,
                ParamEnd
            };

            public readonly ElementKind Kind;
            public readonly uint Value;

            public Element(ElementKind kind, uint val)
            {
                Kind = kind;
                Value = val;
            }
        }

        /// <summary>
        /// Elements decodes TypeSpec, Property, LocalVar and Field blobs with their own decoders.
        /// Every other kind goes through DecodeMethod, and that includes Unknown, because Elements
        /// reclassifies Unknown as MethodRef.
        /// </summary>
        public enum SignatureKind
        {
            Unknown     = 0,
            MethodRef   = 1,
            MethodDef   = 2,
            Field       = 3,
            Property    = 4,
            LocalVar    = 5,
            TypeSpec    = 6,
            Type        = 7,
            CustomMod   = 8,
            Param       = 9,
            RetType     = 10,
            ArrayShape  = 11
        };

        #region Member Variables
        private Module                      m_Module;
        private SafePointer                 m_spSig;
        /// <summary>
        /// Holds the decoded elements and stays null until the first read of Elements fills it.
        /// Later reads return the same array, so changing Kind afterward does not decode the blob
        /// again.
        /// </summary>
        private Element[]                   m_aElements;
        private byte                        m_Flags;

        /// <summary>
        /// Kind is public and writable. When it is Unknown at the first read of Elements, that
        /// getter overwrites it with Field, Property, LocalVar or MethodRef, chosen from the
        /// leading byte.
        /// </summary>
        public SignatureKind                Kind;
        #endregion

        #region Constructors
        public Signature(Module module, byte[] sig)
            : this(module, new SafePointer(sig), SignatureKind.Unknown)
        {
        }

        public Signature(Module module, SafePointer sig)
            : this(module, sig, SignatureKind.Unknown)
        {
        }

        /// <summary>
        /// Passing a kind other than Unknown skips classification. TypeSpec has to be given here,
        /// because a TypeSpec blob starts with an element type rather than a flags byte; left
        /// Unknown, it would be classified from that byte as a field, property, local or method.
        /// </summary>
        public Signature(Module module, SafePointer sig, SignatureKind kind)
        {
            this.m_Module = module;
            this.m_spSig = sig;
            this.Kind = kind;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Reads Flags, so it triggers decoding. It returns true whenever the HASTHIS bit is clear,
        /// which also holds for field and local blobs (0x06, 0x07).
        /// </summary>
        public bool IsStatic()
        {
            return ((Flags & Constants.HASTHIS) == 0);
        }

        /// <summary>
        /// Reads an ECMA-335 compressed unsigned integer and advances sp past the one, two or four
        /// bytes it used. Examples: 0x03 gives 3; 0x80 0x80 gives (0x00 &lt;&lt; 8) | 0x80 = 128;
        /// 0xC0 0x00 0x40 0x00 gives 0x4000. A first byte of 0xFF consumes one byte and returns
        /// 0xFFFFFFFF.
        /// </summary>
        public uint Uncompress(ref SafePointer sp)
        {
            byte first = (byte) sp++;
            
            if(first == 0xff)
                return 0xffffffff;

            else if((first & 0x80) == 0)
                return first;
            byte second = (byte) sp++;
            // Top bits 10 mark the two-byte form. Any other first byte with the top bit set falls
            // through to the four-byte form, where the first byte contributes its low five bits.
            if((first & 0xc0) == 0x80)
                return (uint) ( ( (first & 0x3f) << 8) 
                    | second);
            byte third = (byte) sp++;
            byte fourth = (byte) sp++;

            return (uint) ( ( (first & 0x1f) << 24) 
                | (((uint)second) << 16) 
                | (((uint)third) << 8) 
                | fourth);
        }

        /// <summary>
        /// Produces a flat rendering. ParamStart and ParamEnd are skipped, so parameters run
        /// together without brackets or commas. Example: the field blob 0x06 0x08 gives
        /// DecodeFlags(6), which is empty, followed by "int ".
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            foreach(Element el in Elements)
            {
                switch(el.Kind)
                {
                    case Element.ElementKind.Flags:
                        s.Append(DecodeFlags(el.Value));
                        break;
                    case Element.ElementKind.Const:
                        s.Append(el.Value);
                        break;
                    case Element.ElementKind.Count:
                        s.Append(el.Value);
                        break;
                    case Element.ElementKind.ElementType:
                        s.Append(ElementType.Names[el.Value]);
                        // No space is added after "!" or "!!", so the Count that follows, the
                        // type-variable index, joins it as in "!!0".
                        if(el.Value == ElementType.MVAR || el.Value == ElementType.VAR)
                            break;
                        s.Append(" ");
                        break;
                    case Element.ElementKind.Token:
                        // Token elements come from DecodeTypeDefRef, so GetName receives a
                        // table-plus-row token.
                        s.Append(m_Module.GetName(el.Value));
                        s.Append(" ");
                        break;
                    default:
                        break;
                }
            }
            return s.ToString();
        }

        /// <summary>
        /// Renders the signature as a declaration with name placed before the outer parameter list.
        /// nest holds the remaining item count of each open list, and bracket holds that list's
        /// delimiter: 0 for "()", 1 for "&lt;&gt;", 2 for "[]", and opened holds the first flag of
        /// the list around it. The three stacks are pushed together and popped together when a
        /// list closes.
        /// </summary>
        public string ToString(string name)
        {
            // Example: the elements Flags 0x20, Count 2, int, ParamStart, string, ParamEnd,
            // ParamStart, int, ParamEnd, with name "Foo", give "instance int Foo(string , int ) ".
            // The Count pushes 2, the first ParamStart writes "Foo(", the first ParamEnd drops the
            // count to 1 and writes ", ", and the second drops it to 0 and writes ") ".
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            Stack nest = new Stack();
            Stack bracket = new Stack();
            Stack opened = new Stack();

            // first is set when a Count opens a list, and cleared when that list's first
            // ParamStart prints its opener. It starts false, so a ParamStart met before any list
            // has opened prints nothing.
            bool first = false;
            // When firstArg is false, the next plain Count is a generic method's generic parameter
            // count. It is printed as " <n> " instead of opening a list, and the Count after it
            // opens the parameter list.
            bool firstArg = true;
            // typeok is cleared right after VAR or MVAR, so the Count that follows is printed as
            // the type-variable index instead of being taken as a list length.
            bool typeok = true;

            bool genericInst = false;

            foreach(Element el in Elements)
            {
                switch(el.Kind)
                {
                    case Element.ElementKind.Flags:
                        s.Append(DecodeFlags(el.Value));
                        if((el.Value & Constants.GENERIC) != 0)
                            firstArg = false;
                        break;
                    case Element.ElementKind.Const:
                        s.Append(el.Value);
                        break;
                    case Element.ElementKind.Count:
                        // Example: MVAR then Count 0 prints "!!0". A space follows only when
                        // exactly one list is open and it has not started yet, which is the case
                        // for a type variable in the outer return type.
                        if(!typeok)
                        {
                            s.Append(el.Value);
                            if(first && bracket.Count == 1)
                                s.Append(" ");
                            typeok = true;
                        }
                        else if(!firstArg)
                        {
                            s.Append(" <").Append(el.Value).Append("> ");
                            firstArg = true;
                        }
                        else
                        {
                            // Opens a list of el.Value items. A preceding GENERICINST
                            // makes it an angle-bracket list for type arguments.
                            nest.Push((int) el.Value);
                            if(genericInst) 
                            {
                                genericInst = false;
                                bracket.Push(1);
                            }
                            else
                                bracket.Push(0);
                            opened.Push(first);
                            first = true;
                        }
                        break;
                    case Element.ElementKind.ElementType:
                        if(el.Value == ElementType.GENERICINST)
                        {
                            // GENERICINST itself prints nothing. It marks the Count that
                            // DecodeGenericInst emits after the generic type, so that list opens
                            // with "<" instead of "(".
                            genericInst = true;
                            break;
                        }
                        s.Append(ElementType.Names[el.Value]);
                        if(el.Value == ElementType.MVAR || el.Value == ElementType.VAR)
                            typeok=false;
                        else
                            s.Append(" ");
                        break;
                    case Element.ElementKind.Token:
                        s.Append(m_Module.GetName(el.Value));
                        s.Append(" ");
                        break;
                    case Element.ElementKind.ParamStart:
                        // Only the outermost list (depth 1) receives the name. first tells whether
                        // the innermost open list is still unopened; it is cleared once that list
                        // opens, and restored from opened when an inner list closes, so a return
                        // type's type arguments leave the parameter list unopened.
                        if(first)
                        {
                            if(nest.Count == 1)
                                s.Append(name);
                            first = false;
                            switch((int)bracket.Peek())
                            {
                                case 0:
                                    s.Append("(");
                                    break;
                                case 1:
                                    s.Append("<");
                                    break;
                                case 2:
                                    s.Append("[");
                                    break;
                            }
                        }
                        break;
                    case Element.ElementKind.ParamEnd:
                        // A ParamEnd with no open list is ignored.
                        if(nest.Count!=0)
                        {
                            int i = (int) nest.Pop();
                            // Each ParamEnd uses up one item of the innermost list. A list opened
                            // with Count 0 goes to -1, hence the <= 0 test. This is also why
                            // DecodeMethod emits an empty marker pair for a method with no
                            // parameters: "Foo" then still gets "(" and ") ".
                            --i;
                            if(i<=0)
                            {
                                int x = (int) bracket.Pop();
                                first = (bool) opened.Pop();
                                switch(x)
                                {
                                    case 0:
                                        s.Append(") ");
                                        break;
                                    case 1:
                                        s.Append("> ");
                                        break;
                                    case 2:
                                        s.Append("] ");
                                        break;
                                }
                            }
                            else
                            {
                                // More items remain, so a comma separates them and the reduced
                                // count goes back on the stack.
                                s.Append(", ");
                                nest.Push(i);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            return s.ToString();
        }

        /// <summary>
        /// Reports the leading element type of the return value (ord -1), or of the ord-th
        /// parameter counted from 0. For CLASS or VALUETYPE it also resolves the type from the
        /// Token element that follows. It returns false when fewer ParamStart markers remain than
        /// ord asks for; the ord -1 case returns true.
        /// </summary>
        public bool GetArgumentInfo(int ord, out byte el_type, out Type type)
        {
            int i = 0;
            Element[] aEl = Elements;

            type = null;
            el_type = 0;

            // firstArg true here means the first Count is a generic parameter count, which has to
            // be passed over to reach the parameter count.
            bool firstArg = (aEl[0].Value & Constants.GENERIC) != 0;

            // i moves to the index of the parameter Count only when bits 0x2 and 0x4 of the
            // leading byte are clear, as for 0x00 or 0x20; otherwise the scan starts at element 0.
            // Example: for 0x20 0x02 0x08 0x0e 0x08, the Count sits at index 1, so the return
            // type's element is aEl[2], which is int.
            if((aEl[0].Value & 6) == 0)
            {
                i = 0;
                foreach(Element el in aEl)
                {
                    if(el.Kind == Element.ElementKind.Count)
                    {
                        if(!firstArg)
                            break;
                        firstArg = false;
                    }
                    ++i;
                }
            }

            if(ord == -1)
            {
                // The return type starts right after the parameter Count, so a BYREF or
                // custom-modifier prefix is what el_type receives. type is set only when that
                // first element is CLASS or VALUETYPE.
                el_type = (byte) aEl[i+1].Value;
                if(el_type == ElementType.CLASS || el_type == ElementType.VALUETYPE)
                    type = m_Module.GetType(aEl[i+2].Value);
                return true;
            }

            while(i < aEl.Length)
            {
                // Counts every ParamStart from position i onward. When ord reaches 0 at a marker,
                // the element after that marker is the one selected.
                if(aEl[i].Kind == Element.ElementKind.ParamStart)
                {
                    if(ord==0) 
                    {
                            el_type = (byte) aEl[i+1].Value;
                            if(el_type == ElementType.CLASS || el_type == ElementType.VALUETYPE)
                                type = m_Module.GetType(aEl[i+2].Value);
                            return true;      
                    }
                    --ord;
                }
                ++i;
            }
            return false;
        }

        #region Private Decoding Methods
        /// <summary>
        /// A field blob is a flags byte, any number of custom modifiers, then one type.
        /// </summary>
        private void DecodeField(ref SafePointer sp, ArrayList al)
        {
            byte flags =  (byte) sp++;
            al.Add(new Element(Element.ElementKind.Flags, flags));

            while((byte)sp == ElementType.CMOD_REQD ||
                  (byte)sp == ElementType.CMOD_OPT)
                DecodeCustomMod(ref sp, al);
            DecodeType(ref sp, al);
        }

        /// <summary>
        /// A property blob is a flags byte, a parameter Count, the property type, then the
        /// parameters. Unlike DecodeMethod, this emits no ParamStart/ParamEnd markers around the
        /// parameters.
        /// </summary>
        private void DecodeProperty(ref SafePointer sp, ArrayList al)
        {
            byte flags = (byte) sp++;
            al.Add(new Element(Element.ElementKind.Flags, flags));

            uint paramCount = Uncompress(ref sp);
            al.Add(new Element(Element.ElementKind.Count, paramCount));
            DecodeType(ref sp, al);

            for(uint i = 0; i<paramCount; ++i)
                DecodeParam(ref sp, al);
        }

        private void DecodeLocalVar(ref SafePointer sp, ArrayList al)
        {
            byte flags = (byte) sp++;
            al.Add(new Element(Element.ElementKind.Flags, flags));

            uint varCount = Uncompress(ref sp);
            al.Add(new Element(Element.ElementKind.Count, varCount));

            // Each local may carry any run of PINNED and BYREF prefix bytes, which are recorded as
            // ElementType elements before its type.
            for(uint i = 0; i<varCount; ++i)
            {
                while((byte) sp==ElementType.PINNED||
                    (byte) sp==ElementType.BYREF)
                    al.Add(new Element(Element.ElementKind.ElementType, (byte) sp++));
                DecodeType(ref sp, al);
            }
        }

        private void DecodeTypeSpec(ref SafePointer sp, ArrayList al)
        {
            // A TypeSpec blob has no flags byte: it is one type (PTR, FNPTR, ARRAY, SZARRAY or
            // GENERICINST), whose element type comes first in Elements.
            DecodeType(ref sp, al);
        }

        /// <summary>
        /// Decodes a method blob, and is also reached for FNPTR types. The order is flags, an
        /// optional generic parameter Count, the parameter Count, the return type, then each
        /// parameter wrapped in ParamStart/ParamEnd.
        /// </summary>
        private void DecodeMethod(ref SafePointer sp, ArrayList al)
        {
            byte flags = (byte)sp++;
            al.Add(new Element(Element.ElementKind.Flags, flags));

            if((flags & Constants.GENERIC) != 0)
            {
                uint genParamCount = Uncompress(ref sp);
                al.Add(new Element(Element.ElementKind.Count, genParamCount));
            }

            uint paramCount = Uncompress(ref sp);
            al.Add(new Element(Element.ElementKind.Count, paramCount));

            DecodeRetType(ref sp, al); 

            for(uint i = 0; i<paramCount; ++i)
            {
                al.Add(new Element(Element.ElementKind.ParamStart, 0));
                DecodeParam(ref sp, al);
                al.Add(new Element(Element.ElementKind.ParamEnd, 0));
            }

            // An empty marker pair gives ToString(name) a list to open and close, so a method with
            // no parameters still prints its name followed by "()".
            if(paramCount == 0)
            {
                al.Add(new Element(Element.ElementKind.ParamStart, 0));
                al.Add(new Element(Element.ElementKind.ParamEnd, 0));
            }

            // IsValid is tested before the byte after the last parameter is read. A SENTINEL found
            // there is recorded without advancing sp.
            if(sp.IsValid && (byte)sp == ElementType.SENTINEL)  // For Vararg methodDefs.
                al.Add(new Element(Element.ElementKind.ElementType, (byte)sp));
        }

        /// <summary>
        /// Decodes one custom modifier at sp and returns true, or returns false without consuming
        /// anything, so callers can loop on it until the next byte is not a modifier. Besides a
        /// bare CMOD_OPT or CMOD_REQD, it accepts BYREF, PTR, SZARRAY or ARRAY directly followed by
        /// a modifier and records both bytes. Example: 0x10 0x1f then a coded token yields
        /// ElementType BYREF, ElementType CMOD_REQD and a Token.
        /// </summary>
        private bool DecodeCustomMod(ref SafePointer sp, ArrayList al)
        {
            byte first = (byte) sp;

            if(first == ElementType.CMOD_OPT || first == ElementType.CMOD_REQD || 
                (((first == ElementType.BYREF) || (first == ElementType.PTR) || 
                (first == ElementType.SZARRAY) || (first == ElementType.ARRAY)) && ((byte)(sp+1) == ElementType.CMOD_OPT || 
                (byte)(sp+1) == ElementType.CMOD_REQD)))
            {
                if(first == ElementType.BYREF || first == ElementType.PTR || first == ElementType.SZARRAY||
                    first == ElementType.ARRAY)
                    al.Add(new Element(Element.ElementKind.ElementType, (byte) sp++));
                
                al.Add(new Element(Element.ElementKind.ElementType, (byte) sp++));
            }
            else
                return false;

            uint token = this.DecodeTypeDefRef(ref sp);
            al.Add(new Element(Element.ElementKind.Token, token));
            return true;
        }

        /// <summary>
        /// Records the leading element type byte, then whatever data that type carries. Primitive
        /// codes such as I4 or STRING carry nothing and fall to the default case. Nested types
        /// recurse, so elements appear in prefix order, for example SZARRAY followed by its element
        /// type.
        /// </summary>
        private void DecodeType(ref SafePointer sp, ArrayList al)
        {
            byte first = (byte) sp++;
            al.Add(new Element(Element.ElementKind.ElementType, first));

            switch(first)
            {
                case ElementType.VAR:
                case ElementType.MVAR:
                {
                    // The type-variable index is stored as a Count, which the ToString overloads
                    // print right after "!" or "!!".
                    uint ui = Uncompress(ref sp);
                    al.Add(new Element(Element.ElementKind.Count, ui));
                    break;
                }
                case ElementType.CLASS:
                case ElementType.VALUETYPE:
                    al.Add(new Element(Element.ElementKind.Token, DecodeTypeDefRef(ref sp)));
                    break;
                case ElementType.PTR:
                    while(DecodeCustomMod(ref sp, al));
                    if((byte)sp == ElementType.VOID)
                    {
                        al.Add(new Element(Element.ElementKind.ElementType, (byte) sp++));
                        break;
                    }
                     DecodeType(ref sp, al);
                    break;
                case ElementType.FNPTR:
                    // A function pointer embeds a full method blob, so its flags, counts and
                    // ParamStart/ParamEnd markers appear inline among the enclosing signature's
                    // elements.
                    DecodeMethod(ref sp, al);
                    break;
                case ElementType.ARRAY:
                    DecodeType(ref sp, al);
                    DecodeArrayShape(ref sp, al);
                    break;
                case ElementType.SZARRAY:
                    // At most one modifier is taken here. The result can be ignored because a
                    // false return consumed nothing.
                    DecodeCustomMod(ref sp, al);
                    DecodeType(ref sp, al);
                    break;
                case ElementType.GENERICINST:
                    DecodeGenericInst(ref sp, al);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Decodes a parameter or return type: any custom modifiers, then either TYPEDBYREF or VOID
        /// alone, or an optional BYREF followed by a type.
        /// </summary>
        private void DecodeParam(ref SafePointer sp, ArrayList al)
        {
            while(DecodeCustomMod(ref sp, al));

            byte first = (byte) sp;
            if(first == ElementType.TYPEDBYREF)
            {
                al.Add(new Element(Element.ElementKind.ElementType, (byte) sp++));
                return;
            }
            // VOID is valid only as a return type and takes no further decoding.
            if(first == ElementType.VOID)
            {
                al.Add(new Element(Element.ElementKind.ElementType, (byte) sp++));
                return;
            }
            if(first == ElementType.BYREF)
                al.Add(new Element(Element.ElementKind.ElementType, (byte) sp++));

            DecodeType(ref sp, al);
        }

        /// <summary>
        /// Stores the array shape as Const elements in blob order: rank, size count, each size,
        /// lower-bound count, then each lower bound. Example: a rank-2 array with no sizes or
        /// bounds, bytes 0x02 0x00 0x00, yields Const 2, Const 0, Const 0.
        /// </summary>
        private void DecodeArrayShape(ref SafePointer sp, ArrayList al)
        {
            uint rank = Uncompress(ref sp);
            uint sizeCount = Uncompress(ref sp);
            al.Add(new Element(Element.ElementKind.Const, rank));
            al.Add(new Element(Element.ElementKind.Const, sizeCount));
            for(uint i = 0; i<sizeCount; ++i)
            {
                al.Add(new Element(Element.ElementKind.Const, Uncompress(ref sp)));
            }
            uint loBoundCount = Uncompress(ref sp);
            al.Add(new Element(Element.ElementKind.Const, loBoundCount));
            for(uint i = 0; i<loBoundCount; ++i)
            {
                al.Add(new Element(Element.ElementKind.Const, Uncompress(ref sp)));
            }
        }

        private void DecodeRetType(ref SafePointer sp, ArrayList al)
        {
            DecodeParam(ref sp, al);
        }

        /// <summary>
        /// Runs after DecodeType has recorded GENERICINST. It reads the generic type (CLASS or
        /// VALUETYPE plus its token), the argument Count, then each argument wrapped in
        /// ParamStart/ParamEnd. Example: 0x15 0x12 token 0x01 0x08 yields GENERICINST, CLASS,
        /// Token, Count 1, ParamStart, int, ParamEnd, which ToString(name) renders as an
        /// angle-bracket list.
        /// </summary>
        private void DecodeGenericInst(ref SafePointer sp, ArrayList al)
        {
            DecodeType(ref sp, al);
            uint paramCount = Uncompress(ref sp);
            al.Add(new Element(Element.ElementKind.Count, paramCount));
            for(uint i = 0; i<paramCount; ++i)
            {
                al.Add(new Element(Element.ElementKind.ParamStart, 0));
                DecodeType(ref sp, al);
                al.Add(new Element(Element.ElementKind.ParamEnd, 0));
            }
        }

        /// <summary>
        /// Turns a TypeDefOrRef coded index into a metadata token. The low two bits pick the table
        /// whose number goes in the top byte (0 TypeDef 0x02, 1 TypeRef 0x01, 2 TypeSpec 0x1b), and
        /// the remaining bits give the row. Example: 0x49 has tag 1 and row 0x12, giving
        /// 0x01000012. Tag 3 adds no table byte.
        /// </summary>
        private uint DecodeTypeDefRef(ref SafePointer sp)
        {
            uint compressed = Uncompress(ref sp);

            uint token = 0;
            switch(compressed & 0x3)
            {
                case 0x0:
                    token = 0x02000000;
                    break;
                case 0x1:
                    token = 0x01000000;
                    break;
                case 0x2:
                    token = 0x1b000000;
                    break;
            }

            token += (compressed >> 2) & 0xffffff;
            return token;
        }
        #endregion

        #region Misc Private Methods
        /// <summary>
        /// Builds the flag prefix. "instance" and "explicitthis" come from their bits, then at most
        /// one convention name from the low three bits; default 0 and the field, local and property
        /// values (low bits 6, 7 and 0) add nothing. Example: 0x25 gives "instance vararg ".
        /// </summary>
        private string DecodeFlags(uint flags)
        {
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            if((flags & Constants.HASTHIS) != 0)
                s.Append("instance ");
            if((flags & Constants.EXPLICITTHIS) != 0)
                s.Append("explicitthis ");
            if((flags & (0x7)) == Constants.VARARG)
                s.Append("vararg ");
            if((flags & (0x7)) == Constants.C)
                s.Append("c ");
            if((flags & (0x7)) == Constants.STDCALL)
                s.Append("stdcall ");
            if((flags & (0x7)) == Constants.THISCALL)
                s.Append("thiscall ");
            if((flags & (0x7)) == Constants.FASTCALL)
                s.Append("fastcall ");
            return s.ToString();
        }
        #endregion

        #endregion

        #region Public Properties

        public Element[] Elements
        {
            get
            {
                if(this.m_aElements == null)
                {
                    ArrayList al = new ArrayList();

                    SafePointer sp = m_spSig;
                    // The leading byte is only peeked here. Each decoder reads it again as its
                    // Flags element, except DecodeTypeSpec, which reads it as the type's element
                    // type.
                    byte flags = (byte)sp;
                    this.m_Flags = flags;
                    // Example: a leading 0x06 is classified as Field, while 0x20 or 0x00 falls to
                    // MethodRef and decodes as a method.
                    if(Kind == SignatureKind.Unknown)
                        switch(flags)
                        {
                            case Constants.FIELD:
                                Kind = SignatureKind.Field;
                                break;
                            case Constants.PROPERTY:
                                Kind = SignatureKind.Property;
                                break;
                            case Constants.LOCAL_SIG:
                                Kind = SignatureKind.LocalVar;
                                break;
                            default:
                                Kind = SignatureKind.MethodRef;
                                break;
                        }

                    switch(Kind)
                    {
                        case SignatureKind.TypeSpec:
                            DecodeTypeSpec(ref sp, al);
                            break;
                        case SignatureKind.Property:
                            DecodeProperty(ref sp, al);
                            break;
                        case SignatureKind.LocalVar:
                            DecodeLocalVar(ref sp, al);
                            break;
                        case SignatureKind.Field:
                            DecodeField(ref sp, al);
                            break;
                        default:
                            DecodeMethod(ref sp, al);
                            break;
                    }

                    m_aElements = (Element[]) al.ToArray(typeof(Element));
                }
                return this.m_aElements;
            }
        }

        /// <summary>
        /// The parameter count is the first Count element, or the second one when the GENERIC bit
        /// is set. Example: 0x30 0x01 0x02 skips the generic count 1 and returns 2. It returns 0
        /// when no such Count exists, as for a field of primitive type.
        /// </summary>
        public uint ArgCount
        {
            get
            {
                Element[] elements = Elements;
                bool firstArg = (elements[0].Value & Constants.GENERIC) != 0;

                foreach(Element el in elements)
                {
                    if(el.Kind == Element.ElementKind.Count)
                    {
                        if(!firstArg)
                            return el.Value;
                        firstArg = false;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Gives the stack slots a call consumes: the arguments plus one for this when HASTHIS is
        /// set. Example: 0x20 with two parameters gives 3.
        /// </summary>
        public uint Pops
        {
            get
            {
                uint ui =  this.ArgCount;
                if((Flags & Constants.HASTHIS) != 0)
                    ui++;
                return ui;
            }
        }

        /// <summary>
        /// Holds the first element's value, which is the flags byte for every kind except TypeSpec;
        /// for TypeSpec it is the type's leading element type.
        /// </summary>
        public byte Flags
        {
            get
            {
                return (byte)Elements[0].Value;
            }
        }
        
        /// <summary>
        /// Reads only the pointer, so it does not trigger decoding.
        /// </summary>
        public bool IsNull
        {
            get
            {
                return m_spSig.IsNull;
            }
        }
        #endregion
    }
}
