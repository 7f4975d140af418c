/*
 * Gives the tests a known database and, on request, a running service: Reset truncates and reseeds
 * both tables over a direct Npgsql connection and, when hosted is set, opens the DemoService host
 * once for the run. Test parallelization is off because every test shares this one database.
 */
extern alias server;
using System;
using System.Configuration;
using System.Data.Common;
using System.ServiceModel.DomainServices.Hosting;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DemoShell.Tests
{
	/// <summary>
	/// The database of the PeopleDemoEntities connection string, reset to two people with three
	/// contacts, and DemoService hosted in-process at ServiceBaseAddress.
	/// </summary>
	internal static class Database
	{
		public static readonly string ServiceBaseAddress = ConfigurationManager.AppSettings["ServiceBaseAddress"];

		/// <summary>
		/// Lazy delays opening the host until the first hosted reset and keeps that single listener
		/// for the rest of the run.
		/// </summary>
		private static readonly Lazy<DomainServiceHost> host = new Lazy<DomainServiceHost>(() =>
		{
			var opened = new DomainServiceHost(typeof(server::DemoShell.Web.Services.DemoService), new Uri(ServiceBaseAddress));
			opened.Open();
			return opened;
		});

		public static void Reset(bool hosted = false)
		{
			// RESTART IDENTITY makes the ids start at 1 again, which the tests' fixed ids and
			// expected keys rely on.
			Scalar(@"TRUNCATE ""Contact"", ""Person"" RESTART IDENTITY;
				INSERT INTO ""Person"" (""FirstName"", ""LastName"") VALUES ('Ann', 'Lee'), ('Bob', 'Ray');
				INSERT INTO ""Contact"" (""PersonId"", ""Phone"", ""Address"") VALUES (1, '555-0101', '1 Elm St'), (1, '555-0102', '2 Oak St'), (2, '555-0201', '3 Pine St')");
			if (hosted)
				GC.KeepAlive(host.Value);
		}

		public static object Scalar(string sql)
		{
			// The Entity Framework connection string wraps the database one under "provider
			// connection string", which is pulled out to open Npgsql directly.
			var settings = new DbConnectionStringBuilder { ConnectionString = ConfigurationManager.ConnectionStrings["PeopleDemoEntities"].ConnectionString };
			using (var connection = new NpgsqlConnection((string)settings["provider connection string"]))
			using (var command = new NpgsqlCommand(sql, connection))
			{
				connection.Open();
				return command.ExecuteScalar();
			}
		}
	}
}
