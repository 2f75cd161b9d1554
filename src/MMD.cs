using System;
using System.Collections;
using System.IO;

namespace ManagedMD
{
	// The class contains:
	// 1. First assembly loaded
	// 2. list of refernced assemblies (for one assembly)
	// Properties provide access to other entities (types, namespaces, and so on) 
	// in terms of all loaded dlls.
	/// <summary>
	/// Represents an application: all assemblies 
	/// that are in use when an assembly is loaded
	/// and all types in all assemblies.
	/// </summary>
	public class Application
	{
		/// <summary>
		/// Holds every loaded assembly, both front ones and references; FrontAssemblies holds only
		/// those the analysis was started for.
		/// </summary>
		ArrayList m_Assemblies=new ArrayList();
		ArrayList m_FrontAssemblies=new ArrayList();
		public ArrayList PathList=new ArrayList();

		public delegate string LocateAssemblyDelegate(AssemblyName fullName);
		public LocateAssemblyDelegate LocateAssembly;

		/// <summary>
		/// Initializes a new instance of the <see cref="ManagedMD.Application"/> class
		/// </summary>
		public Application()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ManagedMD.Application"/> class
		/// </summary>
		/// <param name='assem'>
		/// Assembly.
		/// </param>
		public Application(Assembly assem)
		{
			assem.m_Application=this;
			m_Assemblies.Add(assem);
			m_FrontAssemblies.Add(assem);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ManagedMD.Application"/> class
		/// </summary>
		/// <param name='path'>
		/// Path to an assembly.
		/// </param>
		public Application(string path) : this(new Assembly(path))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ManagedMD.Application"/> class
		/// </summary>
		/// <param name='path'>
		/// Path to an assembly.
		/// </param>
		/// <param name='addReferenced'>
		/// Defines whether asseblies referenced from the given assembly
		/// must be added to the application in context of which
		/// further analysis will be done.
		/// </param>
		public Application(string path, bool addReferenced) : this(new Assembly(path), addReferenced)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ManagedMD.Application"/> class
		/// </summary>
		/// <param name='assem'>
		/// Assembly.
		/// </param>
		/// <param name='addReferenced'>
		/// Defines whether asseblies referenced from the given assembly
		/// must be added to the application in context of which
		/// further analysis will be done.
		/// </param>
		public Application(Assembly assem, bool addReferenced) : this(assem)
		{
			// Each reference is searched for or loaded once, and only direct references of this
			// assembly are followed, not references of references. They are looked for beside it.
			PathList.Add(Path.GetDirectoryName(assem.ManifestModule.Path));
			if (addReferenced)
				foreach (AssemblyName an in assem.ReferencedAssemblies)
					FindAssembly(an);
		}

		void AddAssemblyOrReference(Assembly assem, bool front)
		{
			m_Assemblies.Add(assem);
			if (front)
				m_FrontAssemblies.Add(assem);
		}

		/// <summary>
		/// Add the assembly to the application, where
		/// further analysis will be done.
		/// </summary>
		/// <param name='assem'>
		/// The new assembly
		/// </param>
		/// <param name='addReferenced'>
		/// Defines whether asseblies referenced from the given assembly
		/// must be added to the application in context of which
		/// further analysis will be done.
		/// </param>
		public void AddAssembly(Assembly assem, bool addReferenced)
		{
			// A front assembly whose full name is already loaded is not added twice, but its
			// references are still followed.
			if (GetAssembly(assem.FullName)==null)
			{
				assem.m_Application=this;
				AddAssemblyOrReference(assem, true);
			}
			if (addReferenced)
				foreach (AssemblyName an in assem.ReferencedAssemblies)
					FindAssembly(an);
		}

		/// <summary>
		/// Add an assembly in the given file to the application, where
		/// further analysis will be done.
		/// </summary>
		/// <param name='path'>
		/// Path to an assembly file.
		/// </param>
		/// <param name='addReferenced'>
		/// Defines whether assemblies referenced from the given file
		/// must be added to the application.
		/// </param>
		public void AddAssembly(string path, bool addReferenced)
		{
			AddAssembly(new Assembly(path, this), addReferenced);
		}

		/// <summary>
		/// Adds a referenced assemly to the application.
		/// </summary>
		/// <param name='assem'>The assembly.</param>
		public void AddReference(Assembly assem)
		{
			if (GetAssembly(assem.FullName)!=null)
				return;
			AddAssemblyOrReference(assem, false);
		}

		/// <summary>
		/// Adds a referenced assemly to the application.
		/// </summary>
		/// <param name='path'>Path to the assembly.</param>
		public void AddReference(string path)
		{
			AddReference(new Assembly(path, this));
		}

		/// <summary>
		/// Gets the assembly from the application.
		/// </summary>
		/// <returns>The assembly.</returns>
		/// <param name='assemblyName'>Assembly name.</param>
		public Assembly GetAssembly(AssemblyName assemblyName)
		{
			foreach (Assembly assem in m_Assemblies)
			{
				if (assem.FullName.Equals(assemblyName))
					return assem;
			}
			return null;
		}

		/// <summary>
		/// Finds the assembly in the application. If the assembly
		/// is not found in the application, then it asks LocateAssembly
		/// for its path or, if no locator is set, looks for
		/// assemblyName.dll and assemblyName.exe in the folders of PathList.
		/// </summary>
		/// <returns>
		/// The assembly.
		/// </returns>
		/// <param name='assemblyName'>
		/// Assembly name.
		/// </param>
		public Assembly FindAssembly(AssemblyName assemblyName)
		{
			Assembly assem=GetAssembly(assemblyName);
			if (assem!=null)
				return assem;

			if (LocateAssembly!=null)
			{
				// When a locator is set, its path is loaded without checking the full name, and
				// PathList is never searched. A locator that gives no path leaves it unresolved.
				string pathNew=LocateAssembly(assemblyName);
				if (pathNew==null)
					return null;
				assem=new Assembly(pathNew, this);
				assem.m_Application=this;
				AddAssemblyOrReference(assem, false);
				return assem;
			}

			foreach (string curPath in PathList)
			{
				string[] exts={".dll",".exe"};
				foreach (string ext in exts)
				{
					// A file whose full name differs from the one requested, or that fails to
					// load, is skipped, and the next extension or folder is tried.
					string newPath=curPath+"\\"+assemblyName.Name+ext;
					if (File.Exists(newPath))
					{
						try
						{
							assem=new Assembly(newPath, this);
							if (assem.FullName.Equals(assemblyName))
							{
								assem.m_Application=this;
								AddAssemblyOrReference(assem, false);
								return assem;
							}
						}
						catch(Exception)
						{
						}
					}
				}
			}
			// Couldn't find anything:
			return null;
		}

		/// <summary>
		/// Gets the loaded assemblies
		/// </summary>
		/// <value>
		/// The assemblies.
		/// </value>
		public ArrayList Assemblies
		{
			get
			{
				return m_Assemblies;
			}
		}

		/// <summary>
		/// Gets the front assemblies (what the analysis was initiated for)
		/// </summary>
		/// <value>
		/// The front assemblies.
		/// </value>
		public ArrayList FrontAssemblies
		{
			get {return m_FrontAssemblies;}
		}

		ArrayList m_AllMethods;
		/// <summary>
		/// Gets the methods that are defined in all assemblies
		/// </summary>
		/// <value>
		/// The methods.
		/// </value>
		public ArrayList Methods
		{
			get 
			{
				// The list is built on first use and not refreshed, so assemblies added later do
				// not show up in it. Types does the same.
				if (m_AllMethods==null)
				{
					m_AllMethods=new ArrayList();
					foreach (Assembly assem in m_Assemblies)
					{
						foreach (Module mod in assem.Modules)
						{
							foreach (Type t in mod.Types)
							{
								foreach (Method m in t.Methods)
								{
									m_AllMethods.Add(m);
								}
							}
						}
					}
				}
				return m_AllMethods;
			}
		}

		// Each type keeps list of children; we reorganize children 
		// into list of parents and their children:
		/// <summary>
		/// Builds the inheritance graph.
		/// </summary>
		public void BuildInheritanceGraph()
		{
			foreach (Type currType in Types)
			{
				if (currType.m_alDescendants==null)
					currType.m_alDescendants=new ArrayList();
				Type baseT=currType.BaseType;
				if (baseT!=null)
				{
					if (baseT.m_alDescendants==null)
						baseT.m_alDescendants=new ArrayList();
					baseT.m_alDescendants.Add(currType);
				}
			}
		}

		// Each method keeps list of its callees; we record each call site
		// on its target as well:
		/// <summary>
		/// Builds the call graph, so that Method.Callers lists the call sites of each method.
		/// </summary>
		public void BuildCallGraph()
		{
			foreach (Method currMethod in Methods)
			{
				foreach (CallSite site in currMethod.Callees)
				{
					Method target=site.Target;
					if (target!=null)
					{
						if (target.m_alCallers==null)
							target.m_alCallers=new ArrayList();
						target.m_alCallers.Add(site);
					}
				}
			}
		}

		ArrayList m_AllTypes;
		public ArrayList Types
		{
			get 
			{
				if (m_AllTypes==null)
				{
					m_AllTypes=new ArrayList();
					foreach (Assembly assem in m_Assemblies)
					{
						foreach (Module mod in assem.Modules)
						{
							foreach (Type t in mod.Types)
							{
								m_AllTypes.Add(t);
							}
						}
					}
				}
				return m_AllTypes;
			}
		}

		Method m_MainEntryPoint;
		public Method MainEntryPoint
		{
			get
			{
				if (m_MainEntryPoint==null)
				{
					foreach (Assembly assem in FrontAssemblies)
					{
						// Only front assemblies with a .exe path are searched; if several qualify,
						// the last nonzero entry token found wins.
						if (assem.Module.Path.ToLower().EndsWith(".exe"))
						{
							foreach (Module mod in assem.Modules)
							{
								// An entry point token of zero means that module has no entry
								// point.
								uint entryToken=(uint)mod.PEFile.Cor20Header.GetField(ImageCor20Header.Fields.EntryPointToken);
								if (entryToken!=0)
									m_MainEntryPoint=mod.GetMethod(entryToken);
							}
						}
					}
				}
				return m_MainEntryPoint;
			}
		}
	}
}
