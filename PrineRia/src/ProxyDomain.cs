/*
 * Loads an assembly from a file's bytes into the current application domain and returns the name
 * and namespace of each type whose direct base type has a fixed entity full name. Dependencies
 * that fail to resolve are searched for in a Silverlight v5.0 reference-assemblies folder, then
 * picked by the user in a file dialog. As a MarshalByRefObject, its methods can be called across
 * application domain boundaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace PrineRia
{
	[Serializable]
	public sealed class ProxyDomain : MarshalByRefObject
	{
		private OpenFileDialog openFileDialog;

		public Assembly GetAssembly(string path)
		{
			try
			{
				return Assembly.LoadFrom(path);
			}
			catch (Exception ex)
			{
				// Only the message is kept; the original exception type and stack trace are lost.
				throw new InvalidOperationException(ex.Message);
			}
		}

		public ClassInformation[] LoadAssemblyInMyDomain(string path)
		{
			if (File.Exists(path))
			{
				var byteData = File.ReadAllBytes(path);
				// Removing before adding leaves one subscription however often this method runs.
				AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomainAssemblyResolve;
				AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainAssemblyResolve;
				Assembly assembly = AppDomain.CurrentDomain.Load(byteData);
				var result = new List<ClassInformation>();
				foreach(var type in assembly.GetTypes())
				{
					// Only direct subclasses match; a type deriving from an entity subclass has
					// another base type name and is skipped.
					if (type.BaseType != null && type.BaseType.FullName == "System.ServiceModel.DomainServices.Client.Entity")
						result.Add(new ClassInformation { Name = type.Name, Namespace = type.Namespace });
				}
				return result.ToArray();
			}
			// A missing file yields null, not an empty array.
			return null;
		}

		private Assembly CurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
		{
			var programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
			var assemblyName = new AssemblyName(args.Name).Name + ".dll";
			var fullAssemblyPath = String.Format(@"{0}\Reference Assemblies\Microsoft\Framework\Silverlight\v5.0\{1}", programFiles, assemblyName);
			if (File.Exists(fullAssemblyPath))
			{
				return Assembly.LoadFrom(fullAssemblyPath);
			}
			else
			{
				// One dialog is created and reused for every later resolve request.
				if (openFileDialog == null)
					openFileDialog = new OpenFileDialog();
				openFileDialog.FileName = assemblyName;
				openFileDialog.Title = String.Format("Looking for({0})", assemblyName);
				openFileDialog.Filter = "Library files (*.dll)|*.dll";
				if (openFileDialog.ShowDialog() == DialogResult.OK)
				{
					return Assembly.LoadFrom(openFileDialog.FileName);
				}
				// If the user cancels, null is returned and the dependency stays unresolved.
				return null;
			}
		}

		public string Ping()
		{
			return "Hello";
		}
	}
}
