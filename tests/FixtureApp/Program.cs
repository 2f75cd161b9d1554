/*
 * An executable that derives from and calls into Fixture, so its references must resolve across
 * two assemblies.
 */
using Fixture;

namespace FixtureApp
{
	public class Square : Shape
	{
		public override double Area() { return 4; }
	}

	public static class Program
	{
		public static int Main(string[] args)
		{
			Square square = new Square();
			Calls.CallGreet();
			Calls.Greet("app", 1);
			return Calls.Echo<int>(square.Describe().Length) + Circle.Count;
		}
	}
}
