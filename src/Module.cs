/*
 * Loads a module's metadata from a PE image, given as bytes or a path, or from a bare metadata
 * header, and checks that the Module table has exactly one row before reading its identity fields.
 * Types builds the TypeDef objects once and gives each one exclusive upper bounds into the Field
 * and MethodDef tables, which Method.determineParamsLength reads. Token lookups create new objects
 * for reference tokens and scan the cached definitions for definition tokens. Resources turns each
 * manifest resource into a stream taken from this image, from another assembly or from a file
 * beside the assembly.
 */
namespace ManagedMD
{
	using System;
	using System.Text;
	using System.Collections;
	using System.IO;

	public class Module
	{
		private Hashtable m_htTypes;
		private Type[] m_atTypes;
		
		internal StreamParser m_MainStream;
		internal COMPEFile m_peFile;
		
		internal Assembly m_Assembly;
		
		public readonly string Path;
		public readonly ushort Generation;
		public readonly string Name;
		public readonly Guid Mvid;
		public readonly Guid EncId;
		public readonly Guid EncBaseId;
		
		/// <summary>
		/// Path is never set on this route, so it stays null.
		/// </summary>
		public Module(byte[] abPEFile)  : this(new COMPEFile(abPEFile))
		{
		}
		
		/// <summary>
		/// Path is assigned only after the chained constructor has already read the tables.
		/// </summary>
		public Module(string path) : this(new COMPEFile(System.IO.Path.GetFullPath(path)))
		{
			Path = System.IO.Path.GetFullPath(path);
		}
		
		/// <summary>
		/// Row 1 is read because metadata rows are 1-based.
		/// </summary>
		public Module(COMPEFile peFile)
		{
			m_peFile = peFile;
			m_MainStream = m_peFile.MetaData.CreateMainStreamParser();

			Table t = GetTable(TableType.Module);
			if (t.Length != 1)
				throw new System.Exception("The module " + Path + " does not have one module table entry.");

			object[] o = t.ReadRecord(1);
			Generation = (ushort) o[0];
			Name = (string) o[1];
			Mvid = (Guid) o[2];
			EncId = (Guid) o[3];
			EncBaseId = (Guid) o[4];
		}
		
		/// <summary>
		/// No PE file is kept, so m_peFile stays null and Method.Header uses RVAs without the
		/// RVA2VA translation.
		/// </summary>
		public Module(MetaDataHeader mdh)
		{
			m_MainStream = mdh.CreateMainStreamParser();
			
			Table t = GetTable(TableType.Module);
			if (t.Length != 1)
				throw new System.Exception("The module " + Path + " does not have one module table entry.");
			
			object[] o = t.ReadRecord(1);
			Generation = (ushort) o[0];
			Name = (string) o[1];
			Mvid = (Guid) o[2];
			EncId = (Guid) o[3];
			EncBaseId = (Guid) o[4];
		}

		/// <summary>
		/// Callers such as GetSecurity and Resources test the result for null before using it.
		/// </summary>
		public Table GetTable(TableType t)
		{
			return m_MainStream.Tables[(int) t];
		}
		
		public Type[] Types
		{
			get
			{
				// Built once; Types[i] is TypeDef row i+1, so its token is 0x02000000 + i + 1.
				if (m_atTypes == null)
				{
					Table ttable = GetTable(TableType.TypeDef);
					m_atTypes = new Type[ttable.Length];
					
					uint i;
					for (i = 0; i < ttable.Length; ++i)
					{
						m_atTypes[i] = new Type(this, 0x02000000 + i + 1);
						if (i > 0)
						{
							// A type's lists end where the next type's lists begin: MethodLists of
							// 0x06000001 and 0x06000004 give the first type methods 1 to 3.
							m_atTypes[i - 1].m_mdUpToField = m_atTypes[i].m_mdFieldList;
							m_atTypes[i - 1].m_mdUpToMethod = m_atTypes[i].m_mdMethodList;
						}
					}
					
					// This is the mdtoken which points to the end of the list for the last item for each table
					// generally used as the upper bound.
					if (i != 0)
					{
						ttable = GetTable(TableType.Field);
						
						if (ttable != null)
						{
							// The last type's bound is one past the last row, so 10 Field rows
							// give 0x0400000B; without the table, 0x04000001 leaves the range
							// empty.
							m_atTypes[i - 1].m_mdUpToField = 0x04000000 + ttable.Length + 1;
						}
						else
							m_atTypes[i - 1].m_mdUpToField = 0x04000001;
						
						ttable = GetTable(TableType.MethodDef);
						
						if (ttable != null)
						{
							m_atTypes[i - 1].m_mdUpToMethod = 0x06000000 + ttable.Length + 1;
						}
						else
							m_atTypes[i - 1].m_mdUpToMethod = 0x06000001;
					}
				}
				
				return m_atTypes;
			}
		}
		
		/// <summary>
		/// Scans every DeclSecurity row, keeps each one whose parent column equals the whole token,
		/// and returns them in table order.
		/// </summary>
		internal DeclaredSecurityAction[] GetSecurity(uint token)
		{
			ArrayList alSecurity = new ArrayList();
			
			Table t = GetTable(TableType.DeclSecurity);
			
			if (t == null)
				return new DeclaredSecurityAction[0];
			
			uint len = t.Length;
			uint i;
			for (i = 1; i <= len; ++i)
			{
				object[] o = t.ReadRecord(i);
				
				if ((uint) o[1] == token)
				{
					System.Security.Permissions.SecurityAction action = 
						(System.Security.Permissions.SecurityAction) (ushort) o[0];
					byte[] abPermSet = ((ManagedMD.Utils.SubArray) o[2]).ToArray();
				
					DeclaredSecurityAction dsa = new DeclaredSecurityAction(action, abPermSet);
					alSecurity.Add(dsa);
				}
			}
			
			return (DeclaredSecurityAction[]) alSecurity.ToArray(typeof(DeclaredSecurityAction));
		}

		/// <summary>
		/// MemberRef and MethodSpec tokens get a new Method on every call, while MethodDef tokens
		/// are searched across all types and give null when nothing matches.
		/// </summary>
		public Method GetMethod(uint token)
		{
			if ((token >> 24) == (uint) TableType.MemberRef || (token >> 24) == (uint) TableType.MethodSpec)
				return new Method(this, token);
			
			for (int i = 0; i < Types.Length; ++i)
			{
				Method[] methods = Types[i].Methods;

				for (int j = 0; j < methods.Length; ++j)
					if (methods[j].Token == token)
						return methods[j];
			}
			return null;
		}
		
		public Field GetField(uint token)
		{
			if ((token >> 24) == (uint) TableType.MemberRef)
				return new Field(this, token);
			
			for (int i = 0; i < Types.Length; ++i)
			{
				Field[] fields = Types[i].Fields;

				for (int j = 0; j < fields.Length; ++j)
					if (fields[j].Token == token)
						return fields[j];
			}
			return null;
		}
		
		public Type GetType(uint token)
		{
			if ((token >> 24) == (uint) TableType.TypeRef || (token >> 24) == (uint) TableType.TypeSpec)
				return new Type(this, token);

			// Fast path: Types[i] holds row i+1, so 0x02000005 is checked at Types[4]; a full scan
			// follows when the token there differs.
			Type ret = Types[(token & 0xffffff) - 1];
			if (ret.Token == token)
				return ret;
			
			foreach (Type t in Types)
				if (t.Token == token)
					return t;
			
			return null;
		}
		
		public string GetUserString(uint token)
		{
			// The low 24 bits are the offset into the user-string heap.
			return m_MainStream.USStream.GetString(token & 0xffffff);
		}

		public string GetName(uint token)
		{
			TableType table = (TableType) (token >> 24);
			Table t = GetTable(table);
			// The top byte selects the table and the low 24 bits the row; a null Name column comes
			// back as "<unknown>".
			object o = t.ReadItem(token & 0xffffff, "Name");

			if (o == null)
				return "<unknown>";
			
			return (string) o;
		}

		public Signature GetSignature(uint token)
		{
			TableType table = (TableType) (token >> 24);
			Table t = GetTable(table);
			object o = t.ReadItem(token & 0xffffff, "Signature");
			
			return new Signature(this, ((ManagedMD.Utils.SubArray) o).Beginning);
		}

		public Method FindMethod(Method method)
		{
			// With a declaring type, only the type of the same namespace and name in this module
			// is searched.
			if (method.Type != null)
			{
				Type type = FindType(method.Type);
				return type.FindMethod(method);
			}
			
			foreach (Type t in Types)
				if (method.Sig.IsNull == false)
				{
					Method m = t.FindMethod(method);
					if (m != null)
						return m;
				}
			
			// When no signature match is found, the method is matched by token alone.
			return FindMethod(method.Token);
		}

		public Method FindMethod(uint token)
		{
			foreach (Type t in Types)
				foreach (Method m in t.Methods)
					if (m.Token == token)
						return m;
			
			return null;
		}

		public Field FindField(Field field)
		{
			Type t = FindType(field.Type);
			return t.FindField(field);
		}
		
		public Type FindType(Type type)
		{
			return FindType(type.NameSpace, type.Name);
		}
		
		public Type FindType(string sNameSpace, string sName)
		{
			// The "namespace::name" key table is built on first use; when two types share a key,
			// the first one is kept.
			if (m_htTypes == null)
			{
				m_htTypes = new Hashtable(Types.Length);
				
				foreach (Type t in Types)
				{
					string sFilteredName = t.NameSpace + "::" + t.Name;
					if (m_htTypes[sFilteredName] == null)
						m_htTypes.Add(sFilteredName, t);
				}
			}
			
			return (Type) m_htTypes[sNameSpace + "::" + sName];
		}

		public COMPEFile PEFile
		{
			get
			{
				return m_peFile;
			}
		}
		
		public StreamParser MainStream
		{
			get
			{
				return m_MainStream;
			}
		}
		
		public Assembly Assembly
		{
			get
			{
				return m_Assembly;
			}
		}
		
		public Resource[] Resources
		{
			get
			{
				// Recomputed on each access; streams are not cached.
				Table t = GetTable(TableType.ManifestResource);

				if (t == null)
					return new Resource[0];
				
				ArrayList arr = new ArrayList();
				
				uint length = t.Length;
				for (uint i = 1; i <= length; ++i)
				{
					ManagedMD.Utils.SafePointer stream;
					
					object[] o = t.ReadRecord(i);
					uint implementation = (uint) o[3];
					uint offset = (uint) o[0];

					// Implementation row 0 means the data is in this image at the offset given in
					// column 0.
					if ((implementation & 0x00ffffff) == 0)
					{
						stream = getResource(offset);
					}
					else if ((implementation >> 24) == (uint) TableType.AssemblyRef)
					{
						Table atable = GetTable(TableType.AssemblyRef);
						object[] ar = atable.ReadRecord((implementation & 0x00ffffff));
						AssemblyName an = AssemblyName.FromRawRecord(ar);
						// The resource is fetched from the referenced assembly by its name.
						ManagedMD.Assembly a = m_Assembly.m_Application.FindAssembly(an);
						stream = a.getResource((string) o[2]);
					}
					else if ((implementation >> 24) == (uint) TableType.File)
					{
						Table ftable = GetTable(TableType.File);
						object[] fo = ftable.ReadRecord((implementation & 0x00ffffff));
						string sFileName = (string) fo[1];
						// The file name must be bare, with no directory part and not "." or "..",
						// so it stays in the assembly's base directory.
						if (sFileName == null || sFileName.Length == 0 || sFileName == "." || sFileName == ".."
							|| System.IO.Path.GetFileName(sFileName) != sFileName)
							throw new System.Exception("Invalid file name in File table: " + sFileName);
						string file = m_Assembly.m_sBase + sFileName;
						
						FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read);
						// The whole file is read into memory by one Read call.
						byte[] buf = new byte[fs.Length];
						fs.Read(buf, 0, (int) fs.Length);
						fs.Close();

						stream = new ManagedMD.Utils.SafePointer(buf);
					}
					else
						throw new System.Exception("Unknown Implementation field in ManifestResource table");
					
					// A resource kept in this image or in another assembly starts with a 4-byte length
					// prefix, which is skipped so the stream begins at the data; a linked file has none.
					if ((implementation & 0x00ffffff) == 0 || (implementation >> 24) == (uint) TableType.AssemblyRef)
						stream += 4;	// skip length
					
					Resource r = new Resource((string) o[2], (uint) o[1], stream.GetStream());
					arr.Add(r);
				}
				
				return (Resource[]) arr.ToArray(typeof(Resource));
			}
		}
		
		internal ManagedMD.Utils.SafePointer getResource(uint offset)
		{
			// The CLI header's resources directory gives an RVA, which becomes a VA before the
			// offset is added.
			ImageDataDirectory ridd = (ImageDataDirectory) m_peFile.Cor20Header.GetField(ImageCor20Header.Fields.Resources);
			ManagedMD.Utils.SafePointer RVA = (ManagedMD.Utils.SafePointer) ridd.GetField(ImageDataDirectory.Fields.VirtualAddress);
			RVA = m_peFile.RVA2VA(RVA);

			RVA += offset;
			
			return RVA;
		}
	}
	
	public class Resource
	{
		public readonly string Name;
		public readonly uint Flags;
		public readonly System.IO.Stream Stream;
		
		public Resource(string name, uint flags, System.IO.Stream stream)
		{
			Name = name;
			Flags = flags;
			Stream = stream;
		}
	}
}
