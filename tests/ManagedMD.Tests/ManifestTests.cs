using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ManagedMD.Tests
{
	// J2 and J3: manifests, multi-file assemblies and manifest resources.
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
			Assert.Equal(0x8004u, a.HashAlgId);
			Assert.Empty(a.PublicKey);
			Assert.False(a.IsStrongNameSigned);
			Assert.Equal("Fixture, Version=1.2.3.4, Flags=00000000, HashAlgId=SHA1", a.ToString());
			Assert.Equal("Fixture, Version=1.2.3.4, Culture=neutral", a.FullName.ToString());

			AssemblyName corlibRef = a.ReferencedAssemblies.Single(r => r.Name == "mscorlib");
			Assert.Equal(new Version(4, 0, 0, 0), corlibRef.Version);
			Assert.Equal("mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=B77A5C561934E089", corlibRef.ToString());

			string[] names = a.ManifestModule.Types.Select(t => t.ToString()).ToArray();
			Assert.Contains("Fixture.Circle", names);
			Assert.Contains("GlobalType", names);
		}

		[Fact]
		public void ReducesAFullPublicKeyToItsToken()
		{
			Assembly corlib = new Assembly(Files.Corlib);
			Assert.True(corlib.IsStrongNameSigned);
			Assert.True(corlib.FullName.HasFullPublicKey());
			Assert.Equal("B7-7A-5C-56-19-34-E0-89", corlib.FullName.PublicKeyToken.ToString());
			Assert.Contains(", PublicKey=", corlib.ToString());
		}

		[Fact]
		public void ANetmoduleIsRefused()
		{
			string dir = MultiFileAssembly();
			Assert.Throws<Exception>(() => new Assembly(Path.Combine(dir, "Second.netmodule")));
		}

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
			Assert.Equal(new[] { "Multi.dll", "Second.netmodule" }, multi.Modules.Select(m => m.Name).ToArray());
			Assert.Same(multi.Modules[1], multi.GetModule("Second.netmodule"));
			Assert.Null(multi.GetModule("Missing.netmodule"));
			Assert.Same(multi, multi.Modules[1].Assembly);
			Assert.Equal("Other", multi.FindType("Second", "Other").Name);

			Resource[] resources = multi.ManifestModule.Resources;
			Resource embedded = resources.Single(r => r.Name == "Embedded.bin");
			Resource linked = resources.Single(r => r.Name == "Linked.txt");
			Assert.Equal("EMBEDDED", Read(embedded.Stream, 8));
			Assert.Equal("LINKED", Read(linked.Stream, 6));
		}
	}
}
