namespace ManagedMD
{
	using System;
	using System.Text;
	using System.Collections;
	using System.Reflection;
	
	/// <summary>
	/// Wraps one MethodDef, MemberRef or MethodSpec token. Body, parameters, signature, security
	/// and call analysis are each read lazily on first access and then cached in the fields below.
	/// </summary>
	public class Method : MDObject
	{
		internal Type m_Type;
		
		private MethodHeader m_MethodHeader;
		private Param[] m_aParams;
		private DeclaredSecurityAction[] m_Security;
		private string m_sSignature;
		
		private Signature m_sigSignature;
		
		internal ILMethod m_ILMethod;
		
		private ProgramStep[] m_psSteps;
		private ProgramStep[] m_psShallowSteps;
		private CallSite[] m_csCallees;
		private CallSite[] m_csCallers;
		internal ArrayList m_alCallers;
		
		internal uint m_tkMethodSpec;
		internal ManagedMD.Utils.SubArray m_saMethodSpecBlob;
		
		internal ManagedMD.Utils.SafePointer spMethodsBase;
		
		public enum MethodImplAttributes
		{
			CodeTypeMask	=	0x0003,	// Flags about code type. 
			IL				=	0x0000,	// Method impl is IL. 
			Native			=	0x0001,	// Method impl is native. 
			OPTIL			=	0x0002,	// Method impl is OPTIL 
			Runtime			=	0x0003,	// Method impl is provided by the runtime. 
			ManagedMask		=	0x0004,	// Flags specifying whether the code is managed or unmanaged. 
			Unmanaged		=	0x0004,	// Method impl is unmanaged, otherwise managed. 
			Managed			=	0x0000,	// Method impl is managed. 

			// Implementation info and interop 

			ForwardRef			=	0x0010,	// Indicates method is defined; used primarily in merge scenarios. 
			PreserveSig			=	0x0080,	// Indicates method sig is not to be mangled to do HRESULT conversion
			InternalCall		=	0x1000,	// Internal Call...
			Synchronized		=	0x0020,	// Method is single threaded through the body. 
			NoInlining			=	0x0008,	// Method may not be inlined. 
			MaxMethodImplVal	=	0xffff,	// Range check value
		}
		
		public SecurityInfo SecInfo;
		
		/** The exception clauses are accumulated from the DataSections of the method header
		  * from which an array is generated from the structs defined in the Tables library
		  * into a struct convenient for Method.
		  */
		private ExceptionHandlingClause[] m_aExceptionClauses;
		
		public readonly uint RVA;       // 4 byte RVA of the method
		public readonly ushort ImplFlags;
		public readonly ushort Flags;
		public readonly string Name;
		private byte[] m_abSignature;
		
		internal readonly uint m_mdParamList;
		internal uint m_mdUpToParam = 0xffffffff;
		
		public Method(Module module, uint token) : base(module, token)
		{
			// The top byte of a token selects the metadata table, and the low 24 bits are the
			// 1-based row number.
			if ( (m_Token >> 24) == (uint)TableType.MethodDef)
			{
				Table t = module.GetTable(TableType.MethodDef);
				object[] o = t.ReadRecord(m_Token & 0xffffff);
				RVA       = (uint) o[0];
				ImplFlags = (ushort) o[1];
				Flags     = (ushort) o[2];
				Name      = (string) o[3];
				m_abSignature = ((ManagedMD.Utils.SubArray) o[4]).ToArray();
				m_mdParamList = (uint) o[5];
			}
			else if ( (m_Token >> 24) == (uint)TableType.MemberRef)
			{
				Table t = module.GetTable(TableType.MemberRef);
				object[] o = t.ReadRecord(m_Token & 0xffffff);
				// A MemberRef records only its parent and never fills RVA, flags or the param
				// list. Members that test RVA == 0 therefore treat it as having no body.
				uint mdTypeRef = (uint) o[0];
				Name = (string) o[1];
				m_abSignature = ((ManagedMD.Utils.SubArray) o[2]).ToArray();
				m_Type = module.GetType(mdTypeRef);
			}
			else if ((m_Token >> 24) == (uint)TableType.MethodSpec)
			{
				Table t = module.GetTable(TableType.MethodSpec);
				object[] o = t.ReadRecord(m_Token & 0xffffff);
				// A MethodSpec leaves Name and the signature bytes null. Signature checks
				// IsMethodSpec before it parses anything.
				m_tkMethodSpec = (uint) o[0];
				m_saMethodSpecBlob = (ManagedMD.Utils.SubArray) o[1];
			}
			else
			{
				throw new System.Exception("Can not create a Method object from a non-Method token");
			}
		}
		
		public bool IsPublic()
		{
			// 0x0007 is the member access mask, and 0x0006 within it means public. Any other
			// access value returns false.
			return (Flags & 0x0007) == 0x0006;
		}
		
		public bool IsSpecialName()
		{
			// A MemberRef has no flags to read, so only the constructor names count as special for
			// it.
			if (IsMethodRef)
			{
				switch (Name)
				{
					case ".ctor":
					case ".cctor":
						return true;
					default:
						return false;
				}
			}
			else
			{
				return (Flags & 0x1000) != 0;
			}
		}
		
		public bool IsStatic()
		{
			return Sig.IsStatic();
		}
		
		#region Disassembly stuff
		
		public byte[] IL
		{
			get
			{
				// A method with no body (RVA 0) or with a non-IL implementation has no IL to read.
				// Both cases return an empty array instead of touching the header.
				if (RVA == 0)
					return new byte[0];
				if ((ImplFlags & (ushort)MethodImplAttributes.CodeTypeMask) != 0)	// if not CIL
					return new byte[0];
					
				return Header.GetIL().ToArray();
			}
		}
		
		public ExceptionHandlingClause[] ExceptionClauses
		{
			get
			{
				if ( (ImplFlags & (ushort)MethodImplAttributes.CodeTypeMask) != 0)	// if not IL
					return new ExceptionHandlingClause[0];
					
				if (RVA == 0)
					return new ExceptionHandlingClause[0];
					
				// The clauses are built once from the chain of data sections. Each section can
				// hold both tiny and fat clauses, and every one of them is widened to uint.
				if (m_aExceptionClauses == null)
				{
					ArrayList lstClauses = new ArrayList();
					
					MethodDataSection ds = Header.GetDataSection();
					
					// With no data section, the cache is set to empty here. It is then overwritten
					// by the empty list's ToArray below, which gives the same result.
					if (ds == null)
					{
						m_aExceptionClauses = new ExceptionHandlingClause[0];
					}
					else
					while (ds != null)
					{
						foreach (TinyExceptionClause clause in ds.TinyExceptionClauses)
						{
							ExceptionHandlingClause ehc = new ExceptionHandlingClause();
							
							ehc.Flags = (ushort) clause.GetField(TinyExceptionClause.Fields.Flags);
							ehc.TryOffset = (ushort) clause.GetField(TinyExceptionClause.Fields.TryOffset);
							ehc.TryLength = (byte) clause.GetField(TinyExceptionClause.Fields.TryLength);
							ehc.HandlerOffset = (ushort) clause.GetField(TinyExceptionClause.Fields.HandlerOffset);
							ehc.HandlerLength = (byte) clause.GetField(TinyExceptionClause.Fields.HandlerLength);
							ehc.ClassToken = (uint) clause.GetField(TinyExceptionClause.Fields.ClassToken);
							ehc.FilterOffset = (uint) clause.GetField(TinyExceptionClause.Fields.FilterOffset);
							
							lstClauses.Add(ehc);
						}
						
						foreach (FatExceptionClause clause in ds.FatExceptionClauses)
						{
							ExceptionHandlingClause ehc = new ExceptionHandlingClause();
							
							ehc.Flags = (uint) clause.GetField(FatExceptionClause.Fields.Flags);
							ehc.TryOffset = (uint) clause.GetField(FatExceptionClause.Fields.TryOffset);
							ehc.TryLength = (uint) clause.GetField(FatExceptionClause.Fields.TryLength);
							ehc.HandlerOffset = (uint) clause.GetField(FatExceptionClause.Fields.HandlerOffset);
							ehc.HandlerLength = (uint) clause.GetField(FatExceptionClause.Fields.HandlerLength);
							ehc.ClassToken = (uint) clause.GetField(FatExceptionClause.Fields.ClassToken);
							ehc.FilterOffset = (uint) clause.GetField(FatExceptionClause.Fields.FilterOffset);
							
							lstClauses.Add(ehc);
						}

						ds = ds.Next;
					}
					
					m_aExceptionClauses = (ExceptionHandlingClause[]) lstClauses.ToArray(typeof(ExceptionHandlingClause));
				}
				
				// A clone is returned so that callers cannot change the cached array.
				return (ExceptionHandlingClause[]) m_aExceptionClauses.Clone();
			}
		}
		
		public Param[] Params
		{
			get
			{
				if (m_aParams == null)
				{
					// 0xffffffff means the end of this method's Param rows has not been worked out
					// yet.
					if (m_mdUpToParam == 0xffffffff)
						determineParamsLength();
					
					uint start = 0;
					// This is the number of Param table rows that belong to this method. For
					// example, a list starting at 0x08000005 with the next method starting at
					// 0x08000008 gives 3 rows.
					uint paramRowsEnd = m_mdUpToParam - m_mdParamList;
					uint nLength = Sig.ArgCount;
					
					// An instance method's 'this' takes slot 0 as a synthetic Param, which shifts
					// every real parameter up by one.
					if ((Sig.Flags & ManagedMD.Signature.Constants.HASTHIS) != 0)	// if instance
					{
						++start;
						++paramRowsEnd;
						++nLength;
					}
						
					m_aParams = new Param[nLength];
					
					if (start > 0)
						m_aParams[0] = new Param(this);
					
					for (ushort j = 0; start < nLength; ++start, ++j)
					{
						uint mdParam;
						// Parameters beyond the method's Param rows have no metadata row. They get
						// token 0, and Param then names them by their sequence.
						if (start < paramRowsEnd)
							mdParam = m_mdParamList + j;
						else
							mdParam = 0;
							
						m_aParams[start] = new Param(m_Module, mdParam, (ushort)(j + 1), this);
					}
				}

				return m_aParams;
			}
		}
		
		public string Signature
		{
			get
			{
				if (m_sSignature == null)
				{
					if (!IsMethodSpec)
						m_sSignature = Sig.ToString(this.Name);
					else
						m_sSignature = "<MethodSpec>";
				}
				
				return m_sSignature;
			}
		}
		
		public DeclaredSecurityAction[] DeclSecurity
		{
			get
			{
				if (m_Security == null)
				{
					// Flag 0x4000 marks a method that has security declarations. Without it, the
					// DeclSecurity table is never scanned.
					if ((Flags & 0x4000) != 0)
					{
						m_Security = m_Module.GetSecurity(m_Token);
					}
					else
					{
						m_Security = new DeclaredSecurityAction[0];
					}
				}

				return m_Security;
			}
		}
		
		public Signature Sig
		{
			get
			{
				if (m_sigSignature == null)
				{
					m_sigSignature = new Signature(m_Module, m_abSignature);
				}
				
				return m_sigSignature;
			}
		}
		
		public ProgramStep[] Steps
		{
			get
			{
				if (RVA == 0)
				{
					return new ProgramStep[0];
				}
					
				if ( (ImplFlags & (ushort)MethodImplAttributes.CodeTypeMask) != 0 )	// NotIL
				{
					return new ProgramStep[0];
				}
					
				if (m_ILMethod == null)
				{
					m_ILMethod = new ILMethod(this);
				}
				
				// Full analysis runs only once per ILMethod. ReleaseInstructions clears this cache
				// so the memory can be reclaimed.
				if (m_psSteps == null)
				{
					m_psSteps = m_ILMethod.Analyze(null);
				}
				
				return m_psSteps;
			}
		}
		
		public ProgramStep[] ShallowSteps
		{
			get
			{
				if (RVA == 0)
				{
					return new ProgramStep[0];
				}
					
				if ( (ImplFlags & (ushort)MethodImplAttributes.CodeTypeMask) != 0)	// NotIL
				{
					return new ProgramStep[0];
				}
					
				if (m_ILMethod == null)
				{
					m_ILMethod = new ILMethod(this);
				}
				
				if (m_psShallowSteps == null)
				{
					// This gives the decoded steps without the deeper analysis that Analyze(null)
					// runs.
					SortedList sl = m_ILMethod.GetSteps();
					m_psShallowSteps = new ProgramStep[sl.Count];
					sl.Values.CopyTo(m_psShallowSteps, 0);
				}
				
				return m_psShallowSteps;
			}
		}
		
		/// <summary>
		/// This drops all IL-derived caches. The next access to Steps, ShallowSteps, Callees or
		/// Disassembly rebuilds them. The callers list is kept, because it is filled from outside
		/// this class.
		/// </summary>
		public void ReleaseInstructions()
		{
			m_psSteps = null;
			m_psShallowSteps = null;
			m_csCallees = null;
			m_ILMethod = null;
		}

		public string Disassembly
		{
			get
			{
				if (RVA == 0)
				{
					return "<method does not have a body>";
				}

				if ( (ImplFlags & (ushort)MethodImplAttributes.CodeTypeMask) != 0)	// NotIL
				{
					return "<unmanaged disassembly is not supported>";
				}

				if (m_ILMethod == null)
				{
					m_ILMethod = new ILMethod(this);
				}
				
				return m_ILMethod.Disassemble();
			}
		}
		
		
		#endregion

		#region Analysis routines (callers/callees)
		
		private CallSite[] FindAllCallees()
		{
			ArrayList lst = new ArrayList();
			
			// Reading Steps forces a full analysis. Only stacks that carry a call target become
			// call sites.
			ProgramStep[] psSteps = this.Steps;
			
			foreach (ProgramStep ps in psSteps)
			{
				foreach (PossibleStack pstk in ps.Stacks)
				{
					if (pstk.CallTarget != null)
					{
						lst.Add(new CallSite(pstk));
					}
				}
			}

			return (CallSite[]) lst.ToArray(typeof(CallSite));
		}
		
		public CallSite[] Callees
		{
			get
			{
				if (m_csCallees == null)
				{
					m_csCallees = FindAllCallees();
				}
				
				return m_csCallees;
			}
		}
		
		public CallSite[] Callers
		{
			get
			{
				// m_alCallers stays null until Application.BuildCallGraph records calls into this
				// one. Until then the result is an empty array.
				if (m_alCallers == null)
					return new CallSite[0];
				
				if (m_csCallers == null)
				{
					m_csCallers = (CallSite[]) m_alCallers.ToArray(typeof(CallSite));
				}
				
				return m_csCallers;
			}
		}
		
		#endregion
		
		/// <summary>
		/// The Type object which the Method is scoped.  If the Method is an MethodDef, then Type is equal to
		/// it's containing Type.  For a MethodRef, Type is the Type defined in the imported file.
		/// </summary>
		public Type Type
		{
			get
			{
				return m_Type;
			}
		}
		
		/// <summary>
		/// Returns true if the method is a method spec.
		/// </summary>
		public bool IsMethodSpec
		{
			get
			{
				return m_tkMethodSpec != 0;
			}
		}
		
		/// <summary>
		/// Returns true if the method is a method ref.
		/// </summary>
		public bool IsMethodRef
		{
			get
			{
				return (m_Token >> 24) == (uint)TableType.MemberRef;
			}
		}
		
		/// <summary>
		/// Returns true if the method is a method def.
		/// </summary>
		public bool IsMethodDef
		{
			get
			{
				return (m_Token >> 24) == (uint)TableType.MethodDef;
			}
		}
		
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			
			if (m_Type != null)
			{
				if (m_Type.NameSpace.Length != 0)
					sb.Append(m_Type.NameSpace).Append(".");
				
				sb.Append(m_Type.Name).Append(" ");
			}
			
			sb.Append(this.Signature);
			
			return sb.ToString();
		}
		
		public MethodBase GetRuntimeMethod()
		{
			// Returns null when the declaring type cannot be loaded into the runtime.
			System.Type type = Type.GetRuntimeType(Type, 0);
			
			if (type == null)
			{
				return null;
			}

			bool isConstructor = false;
			bool isStatic = IsStatic();
			int argstart = 0;
			
			
			// For constructors and instance methods, Params[0] is skipped as the 'this' slot and
			// is not passed to the reflection lookup.
			if (IsSpecialName() && Name.Equals(".ctor"))
			{
				isConstructor = true;
				argstart = 1;
			}
			else if (isStatic == false)
			{
				argstart = 1;
			}
				
			
			Param[] methodParams = Params;
			System.Type[] argtypes = new System.Type[methodParams.Length - argstart];
			
			for (int i = argstart; i < methodParams.Length; ++i)
			{
				if (methodParams[i].Type != null)
				{
					argtypes[i - argstart] = Type.GetRuntimeType(methodParams[i].Type, 
						methodParams[i].ElementType);
				}
				else
				{
					argtypes[i - argstart] = Type.GetRuntimeType(methodParams[i].ElementType);
				}
			}

			MethodBase method = null;
			BindingFlags flags = (isStatic ? BindingFlags.Static: BindingFlags.Instance)
				|  BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic;
			
			ParameterModifier[] pm = new ParameterModifier[argtypes.Length];
			
			if (isConstructor)
			{
				// The first lookup uses exact binding flags that include non-public members. If it
				// finds nothing, the public-only overload is tried.
				method = type.GetConstructor(flags, null, argtypes, pm);
				if (method == null)
				{
					method = type.GetConstructor(argtypes);
				}
			}
			else
			{
				method = type.GetMethod(Name, flags, null, argtypes, pm);
				if (method == null)
				{
					method = type.GetMethod(Name, argtypes);
				}
			}
			
			return method;
		}
		
		/// <summary>
		/// Invoke attempts to run the method as if called by runtime code and return the resulting value.
		/// </summary>
		/// <param name="args">The working stack in order of termination to pass to the method.  Last element
		/// of the working stack gets passed in the last parameter</param>
		/// <param name="obRetVal">The object which the method would normally return after running, if
		/// its return type is not void.</param>
		/// <returns></returns>
		public bool Invoke(StackElement[] args, ref object obRetVal)
		{
			// Constructors take a separate path because there is no instance, and the created
			// object itself becomes the return value.
			if (IsSpecialName() && Name.Equals(".ctor"))
			{
				obRetVal = InvokeCtor(args);
				
				return obRetVal != null;
			}
			
			// I.  Get the root type and attempt to find the method
			MethodBase method = null;
			try
			{
				method = GetRuntimeMethod();
			}
			catch (Exception)
			{
				// this exception is usually thrown because we couldn't resolve
				// a type or a method, so don't propagate because not all of the assemblies
				// are known.
			}

			if (method == null)
			{
				return false;
				
			}
			
			bool isStatic = IsStatic();
			object instance = null;

			// An instance method needs a known receiver in args[0]. The remaining args map
			// one-to-one onto the parameters.
			if (isStatic == false)
			{
				if (args.Length < 1)
				{
					return false;
				}
			
				if (args[0].ValueKnown == false)
				{
					return false;
				}

				instance = args[0].Val;
			}
			
			object[] actualParams = new object[args.Length - (isStatic ? 0 : 1)];
			for (int i = (isStatic ? 0 : 1); i < args.Length; ++i)
			{
				if (args[i].ValueKnown == false)
				{
					return false;
				}

				actualParams[i - (isStatic ? 0 : 1)] = args[i].Val;
			}
			
			try
			{
				// Any exception thrown by the invoked method is reported as a failed evaluation,
				// not passed on to the caller.
				obRetVal = method.Invoke(instance, actualParams);
			}
			catch (Exception)
			{
				return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// Fills types[i] and args[i] for each stack element. Each value is converted to the
		/// runtime type of argument i in the signature. Every element must have a known value, or
		/// this throws.
		/// </summary>
		private static void GetRuntimeArgs(Method ctor, StackElement[] elements, System.Type[] types, object[] args)
		{
			for (int i = 0; i < elements.Length; ++i)
			{
				StackElement element = elements[i];

				if (element.ValueKnown == false)
				{
					throw new System.Exception("GetRuntimeArgs shouldn't be called with unknown arguments");
				}
				
				object val = element.Val;
				ManagedMD.Type mdType;
				byte elementType;

				ctor.Sig.GetArgumentInfo(i, out elementType, out mdType);

				if (mdType != null && mdType.IsTypeDef == false)
				{
					mdType = (Type)mdType.ResolveReference();
				}

				System.Type sType;
				
				if (mdType == null)
				{
					sType = Type.GetRuntimeType(elementType);
				}
				else
				{
					sType = Type.GetRuntimeType(mdType, elementType);
				}

				if (val != null)
				{
					// Enum arguments are first converted to the underlying integer type. They are
					// turned into the enum type only when the value is defined, and otherwise stay
					// as the raw integer.
					if (sType.IsEnum)
					{
						val = System.Convert.ChangeType(val, System.Enum.GetUnderlyingType(sType));

						if (System.Enum.IsDefined(sType, val))
							val = System.Enum.ToObject(sType, val);
					}
					else
						val = System.Convert.ChangeType(val, sType);
				}
				
				args[i] = val;
				types[i] = sType;
			}
		}
		
		private object InvokeCtor(StackElement[] args)
		{
			System.Type type = null;
			
			try
			{
				type = ManagedMD.Type.GetRuntimeType(Type, 0);
			}
			catch (Exception)
			{
				// this exception is usually thrown because we couldn't resolve
				// a type or a method, so don't propagate because not all of the assemblies
				// are known.
			}
			
			if (type == null)
				return null;
			
			uint paramCount = Sig.ArgCount;
			// Only argument counts that match the signature exactly are evaluated. Otherwise null
			// is returned and the call is treated as not evaluable.
			if (args.Length != paramCount)
			{
				return null;
			}

			foreach (StackElement arg in args)
			{
				if (arg.ValueKnown == false)
				{
					return null;
				}
			}

			object[] oParams = new object[args.Length];
			System.Type[] types = new System.Type[args.Length];

			GetRuntimeArgs(this, args, types, oParams);
			
			// The constructor is looked up by the converted argument types, so a null argument
			// gives a null entry in types.
			ConstructorInfo ci = type.GetConstructor(types);
			
			if (ci == null)
			{
				return null;
			}
			
			object obRetVal = null;
			
			try
			{
				obRetVal = ci.Invoke(oParams);
			}
			catch (Exception)
			{
			}
			
			return obRetVal;
		}

		
		#region Internal methods
		
		internal MethodHeader Header
		{
			get
			{
				if (m_MethodHeader == null)
				{
					ManagedMD.Utils.SafePointer sp;
					
					// The method RVA is resolved against the main stream's header unless a
					// separate method base is set. With a PE file present, it is then mapped from
					// RVA to an address.
					if (spMethodsBase.IsNull)
					{
						sp = m_Module.m_MainStream.m_pHeader;
					}
					else
					{
						sp = spMethodsBase;
					}
					
					sp.Address = (int) RVA;
				
					if (m_Module.m_peFile != null)
					{
						sp = m_Module.m_peFile.RVA2VA(sp);
					}

					m_MethodHeader = new MethodHeader(sp);
				}
				
				return m_MethodHeader;
			}
		}
		
		/// <summary>
		/// This finds where this method's Param rows end. It uses the next method's ParamList if
		/// one exists. Otherwise it uses the next type's first method's ParamList, or past the end
		/// of the Param table when no method follows.
		/// </summary>
		private void determineParamsLength()
		{
			Method[] methods = m_Type.Methods;
			
			int i = 0;
			while (methods[i].Token != Token) ++i;
			
			if (i < methods.Length - 1)
			{
				m_mdUpToParam = methods[i + 1].m_mdParamList;
			}
			else
			{
				Table mtable = m_Module.GetTable(TableType.MethodDef);
				
				if ( (m_Type.m_mdUpToMethod & 0xffffff) > mtable.Length)
				{
					Table paramTable = m_Module.GetTable(TableType.Param);
					
					if (paramTable != null)
					{
						// This is the token one past the last Param row. For example, 5 Param rows
						// give 0x08000006.
						m_mdUpToParam = 0x08000000 + paramTable.Length + 1;
					}
					else
						m_mdUpToParam = 0x08000001;
				}
				else
				{
					object[] o = mtable.ReadRecord((m_Type.m_mdUpToMethod & 0xffffff) );
					m_mdUpToParam = (uint) o[5];
				}
			}
		}
		
		#endregion
		
		internal void EnsureBranchesAreHookedUp()
		{
			// This requires m_ILMethod to exist already, for example after Steps or Disassembly
			// has been read.
			m_ILMethod.EnsureBranchesAreHookedUp();
		}
	}
	
	public struct ExceptionHandlingClause
	{
		public enum FlagsMask
		{
			Exception	= 0x0000,  // A typed exception clause
			Filter   	= 0x0001,  // An exception filter and handler clause
			Finally    	= 0x0002,  // A finally clause
			Fault      	= 0x0004, // Fault clause (finally that is called on exception only)
		}

		public uint Flags;   // Flags (a bitmask). 	   
		public uint TryOffset; // Offset time of the first instruction protected by this clause.
		public uint TryLength; // Instructions in try block
		public uint HandlerOffset; // Offset of the first instruction of the handler
		public uint HandlerLength; // count of IL bytes for handler
		public uint ClassToken; // For type-based exception handlers (COR_ILEXCEPTION_CLAUSE_EXCEPTION).
		public uint FilterOffset; // Offset of code that filters the exception.
		 
		public override string ToString()
		{
			return "Flags: " + Flags.ToString("X2") + ", TryOffset: " + TryOffset.ToString("X8")
			+ ", TryLength: " + TryLength.ToString("X8") 
		    + ", HandlerOffset: " + HandlerOffset.ToString("X8") + ", HandlerLength: " + HandlerLength.ToString("X8")
		    + ", ClassToken: " + ClassToken.ToString("X8") 
		    + ", FilterOffset: " + FilterOffset.ToString("X8");
		}
	}
	
	/// <summary>
	/// Permission sets are created lazily, so a null set means nothing was added.
	/// </summary>
	public class SecurityInfo
	{
		public System.Security.PermissionSet Assert;
		public System.Security.PermissionSet LinkDemand;
		public System.Security.PermissionSet DemandSelf;
		public System.Security.PermissionSet DemandCallers;
		public System.Security.PermissionSet RequiredGrant;
		public bool analyzed;
		
		public SecurityInfo()
		{
			analyzed = false;
		}
		
		public void AddDemand(System.Security.IPermission perm)
		{
			if (perm == null)
				return;

			if (DemandSelf == null)
			{
				DemandSelf = new System.Security.PermissionSet(System.Security.Permissions.PermissionState.None);
			}
			
			DemandSelf.AddPermission(perm);
		}
		
		public void AddAssert(System.Security.IPermission perm)
		{
			if (perm == null)
				return;

			if (Assert == null)
			{
				Assert = new System.Security.PermissionSet(System.Security.Permissions.PermissionState.None);
			}

			Assert.AddPermission(perm);
		}
		
		public void AddLinkDemand(System.Security.IPermission perm)
		{
			if (perm == null)
				return;

			if (LinkDemand == null)
			{
				LinkDemand = new System.Security.PermissionSet(System.Security.Permissions.PermissionState.None);
			}
			
			LinkDemand.AddPermission(perm);
		}

		public bool DoesDemandAnything()
		{
			// Methods that have not been analyzed are conservatively treated as demanding
			// something.
			if (analyzed == false)
				return true;

			if (DemandCallers != null)
				return true;
				
			if (LinkDemand != null)
				return true;
				
			// For analyzed methods, self demands are expected to already be included in
			// DemandCallers.
			if (DemandSelf != null && !DemandSelf.IsEmpty())
				throw new System.Exception("DemandSelf should reflect in DemandCallers for analyzed methods");
			
			return false;	
		}
	}
}
