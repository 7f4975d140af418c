/*
 * Static properties describe the assembly holding this code: its location, name and Assembly
 * object, plus ProxyDomain's full type name.
 */
using System.Reflection;

namespace PrineRia
{
	public class SandboxInformation
	{
		public static string CurrentAssemblyLocation { get { return Assembly.GetExecutingAssembly().Location; } }
		public static AssemblyName AssemblyName { get { return Assembly.GetExecutingAssembly().GetName(); } }
		public static string TypeName { get { return typeof(ProxyDomain).FullName; } }
		public static Assembly CurrentAssembly { get { return Assembly.GetExecutingAssembly(); } }
	}
}
