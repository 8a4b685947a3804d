using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
	public class HostTests
	{
		const string Proxy = "a6c7994bf99c4315881d4ded244cbcb9_Proxy.dll";
		const string Template = "ProxyDllTemplate.tpl";

		/// <summary>
		/// Copies the three files from the test output directory into a new, uniquely named temp
		/// folder; File.Copy throws if any of them is missing there.
		/// </summary>
		static string NewFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			foreach (string file in new string[] { "Host.exe", Template, "Subassembly.dll" })
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(folder, file));
			return folder;
		}

		static int Run(string folder, out string output)
		{
			// The host takes the library path and the full type name, both resolved against the
			// working directory set below.
			ProcessStartInfo start = new ProcessStartInfo("mono", "Host.exe Subassembly.dll Subassembly.Pflastermulde_aus_Rechteckpflaster");
			start.WorkingDirectory = folder;
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			using (Process process = Process.Start(start))
			{
				// Standard output is read to the end before standard error, and the tests search
				// the joined text.
				output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
				process.WaitForExit();
				return process.ExitCode;
			}
		}

		[Fact]
		public void FreshFolderCompilesProxyAndForwardsAllFourCalls()
		{
			string folder = NewFolder();
			string output;
			Assert.Equal(0, Run(folder, out output));
			Assert.True(File.Exists(Path.Combine(folder, Proxy)));
			foreach (string name in new string[] { "Draw", "GetLogicalNames", "GetInputParameters", "GetOutputParameters" })
				Assert.Contains(name + " Pflastermulde_aus_Rechteckpflaster a6c7994bf99c4315881d4ded244cbcb9 10.5.604.0", output);
		}

		[Fact]
		public void ProxyIsCompiledAgainOnlyWhenTheTemplateIsNewerAndLoadedWithoutIt()
		{
			string folder = NewFolder();
			string template = Path.Combine(folder, Template);
			string output;
			Run(folder, out output);
			DateTime built = File.GetLastWriteTime(Path.Combine(folder, Proxy));
			// Only the "Draw" label in the template changes, so a rebuilt proxy prints "Changed"
			// instead.
			File.WriteAllText(template, File.ReadAllText(template).Replace("(\"Draw ", "(\"Changed "));

			// A template older than the proxy must not trigger a rebuild, so the old proxy still
			// prints "Draw".
			File.SetLastWriteTime(template, built.AddHours(-1));
			Assert.Equal(0, Run(folder, out output));
			Assert.Contains("Draw Pflastermulde_aus_Rechteckpflaster", output);

			File.SetLastWriteTime(template, built.AddHours(1));
			Assert.Equal(0, Run(folder, out output));
			Assert.Contains("Changed Pflastermulde_aus_Rechteckpflaster", output);

			// With the template deleted, the run still uses the proxy already built.
			File.Delete(template);
			Assert.Equal(0, Run(folder, out output));
			Assert.Contains("Changed Pflastermulde_aus_Rechteckpflaster", output);
		}

		[Fact]
		public void TemplateThatDoesNotCompileFailsWithItsErrorsAndLeavesNoProxy()
		{
			string folder = NewFolder();
			string proxy = Path.Combine(folder, Proxy);
			string template = Path.Combine(folder, Template);
			// A stale proxy that is older than the broken template lets the test check that a
			// failed build removes it.
			File.WriteAllText(proxy, "stale");
			File.WriteAllText(template, "class Broken {");
			File.SetLastWriteTime(template, File.GetLastWriteTime(proxy).AddHours(1));
			string output;
			Assert.NotEqual(0, Run(folder, out output));
			Assert.Contains("Failed to compile assembly from source!", output);
			Assert.Contains("error CS", output);
			Assert.False(File.Exists(proxy));
		}
	}
}
