/*
 * Checks the IL analysis against the Fixture bodies: call sites with their targets, receiver types
 * and argument values, the stacks recorded before each step, branch wiring and stack effects, and
 * calls evaluated through reflection. The expected offsets and counts are tied to the exact IL
 * emitted for Fixture. All tests share one Module. The one test that swaps the static AnalyzeCall
 * hook restores it in a finally block.
 */
using System;
using System.Linq;
using System.Security.Permissions;
using Xunit;

namespace ManagedMD.Tests
{
	// IL analysis and evaluation of calls.
	public class AnalysisTests
	{
		static readonly Module Fixture = new Module(Files.Fixture);

		/// <summary>
		/// Takes the first method with that name, so an overloaded name yields the first overload
		/// in metadata order.
		/// </summary>
		static Method M(string type, string name)
		{
			return Fixture.FindType("Fixture", type).Methods.First(m => m.Name == name);
		}

		[Fact]
		public void CallSitesCarryTheKnownArguments()
		{
			CallSite call = M("Calls", "CallGreet").Callees.Single();
			Assert.Same(M("Calls", "Greet"), call.Target);
			Assert.Equal(new object[] { "world", 3 }, call.Args.Select(a => a.Val).ToArray());
			Assert.True(call.Args.All(a => a.ValueKnown));
			Assert.Null(call.ThisType);

			ProgramStep[] steps = M("Calls", "CallGreet").Steps;
			ProgramStep callStep = steps.First(s => s.Operation.OpCode == ILOpCodes.CEE_CALL);
			// One opcode byte plus a four-byte method token.
			Assert.Equal(5, callStep.Length);
			Assert.Same(M("Calls", "Greet"), callStep.Operand);
			PossibleStack before = (PossibleStack)callStep.Stacks[0];
			// The two constant arguments are on the stack before the call.
			Assert.Equal(2, before.Count);

			StackElement[] echoArgs = M("Calls", "UseEcho").Callees.Single().Args;
			// ldc.i4.s carries a single signed byte, and the value is kept at that width rather
			// than widened to int.
			Assert.Equal((sbyte)42, echoArgs.Single().Val);

			CallSite[] names = M("Calls", "Names").Callees;
			Assert.Same(M("Calls", "Str"), names[0].Target);
			Assert.Equal("instance  <1> class List`1 <!!0> ConvertAll(class Converter`2 <!0, !!0> ) ", names.Last().Target.Signature);
			ProgramStep delegateCtor = M("Calls", "Names").Steps.Single(s => s.Operation.OpCode == ILOpCodes.CEE_NEWOBJ);
			// Before the delegate is constructed, the stack holds the list argument, the null
			// target and the function pointer of Str.
			Assert.Equal(3, ((PossibleStack)delegateCtor.Stacks[0]).Count);
		}

		[Fact]
		public void KnownValuesFlowThroughLocalsAndConstants()
		{
			Method constants = M("Calls", "Constants");
			ProgramStep[] steps = constants.Steps;
			ProgramStep conv = steps.First(s => s.Operation.StringName == "conv.r8");
			StackElement loaded = (StackElement)((PossibleStack)conv.Stacks[0]).Elements.Peek();
			Assert.Equal(0x123456789AUL, loaded.Val);
			ProgramStep mul = steps.Last(s => s.Operation.StringName == "mul");
			// The last mul is d * g, with the converted long still underneath it, waiting for the
			// add.
			Assert.Equal(3, ((PossibleStack)mul.Stacks[0]).Count);
		}

		[Fact]
		public void AVirtualCallResolvesToTheOverrideOfTheReceiver()
		{
			CallSite[] calls = M("Calls", "Virtual").Callees;
			Assert.Same(M("Circle", ".ctor"), calls[0].Target);
			Assert.Equal(2.0, calls[0].Args.Single().Val);
			Assert.Equal("Fixture.Circle", calls[0].ThisType.ToString());
			Assert.Same(M("Circle", "Describe"), calls[1].Target);
			Assert.Equal("Fixture.Circle", calls[1].ThisType.ToString());
		}

		[Fact]
		public void HooksUpBranchesAndCountsStackEffects()
		{
			Method sw = M("Calls", "Switch");
			new ILMethod(sw).EnsureBranchesAreHookedUp();
			ProgramStep[] steps = sw.ShallowSteps;
			ProgramStep swStep = steps.Single(s => s.Operation.StringName == "switch");
			// Switch targets are relative to the end of the switch instruction, which is why each
			// target is added to Offset plus Length.
			Assert.Equal(new uint[] { 2, 7, 12, 17 }, swStep.Operands);
			foreach (uint target in swStep.Operands)
				Assert.Contains(swStep, steps.Single(s => s.Offset == swStep.Offset + swStep.Length + target).Branches.Cast<ProgramStep>());
			ProgramStep ret = steps.Last();
			// The final ret is preceded by a one-byte step that five branches lead into, one for
			// each return path of Switch.
			Assert.Equal(5, steps.Single(s => s.Offset == ret.Offset - 1).Branches.Count);

			ProgramStep call = M("Calls", "CallGreet").ShallowSteps.Single(s => s.Operation.OpCode == ILOpCodes.CEE_CALL);
			int depth = 0, count = 0, pops, pushes;
			call.GetInstructionStats(ref depth, ref count, out pops, out pushes);
			// Greet takes two arguments and returns a string.
			Assert.Equal(2, pops);
			Assert.Equal(1, pushes);
			ProgramStep pop = M("Calls", "CallGreet").ShallowSteps.Single(s => s.Operation.StringName == "pop");
			depth = 0; count = 0;
			pop.GetInstructionStats(ref depth, ref count, out pops, out pushes);
			Assert.Equal(1, depth);

			// ilasm builds a method whose calli pops the int32 argument and the function pointer
			// and pushes the int32 result, which is left as the only stack entry at ret.
			Method calli = new Module(Files.Ilasm("CallI",
				".class public C extends [mscorlib]System.Object { .method public static int32 CallI(native int fp) { ldc.i4.1 ldarg.0 calli int32(int32) ret } }")).FindType("", "C").Methods.Single();
			ProgramStep calliStep = calli.Steps.Single(s => s.Operation.OpCode == ILOpCodes.CEE_CALLI);
			depth = 0; count = 0;
			calliStep.GetInstructionStats(ref depth, ref count, out pops, out pushes);
			Assert.Equal(2, pops);
			Assert.Equal(1, ((PossibleStack)calli.Steps.Last().Stacks[0]).Count);
		}

		[Fact]
		public void ReleasedInstructionsAreBuiltAgain()
		{
			Method m = M("Calls", "CallGreet");
			ProgramStep[] first = m.Steps;
			m.ReleaseInstructions();
			Assert.NotSame(first, m.Steps);
			Assert.Equal(first.Length, m.Steps.Length);
		}

		[Fact]
		public void EvaluatesCallsWithKnownArguments()
		{
			ILMethod.AnalyzeCallDelegate saved = ILMethod.AnalyzeCall;
			// Replaces the static hook so that calls with known arguments are actually run; the
			// finally block restores it for the other tests.
			ILMethod.AnalyzeCall = (Method target, StackElement[] args, ref object ret) => target.Invoke(args, ref ret);
			try
			{
				Application app = new Application();
				app.PathList.Add(Files.CorlibDir);
				app.AddAssembly(Files.Fixture, true);
				Method demandRead = ((Assembly)app.FrontAssemblies[0]).FindType("Fixture", "Calls").Methods.First(m => m.Name == "DemandRead");
				CallSite demand = demandRead.Callees.Single(c => c.Target.Name == "Demand");
				// Evaluating the constructor call yields a real permission object as the receiver
				// of Demand.
				FileIOPermission perm = Assert.IsType<FileIOPermission>(demand.Args[0].Val);
				Assert.Equal(new[] { "/tmp/fixture-read" }, perm.GetPathList(FileIOPermissionAccess.Read));
				Assert.Equal("System.Security.Permissions.FileIOPermission", demand.ThisType.ToString());

				Method twice = ((Assembly)app.FrontAssemblies[0]).FindType("Fixture", "Calls").Methods.First(m => m.Name == "Twice");
				// Twice's arguments derive from its parameter, so none of them is known.
				Assert.All(twice.Callees, c => Assert.False(c.Args.Single().ValueKnown));
			}
			finally
			{
				ILMethod.AnalyzeCall = saved;
			}
		}

		[Fact]
		public void FindsRuntimeMethodsAndTypes()
		{
			System.Reflection.MethodBase greet = M("Calls", "Greet").GetRuntimeMethod();
			Assert.Equal("Greet", greet.Name);
			Assert.Equal(typeof(Fixture.Calls), greet.DeclaringType);
			Assert.Equal(typeof(Fixture.Circle).GetConstructor(new[] { typeof(double) }), M("Circle", ".ctor").GetRuntimeMethod());
			Type circle = Fixture.FindType("Fixture", "Circle");
			// The second argument selects a wrapping element type: 0 gives the type itself and
			// SZARRAY gives its one-dimensional array.
			Assert.Equal(typeof(Fixture.Circle), Type.GetRuntimeType(circle, 0));
			Assert.Equal(typeof(Fixture.Circle[]), Type.GetRuntimeType(circle, ElementType.SZARRAY));
			Assert.Equal(typeof(long), Type.GetRuntimeType(ElementType.I8));
			Assert.Null(Type.GetRuntimeType(ElementType.CLASS));
			Assert.Equal(typeof(Fixture.Circle.Inner), Type.GetRuntimeType(Fixture.Types.First(t => t.Name == "Inner"), 0));

			object result = null;
			Method count = M("Calls", "Count");
			Assert.True(count.Invoke(new[] { new StackElement(ElementType.I4, null, 41) }, ref result));
			Assert.Equal(42, result);
			// With no value in the stack element the call cannot be made, and Invoke returns
			// false.
			Assert.False(count.Invoke(new[] { new StackElement(ElementType.I4, null) }, ref result));
		}
	}
}
