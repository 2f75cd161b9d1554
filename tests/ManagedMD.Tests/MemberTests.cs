/*
 * Exercises the type and member model over the fixture module. It covers nesting, base types,
 * interfaces and their implementation maps, and member lookup by token or by a matching member. It
 * also checks the text form of method, field, property, event and TypeSpec signatures, and the
 * disassembly of IL with each operand kind and with small and fat exception clauses. The two
 * helpers fetch a type by namespace and name, and the first method with a given name, so overloads
 * resolve to whichever comes first. A few cases compile short IL with Files.Ilasm to get shapes
 * the C# fixture lacks.
 */
using System;
using System.Collections;
using System.Linq;
using Xunit;

namespace ManagedMD.Tests
{
	// Types and members, signatures, disassembly.
	public class MemberTests
	{
		/// <summary>
		/// Shared by every test in the class. The Assert.Same checks rely on this one module
		/// handing out the same objects on each query.
		/// </summary>
		static readonly Module Fixture = new Module(Files.Fixture);

		static Type T(string ns, string name) { return Fixture.FindType(ns, name); }
		static Method M(Type t, string name) { return t.Methods.First(m => m.Name == name); }

		[Fact]
		public void BrowsesTypesAndMembers()
		{
			Type circle = T("Fixture", "Circle");
			Type shape = T("Fixture", "Shape");
			Type inner = Fixture.Types.First(t => t.Name == "Inner");
			// A nested type prints as its outer type, a plus sign, then its own name.
			Assert.Equal("Fixture.Circle+Inner", inner.ToString());
			Assert.Same(circle, inner.NestingType);
			Assert.True(shape.Equals(circle.BaseType));
			Assert.Equal("Fixture.IShape", shape.Implements.Single().ToString());
			Assert.True(T("Fixture", "IShape").IsAnInterface());
			Assert.False(circle.IsAnInterface());
			Assert.True(circle.IsPublic());
			Assert.Equal(new[] { "Radius", "Count", "Changed" }, circle.Fields.Select(f => f.Name).ToArray());
			Assert.Equal("Label", circle.Properties.Single().Name);
			Assert.Equal("Changed", circle.Events.Single().Name);
			Assert.Single(circle.Constructors);
			Assert.Equal("GlobalType", T("", "GlobalType").ToString());

			// Each entry pairs the implementing method, as the key, with the interface method it
			// implements, as the value.
			DictionaryEntry map = circle.InterfaceMap.Cast<DictionaryEntry>().Single();
			Assert.Equal("System.IDisposable.Dispose", ((Method)map.Key).Name);
			Assert.Equal("Dispose", ((Method)map.Value).Name);
			// One method overrides two interface methods through .override, yet Single below
			// proves the map keeps just one entry keyed by that method.
			Type both = new Module(Files.Ilasm("Both",
				".class interface public abstract IA { .method public newslot abstract virtual instance void A() {} }\n" +
				".class interface public abstract IB { .method public newslot abstract virtual instance void B() {} }\n" +
				".class public C extends [mscorlib]System.Object implements IA, IB { .method private newslot virtual final instance void Both() { .override IA::A .override IB::B ret } }")).FindType("", "C");
			Assert.Equal("Both", ((Method)both.InterfaceMap.Cast<DictionaryEntry>().Single().Key).Name);

			// DoesExtend follows only the base-type chain, so an implemented interface does not
			// count. DoesImplement covers interfaces, including one defined outside the module.
			Assert.True(circle.DoesExtend("Fixture", "Shape"));
			Assert.False(circle.DoesExtend("Fixture", "IShape"));
			Assert.True(circle.DoesImplement("Fixture", "IShape"));
			Assert.True(circle.DoesImplement("System", "IDisposable"));
			Assert.True(circle.DerivesFrom(shape));
			Assert.False(shape.DerivesFrom(circle));

			Method describe = M(shape, "Describe");
			// Given the base method, FindMethod on Circle returns Circle's override. Given only
			// the base method's token, it returns the base method itself.
			Assert.Same(M(circle, "Describe"), Fixture.FindMethod(M(circle, "Describe").Token));
			Assert.Same(M(circle, "Describe"), circle.FindMethod(describe));
			Assert.Same(describe, circle.FindMethod(describe.Token));
			// FindField by field returns the same instance. By token, it returns a field with the
			// same token.
			Assert.Same(circle.Fields[0], Fixture.FindField(circle.Fields[0]));
			Assert.Equal(circle.Fields[1].Token, circle.FindField(circle.Fields[1].Token).Token);
		}

		[Fact]
		public void ReadsSignatures()
		{
			Type calls = T("Fixture", "Calls");
			// Signature text has no parameter names and leaves a trailing space after each type
			// and after the closing parenthesis.
			Assert.Equal("string Greet(string , int ) ", M(calls, "Greet").Signature);
			Assert.Equal("instance double Area() ", M(T("Fixture", "Circle"), "Area").Signature);
			// <1> is the generic arity, and !!0 is the method's first type parameter.
			Assert.Equal(" <1> !!0 Echo(!!0) ", M(calls, "Echo").Signature);
			// & marks a by-ref parameter and comes before the type.
			Assert.Equal("void Swap(& int , & string ) ", M(calls, "Swap").Signature);
			Assert.Equal("void TakeList(class List`1 <int > , string ) ", M(calls, "TakeList").Signature);
			// A multi-dimensional array prints as [...] and its element type, followed by a
			// numeric shape part.
			Assert.Equal("void TakeGrid([...] int 20200, string ) ", M(calls, "TakeGrid").Signature);
			Assert.Equal("class List`1 <string > Names(class List`1 <int > ) ", M(calls, "Names").Signature);
			Assert.Equal("void Long(int64 ) ", M(calls, "Long").Signature);
			// ToString puts the declaring type's full name in front of the signature.
			Assert.Equal("Fixture.Calls string Greet(string , int ) ", M(calls, "Greet").ToString());

			Method greet = M(calls, "Greet");
			Assert.True(greet.IsStatic());
			Assert.True(greet.IsPublic());
			Assert.False(greet.IsSpecialName());
			Assert.Equal(new[] { "who", "times" }, greet.Params.Select(p => p.Name).ToArray());
			Assert.Equal(new[] { ElementType.STRING, ElementType.I4 }, greet.Params.Select(p => p.ElementType).ToArray());
			// For a static method, Pops equals ArgCount because no this is popped.
			Assert.Equal(2u, greet.Sig.ArgCount);
			Assert.Equal(2u, greet.Sig.Pops);
			Assert.Equal("string Greet(string , int ) ", greet.Sig.ToString("Greet"));

			Method noNames = new Module(Files.Ilasm("NoNames",
				".class public C extends [mscorlib]System.Object { .method public static void NoNames(int64, string) { ret } }")).FindType("", "C").Methods.Single();
			// Without parameter names, the element types still come from the signature.
			Assert.Equal(new[] { ElementType.I8, ElementType.STRING }, noNames.Params.Select(p => p.ElementType).ToArray());

			Method ctor = T("Fixture", "Circle").Constructors[0];
			Assert.True(ctor.IsSpecialName());
			// Pops is 2 for this instance constructor: one declared argument plus this, which
			// HASTHIS marks. Params lists this first, as 'this'.
			Assert.Equal(2u, ctor.Sig.Pops);
			Assert.Equal(Signature.Constants.HASTHIS, ctor.Sig.Flags);
			Assert.Equal(new[] { "'this'", "radius" }, ctor.Params.Select(p => p.Name).ToArray());
			byte el;
			Type type;
			// GetArgumentInfo indexes only the declared arguments from 0. Index 1 is past the
			// single argument and returns false.
			Assert.True(ctor.Sig.GetArgumentInfo(0, out el, out type));
			Assert.Equal(ElementType.R8, el);
			Assert.False(ctor.Sig.GetArgumentInfo(1, out el, out type));

			Field changed = T("Fixture", "Circle").Fields[2];
			// Field text is the type, two spaces, then the name. Property text shows instance, the
			// type and an empty parameter list.
			Assert.Equal("class EventHandler  Changed", changed.Signature);
			Assert.Equal("System.EventHandler", changed.ReturnType.ToString());
			Assert.Equal("Fixture.Circle double  Radius", T("Fixture", "Circle").Fields[0].ToString());
			Assert.Equal("instance string ()  Label", T("Fixture", "Circle").Properties[0].ToString());
			Event ev = T("Fixture", "Circle").Events[0];
			Assert.Equal("System.EventHandler", ev.EventType.ToString());
			Assert.Equal("System.EventHandler Changed", ev.ToString());

			Table specs = Fixture.GetTable(TableType.TypeSpec);
			// TypeSpec tokens are 0x1B000000 plus the 1-based row, so rows 1 through Length are
			// walked. A TypeSpec's Name is the text of its signature.
			string[] specNames = Enumerable.Range(1, (int)specs.Length).Select(i => new Type(Fixture, 0x1B000000 + (uint)i).Name).ToArray();
			Assert.Contains("genericinst class List`1 1int ", specNames);
			Assert.Contains("[] class Circle ", specNames);
			// !0 is the enclosing type's first generic parameter, unlike !!0 for a method's.
			Assert.Equal("genericinst class List`1 1!0 Items", T("Fixture", "Box`1").Fields[1].Signature);

			// 0x11 is the StandAloneSig table. Its row 1 here is a local-variable signature.
			Signature locals = Fixture.GetSignature(0x11000001);
			Assert.Equal(Signature.Constants.LOCAL_SIG, locals.Flags);
			Assert.Equal(Signature.SignatureKind.LocalVar, locals.Kind);
		}

		[Fact]
		public void DisassemblesEachOperandKind()
		{
			Type calls = T("Fixture", "Calls");
			// Operands are resolved: a string token becomes quoted text, and a method token
			// becomes the declaring type, ::, and the signature.
			Assert.Contains("ldstr \"world\"", M(calls, "CallGreet").Disassembly);
			Assert.Contains("call Fixture.Calls :: string Greet(string , int ) ", M(calls, "CallGreet").Disassembly);
			// Offsets print after IL_ with no padding, followed by a tab.
			Assert.Contains("IL_1\tldc.r8 2.5", M(calls, "Constants").Disassembly);
			// The ldc.i8 operand prints in hex without a prefix.
			Assert.Contains("ldc.i8 123456789A", M(calls, "Constants").Disassembly);
			Assert.Contains("ldc.r4 1.5", M(calls, "Constants").Disassembly);
			Assert.Contains("switch 2 7 C 11", M(calls, "Switch").Disassembly);
			Assert.Contains("ldc.i4.s 10", M(calls, "Switch").Disassembly);
			Assert.Contains("ldfld Fixture.Circle :: double  Radius", M(T("Fixture", "Circle"), "Area").Disassembly);
			// A member on a generic instance names its owner as <TypeSpec>. followed by that
			// TypeSpec's signature text.
			Assert.Contains("newobj <TypeSpec>.genericinst class List`1 1int  :: instance void .ctor() ", M(calls, "Generic").Disassembly);
			Assert.Contains("call Fixture.Calls ::  <1> !!0 Echo(!!0) ", M(calls, "Generic").Disassembly);
			// ldtoken on a TypeSpec prints the raw token in hex.
			Assert.Contains("ldtoken 1B000003", M(calls, "Generic").Disassembly);
			string longBranch = M(calls, "LongBranch").Disassembly;
			// Any br, brfalse or brtrue form passes, as long as its target prints with three
			// digits.
			Assert.Matches("\tbr(false|true)? [0-9]{3}", longBranch);
			// 0x2A is the ret opcode, the last IL byte.
			Assert.Equal(0x2A, M(calls, "Count").IL.Last());

			ExceptionHandlingClause[] guarded = M(calls, "Guarded").ExceptionClauses;
			Assert.Equal(2, guarded.Length);
			// The first clause is a typed catch, so its ClassToken is a TypeRef token (table
			// 0x01). FilterOffset shares the same field, so the two values are equal.
			Assert.Equal((uint)ExceptionHandlingClause.FlagsMask.Exception, guarded[0].Flags);
			Assert.Equal(0x01000000u, guarded[0].ClassToken & 0xFF000000);
			Assert.Equal(guarded[0].ClassToken, guarded[0].FilterOffset);
			Assert.Equal((uint)ExceptionHandlingClause.FlagsMask.Finally, guarded[1].Flags);
			// The catch handler starts exactly where its try block ends.
			Assert.Equal(guarded[0].TryOffset + guarded[0].TryLength, guarded[0].HandlerOffset);

			// A try longer than 255 bytes cannot fit the one-byte length of a small clause, so
			// LongTry exercises the fat format.
			ExceptionHandlingClause fat = M(calls, "LongTry").ExceptionClauses.Single();
			Assert.True(fat.TryLength > 255);
			Assert.Equal(fat.TryOffset + fat.TryLength, fat.HandlerOffset);
			Assert.Equal(fat.ClassToken, fat.FilterOffset);
			Assert.Empty(M(calls, "Count").ExceptionClauses);

			// Methods without a body, such as this abstract one and getpid, return a fixed
			// Disassembly text and have empty IL and Steps.
			Assert.Equal("<method does not have a body>", M(T("Fixture", "Shape"), "Area").Disassembly);
			Assert.Equal("<method does not have a body>", M(calls, "getpid").Disassembly);
			Assert.Empty(M(calls, "getpid").IL);
			Assert.Empty(M(calls, "getpid").Steps);
		}
	}
}
