/*
 * Represents a managed assembly read from the metadata of its manifest module. The constructor
 * reads the single Assembly table row into version, flags, key, name and locale fields and mirrors
 * them into FullName. Other modules, referenced assemblies, security declarations and the
 * trusted-callers check are loaded on first access and cached. Type, method and field lookups
 * search Modules in order, manifest module first, and MDObject.ResolveReference reaches them
 * through Application.FindAssembly. The AssemblyName struct copies identities from AssemblyRef
 * rows or reflection names and computes tokens and display strings.
 */
using System;
using System.IO;
using System.Collections;
using System.Reflection;
using ManagedMD.Utils;
using System.Configuration.Assemblies;

namespace ManagedMD
{
	public class Assembly: MDObject
	{
		public enum AssemblyAttributes
		{
			PublicKey = 0x0001,
			SideBySideCompatible =	0x0000,
			reserved = 0x0030,
			Retargetable = 0x0100,
			EnableJITcompileTracking = 0x8000,
			DisableJITcompileOptimizer = 0x4000
		}


		/// <summary>
		/// Set by the path-and-application constructor or other internal code; while null,
		/// MDObject.ResolveReference does not follow references into other assemblies.
		/// </summary>
		internal Application m_Application;
		Module[] m_Modules;
		Module m_ManifestModule;
		/// <summary>
		/// Directory of the manifest module with a trailing backslash; Modules prefixes it to each
		/// File table name.
		/// </summary>
		internal string m_sBase;
		DeclaredSecurityAction[] m_Security = null;
		AssemblyName[] m_ReferencedAssemblies = null;
		/// <summary>
		/// Marks that HasAPTCA has already scanned the custom attributes, so the cached m_bHasAPTCA
		/// is valid.
		/// </summary>
		bool m_bDidAPTCACheck = false;
		bool m_bHasAPTCA = false;

		public readonly uint HashAlgId;
		public readonly ushort MajorVersion;
		public readonly ushort MinorVersion;
		public readonly ushort BuildNumber;
		public readonly ushort RevisionNumber;
		public readonly uint Flags;
        byte[] m_mdPublicKey = null;
		public readonly string Name;
		public readonly string Locale;


		public readonly AssemblyName FullName;


		public Assembly(string path) : this( new Module(path))
		{
		}
		public Assembly(string path, Application app ): this(path)
		{
			m_Application = app;

		}
		/// <summary>
		/// Token 0x20000001 is row 1 of table 0x20 under the encoding RawRecord decodes (table in
		/// the high byte, row in the low 24 bits). The Assembly table must have exactly one row or
		/// an exception is thrown. Columns are read by position 0 to 8: hash algorithm, four
		/// version parts, flags, key, name, locale.
		/// </summary>
		public Assembly(Module module) : base(module, 0x20000001)
		{
			m_ManifestModule = module;
			module.m_Assembly = this;
			m_sBase = Path.GetDirectoryName( module.Path )+@"\";
			Table assemblyTable = module.GetTable( TableType.Assembly);
			if( assemblyTable == null || assemblyTable.Length != 1)
				throw new Exception("The module\t does not have one assembly\tmanifest" );
			object[] rec = assemblyTable.ReadRecord( 1 );
			HashAlgId = (uint)rec[0];
			MajorVersion = (ushort)rec[1];
			MinorVersion = (ushort)rec[2];
			BuildNumber = (ushort)rec[3];
			RevisionNumber = (ushort)rec[4];
            FullName.Version = new System.Version(MajorVersion, MinorVersion, BuildNumber, RevisionNumber);
			Flags = (uint)rec[5];
            FullName.Flags = Flags;
			FullName.PublicKeyOrToken = (SubArray)rec[6];
			m_mdPublicKey = FullName.PublicKeyOrToken.ToArray();
			Name = (string)rec[7];
			FullName.Name = Name;
			Locale = (string)rec[8];
			FullName.Culture = Locale;
		}
		/// <summary>
		/// Gets the public key of the assembly
		/// </summary>
		public byte[] PublicKey
		{
			get
			{
				return (byte[])m_mdPublicKey.Clone();
			}
		}
		public Module[] Modules
		{
			get
			{
				// Built once. The manifest module comes first, followed by each File row whose
				// flags column is 0, opened from m_sBase plus the file name. Rows with other flags
				// are skipped, so three File rows with one nonzero flag yield three modules: the
				// manifest and two others.
				if( m_Modules == null )
				{
					Table fileTable = m_ManifestModule.GetTable( TableType.File );
					if( fileTable == null )
						return m_Modules = new Module[]{m_ManifestModule};
					ArrayList array = new ArrayList((int)fileTable.Length);
					array.Add( m_ManifestModule );
					for( uint i=1;i<=fileTable.Length;++i )
					{
						object[] rec = fileTable.ReadRecord( i );
						if( (uint)rec[0] == 0x00)
						{
							Module module = new Module(m_sBase+(string)rec[1]);
							module.m_Assembly = this;
							array.Add( module );
						}
					}
					m_Modules = (Module[])array.ToArray( typeof(Module));
				}
				return m_Modules;
			}
		}
		public Version Version
		{
			get
			{
                return new Version(MajorVersion, MinorVersion, BuildNumber, RevisionNumber);
			}
		}
		public DeclaredSecurityAction[] DeclSecurity
		{
			get
			{
				if( m_Security == null)
				{
					m_Security = m_ManifestModule.GetSecurity( Token );
				}
				// The cached array is cloned so callers cannot change it, though the elements
				// themselves are shared.
				return (DeclaredSecurityAction[])m_Security.Clone();
			}
		}

		public override string ToString()
		{
			String PublicKey="";
			String Culture="";

			// Key bytes are written as dash-separated hex by BitConverter, and the culture only
			// when it is nonempty. An undefined HashAlgId gives a null name, which concatenation
			// writes as nothing.
			if( m_mdPublicKey.Length>0 )
				PublicKey = ", PublicKey=" + BitConverter.ToString( m_mdPublicKey );
			if( Locale.Length >0 )
				Culture = ", Culture=" + Locale;
			return Name + ", Version="+Version+Culture+PublicKey +
				", Flags="+Flags.ToString("X8") + ", HashAlgId="
				+ System.Enum.GetName( typeof(AssemblyHashAlgorithm), HashAlgId );
		}
		public AssemblyName[] ReferencedAssemblies
		{
			get
			{
				// Each AssemblyRef row becomes one AssemblyName in row order; with no AssemblyRef
				// table the cached array is empty.
				if( m_ReferencedAssemblies == null )
				{
					ArrayList refs = new ArrayList();
					Table assemRef = m_ManifestModule.GetTable( TableType.AssemblyRef );
					if( assemRef != null )
						for( uint i=1;i<=assemRef.Length;++i )
						{
							object[] rec = assemRef.ReadRecord( i );
							AssemblyName AN = AssemblyName.FromRawRecord( rec );
							refs.Add( AN );
						}
					m_ReferencedAssemblies = (AssemblyName[])refs.ToArray( typeof(AssemblyName));
				}
				return m_ReferencedAssemblies;
			}
		}

		public Application Application
		{
			get
			{
				return m_Application;
			}
		}

		public Method FindMethod( Method method )
		{
			// Finds the declaring type in this assembly's modules, then asks that type for the
			// matching member; null when either step fails.
			Type refType = FindType( method.Type );
			if( refType != null )
				return refType.FindMethod( method );
			return null;
		}
		public Field FindField( Field field )
		{
			Type refType = FindType( field.Type );
			if( refType != null )
				return refType.FindField( field );
			return null;
		}
		public Type FindType( string sNameSpace, string sName )
		{
			// Modules are searched in order, so a name defined in both the manifest module and
			// another module resolves to the manifest module's type.
			foreach( Module m in Modules )
			{
				Type type = m.FindType(sNameSpace, sName);
				if( type != null )
					return type;
			}
			return null;
		}
		public Type FindType( Type type )
		{
			foreach( Module m in Modules )
			{
				Type mdType = m.FindType( type );
				if( mdType != null )
					return mdType;
			}
			return null;
		}
		public Module GetModule(string name)
		{
			foreach( Module m in Modules )
			{
				if( m.Name == name )
					return m;
			}
			return null;
		}
		public bool HasAPTCA
		{
			get
			{
				// The flag is set before scanning. The result is true only when some custom
				// attribute's constructor belongs to
				// System.Security.AllowPartiallyTrustedCallersAttribute, matched by name and
				// namespace.
				if( m_bDidAPTCACheck == false )
				{
					m_bDidAPTCACheck = true;
					m_bHasAPTCA = false;
					foreach( CustomAttribute ca in CustomAttributes )
					{
						Type type = ca.TypeCtor.m_Type;
						if( type.Name.Equals("AllowPartiallyTrustedCallersAttribute")
							&& type.NameSpace.Equals("System.Security"))
						{
							m_bHasAPTCA = true;
							break;
						}
					}
				}
				return m_bHasAPTCA;
			}
		}
		public bool IsStrongNameSigned
		{
			get
			{
				// An empty or one-byte key column counts as unsigned; only a column of two or more
				// bytes makes this true.
				if( FullName.PublicKeyOrToken != null
					&& FullName.PublicKeyOrToken.Length > 1)
						return true;
				return false;
			}
		}
		/// <summary>
		/// The module that holds the manifest record
		/// </summary>
		public Module ManifestModule
		{
			get
			{
				return m_ManifestModule;
			}
		}

		internal SafePointer getResource( string name )
		{
			// The manifest row of that name gives the resource's offset in this assembly
			Table t = m_ManifestModule.GetTable( TableType.ManifestResource );
			// Rows are scanned in order and the first exact name match wins; when none matches, an
			// exception naming the assembly is thrown.
			for( uint i = 1; i <= t.Length; ++i )
			{
				object[] o = t.ReadRecord( i );
				if( (string) o[2] == name )
					return m_ManifestModule.getResource( (uint) o[0] );
			}
			throw new Exception( "No resource " + name + " in " + Name );
		}

	}
	/// <summary>
	/// A simple utility struct to duplicate AssemblyName instances
	/// </summary>
	public struct AssemblyName
	{
		public Version Version;
		public SubArray HashValue;
		public uint Flags;
		public SubArray PublicKeyOrToken;
		SubArray m_publicKeyToken;
		public string Name;
		public string Culture;
		/// <summary>
		/// Columns are read by position: four version parts, flags, key or token, name, culture,
		/// hash value. The token cache is cleared so PublicKeyToken computes it on demand.
		/// </summary>
		public static AssemblyName FromRawRecord( object[] rec)
		{
			AssemblyName an = new AssemblyName();
			an.m_publicKeyToken = null;
			an.Version = new System.Version( (ushort)rec[0], (ushort)rec[1], (ushort)rec[2], (ushort)rec[3] );
			an.Flags = (uint)rec[4];
			an.PublicKeyOrToken = (SubArray)rec[5];
			an.Name = (string)rec[6];
			an.Culture = (string)rec[7];
			an.HashValue = (SubArray)rec[8];
			return an;
		}
		public static AssemblyName FromRuntimeAssemblyName( System.Reflection.AssemblyName ran)
		{
			AssemblyName an = new AssemblyName();
			an.m_publicKeyToken = null;
			Version v = ran.Version;
			// Each part is cast to ushort, so values outside 0..65535 wrap; an undefined part, -1,
			// becomes 0.
			an.Version = new System.Version((ushort)v.Major, (ushort)v.Minor, (ushort)Math.Max(v.Build, 0), (ushort)Math.Max(v.Revision, 0));
			an.Flags = (uint)ran.Flags;
			// Public key, culture and hash are not copied and stay null; ToString then writes the
			// name as neutral and without a token.
			an.Name = ran.Name;
			
			return an;
		}
		public bool Equals( AssemblyName an )
		{
			// Identities match on Name alone, case-sensitively; version, culture and key are
			// ignored.
			if( Name.Equals( an.Name ) )
				return true;
			return false;
		}

        public bool HasFullPublicKey()
        {
            // The PublicKey flag means PublicKeyOrToken holds a full key, not a token.
            return (Flags & (uint)Assembly.AssemblyAttributes.PublicKey) != 0;
        }
		public SubArray PublicKeyToken
		{
			get
			{
				// When the flags mark a full key, the token is derived from it by
				// System.Reflection.AssemblyName.GetPublicKeyToken; otherwise the stored column
				// already is the token. The result is kept in m_publicKeyToken.
				if( m_publicKeyToken == null)
				{
					if( HasFullPublicKey() ) // a public key
					{
						System.Reflection.AssemblyName an = new System.Reflection.AssemblyName();
						an.SetPublicKey( PublicKeyOrToken.ToArray() );
						byte[] bdPubKeyToken = an.GetPublicKeyToken();
						m_publicKeyToken = new SubArray(bdPubKeyToken, 0, bdPubKeyToken.Length );
					}
					else
						m_publicKeyToken = PublicKeyOrToken;
				}
				return m_publicKeyToken;
			}
		}
		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append( Name );
			sb.Append( ", Version=" );
			sb.Append( Version );
			sb.Append( ", Culture=" );
			sb.Append( !string.IsNullOrEmpty( Culture ) ? Culture : "neutral" );
			// Dashes are removed from the token's string form, and the token is written only when
			// that string is nonempty.
			string sPublicKeyToken = PublicKeyToken == null ? "" : PublicKeyToken.ToString().Replace( "-", "");
			if( sPublicKeyToken.Length > 0)
			{
				sb.Append( ", PublicKeyToken=");
				// This one fixed token string is replaced by a different fixed token before being
				// written.
				if( string.Compare(sPublicKeyToken, "00000000000000000400000000000000" )== 0)
					sPublicKeyToken = "b77a5c561934e089";
				sb.Append( sPublicKeyToken );
			}
			return sb.ToString();
		}
	}
}
