/*
 * Builds Applications from the two fixture assemblies and checks loading order, lookup by name,
 * deduplication, the locator hook, cross-assembly reference resolution, and the inheritance and
 * call graphs. Graph data stays empty or throws until the matching Build call is made, so the
 * tests query it both before and after that call.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ManagedMD.Tests
{
	// An Application of several assemblies and a method's callers.
	public class ApplicationTests
	{
		/// <summary>
		/// Fixture.dll sits in Dir and mscorlib in CorlibDir, so both references of FixtureApp can
		/// be found by path.
		/// </summary>
		static Application TwoFixtures()
		{
			Application app = new Application();
			app.PathList.Add(Files.Dir);
			app.PathList.Add(Files.CorlibDir);
			app.AddAssembly(Files.App, true);
			return app;
		}

		static Method Main(Application app)
		{
			// Looks the front assembly up again by its full name, which must return the same
			// loaded instance.
			return app.GetAssembly(((Assembly)app.FrontAssemblies[0]).FullName).FindType("FixtureApp", "Program").Methods.First(m => m.Name == "Main");
		}

		[Fact]
		public void LoadsTheReferencedAssemblies()
		{
			Application app = TwoFixtures();
			// The front assembly comes first, then its references in the order they were loaded.
			Assert.Equal(new[] { "FixtureApp", "mscorlib", "Fixture" }, app.Assemblies.Cast<Assembly>().Select(a => a.Name).ToArray());
			Assert.Equal("FixtureApp", ((Assembly)app.FrontAssemblies.Cast<Assembly>().Single()).Name);
			Assembly fixture = app.Assemblies.Cast<Assembly>().Last();
			Assert.Same(app, fixture.Application);
			Assert.Same(fixture, app.FindAssembly(fixture.FullName));
			Assert.Same(fixture, app.GetAssembly(fixture.FullName));

			// A name that differs only in Name matches nothing, so both lookups give null.
			AssemblyName unknown = fixture.FullName;
			unknown.Name = "Missing";
			Assert.Null(app.FindAssembly(unknown));
			Assert.Null(app.GetAssembly(unknown));

			Assert.Contains(app.Types.Cast<Type>(), t => t.Name == "Square");
			Assert.Contains(app.Types.Cast<Type>(), t => t.Name == "Circle");
			Assert.Contains(app.Methods.Cast<Method>(), m => m.Name == "Greet");
			Assert.Equal("Main", app.MainEntryPoint.Name);
			Assert.Same(Main(app), app.MainEntryPoint);
		}

		[Fact]
		public void AddsAssembliesAndReferencesOnce()
		{
			Application app = new Application();
			app.AddAssembly(Files.Fixture, false);
			// A second Assembly read from the same file, and the same file added as a reference,
			// add nothing new.
			app.AddAssembly(new Assembly(Files.Fixture), false);
			app.AddReference(Files.Fixture);
			app.AddReference(Files.App);
			Assert.Equal(new[] { "Fixture", "FixtureApp" }, app.Assemblies.Cast<Assembly>().Select(a => a.Name).ToArray());
			Assert.Single(app.FrontAssemblies);
			// FixtureApp came in only as a reference and the single front assembly is a library,
			// so there is no entry point.
			Assert.Null(app.MainEntryPoint);
		}

		[Fact]
		public void AsksTheLocatorInsteadOfThePathList()
		{
			Application app = new Application();
			System.Collections.Generic.List<string> asked = new System.Collections.Generic.List<string>();
			// The locator is asked for each referenced name; returning null for mscorlib leaves it
			// out of the application.
			app.LocateAssembly = name => { asked.Add(name.Name); return name.Name == "Fixture" ? Files.Fixture : null; };
			app.AddAssembly(Files.App, true);
			Assert.Equal(new[] { "mscorlib", "Fixture" }, asked.ToArray());
			Assert.Equal(new[] { "FixtureApp", "Fixture" }, app.Assemblies.Cast<Assembly>().Select(a => a.Name).ToArray());
		}

		[Fact]
		public void AConstructedApplicationFindsTheReferencesBesideTheAssembly()
		{
			Application app = new Application(Files.App, true);
			Assert.Equal(new[] { "FixtureApp", "Fixture" }, app.Assemblies.Cast<Assembly>().Select(a => a.Name).ToArray());
			// Without the second argument, no references are loaded.
			Assert.Single(new Application(Files.App).Assemblies);
		}

		[Fact]
		public void BuildsTheInheritanceGraph()
		{
			Application app = new Application(Files.App, true);
			Type shape = app.Types.Cast<Type>().Single(t => t.Name == "Shape");
			// Descendants throws until the graph has been built.
			Assert.Throws<Exception>(() => shape.Descendants);
			app.BuildInheritanceGraph();
			Assert.Equal(new[] { "Circle", "Square" }, shape.Descendants.Select(t => t.Name).OrderBy(n => n).ToArray());
			Assert.Empty(app.Types.Cast<Type>().Single(t => t.Name == "Square").Descendants);
		}

		[Fact]
		public void ResolvesReferencesIntoTheOtherAssembly()
		{
			Application app = TwoFixtures();
			Assembly fixture = app.Assemblies.Cast<Assembly>().Single(a => a.Name == "Fixture");
			Type calls = fixture.FindType("Fixture", "Calls");
			Method main = Main(app);
			ProgramStep[] steps = main.ShallowSteps;

			Method greetRef = steps.Select(s => s.Operand).OfType<Method>().First(m => m.Name == "Greet");
			Assert.True(greetRef.IsMethodRef);
			Assert.Same(calls.Methods.First(m => m.Name == "Greet"), greetRef.ResolveReference());

			Method echoSpec = steps.Select(s => s.Operand).OfType<Method>().First(m => m.IsMethodSpec);
			Assert.Same(calls.Methods.First(m => m.Name == "Echo"), echoSpec.ResolveReference());

			Field countRef = steps.Select(s => s.Operand).OfType<Field>().Single();
			Assert.Same(fixture.FindType("Fixture", "Circle").Fields.First(f => f.Name == "Count"), countRef.ResolveReference());

			Type square = main.Module.FindType("FixtureApp", "Square");
			// Square's base type is a TypeRef into Fixture; SelfResolve turns it in place into
			// Fixture's TypeDef.
			Type shapeRef = main.Module.GetType(square.Extends);
			Assert.True(shapeRef.IsTypeRef);
			shapeRef.SelfResolve();
			Assert.True(shapeRef.IsTypeDef);
			Assert.Same(fixture.ManifestModule, shapeRef.Module);
			Assert.Equal("Fixture.Shape", square.BaseType.ToString());

			// With FixtureApp alone, Shape cannot be found: ResolveReference returns the reference
			// itself, and SelfResolve leaves it a TypeRef.
			Application alone = new Application(Files.App);
			Type lonelyRef = alone.MainEntryPoint.Module.GetType(square.Extends);
			Assert.Same(lonelyRef, lonelyRef.ResolveReference());
			lonelyRef.SelfResolve();
			Assert.True(lonelyRef.IsTypeRef);
		}

		[Fact]
		public void ListsTheCallersOfAMethod()
		{
			Application app = new Application(Files.App, true);
			Method greet = app.Methods.Cast<Method>().Single(m => m.Name == "Greet");
			// Callers stays empty until BuildCallGraph runs.
			Assert.Empty(greet.Callers);
			app.BuildCallGraph();
			// The call sites gathered in greet.Callers belong to CallGreet in Fixture and to Main
			// in FixtureApp.
			Assert.Equal(new[] { "CallGreet", "Main" }, app.Methods.Cast<Method>()
				.Where(m => m.Callees.Any(c => greet.Callers.Contains(c))).Select(m => m.Name).OrderBy(n => n).ToArray());
			Assert.Equal(2, greet.Callers.Length);
			Assert.True(greet.Callers.All(c => c.Target == greet));
		}
	}
}
