// Stand-in for the road-design host program: it loads a subassembly library and calls the class as the host does.
using System;
using System.Reflection;

namespace Host
{
	static class Program
	{
		static void Main(string[] args)
		{
			Type type = Assembly.LoadFrom(args[0]).GetType(args[1], true);
			object subassembly = Activator.CreateInstance(type, true);
			foreach (string name in new string[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
				type.GetMethod(name).Invoke(subassembly, null);
		}
	}
}
