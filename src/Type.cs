/*
 * Wraps one metadata type entry (a TypeDef, TypeRef or TypeSpec) of a module and works out its
 * members from the metadata tables only when they are first read. The constructor reads the record
 * chosen by the token's table byte. Member lists are contiguous row runs: each run ends where the
 * next owner's run begins, and the result is cached in a private field. Queries about the base
 * type, nesting, interfaces and method impls scan tables for rows naming this token, and resolve
 * TypeRefs through ResolveReference before comparing. Descendants needs m_alDescendants to be
 * filled by code outside this class first.
 */
using System;
using System.Collections;
using System.Text;
using System.Reflection;
using ManagedMD.Utils;

namespace ManagedMD
{
	public partial class Type: MDObject
	{
		/// <summary>
		/// Type attribute bits from the TypeDef record; they stay zero for TypeRef and TypeSpec
		/// tokens, so the flag tests below report false for those.
		/// </summary>
		public readonly uint Flags;
		public readonly string Name;
		public readonly string NameSpace;
		/// <summary>
		/// For a TypeDef this is the base-type token from column 3; for a TypeRef it holds column 0
		/// of the TypeRef record instead, which is why callers resolve TypeRefs before they walk
		/// Extends.
		/// </summary>
		public readonly uint Extends;
		internal uint m_mdFieldList;
		internal uint m_mdMethodList;
		/// <summary>
		/// 0xFFFFFFFF marks the end tokens as not yet computed; determineMethodsFieldsLengths
		/// replaces both at once.
		/// </summary>
		internal uint m_mdUpToField = 0xFFFFFFFF;
		internal uint m_mdUpToMethod = 0xFFFFFFFF;
		private Method[] m_aMethods;
		private Field[] m_aFields;
		private Method[] m_aConstructors;
		private DeclaredSecurityAction[] m_Security;
		private Signature m_Signature;

		/// <summary>
		/// Filled by the code that builds the inheritance graph; Descendants throws until it has
		/// been set.
		/// </summary>
		internal ArrayList m_alDescendants;

		public Type(Module module, uint token): base(module, token)
		{
			// The top byte of a token selects the table and the low 24 bits give the 1-based row,
			// e.g. 0x02000005 is TypeDef row 5.
			if((token >> 24) == (uint)TableType.TypeDef)
			{
				Table tbTypeDef = module.GetTable(TableType.TypeDef);
				object[] oaRecord = tbTypeDef.ReadRecord(token & 0x00FFFFFF);
				Flags = (uint)oaRecord[0];
				Name = (string)oaRecord[1];
				NameSpace = (string)oaRecord[2];
				Extends = (uint)oaRecord[3];
				m_mdFieldList = (uint)oaRecord[4];
				m_mdMethodList = (uint)oaRecord[5];
			}
			else if((token >> 24) == (uint)TableType.TypeRef)
			{
				Table tbTypeRef = module.GetTable(TableType.TypeRef);
				object[] oaRecord = tbTypeRef.ReadRecord(token & 0x00FFFFFF);
				Extends = (uint)oaRecord[0];
				Name = (string)oaRecord[1];
				NameSpace = (string)oaRecord[2];
			}
			else if((token >> 24) == (uint)TableType.TypeSpec)
			{
				Table tbTypeSpec = module.GetTable(TableType.TypeSpec);
				object[] oaRecord = tbTypeSpec.ReadRecord(token & 0x00FFFFFF);
				// A TypeSpec has no name of its own, so the decoded signature text serves as its
				// name and a fixed marker as its namespace.
				NameSpace = "<TypeSpec>";
				m_Signature = new Signature(m_Module, ((SubArray)oaRecord[0]).Beginning, Signature.SignatureKind.TypeSpec);
				Name = m_Signature.ToString();
			}
			else
				throw new Exception("Can not create a Type object from a non-Type token");
		}

		public bool IsPublic()
		{
			// The low three bits hold the visibility: 1 is public and 2 is nested public. The
			// module pseudo-type counts as public whatever its flags, matched case-insensitively.
			if((Flags & 0x7) == 0x1)//Public
				return true;
			if((Flags & 0x7) == 0x2)//NestedPublic
				return true;
			if(string.Compare(Name, "<Module>", true) == 0)
				return true;
			else
				return false;
		}

		public bool IsAnInterface()
		{
			return (Flags & 0x00000020) == 0x00000020;
		}

		public  ManagedMD.Method[] Methods
		{
			get
			{
				if(m_aMethods == null)
				{
					// References and specs own no MethodDef rows, so null is returned and nothing
					// is cached, unlike Fields, which returns an empty array.
					if(IsTypeSpec || IsTypeRef)
						return null;
					if(m_mdUpToMethod == 0xFFFFFFFF)
						determineMethodsFieldsLengths();
					// The count is the difference of two MethodDef tokens, and their shared table
					// byte cancels: 0x06000003 up to 0x06000007 gives four methods, rows 3 to 6.
					int iRecCount = (int)(m_mdUpToMethod - m_mdMethodList);
					m_aMethods = new Method[iRecCount];
					if(iRecCount == 0)
						return m_aMethods;
					uint r = 0;
					for(; r < iRecCount; r++)
					{
						m_aMethods[r] = new Method(m_Module, m_mdMethodList+r);
						m_aMethods[r].m_Type = this;
						// A method's parameter run ends where the next method's run begins, so
						// each method's end is set once its successor exists; only the last method
						// is left to bound below.
						if(r > 0)
							m_aMethods[r-1].m_mdUpToParam = m_aMethods[r].m_mdParamList;
					}

					//For the last one we need to go back to the table
					Table tbMethods = m_Module.GetTable(TableType.MethodDef);
					// When the run ends past the MethodDef table, the last method's parameters run
					// to one past the Param table, or to row 1 if there is none. Otherwise column
					// 5 of the following MethodDef row, where its parameter list starts, bounds
					// them.
					if((m_mdUpToMethod & 0x00FFFFFF) > tbMethods.Length)
					{
						Table tbParam = m_Module.GetTable(TableType.Param);
						if(tbParam != null)
							m_aMethods[r-1].m_mdUpToParam = ((uint)TableType.Param << 24) | (tbParam.Length+1);
						else
							m_aMethods[r-1].m_mdUpToParam = ((uint)TableType.Param << 24) | 1;
					}
					else
					{
						m_aMethods[r-1].m_mdUpToParam = (uint)tbMethods.ReadRecord(m_mdUpToMethod & 0x00FFFFFF)[5];
					}
				}
				return m_aMethods;
			}
		}

		public ManagedMD.Method[] Constructors
		{
			get
			{
				if(m_aConstructors == null)
				{
					ArrayList alConstructors = new ArrayList();
					if(Methods != null)
					{
						foreach(Method met in Methods)
						{
							// 0x1000 is the RTSpecialName method attribute, so every specially
							// named method is collected; TypeRefs and TypeSpecs get an empty array
							// because Methods is null for them.
							if((met.Flags & 0x1000) != 0)
								alConstructors.Add(met);
						}
					}
					m_aConstructors = (Method[])alConstructors.ToArray(typeof(Method));
				}
				return m_aConstructors;
			}
		}

		public ManagedMD.Field[] Fields
		{
			get
			{
				if(m_aFields == null)
				{
					// Only TypeDefs own a field run, so references and specs have no fields.
					if(IsTypeSpec || IsTypeRef)
						return new Field[0];
					if(m_mdUpToField == 0xFFFFFFFF)
						determineMethodsFieldsLengths();
					int iRecCount = (int)(m_mdUpToField - m_mdFieldList);
					m_aFields = new Field[iRecCount];
					for(uint i = 0; i < iRecCount; i++)
					{
						m_aFields[i] = new Field(m_Module, m_mdFieldList+i);
						m_aFields[i].m_Type = this;
					}
				}
				return m_aFields;
			}
		}
		/// <summary>
		/// Returns the declared security actions placed on this type.
		/// </summary>
		public DeclaredSecurityAction[] DeclSecurity
		{
			get
			{
				if(m_Security == null)
				{
					// 0x00040000 is the HasSecurity type attribute. The module is queried only
					// when that bit is set, and the result, or an empty array, is cached.
					if((Flags & 0x00040000) != 0)
						m_Security = m_Module.GetSecurity(Token);
					else
						m_Security = new DeclaredSecurityAction[0];
				}
				return m_Security;
			}
		}

		public Method FindMethod(Method method)
		{
			// Compares signatures against this type's own methods first, then recurses up the base
			// chain, so the match nearest this type wins. A TypeRef returns null without being
			// resolved.
			if(IsTypeRef)
				return null;
			Method[] methods = Methods;
			if(methods != null)
				foreach(Method meth in methods)
				{
					if(meth.Signature.Equals(method.Signature))
						return meth;
				}
			Type tBase = BaseType;
			if(tBase != null)
				return tBase.FindMethod(method);
			return null;
		}

		public Method FindMethod(uint token)
		{
			// Matches by exact token, searching this type and then each base type in turn.
			Method[] methods = Methods;
			if(methods != null)
				foreach(Method meth in methods)
				{
					if(meth.Token == token)
						return meth;
				}
			Type tBase = BaseType;
			if(tBase != null)
				return tBase.FindMethod(token);
			return null;
		}

		public Field FindField(Field field)
		{
			// Only this type's own fields are searched; unlike FindMethod, base types are not
			// consulted.
			foreach(Field fld in Fields)
			{
				if(fld.Signature.Equals(field.Signature))
					return fld;
			}
			return null;
		}
		
		public Field FindField(uint token)
		{
			foreach(Field fld in Fields)
			{
				if(fld.Token == token)
					return fld;
			}
			return null;
		}

		private Type m_NestingType;
		public Type NestingType
		{
			get
			{
				// Visibility values of 2 and above are the nested ones, and only those search the
				// NestedClass table. Only a found parent is cached, so a type with no matching row
				// scans the table again on every read.
				if((Flags & 0x00000007) >= 2 && m_NestingType == null)
				{
					Table tbNestedClass = m_Module.GetTable(TableType.NestedClass);
					if(tbNestedClass == null)
						return null;
					uint uiLen = tbNestedClass.Length;
					for(uint i = 1; i <= uiLen; i++)
					{
						object[] oa = tbNestedClass.ReadRecord(i);
						// Column 0 is the nested type and column 1 its enclosing type, which is
						// resolved before it is stored.
						if((uint)oa[0] == m_Token)
						{
							m_NestingType = (Type)m_Module.GetType((uint)oa[1]).ResolveReference();
							break;
						}
					}
				}
				return m_NestingType;
			}
		}
		private Type[] m_Implements;
		public Type[] Implements
		{
			get
			{
				if(m_Implements == null)
				{
					ArrayList al = new ArrayList();
					Table tbInterfaceImpl = m_Module.GetTable(TableType.InterfaceImpl);
					// With no InterfaceImpl table, the assignment caches an empty array.
					if(tbInterfaceImpl == null)
						return m_Implements = new Type[0];
					uint uiLen = tbInterfaceImpl.Length;
					for(uint i = 1; i <= uiLen; i++)
					{
						// Every row whose class column equals this token adds its resolved
						// interface, in table order.
						object[] oa = tbInterfaceImpl.ReadRecord(i);
						if((uint)oa[0] == m_Token)
						{
							al.Add(m_Module.GetType((uint)oa[1]).ResolveReference());
						}
					}
					m_Implements = (Type[])al.ToArray(typeof(Type));
				}
				return m_Implements;
			}
		}

		private System.Collections.Specialized.ListDictionary m_InterfaceMap;
		public System.Collections.Specialized.ListDictionary InterfaceMap
		{
			get
			{
				if(m_InterfaceMap == null)
				{
					m_InterfaceMap = new System.Collections.Specialized.ListDictionary();
					Table tbMethodImpl = m_Module.GetTable(TableType.MethodImpl);
					if(tbMethodImpl == null)
						return m_InterfaceMap;
					uint uiLen = tbMethodImpl.Length;
					for(uint i = 1; i <= uiLen; i++)
					{
						object[] oa = tbMethodImpl.ReadRecord(i);
						// Only MethodImpl rows whose class column is this type are used. Column 1
						// is the body and column 2 the declaration that it implements.
						if((uint)oa[0] == m_Token)
						{
							uint tkBody = (uint)oa[1];
							uint tkDeclaration = (uint)oa[2];
							Method body = null;
							Method declaration = null;
							// A body that is a MethodDef is looked up on this type and its bases,
							// while a MemberRef is wrapped and resolved. A MethodDef declaration
							// is looked up across the whole module.
							if(tkBody >> 24 == (uint)TableType.MethodDef)
								body = FindMethod(tkBody);
							else
								body = (Method)new Method(m_Module, tkBody).ResolveReference();
							if(tkDeclaration >> 24 == (uint)TableType.MethodDef)
								declaration = m_Module.FindMethod(tkDeclaration);
							else
								declaration = (Method)new Method(m_Module, tkDeclaration).ResolveReference();
							// A body named in two rows keeps the declaration of the last one.
							m_InterfaceMap[body] = declaration;
						}
					}
				}
				return m_InterfaceMap;
			}
		}

		/// <summary>
		/// Each of these tests compares only the token's table byte.
		/// </summary>
		public bool IsTypeRef { get { return m_Token >> 24 == (uint)TableType.TypeRef; } }
		public bool IsTypeDef { get { return m_Token >> 24 == (uint)TableType.TypeDef; } }
		public bool IsTypeSpec { get { return m_Token >> 24 == (uint)TableType.TypeSpec; } }

		public bool DerivesFrom(Type t)
		{
			//We may be dealing with TypeRefs thus we need to match by name and namespace (imortant!)
			Type tTest = (Type)t.ResolveReference();
			// Both sides are resolved first, so a TypeRef and the TypeDef it names compare equal.
			// The walk starts at this type, so a type derives from itself.
			Type tThis = (Type)ResolveReference();
			while(tThis != null)
			{
				if(tThis.Equals(tTest))
					return true;
				
				// An Extends of 0, or a TypeDef token with row 0, means there is no base type and
				// ends the walk.
				if(tThis.Extends == 0 || tThis.Extends == 0x02000000)
					return false;
				
				tThis = tThis.Module.GetType(tThis.Extends);
				if(tThis != null)
					tThis = (Type)tThis.ResolveReference();
			}//while(derives)
			return false;
		}

		public bool Equals(Type t)
		{
			if(this == t)
				return true;
			t = (Type)t.ResolveReference();
			Type def = (Type)ResolveReference();
			// Two TypeDefs are equal only when both the module MVID and the token match. Any other
			// pairing compares namespace and name, so same-named types from different assemblies
			// are then equal.
			if(t.IsTypeDef && def.IsTypeDef)
				return t.m_Module.Mvid == def.m_Module.Mvid && t.Token == def.Token;
			return (t.NameSpace == def.NameSpace && t.Name == def.Name);
		}

		private Type m_BaseType;
		public Type BaseType
		{
			get
			{
				if(m_BaseType == null)
				{
					// A zero row number in Extends returns null without caching anything.
					if((Extends & 0x00FFFFFF) == 0 )
						return null;
					Type check = this;
					if(IsTypeRef)
					{
						// A TypeRef is resolved so that the definition's Extends is read. If
						// resolution still leaves a TypeRef, the base is unknown and null is
						// returned.
						check = (Type)ResolveReference();
					}

					if(check.IsTypeRef)
						return null;
					m_BaseType = check.Module.GetType(check.Extends);
					if(m_BaseType != null)
						 m_BaseType = (Type)m_BaseType.ResolveReference();
				}
				return m_BaseType;
			}
		}
		private Type[] m_Descendants;
		public Type[] Descendants
		{
			get
			{
				if(m_Descendants == null)
				{
					if(m_alDescendants == null)
						throw new Exception("Can not find the descendants because the inheritance graph is not built.");

					// The list is copied at the first read; later additions to m_alDescendants do
					// not show in the cached array.
					m_Descendants = (Type[])m_alDescendants.ToArray(typeof(Type));
				}
				return m_Descendants;
			}
		}

		public override int GetHashCode()
		{
			// Combines the hash of the module path with the token bits.
			return m_Module.Path.GetHashCode() ^ (int)m_Token;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			// A nested type is written as its enclosing type's full text, a plus sign and its
			// name, with no namespace of its own: Inner nested in N.Outer gives "N.Outer+Inner".
			// GetRuntimeType passes this text to Assembly.GetType.
			Type upper = NestingType;
			if(upper != null)
			{
				sb.Append(upper.ToString());
				sb.Append("+");
			}
			else
			{
				if(NameSpace.Length != 0)
				{
					sb.Append(NameSpace);
					sb.Append(".");
				}
			}
			sb.Append(Name);
			return sb.ToString();
		}

		public string GetFullyQualifiedTypeName()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(ToString());
			// The assembly name follows a comma and a space, e.g. "N.Outer+Inner, " and then the
			// assembly's name text.
			sb.Append(", ");
			sb.Append(m_Module.Assembly.Name.ToString());
			return sb.ToString();
		}

		private void determineMethodsFieldsLengths()
		{
			Type[] types = m_Module.Types;
			int i = 0;
			// Finds this type's position in Types by matching tokens; the loop relies on the token
			// being present there. The next type's list starts become this type's run ends.
			for(; types[i].Token != m_Token; i++);
			if(i < types.Length-1)
			{
				m_mdUpToField = types[i+1].m_mdFieldList;
				m_mdUpToMethod = types[i+1].m_mdMethodList;
			}
			else
			{
				// The last type's runs extend to one past the Field and MethodDef tables. A
				// missing table gives row 1, which yields a count of zero.
				Table tbFields = m_Module.GetTable(TableType.Field);
				if(tbFields != null)
					m_mdUpToField = ((uint)TableType.Field << 24) | (tbFields.Length + 1);
				else
					m_mdUpToField = ((uint)TableType.Field << 24) | 1;

				tbFields = m_Module.GetTable(TableType.MethodDef);
				if(tbFields != null)
					m_mdUpToMethod = ((uint)TableType.MethodDef << 24) | (tbFields.Length + 1);
				else
					m_mdUpToMethod = ((uint)TableType.MethodDef << 24) | 1;
			}
		}

		public bool DoesExtend(string sNamespace, string sType)
		{
			if(Name.Equals(sType) && NameSpace.Equals(sNamespace))
				return true;
			Type tBase = BaseType;
			return (tBase != null) && tBase.DoesExtend(sNamespace, sType);
		}

		public bool DoesImplement(string sNamespace, string sType)
		{
			// Checks this type, then its direct interfaces by name, then recurses into the base
			// type. Interfaces that those interfaces themselves implement are not examined.
			if(Name.Equals(sType) && NameSpace.Equals(sNamespace))
				return true;
			
			foreach(Type t in Implements)
			{
				if(t.Name.Equals(sType) && t.NameSpace.Equals(sNamespace))
					return true;
			}
			Type tBase = BaseType;
			return (tBase != null) && tBase.DoesImplement(sNamespace, sType);
		}
		private Event[] m_aEvents = null;
		public Event[] Events
		{
			get
			{
				if(m_aEvents == null)
				{
					// Events and Properties work only on resolved TypeDefs and throw otherwise.
					if(!IsTypeDef)
						throw new Exception("Can not get events for not a TypeDef. Resolve the type first.");
					Table tbEventMap = this.Module.GetTable(TableType.EventMap);
					Table tbEvent = this.Module.GetTable(TableType.Event);
					if(tbEvent == null || tbEventMap == null)
					{
						m_aEvents = new Event[0];
						return m_aEvents;
					}

					uint firstEvent = 0;
					uint upToEvent = 0;
					uint lenMapRecords = tbEventMap.Length;
					// Finds this type's EventMap row. Its run ends at the next map row's first
					// event, or one past the Event table for the last row: 0x14000005 followed by
					// 0x14000008 gives three events. If no row names this type, both bounds stay
					// zero and the array is empty.
					for(uint i = 1; i <= lenMapRecords; i++)
					{
						object[] oa = tbEventMap.ReadRecord(i);
						if((uint)oa[0] == Token)
						{
							firstEvent = (uint)oa[1];
							upToEvent = ((uint)TableType.Event << 24) | (tbEvent.Length + 1);
							if(i < lenMapRecords)
							{
								oa = tbEventMap.ReadRecord(i+1);
								upToEvent = (uint)oa[1];
							}
						}
					}
					int numEvents = (int)(upToEvent - firstEvent);
					m_aEvents = new Event[numEvents];
					for(uint i = 0; i < numEvents; i++)
					{
						m_aEvents[i] = new Event(m_Module, firstEvent+i);
						m_aEvents[i].m_Type = this;
					}
				}
				return m_aEvents;
			}
		}
		private Property[] m_aProperties;
		public Property[] Properties
		{
			get
			{
				if(m_aProperties == null)
				{
					if(!IsTypeDef)
						throw new Exception("Can not get properties for not a TypeDef. Resolve the type first.");
					Table tbPropertyMap = this.Module.GetTable(TableType.PropertyMap);
					Table tbProperty = this.Module.GetTable(TableType.Property);
					if(tbProperty == null || tbPropertyMap == null)
					{
						m_aProperties = new Property[0];
						return m_aProperties;
					}

					uint firstProperty = 0;
					uint upToProperty = 0;
					uint lenMapRecords = tbPropertyMap.Length;
					for(uint i = 1; i <= lenMapRecords; i++)
					{
						object[] oa = tbPropertyMap.ReadRecord(i);
						// Same layout as EventMap: the run ends at the next map row, or one past
						// the Property table.
						if((uint)oa[0] == Token)
						{
							firstProperty = (uint)oa[1];
							upToProperty = ((uint)TableType.Property << 24) | (tbProperty.Length + 1);
							if(i < lenMapRecords)
							{
								oa = tbPropertyMap.ReadRecord(i+1);
								upToProperty = (uint)oa[1];
							}
						}
					}
					// A type without a PropertyMap row keeps both bounds at zero and gets an empty
					// array.
					int numProperties = (int)(upToProperty - firstProperty);
					m_aProperties = new Property[numProperties];
					for(uint i = 0; i < numProperties; i++)
					{
						m_aProperties[i] = new Property(m_Module, firstProperty+i);
						m_aProperties[i].m_Type = this;
					}
				}
				return m_aProperties;
			}
		}
		public static System.Type GetRuntimeType(Type type, byte elementType)
		{
			// Without a Type, the overload for the element type alone chooses the result.
			if(type == null)
				return GetRuntimeType(elementType);

			System.Type rttype = null;
			string sName = type.ToString();
			System.Reflection.Assembly srcAssembly = null;
			// Loading by full assembly name is tried first and any failure is swallowed. The
			// module's file path is the fallback, and an exception is thrown if neither finds the
			// type.
			try
			{
				string sAssemblyName = type.Module.Assembly.FullName.ToString();
				srcAssembly = System.Reflection.Assembly.Load(sAssemblyName);
				if(srcAssembly != null)
					rttype = srcAssembly.GetType(sName);
			}
			catch(System.Exception)
			{
				//we try to load it from a file
			}
			if(rttype == null)
			{
				srcAssembly = System.Reflection.Assembly.LoadFrom(type.Module.Path);
				rttype = srcAssembly.GetType(sName);
			}
			if(rttype == null)
				throw new Exception("Type not found \"" + type.ToString() + "\" in module: " + type.Module.Path);
			// A zero-length instance is built only to obtain the single-dimension array type.
			if(elementType == ElementType.SZARRAY)
				rttype = Array.CreateInstance(rttype, 0).GetType();
			return rttype;
		}
	}
}
