/*
 * Tests ProxyDomain created inside a fresh AppDomain, where it lists the entity classes of the
 * client assembly, rethrows load failures and answers a ping, and checks that ClassInformation
 * announces every generate switch on each set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using PrineRia;
using Xunit;

namespace DemoShell.Tests
{
	public class PrineRiaTests
	{
		private static readonly string ClientAssembly = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DBServer.dll");

		private static ProxyDomain CreateInSandbox()
		{
			// ApplicationBase is the folder of DBServer.dll, so the sandbox finds the client
			// assembly and its dependencies there.
			var sandbox = AppDomain.CreateDomain("Sandbox", null, new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(ClientAssembly) });
			return (ProxyDomain)sandbox.CreateInstanceFromAndUnwrap(SandboxInformation.CurrentAssemblyLocation, SandboxInformation.TypeName);
		}

		[Fact]
		public void ListsTheEntityClassesOfTheClientAssembly()
		{
			var proxy = CreateInSandbox();
			Assert.Equal(new[] { "DBServer.Contact", "DBServer.Person" },
				proxy.LoadAssemblyInMyDomain(ClientAssembly).Select(c => c.Namespace + "." + c.Name).OrderBy(n => n));
			// A missing file gives null instead of an exception.
			Assert.Null(proxy.LoadAssemblyInMyDomain(ClientAssembly + ".missing"));
		}

		[Fact]
		public void GetAssemblyOfANonAssemblyThrowsTheLoadsMessageAndPingAnswers()
		{
			var proxy = CreateInSandbox();
			var file = Path.GetTempFileName();
			var loadError = Assert.ThrowsAny<Exception>(() => Assembly.LoadFrom(file));
			// The temporary file is empty, not an assembly; GetAssembly must throw
			// InvalidOperationException carrying the same message as a direct LoadFrom.
			Assert.Equal(loadError.Message, Assert.Throws<InvalidOperationException>(() => proxy.GetAssembly(file)).Message);
			Assert.Equal("Hello", proxy.Ping());
		}

		[Fact]
		public void EveryGenerateSwitchAnnouncesAllThreeEvenUnchanged()
		{
			var information = new ClassInformation();
			var raised = new List<string>();
			information.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
			information.GenerateObservableCollection = false;
			information.GenerateDuplicateAware = false;
			information.GenerateObservableEntity = false;
			var all = new[] { "GenerateObservableCollection", "GenerateDuplicateAware", "GenerateObservableEntity" };
			// Three sets each raise all three names, even though each sets false, nine events in
			// all.
			Assert.Equal(all.Concat(all).Concat(all), raised);
		}
	}
}
