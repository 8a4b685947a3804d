/*
 * Forwards four parameterless calls to a class that is built at run time from a text template. The
 * static constructor runs once, before the type is first used. It decides whether to regenerate
 * the proxy library next to this assembly, fills the template's placeholders and compiles the
 * result with the C# code provider. It then loads the library and caches one instance and four
 * method handles in static fields. Each instance's Draw, GetLogicalNames, GetInputParameters and
 * GetOutputParameters invokes those cached handles on that one shared object.
 */
using System;
using System.Linq;
using System.Reflection;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using System.IO;
using System.Windows;
using System.Windows.Forms;

namespace Subassembly
{
	class Pflastermulde_aus_Rechteckpflaster
	{
		/// <summary>
		/// Shared by every instance of this class and set only by InitializeMethods.
		/// </summary>
		private static object _subassemblyProxy = null;
		private static MethodInfo _DrawMethod = null;
		private static MethodInfo _GetLogicalNamesMethod = null;
		private static MethodInfo _GetInputParametersMethod = null;
		private static MethodInfo _GetOutputParametersMethod = null;
		
		static Pflastermulde_aus_Rechteckpflaster()
		{
			// The library path comes from this assembly's folder, while the template is looked up
			// beside the host executable, so the two can live in different directories.
			string executingAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			string dllFile = Path.Combine(executingAssemblyPath, "a6c7994bf99c4315881d4ded244cbcb9_Proxy.dll");
			
			string myExecutionDir = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            string templatePath = Path.Combine(myExecutionDir, "ProxyDllTemplate.tpl");
			
			bool bCompile = false;
			// Rebuild only when the proxy library is missing or older than the template; if the
			// library exists but the template does not, load the library as it is.
			if( !File.Exists(dllFile) ) 
				bCompile = true; 
			else if(File.Exists(templatePath))
			{
				 DateTime dateTimeDLL = File.GetLastWriteTime(dllFile);
                 DateTime dateTimeTemplate = File.GetLastWriteTime(templatePath);
				 if (dateTimeDLL < dateTimeTemplate)
				 	bCompile = true; 
			}
			
			if(bCompile)
			{
				// If the library and the template are both missing, this throws; the exception
				// escapes the static constructor as a TypeInitializationException and leaves the
				// type unusable for the rest of the process.
				string strTemplateCS = File.ReadAllText(templatePath);
				string strCustomCS = strTemplateCS.Replace("%SubassemblyClassName_Proxy%", "Pflastermulde_aus_Rechteckpflaster");
				strCustomCS = strCustomCS.Replace("%XamlFileName_Proxy%", "a6c7994bf99c4315881d4ded244cbcb9");
				strCustomCS = strCustomCS.Replace("%Version_Proxy%", "10.5.604.0");
				
				string assembly1 = "System.Windows.Forms.dll";
				string assembly2 = "Microsoft.CSharp.dll";
				string assembly3 = "System.dll";
				//System.Windows.dll should not be referenced as it causes "Copy File" failure.
				string[] assemblies = { assembly1, assembly2, assembly3 };

				// Removing the stale library first means a failed compile leaves no library
				// behind, so the next start sees it missing and tries again.
				if (File.Exists(dllFile) )
					File.Delete(dllFile);
				
				CompileCodes(strCustomCS, assemblies, dllFile);
			}
			InitializeMethods(dllFile);
		}
		
		private static void InitializeMethods(string dllFile)
		{
			try
			{
				// Any load or lookup failure is thrown here with the library's path, not left
				// to fail on a later invoke.
				Assembly customizeAssembly = Assembly.LoadFrom(dllFile);
				Type customizeType = customizeAssembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.Pflastermulde_aus_Rechteckpflaster", true);
				_DrawMethod = customizeType.GetMethod("Draw");
				_GetLogicalNamesMethod = customizeType.GetMethod("GetLogicalNames");
				_GetInputParametersMethod = customizeType.GetMethod("GetInputParameters");
				_GetOutputParametersMethod = customizeType.GetMethod("GetOutputParameters");
				// The one object that every instance's methods are invoked on, made with the
				// type's public parameterless constructor.
				_subassemblyProxy = Activator.CreateInstance(customizeType);
			}
			catch(Exception ex)
			{
				throw new ApplicationException("Failed to load the proxy library " + dllFile, ex);
			}
		}

        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // The third argument turns on debug information for the generated library.
            CompilerParameters cp = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
            cp.GenerateExecutable = false;
 
            using (CSharpCodeProvider csc = new CSharpCodeProvider())
            {
                CompilerResults cr = csc.CompileAssemblyFromSource(cp, new string[] { sourceCodes });
                if (cr.Errors.HasErrors)
				{
                    // Joins every compiler message, warnings included, one per line, so the
                    // exception text shows all of them.
                    throw new ApplicationException("Failed to compile assembly from source!" + Environment.NewLine + string.Join(Environment.NewLine, cr.Errors.Cast<CompilerError>()));
                }
            }
        }

		public void Draw()
		{
			// Passing null as the arguments matches a parameterless method, and the proxy's return
			// value is discarded; exceptions thrown inside the proxy arrive wrapped in
			// TargetInvocationException.
			_DrawMethod.Invoke(_subassemblyProxy, null);
		}

		public void GetLogicalNames()
		{
			_GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
		}

		public void GetOutputParameters()
		{
			_GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
		}

		public void GetInputParameters()
		{
			_GetInputParametersMethod.Invoke(_subassemblyProxy, null);
		}
	}
}
