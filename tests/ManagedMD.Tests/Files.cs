/*
 * Locates the fixture assemblies next to the test assembly and builds extra ones at test time.
 * Ilasm writes IL source into a fresh temporary folder and runs ilasm through Run. Run throws with
 * the tool's combined output when the tool exits with a non-zero code.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace ManagedMD.Tests
{
	/// <summary>
	/// Paths of the fixtures built beside the tests, and files made at test time by mono-devel's
	/// mcs and ilasm in a folder of their own.
	/// </summary>
	static class Files
	{
		/// <summary>
		/// CodeBase is a URI, so it is turned into a local path before its directory is taken.
		/// </summary>
		public static string Dir { get { return Path.GetDirectoryName(new Uri(typeof(Files).Assembly.CodeBase).LocalPath); } }
		public static string Fixture { get { return Path.Combine(Dir, "Fixture.dll"); } }
		public static string App { get { return Path.Combine(Dir, "FixtureApp.exe"); } }
		public static string Corlib { get { return typeof(object).Assembly.Location; } }
		public static string CorlibDir { get { return Path.GetDirectoryName(Corlib); } }

		public static string Temp(string name)
		{
			// A new GUID on each call keeps repeated or parallel builds with the same name apart.
			string dir = Path.Combine(Path.GetTempPath(), "managedmd-" + name + "-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		public static string Ilasm(string name, string source)
		{
			string dir = Temp(name);
			File.WriteAllText(Path.Combine(dir, name + ".il"),
				".assembly extern mscorlib { .publickeytoken = (B7 7A 5C 56 19 34 E0 89) .ver 4:0:0:0 }\n.assembly " + name + " { }\n" + source);
			Run(dir, "ilasm", "/dll /out:" + name + ".dll " + name + ".il");
			return Path.Combine(dir, name + ".dll");
		}

		public static void Run(string dir, string tool, string args)
		{
			ProcessStartInfo psi = new ProcessStartInfo(tool, args);
			psi.WorkingDirectory = dir;
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardError = true;
			using (Process p = Process.Start(psi))
			{
				string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
				p.WaitForExit();
				if (p.ExitCode != 0)
					throw new Exception(tool + " " + args + " failed: " + output);
			}
		}
	}
}
