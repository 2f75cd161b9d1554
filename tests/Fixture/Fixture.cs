/*
 * Compiles to the assembly the tests read, so each member is there to give the reader a particular
 * piece of metadata or IL. These include assembly-level, type-level and method-level declarative
 * security, a nested type, generics, an explicit interface implementation, an event and a
 * property, a P/Invoke declaration, and a custom security attribute with named field and property
 * arguments. The static class Calls holds the method bodies that the IL analysis tests trace. The
 * offsets and stack depths those tests expect depend on these bodies staying as they are.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

[assembly: AllowPartiallyTrustedCallers]
[assembly: SecurityPermission(SecurityAction.RequestMinimum, Flags = SecurityPermissionFlag.Execution)]
[assembly: System.Reflection.AssemblyVersion("1.2.3.4")]

public class GlobalType
{
	public int Value;
}

namespace Fixture
{
	public interface IShape
	{
		double Area();
	}

	public abstract class Shape : IShape
	{
		public abstract double Area();
		public virtual string Describe() { return "shape"; }
	}

	[CLSCompliant(true)]
	public class Circle : Shape, IDisposable
	{
		public double Radius;
		public static int Count;
		public event EventHandler Changed;
		public string Label { get { return "circle"; } set { } }

		public Circle(double radius) { Radius = radius; Count++; }
		public override double Area() { return 3.5 * Radius * Radius; }
		public override string Describe() { return "circle"; }
		void IDisposable.Dispose() { }

		public class Inner
		{
			public string Tag;
		}
	}

	public class Box<T>
	{
		public T Item;
		public List<T> Items;
		public T[] Array;
	}

	[FileIOPermission(SecurityAction.Demand, Read = "/tmp/fixture-read")]
	public class Secured
	{
		[FileIOPermission(SecurityAction.LinkDemand, Write = "/tmp/fixture-write")]
		public void Protected() { }

		[PermissionSet(SecurityAction.Demand, Unrestricted = true)]
		public void Everything() { }

		[NotePermission(SecurityAction.Demand, Weight = 2.5, Level = 9)]
		public void Weighted() { }
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class NotePermissionAttribute : CodeAccessSecurityAttribute
	{
		public string Note;
		public SecurityPermissionFlag Flags;
		public double Weight { get; set; }
		public int Level { get; set; }

		public NotePermissionAttribute(SecurityAction action) : base(action) { }

		public override IPermission CreatePermission() { return new SecurityPermission(Flags); }
	}

	public static class Calls
	{
		public static T Echo<T>(T value) { return value; }

		/// <summary>
		/// The constant 42 fits in one signed byte, so the call's argument is pushed with the short
		/// constant form.
		/// </summary>
		public static int UseEcho() { return Echo<int>(42); }

		public static int Generic()
		{
			List<int> list = new List<int>();
			list.Add(1);
			int[,] grid = new int[2, 3];
			return list.Count + grid.Length + Echo<string>("x").Length + typeof(Circle[]).Name.Length;
		}

		public static string Greet(string who, int times) { return who + times; }

		/// <summary>
		/// Both arguments are constants and the result is dropped, which gives one call site with
		/// known arguments followed by a pop.
		/// </summary>
		public static void CallGreet() { Greet("world", 3); }

		public static string Virtual()
		{
			// The receiver's static type is Shape but the object built is a Circle, so the
			// analysis can resolve Describe to Circle's override.
			Shape shape = new Circle(2);
			return shape.Describe();
		}

		public static void DemandRead()
		{
			new FileIOPermission(FileIOPermissionAccess.Read, "/tmp/fixture-read").Demand();
		}

		/// <summary>
		/// Four consecutive cases starting at zero compile to one switch instruction with four
		/// targets.
		/// </summary>
		public static int Switch(int x)
		{
			switch (x)
			{
				case 0: return 10;
				case 1: return 20;
				case 2: return 30;
				case 3: return 40;
				default: return -1;
			}
		}

		public static double Constants(float f)
		{
			double d = 2.5;
			// A constant beyond the int range needs an eight-byte load. Mixing long, double and
			// float forces conversions before the final multiply and add.
			long l = 0x123456789AL;
			float g = 1.5f * f;
			return l + d * g;
		}

		public static int Guarded(int x)
		{
			try
			{
				x = checked(x * 2);
			}
			catch (OverflowException)
			{
				x = -1;
			}
			finally
			{
				Count(x);
			}
			return x;
		}

		/// <summary>
		/// The try block spans eight nested calls of five bytes on each of seven lines, well over
		/// 255 bytes, so its range does not fit the small exception clause, whose try length is one
		/// byte.
		/// </summary>
		public static int LongTry(int x)
		{
			try
			{
				x = Count(Count(Count(Count(Count(Count(Count(Count(x))))))));
				x = Count(Count(Count(Count(Count(Count(Count(Count(x))))))));
				x = Count(Count(Count(Count(Count(Count(Count(Count(x))))))));
				x = Count(Count(Count(Count(Count(Count(Count(Count(x))))))));
				x = Count(Count(Count(Count(Count(Count(Count(Count(x))))))));
				x = Count(Count(Count(Count(Count(Count(Count(Count(x))))))));
				x = Count(Count(Count(Count(Count(Count(Count(Count(x))))))));
			}
			catch (Exception)
			{
				return -1;
			}
			return x;
		}

		public static int LongBranch(int x)
		{
			// Twenty-five calls of five bytes each make the skipped body longer than 127 bytes,
			// beyond the reach of a short conditional branch.
			if (x > 0)
				x = Count(Count(Count(Count(Count(Count(Count(Count(Count(Count(Count(Count(Count(Count(Count(Count(Count(Count(Count(Count(Count(Count(Count(Count(Count(x)))))))))))))))))))))))));
			return x;
		}

		public static int Count(int x) { return x + 1; }

		public static int Twice(int n) { return Count(Count(n * 2)); }

		public static void Swap(ref int a, out string b) { b = a.ToString(); }

		public static void TakeList(List<int> l, string s) { }

		public static void TakeGrid(int[,] g, string s) { }

		public static List<string> Names(List<int> l) { return l.ConvertAll<string>(Str); }

		public static string Str(int i) { return i.ToString(); }

		public static void Long(long v) { }

		[Obsolete("old")]
		public static void Old() { }

		/// <summary>
		/// Declared without an IL body, so the reader sees a method whose code lives in a native
		/// library.
		/// </summary>
		[DllImport("libc")]
		public static extern int getpid();
	}
}
