using System;
using System.Linq;
using Xunit;

namespace ManagedMD.Tests
{
	public class ManifestTests
	{
		[Fact]
		public void ReadsTheFixtureManifest()
		{
			Assembly a = new Assembly(Files.Fixture);
			Assert.Equal("Fixture", a.Name);
			Assert.Equal(new Version(1, 2, 3, 4), a.Version);
			Assert.Contains(a.ReferencedAssemblies, r => r.Name == "mscorlib");
			string[] names = a.ManifestModule.Types.Select(t => t.ToString()).ToArray();
			Assert.Contains("Fixture.Circle", names);
			Assert.Contains("Fixture.Circle+Inner", names);
			Assert.Contains("GlobalType", names);
		}
	}
}
