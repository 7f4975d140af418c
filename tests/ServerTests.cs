/*
 * Tests DemoService against the reseeded database: its queries, Submit with insert, update and
 * delete entries, which the domain service dispatches by name and saves through its object
 * context, the in-process host's XML answers, and the model's constraints.
 */
extern alias server;
using System;
using System.Data;
using System.Linq;
using System.Net;
using System.ServiceModel.DomainServices.Server;
using server::DBServer;
using server::DemoShell.Web.Services;
using Xunit;

namespace DemoShell.Tests
{
	public class ServerTests
	{
		public ServerTests()
		{
			Database.Reset();
		}

		private static void Submit(params ChangeSetEntry[] entries)
		{
			// A new service per submit gives each change set its own object context, which
			// disposing the service releases.
			using (var service = new DemoService())
				Assert.True(service.Submit(new ChangeSet(entries)));
		}

		[Fact]
		public void GetPeopleIncludesContactsAndGetContactsReturnsAll()
		{
			using (var service = new DemoService())
			{
				var people = service.GetPeople().ToList();
				Assert.Equal(new[] { "Ann", "Bob" }, people.Select(p => p.FirstName));
				Assert.Equal(new[] { "555-0101", "555-0102" }, people[0].Contacts.Select(c => c.Phone));
				Assert.Same(people[1], people[1].Contacts.Single().Person);
				Assert.Equal(new[] { 1, 2, 3 }, service.GetContacts().Select(c => c.Id));
			}
		}

		[Fact]
		public void InsertThroughSubmitAddsRowsAndReturnsTheKey()
		{
			// The key 0 is a placeholder: saving writes back the database's key, 3 after the
			// reseed, which the contact below uses as its PersonId.
			var person = Person.CreatePerson(0, "Cy", "Ng");
			Submit(new ChangeSetEntry(1, person, null, DomainOperation.Insert));
			var contact = Contact.CreateContact(0, person.Id, "555-0301", "4 Ash St");
			Submit(new ChangeSetEntry(1, contact, null, DomainOperation.Insert));
			Assert.Equal(3, person.Id);
			// Identities restart at reseed, so the new rows get 3 and 4.
			Assert.Equal(4, contact.Id);
			Assert.Equal("Ng", Database.Scalar(@"SELECT ""LastName"" FROM ""Person"" WHERE ""Id"" = 3"));
			Assert.Equal("4 Ash St", Database.Scalar(@"SELECT ""Address"" FROM ""Contact"" WHERE ""Id"" = 4 AND ""PersonId"" = 3"));
		}

		[Fact]
		public void UpdateThroughSubmitWritesOnlyTheChangedColumns()
		{
			// Changes LastName and Address behind the service's back.
			Database.Scalar(@"UPDATE ""Person"" SET ""LastName"" = 'Changed elsewhere'; UPDATE ""Contact"" SET ""Address"" = 'Changed elsewhere'");
			// Each entry changes only FirstName or Phone against its original, so only that column
			// is written and the outside changes survive, giving "Anna Changed elsewhere".
			Submit(new ChangeSetEntry(1, Person.CreatePerson(1, "Anna", "Lee"), Person.CreatePerson(1, "Ann", "Lee"), DomainOperation.Update),
				new ChangeSetEntry(2, Contact.CreateContact(3, 2, "555-0299", "3 Pine St"), Contact.CreateContact(3, 2, "555-0201", "3 Pine St"), DomainOperation.Update));
			Assert.Equal("Anna Changed elsewhere", Database.Scalar(@"SELECT ""FirstName"" || ' ' || ""LastName"" FROM ""Person"" WHERE ""Id"" = 1"));
			Assert.Equal("555-0299 Changed elsewhere", Database.Scalar(@"SELECT ""Phone"" || ' ' || ""Address"" FROM ""Contact"" WHERE ""Id"" = 3"));
		}

		[Fact]
		public void DeleteThroughSubmitRemovesDetachedEntities()
		{
			// Entities built from scratch, not loaded, are deleted by key; contact 3 goes before
			// its person 2.
			Submit(new ChangeSetEntry(1, Contact.CreateContact(3, 2, "555-0201", "3 Pine St"), null, DomainOperation.Delete),
				new ChangeSetEntry(2, Person.CreatePerson(2, "Bob", "Ray"), null, DomainOperation.Delete));
			// Person 1 and contacts 1 and 2 remain, giving "1 1,2".
			Assert.Equal("1 1,2", Database.Scalar(@"SELECT (SELECT string_agg(""Id""::text, ',') FROM ""Person"") || ' ' || string_agg(""Id""::text, ',') FROM ""Contact"""));
		}

		[Fact]
		public void HostAnswersQueriesAsXmlAndUnknownQueriesWith404()
		{
			// Only this test needs the host.
			Database.Reset(hosted: true);
			// The service path is its full type name with dots replaced by dashes, then ".svc/",
			// as the host builds it.
			var service = Database.ServiceBaseAddress + "DemoShell-Web-Services-DemoService.svc/";
			using (var client = new WebClient())
			{
				var xml = client.DownloadString(service + "GetPeople");
				Assert.StartsWith("<QueryResult><Person><Id>1</Id><FirstName>Ann</FirstName><LastName>Lee</LastName></Person><Person><Id>2</Id>", xml);
				// The people come first, then their included contacts; only scalar members become
				// elements, so a person's Contacts list does not.
				Assert.EndsWith("<Contact><Id>3</Id><PersonId>2</PersonId><Phone>555-0201</Phone><Address>3 Pine St</Address></Contact></QueryResult>", xml);
				var error = Assert.Throws<WebException>(() => client.DownloadString(service + "GetNobody"));
				// An unknown query answers 404, which WebClient raises as WebException.
				Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)error.Response).StatusCode);
			}
		}

		[Fact]
		public void ModelRejectsNullForNonNullableStringsAndUnknownSetNames()
		{
			var person = Person.CreatePerson(1, "Ann", "Lee");
			Assert.Throws<ConstraintException>(() => person.FirstName = null);
			Assert.Throws<ConstraintException>(() => Contact.CreateContact(1, 1, null, "1 Elm St"));
			// A null for a non-nullable string throws ConstraintException and the property keeps
			// its old value.
			Assert.Equal("Ann", person.FirstName);
			using (var context = new PeopleDemoEntities())
				Assert.Throws<InvalidOperationException>(() => context.AddObject("People", Contact.CreateContact(0, 1, "555", "Elm")));
		}
	}
}
