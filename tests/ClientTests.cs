/*
 * Exercises MainViewModel against the service hosted in-process: the constructor reseeds the
 * database and starts the host, so every new view model loads the two seeded people over HTTP, and
 * Loaded waits for that asynchronous load before the tests check selection, undo, the
 * contact-person link and validation.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using DBServer;
using DemoShell.ViewModel;
using Xunit;

namespace DemoShell.Tests
{
	public class ClientTests
	{
		public ClientTests()
		{
			// The reseed restarts identities, so Ann and Bob are always people 1 and 2 with
			// contacts 1 to 3, and the host is opened only once per test run.
			Database.Reset(hosted: true);
		}

		private static MainViewModel Loaded(MainViewModel viewModel)
		{
			// Polls at most 200 times 50 ms, about ten seconds, and stops as soon as any person
			// has arrived; on timeout it still returns, so the asserts fail instead of hanging.
			for (int i = 0; i < 200 && viewModel.People.Count == 0; i++)
				Thread.Sleep(50);
			return viewModel;
		}

		[Fact]
		public void NewViewModelLoadsPeopleWithTheirContacts()
		{
			var viewModel = new MainViewModel();
			// Loading runs in the background, so right after construction the list is still empty.
			Assert.Empty(viewModel.People);
			Loaded(viewModel);
			Assert.Equal(new[] { "Ann Lee", "Bob Ray" }, viewModel.People.Select(p => p.FirstName + " " + p.LastName));
			Assert.Equal(new[] { "1 Elm St", "2 Oak St" }, viewModel.People.First().Contacts.Select(c => c.Address));
			Assert.Equal("555-0201", viewModel.People.Last().Contacts.Single().Phone);
		}

		[Fact]
		public void SelectedPersonPicksCurrentPersonAndNotifiesOnlyOnChange()
		{
			var viewModel = Loaded(new MainViewModel());
			var events = new List<string>();
			viewModel.PropertyChanging += (s, e) => events.Add("changing " + e.PropertyName);
			viewModel.PropertyChanged += (s, e) => events.Add("changed " + e.PropertyName);
			viewModel.SelectedPerson = 1;
			Assert.Equal("Bob", viewModel.CurrentPerson.FirstName);
			// Index 1 is Bob; the expected order shows changing and changed for SelectedPerson
			// first, then the derived CurrentPerson change.
			Assert.Equal(new[] { "changing SelectedPerson", "changed SelectedPerson", "changed CurrentPerson" }, events);
			viewModel.SelectedPerson = 1;
			// Setting the same index again raises nothing, so the count stays at three.
			Assert.Equal(3, events.Count);
			viewModel.SelectedPerson = -1;
			Assert.Null(viewModel.CurrentPerson);
		}

		[Fact]
		public void UndoPersonRevertsTheCurrentPersonsEdits()
		{
			var viewModel = Loaded(new MainViewModel());
			// Undo before any person is selected must not throw.
			viewModel.UndoPerson.Execute(null);
			viewModel.SelectedPerson = 0;
			viewModel.CurrentPerson.FirstName = "Edited";
			Assert.True(viewModel.CurrentPerson.HasChanges);
			viewModel.UndoPerson.Execute(null);
			Assert.Equal("Ann", viewModel.CurrentPerson.FirstName);
			Assert.False(viewModel.CurrentPerson.HasChanges);
		}

		[Fact]
		public void ContactPersonKeepsBothSidesOfTheLinkInStep()
		{
			var people = Loaded(new MainViewModel()).People.ToList();
			var contact = people[0].Contacts.First();
			contact.Person = people[1];
			Assert.Equal(2, contact.PersonId);
			Assert.Equal(new[] { "2 Oak St" }, people[0].Contacts.Select(c => c.Address));
			// Reassigning moves the contact from Ann's list to Bob's and sets PersonId to 2;
			// clearing the person below sets PersonId to 0 and removes it from Bob's list.
			Assert.Equal(new[] { "1 Elm St", "3 Pine St" }, people[1].Contacts.Select(c => c.Address).OrderBy(a => a));
			contact.Person = null;
			Assert.Equal(0, contact.PersonId);
			Assert.DoesNotContain(contact, people[1].Contacts);
		}

		[Fact]
		public void ValidationRejectsEmptyAndTooLongValuesAndKeepsTheOldOne()
		{
			var contact = new Contact { Address = "1 Elm St" };
			Assert.Throws<ValidationException>(() => contact.Address = "");
			// An empty value and 51 characters both fail validation, and the property keeps its
			// old value afterwards.
			Assert.Throws<ValidationException>(() => contact.Address = new string('a', 51));
			Assert.Equal("1 Elm St", contact.Address);
			var person = new Person { FirstName = "Ann" };
			Assert.Throws<ValidationException>(() => person.FirstName = "");
			Assert.Equal("Ann", person.FirstName);
		}
	}
}
