/*
 * Builds a person with one contact and wraps its Contacts in an ObservableEntityCollection. It
 * then adds and removes a second contact on the person itself and prints the mirror after each
 * step, so each printout shows whether the mirror followed the change.
 */
using System;
using System.Linq;
using DBServer;
using ObservableCollections.Interfaces;

namespace ObservableCollections.Examples
{
	/// <summary>
	/// Mirrors a person's Contacts in an ObservableEntityCollection, which follows a contact added
	/// to and removed from the person.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Minimal owner for the mirror: MarkDirty and ClearDirty only set IsEntityChanged, and
		/// nothing in this program reads either flag.
		/// </summary>
		private sealed class Parent : ICollectionChanged
		{
			public bool IsChildCollectionChanged { get; set; }
			public bool IsEntityChanged { get; set; }
			public void MarkDirty() { IsEntityChanged = true; }
			public void ClearDirty() { IsEntityChanged = false; }
		}

		public static void Main()
		{
			var person = new Person { Id = 1, FirstName = "Ann", LastName = "Lee" };
			// Added before the mirror is built, so it can only reach the mirror as an item already
			// present.
			person.Contacts.Add(new Contact { Phone = "555-0101", Address = "1 Elm St" });
			var mirror = new ObservableEntityCollection<Contact>(person.Contacts, new Parent());
			Print("Mirrored", mirror);
			var added = new Contact { Phone = "555-0102", Address = "2 Oak St" };
			person.Contacts.Add(added);
			Print("After adding", mirror);
			person.Contacts.Remove(added);
			Print("After removing", mirror);
		}

		private static void Print(string label, ObservableEntityCollection<Contact> mirror)
		{
			Console.WriteLine("{0}: {1}", label, string.Join("; ", mirror.Select(c => c.Phone + ", " + c.Address)));
		}
	}
}
