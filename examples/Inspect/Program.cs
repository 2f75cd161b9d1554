using System;
using ManagedMD;

// Usage: mono Inspect.exe <assembly> [method name]
// Prints the assembly, its declarative security as XML, each type with its methods' signatures
// and, for the named method, its disassembly and the targets of its call sites.
class Program
{
	static void Main(string[] args)
	{
		Assembly assembly = new Assembly(args[0]);
		Console.WriteLine(assembly);
		foreach (DeclaredSecurityAction action in assembly.DeclSecurity)
			Console.WriteLine(action.Action + ": " + action.GetXml(assembly.ManifestModule));
		foreach (Module module in assembly.Modules)
			foreach (ManagedMD.Type type in module.Types)
			{
				Console.WriteLine(type);
				foreach (Method method in type.Methods)
				{
					Console.WriteLine("  " + method.Signature);
					if (args.Length < 2 || method.Name != args[1])
						continue;
					Console.Write(method.Disassembly);
					foreach (CallSite call in method.Callees)
						Console.WriteLine("    calls " + call.Target);
				}
			}
	}
}
