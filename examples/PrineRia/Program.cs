using System;
using System.IO;

namespace PrineRia.Examples
{
	/// <summary>
	/// Lists the entity classes of the client assembly named on the command line, from a sandbox
	/// domain whose base is that assembly's folder, so its references resolve there.
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			var path = Path.GetFullPath(args[0]);
			var sandbox = AppDomain.CreateDomain("Sandbox", null, new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(path) });
			var proxy = (ProxyDomain)sandbox.CreateInstanceFromAndUnwrap(SandboxInformation.CurrentAssemblyLocation, SandboxInformation.TypeName);
			var classes = proxy.LoadAssemblyInMyDomain(path);
			if (classes == null)
				Console.WriteLine("No file at {0}", path);
			else
				foreach (var information in classes)
					Console.WriteLine("{0}.{1}", information.Namespace, information.Name);
			AppDomain.Unload(sandbox);
		}
	}
}
