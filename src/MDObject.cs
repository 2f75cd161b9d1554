/*
 * Base for metadata items identified by a module and a token, whose high byte names the table and
 * low 24 bits the row, as RawRecord decodes it; custom attributes are read on first access and
 * cached. ResolveReference follows tokens through TypeRef, MemberRef, MethodSpec, ModuleRef and
 * AssemblyRef rows. It ends at the defining module, or reaches another assembly through the owning
 * Assembly's Application. SelfResolve retargets this object in place to the result.
 */
using System;

namespace ManagedMD
{
	public class MDObject
	{
		protected Module m_Module;
		protected uint m_Token;
		protected CustomAttribute[] m_aCustomAttributes;
		public MDObject( Module module, uint token )
		{
			m_Module = module;
			m_Token = token;
		}
		public Module Module
		{
			get
			{
				return m_Module;
			}
		}
		public uint Token
		{
			get
			{
				return m_Token;
			}
		}
		public CustomAttribute[] CustomAttributes
		{
			get
			{
				if( m_aCustomAttributes == null )
				{
					m_aCustomAttributes = CustomAttribute.GetCustomAttributes( m_Module, Token );
				}
				return m_aCustomAttributes;
			}
		}
		public object[] RawRecord( uint token )
		{
			// For example, 0x01000003 reads row 3 of table 0x01.
			TableType type = (TableType)(token>>24);
			Table table = Module.GetTable(type);
			return table.ReadRecord( token & 0xffffff );
		}
		public MDObject ResolveReference()
		{
			uint uMethodSpec = 0;
			uint uThisToken = Token;
			TableType type;
			// Each pass follows column 0 of the current record one hop outward until a definition,
			// a module or an assembly is reached; any other table ends the walk returning this
			// object unchanged, or a MethodSpec's underlying method.
			while( true )
			{
				type = (TableType)(uThisToken>>24);
				switch( type )
				{
				case TableType.MethodDef:
					// A MethodDef reached through a reference is looked up in this module; the
					// object's own MethodDef token is already a definition.
					if( uThisToken != m_Token )
						return Module.FindMethod( uThisToken );
					return this;
				case TableType.TypeRef:
				case TableType.MemberRef:
				case TableType.MethodSpec:
				{
					// Column 0 of the record is the next token outward; after a MethodSpec it is
					// remembered as the instantiated method's token.
					uThisToken = (uint)RawRecord( uThisToken )[0];
					if( type == TableType.MethodSpec )
						uMethodSpec = uThisToken;
				}
				break;
				case TableType.ModuleRef:
				{
					// Column 0 of a ModuleRef row is a module name, looked up in the owning
					// assembly. This object stays unchanged when there is no assembly, no such
					// module or no match.
					string sName = (string)RawRecord( uThisToken )[0];
                    if( Module.m_Assembly == null )
						return this;
					Module m = Module.m_Assembly.GetModule( sName );
					if( m == null )
						return this;
					if( this is Method )
					{
						Method mdR = m.FindMethod( (Method)this );
						if( mdR == null )
							return this;
						return mdR;
					}
					if( this is Field )
					{
						Field mdR = m.FindField( (Field)this );
						if( mdR == null )
							return this;
						return mdR;
					}
					if( this is Type )
					{
						Type mdR = m.FindType( (Type)this );
						if( mdR == null )
							return this;
						return mdR;
					}
				}
				break;
				case TableType.AssemblyRef:
				{
					// Without an owning assembly or an application to search, no other assembly
					// can be reached.
					AssemblyName aname = AssemblyName.FromRawRecord( RawRecord( uThisToken ) );
					if( Module.m_Assembly == null
						|| Module.m_Assembly.m_Application == null)
					{
						if( 0 != uMethodSpec && (this as Method) != null && (this as Method).IsMethodSpec)
							return new Method( Module, uMethodSpec );
						return this;
					}
					Assembly mAssembly = (Module.m_Assembly.m_Application.FindAssembly( aname ));
					// An assembly that cannot be found leaves a MethodSpec at its underlying method.
					if( mAssembly == null )
						return ( 0 != uMethodSpec && (this as Method) != null && (this as Method).IsMethodSpec) ? new Method( Module, uMethodSpec ) : this;
					if( this is Method )
					{
						Method m = null;
						if (0 != uMethodSpec && (this as Method != null) && (this as Method).IsMethodSpec)
							m = mAssembly.FindMethod( new Method(Module, uMethodSpec));
						else
							m = mAssembly.FindMethod( (Method)this );
						if( m == null )
							return this;
						return m;
					}
					if( this is Field )
					{
						Field m = mAssembly.FindField( (Field)this );
						if( m == null )
							return this;
						return m;
					}
					if( this is Type )
					{
						Type m = mAssembly.FindType( (Type)this );
						if( m == null )
							return this;
						return m;
					}
				}
				break;
				default:
					// A walk that ends in this module leaves a MethodSpec at the method it
					// instantiates, which holds the signature.
					if( 0 != uMethodSpec && (this as Method) != null && (this as Method).IsMethodSpec)
						return new Method( Module, uMethodSpec );
					return this;
				}
			}
		}
		public void SelfResolve()
		{
			MDObject resolve = ResolveReference();
			if( resolve == null )
				return;
			// A null result leaves this object unchanged. Otherwise only module and token are
			// copied, so this object keeps its class but now names the resolved item.
			m_Module = resolve.m_Module;
			m_Token = resolve.m_Token;
		}
	}
}
