/*
 * Tests custom-attribute reading and declarative security on the fixture assembly and its types
 * and methods. It covers attribute constructors and value blobs, the APTCA check, and binary and
 * XML permission blobs turned into attribute sets, permission sets and XML. It also runs the
 * parser directly on a hand-built blob. The last test drives SecurityInfo, which collects demand,
 * assert and link-demand sets and decides whether anything is demanded. The fixture is opened once
 * and shared, and T looks up types only in the Fixture namespace.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Permissions;
using System.Text;
using Xunit;

namespace ManagedMD.Tests
{
	// Custom attributes and declarative security.
	public class SecurityTests
	{
		static readonly Assembly Fixture = new Assembly(Files.Fixture);

		static Type T(string name) { return Fixture.FindType("Fixture", name); }

		[Fact]
		public void ReadsCustomAttributes()
		{
			CustomAttribute[] onAssembly = Fixture.CustomAttributes;
			Assert.Contains(onAssembly, ca => ca.TypeCtor.Type.Name == "AllowPartiallyTrustedCallersAttribute");
			// 0x20000001 is row 1 of the Assembly table, the parent of every assembly-level
			// attribute.
			Assert.True(onAssembly.All(ca => ca.Parent == 0x20000001));
			CustomAttribute clsCompliant = T("Circle").CustomAttributes.Single();
			Assert.Equal("System.CLSCompliantAttribute", clsCompliant.TypeCtor.Type.ToString());
			Assert.Equal(".ctor", clsCompliant.TypeCtor.Name);
			// Value is the raw blob: the prolog 01 00, the bool argument 01, then a named-argument
			// count of zero.
			Assert.Equal(new byte[] { 1, 0, 1, 0, 0 }, clsCompliant.Value.ToArray());
			CustomAttribute obsolete = T("Calls").Methods.First(m => m.Name == "Old").CustomAttributes.Single();
			Assert.Equal("ObsoleteAttribute", obsolete.TypeCtor.Type.Name);
			Assert.Empty(T("Shape").CustomAttributes);

			Assert.True(Fixture.HasAPTCA);
			Assert.False(new Assembly(Files.App).HasAPTCA);
		}

		[Fact]
		public void ReadsBinaryDeclarativeSecurity()
		{
			DeclaredSecurityAction request = Fixture.DeclSecurity.Single();
			Assert.Equal(SecurityAction.RequestMinimum, request.Action);
			// GetAttributeSet rebuilds the binary blob as attribute instances with their
			// properties set.
			SecurityPermissionAttribute spa = (SecurityPermissionAttribute)request.GetAttributeSet(Fixture.ManifestModule).Attributes[0];
			Assert.Equal(SecurityPermissionFlag.Execution, spa.Flags);
			Assert.Contains("Flags=\"Execution\"", request.GetXml(Fixture.ManifestModule));

			DeclaredSecurityAction demand = T("Secured").DeclSecurity.Single();
			Assert.Equal(SecurityAction.Demand, demand.Action);
			// ToString labels a binary set as Blob and an XML set as Xml.
			Assert.StartsWith("Action: Demand Blob: ", demand.ToString());
			FileIOPermissionAttribute fio = (FileIOPermissionAttribute)demand.GetAttributeSet(Fixture.ManifestModule).Attributes.Cast<object>().Single();
			Assert.Equal("/tmp/fixture-read", fio.Read);
			// GetPermSetOrCollection yields a runtime PermissionSet built from those attributes.
			PermissionSet set = (PermissionSet)demand.GetPermSetOrCollection(Fixture.ManifestModule);
			FileIOPermission perm = (FileIOPermission)set.GetPermission(typeof(FileIOPermission));
			Assert.Equal(new[] { "/tmp/fixture-read" }, perm.GetPathList(FileIOPermissionAccess.Read));
			string xml = demand.GetXml(Fixture.ManifestModule);
			Assert.Contains("FileIOPermission", xml);
			Assert.Contains("Read=\"/tmp/fixture-read\"", xml);

			Method[] methods = T("Secured").Methods;
			DeclaredSecurityAction link = methods.First(m => m.Name == "Protected").DeclSecurity.Single();
			Assert.Equal(SecurityAction.LinkDemand, link.Action);
			Assert.Contains("Write=\"/tmp/fixture-write\"", link.GetXml(Fixture.ManifestModule));
			PermissionSet everything = (PermissionSet)methods.First(m => m.Name == "Everything").DeclSecurity.Single().GetPermSetOrCollection(Fixture.ManifestModule);
			Assert.True(everything.IsUnrestricted());
			// An attribute type defined in the fixture itself is rebuilt too, with its double and
			// int properties.
			Fixture.NotePermissionAttribute weighted = (Fixture.NotePermissionAttribute)methods.First(m => m.Name == "Weighted").DeclSecurity.Single().GetAttributeSet(Fixture.ManifestModule).Attributes[0];
			Assert.Equal(2.5, weighted.Weight);
			Assert.Equal(9, weighted.Level);
			Assert.Empty(methods.First(m => m.Name == ".ctor").DeclSecurity);
			Assert.Empty(T("Circle").DeclSecurity);
		}

		[Fact]
		public void ReadsXmlDeclarativeSecurity()
		{
			string xml = "<PermissionSet class=\"System.Security.PermissionSet\" version=\"1\"><IPermission class=\""
				+ typeof(FileIOPermission).AssemblyQualifiedName + "\" version=\"1\" Read=\"/tmp/old\"/></PermissionSet>";
			// The XML form of a permission set is stored as UTF-16 text, so its bytes go to ilasm
			// as a hex list.
			string bytes = BitConverter.ToString(Encoding.Unicode.GetBytes(xml)).Replace("-", " ");
			Module old = new Module(Files.Ilasm("Old",
				".class public Old extends [mscorlib]System.Object { .permissionset demand = (" + bytes + ") }"));

			DeclaredSecurityAction demand = old.FindType("", "Old").DeclSecurity.Single();
			// An XML set yields no attribute set, yet GetXml and GetPermSetOrCollection still work
			// from the text.
			Assert.Null(demand.GetAttributeSet(old));
			Assert.Contains("Read=\"/tmp/old\"", demand.GetXml(old));
			Assert.StartsWith("Action: Demand Xml: <PermissionSet", demand.ToString());
			PermissionSet set = (PermissionSet)demand.GetPermSetOrCollection(old);
			FileIOPermission perm = (FileIOPermission)set.GetPermission(typeof(FileIOPermission));
			Assert.Equal(new[] { "/tmp/old" }, perm.GetPathList(FileIOPermissionAccess.Read));
		}

		[Fact]
		public void ParsesNamedFieldsAndRefusesABlobThatIsNoAttributeSet()
		{
			// A blob starting with '<' is not the binary form, and the parser refuses it.
			Assert.Throws<ArgumentException>(() => AttributeSetParser.ParseAttributeSet(SecurityAction.Demand, new byte[] { (byte)'<', 0 }, null));

			string type = "Fixture.NotePermissionAttribute, Fixture";
			string flagsType = typeof(SecurityPermissionFlag).FullName;
			// Named arguments start with a count byte. Each then has kind 0x53 (property), a type
			// (0x0E string, or 0x55 enum followed by its type name), the name and the value.
			MemoryStream args = new MemoryStream();
			args.WriteByte(2);
			// A string value is itself length-prefixed: 4, then memo.
			WriteArg(args, 0x53, 0x0E, null, "Note", Encoding.UTF8.GetBytes("\u0004memo"));
			WriteArg(args, 0x53, 0x55, flagsType, "Flags", BitConverter.GetBytes((int)SecurityPermissionFlag.Assertion));
			MemoryStream blob = new MemoryStream();
			// Binary layout: '.', the attribute count, each type name, the byte length of its
			// named-argument data, then that data. Single bytes work as the compressed counts here
			// because each value stays below 0x80.
			blob.WriteByte((byte)'.');
			blob.WriteByte(1);
			WriteString(blob, type);
			blob.WriteByte((byte)args.Length);
			args.WriteTo(blob);

			AttributeSet set = AttributeSetParser.ParseAttributeSet(SecurityAction.Assert, blob.ToArray(), null);
			Fixture.NotePermissionAttribute note = (Fixture.NotePermissionAttribute)set.Attributes[0];
			Assert.Equal("memo", note.Note);
			Assert.Equal(SecurityPermissionFlag.Assertion, note.Flags);
			// Action comes from the argument given to the parser, not from the blob.
			Assert.Equal(SecurityAction.Assert, note.Action);
		}

		/// <summary>
		/// Writes UTF-8 with a one-byte length, which reads as a compressed length only for fewer
		/// than 128 bytes.
		/// </summary>
		static void WriteString(MemoryStream s, string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			s.WriteByte((byte)bytes.Length);
			s.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// enumType is written only for enum arguments, between the type byte and the name.
		/// </summary>
		static void WriteArg(MemoryStream s, byte kind, byte type, string enumType, string name, byte[] value)
		{
			s.WriteByte(kind);
			s.WriteByte(type);
			if (enumType != null)
				WriteString(s, enumType);
			WriteString(s, name);
			s.Write(value, 0, value.Length);
		}

		[Fact]
		public void SecurityInfoBuildsItsSetsAndDecidesWhetherItDemands()
		{
			SecurityInfo info = new SecurityInfo();
			// Before analysis, DoesDemandAnything answers true. After it, an empty info demands
			// nothing.
			Assert.True(info.DoesDemandAnything());
			info.analyzed = true;
			Assert.False(info.DoesDemandAnything());
			// Null permissions are ignored and leave each set null.
			info.AddDemand(null);
			info.AddAssert(null);
			info.AddLinkDemand(null);
			Assert.Null(info.DemandSelf);
			Assert.Null(info.Assert);
			Assert.Null(info.LinkDemand);

			info.AddAssert(new FileIOPermission(FileIOPermissionAccess.Read, "/tmp/a"));
			Assert.False(info.DoesDemandAnything());
			info.AddDemand(new FileIOPermission(FileIOPermissionAccess.Read, "/tmp/a"));
			// With a self demand but no DemandCallers set, the check throws. Once DemandCallers
			// holds a set, the info counts as demanding.
			Assert.Throws<Exception>(() => info.DoesDemandAnything());
			info.DemandCallers = info.DemandSelf;
			Assert.True(info.DoesDemandAnything());

			SecurityInfo link = new SecurityInfo();
			link.analyzed = true;
			link.AddLinkDemand(new SecurityPermission(SecurityPermissionFlag.Execution));
			// A link demand on its own is enough.
			Assert.True(link.DoesDemandAnything());
			Assert.Equal(1, link.LinkDemand.Count);

			string text = new SecurityRequest(SecurityAction.Deny, "<PermissionSet/>").ToString();
			// The text is the action, then a PermSet label, then the set text on its own line.
			Assert.Equal("Action: Deny" + Environment.NewLine + "PermSet: " + Environment.NewLine + "<PermissionSet/>", text);
		}
	}
}
