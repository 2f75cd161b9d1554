/*
 * Checks how Assembly reads a manifest: name, version, flags, hash algorithm and key, referenced
 * assemblies and their display strings, the modules of a multi-file assembly, and manifest
 * resources that are embedded, linked to a file, or held by another assembly. The multi-file and
 * forwarding cases build their inputs at test time, with mcs and with System.Reflection.Metadata,
 * and then open the result. The forwarding case opens its image through Application and takes the
 * first front assembly from it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using Xunit;

namespace ManagedMD.Tests
{
	// Manifests, multi-file assemblies and manifest resources.
	public class ManifestTests
	{
		[Fact]
		public void ReadsTheFixtureManifest()
		{
			Assembly a = new Assembly(Files.Fixture);
			Assert.Equal("Fixture", a.Name);
			Assert.Equal(new Version(1, 2, 3, 4), a.Version);
			Assert.Equal("", a.Locale);
			Assert.Equal(0u, a.Flags);
			// The ToString assertion below shows this id as SHA1.
			Assert.Equal(0x8004u, a.HashAlgId);
			Assert.Empty(a.PublicKey);
			Assert.False(a.IsStrongNameSigned);
			// There are two display forms. ToString shows the raw flags as eight hex digits and
			// names the hash algorithm. FullName gives the runtime-style name, where the empty
			// Locale prints as Culture=neutral.
			Assert.Equal("Fixture, Version=1.2.3.4, Flags=00000000, HashAlgId=SHA1", a.ToString());
			Assert.Equal("Fixture, Version=1.2.3.4, Culture=neutral", a.FullName.ToString());

			AssemblyName corlibRef = a.ReferencedAssemblies.Single(r => r.Name == "mscorlib");
			Assert.Equal(new Version(4, 0, 0, 0), corlibRef.Version);
			Assert.Equal("mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=B77A5C561934E089", corlibRef.ToString());
			// A runtime name with no culture and no key converts to Culture=neutral and gets no
			// PublicKeyToken part.
			Assert.Equal("Lib, Version=1.2.3.4, Culture=neutral", AssemblyName.FromRuntimeAssemblyName(new System.Reflection.AssemblyName("Lib, Version=1.2.3.4")).ToString());

			string[] names = a.ManifestModule.Types.Select(t => t.ToString()).ToArray();
			Assert.Contains("Fixture.Circle", names);
			// A type with no namespace prints as its bare name.
			Assert.Contains("GlobalType", names);
		}

		[Fact]
		public void ReducesAFullPublicKeyToItsToken()
		{
			Assembly corlib = new Assembly(Files.Corlib);
			Assert.True(corlib.IsStrongNameSigned);
			// The Assembly row holds the full key. PublicKeyToken is the reduced eight-byte form
			// of it, while ToString prints the full key.
			Assert.True(corlib.FullName.HasFullPublicKey());
			Assert.Equal("B7-7A-5C-56-19-34-E0-89", corlib.FullName.PublicKeyToken.ToString());
			Assert.Contains(", PublicKey=", corlib.ToString());
		}

		[Fact]
		public void ANetmoduleIsRefused()
		{
			// A netmodule has no Assembly row, so building an Assembly from it must throw.
			string dir = MultiFileAssembly();
			Assert.Throws<Exception>(() => new Assembly(Path.Combine(dir, "Second.netmodule")));
		}

		/// <summary>
		/// Builds Multi.dll, whose manifest lists a second module and two resources: Embedded.bin,
		/// copied into the image from data.bin, and Linked.txt, left as the outside file
		/// linked.txt. The netmodule is compiled first because -addmodule needs it to exist.
		/// </summary>
		static string MultiFileAssembly()
		{
			string dir = Files.Temp("multi");
			File.WriteAllText(Path.Combine(dir, "a.cs"), "public class First { }");
			File.WriteAllText(Path.Combine(dir, "b.cs"), "namespace Second { public class Other { } }");
			File.WriteAllText(Path.Combine(dir, "linked.txt"), "LINKED");
			File.WriteAllText(Path.Combine(dir, "data.bin"), "EMBEDDED");
			Files.Run(dir, "mcs", "-target:module -out:Second.netmodule b.cs");
			Files.Run(dir, "mcs", "-target:library -addmodule:Second.netmodule -resource:data.bin,Embedded.bin "
				+ "-linkresource:linked.txt,Linked.txt -out:Multi.dll a.cs");
			return dir;
		}

		/// <summary>
		/// Reads n bytes from the start of a resource stream as ASCII. Callers pass exactly the
		/// length of the expected text.
		/// </summary>
		static string Read(System.IO.Stream s, int n)
		{
			byte[] buf = new byte[n];
			s.Read(buf, 0, n);
			return System.Text.Encoding.ASCII.GetString(buf);
		}

		[Fact]
		public void OpensTheModulesAndResourcesOfAMultiFileAssembly()
		{
			Assembly multi = new Assembly(Path.Combine(MultiFileAssembly(), "Multi.dll"));
			// The manifest module comes first, then the module listed in the File table.
			Assert.Equal(new[] { "Multi.dll", "Second.netmodule" }, multi.Modules.Select(m => m.Name).ToArray());
			Assert.Same(multi.Modules[1], multi.GetModule("Second.netmodule"));
			Assert.Null(multi.GetModule("Missing.netmodule"));
			// Modules from other files point back to the owning assembly, and FindType also
			// searches them.
			Assert.Same(multi, multi.Modules[1].Assembly);
			Assert.Equal("Other", multi.FindType("Second", "Other").Name);

			Resource[] resources = multi.ManifestModule.Resources;
			Resource embedded = resources.Single(r => r.Name == "Embedded.bin");
			Resource linked = resources.Single(r => r.Name == "Linked.txt");
			// Both kinds of resource are read through Stream, whether the bytes sit inside the
			// image or in a separate file.
			Assert.Equal("EMBEDDED", Read(embedded.Stream, 8));
			Assert.Equal("LINKED", Read(linked.Stream, 6));
		}

		// Mono's mcs and ilasm write no resource row that points at an AssemblyRef, so this
		// assembly is written with System.Reflection.Metadata.
		static void WriteForwarder(string path)
		{
			// The image holds only a Module row, an Assembly row, one AssemblyRef to Holder, two
			// public resources whose implementation is that reference at offset 0, and the
			// <Module> type as TypeDef row 1.
			MetadataBuilder mb = new MetadataBuilder();
			mb.AddModule(0, mb.GetOrAddString("Fwd.dll"), mb.GetOrAddGuid(Guid.NewGuid()), default(GuidHandle), default(GuidHandle));
			mb.AddAssembly(mb.GetOrAddString("Fwd"), new Version(9, 8, 7, 6), mb.GetOrAddString("fr"), default(BlobHandle), 0, System.Reflection.AssemblyHashAlgorithm.Sha1);
			AssemblyReferenceHandle holder = mb.AddAssemblyReference(mb.GetOrAddString("Holder"), new Version(0, 0, 0, 0), default(StringHandle), default(BlobHandle), 0, default(BlobHandle));
			mb.AddManifestResource(System.Reflection.ManifestResourceAttributes.Public, mb.GetOrAddString("First.txt"), holder, 0);
			mb.AddManifestResource(System.Reflection.ManifestResourceAttributes.Public, mb.GetOrAddString("Second.txt"), holder, 0);
			// The field and method list starts point at row 1 of empty tables, so <Module> owns no
			// members.
			mb.AddTypeDefinition(0, default(StringHandle), mb.GetOrAddString("<Module>"), default(EntityHandle), MetadataTokens.FieldDefinitionHandle(1), MetadataTokens.MethodDefinitionHandle(1));
			BlobBuilder image = new BlobBuilder();
			// The empty BlobBuilder serves as the IL stream. The resource bytes live only in
			// Holder.dll.
			new ManagedPEBuilder(PEHeaderBuilder.CreateLibraryHeader(), new MetadataRootBuilder(mb), new BlobBuilder()).Serialize(image);
			File.WriteAllBytes(path, image.ToArray());
		}

		[Fact]
		public void ReadsResourcesHeldByAnotherAssembly()
		{
			string dir = Files.Temp("forward");
			File.WriteAllText(Path.Combine(dir, "First.txt"), "FIRST");
			File.WriteAllText(Path.Combine(dir, "Second.txt"), "SECOND");
			File.WriteAllText(Path.Combine(dir, "h.cs"), "public class H { }");
			// Holder.dll embeds both files under their own names, which are the names the
			// forwarder's resource rows carry.
			Files.Run(dir, "mcs", "-target:library -resource:First.txt -resource:Second.txt -out:Holder.dll h.cs");
			WriteForwarder(Path.Combine(dir, "Fwd.dll"));

			Application app = new Application(Path.Combine(dir, "Fwd.dll"), false);
			Assembly fwd = (Assembly)app.FrontAssemblies[0];
			// The culture shown is the fr locale written into the Assembly row.
			Assert.Equal("Fwd, Version=9.8.7.6, Culture=fr", fwd.FullName.ToString());
			Resource[] resources = fwd.ManifestModule.Resources;
			// The bytes must come from Holder.dll, since Fwd.dll holds none.
			Assert.Equal("FIRST", Read(resources.Single(r => r.Name == "First.txt").Stream, 5));
			Assert.Equal("SECOND", Read(resources.Single(r => r.Name == "Second.txt").Stream, 6));
		}
	}
}
