/*
 * Drives the ObservableCollections library with Item, a test entity that records duplicates, dirty
 * marks and delete checks, and with TestContext, whose container holds sets of Item and Contact.
 * Wrapped collections and entities are built over a source and a parent Item; the tests edit the
 * source or the wrapper and then read the parent's IsEntityChanged, the wrapper's contents and
 * raised events, so ClearDirty and AcceptChanges come first wherever a later change must be
 * observed on its own.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.DomainServices.Client;
using DBServer;
using ObservableCollections;
using ObservableCollections.Enumerations;
using ObservableCollections.Events;
using ObservableCollections.Extensions;
using ObservableCollections.Interfaces;
using Xunit;

namespace DemoShell.Tests
{
	/// <summary>
	/// An entity of the kind the library's callers hand in: a duplicate by Name, observable, and a
	/// parent that tracks its dirty state.
	/// </summary>
	[DataContract]
	public sealed class Item : Entity, IDuplicateAwareEntity, IObservableEntity, ICollectionChanged
	{
		private string _name;

		[DataMember]
		public string Name
		{
			get { return _name; }
			// RaiseDataMemberChanging runs before the assignment so the entity's snapshot holds
			// the old value that undo and RejectChanges restore.
			set { RaiseDataMemberChanging("Name"); _name = value; RaiseDataMemberChanged("Name"); }
		}

		public bool IsDuplicate { get; set; }
		public ObservableCollection<IDuplicateAwareEntity> Duplicates { get; set; }
		public event DuplicateEventHandler DuplicateChanged;
		public Action Deleting;
		public EntitySet CurrentEntitySet { get; set; }
		/// <summary>
		/// Derived from HasChanges and IsDuplicate, so it needs no field of its own.
		/// </summary>
		public RowVisualState VisualState { get { return RowVisualStateHelper.GetState(HasChanges, IsDuplicate); } }
		public bool IsChildCollectionChanged { get; set; }
		public bool IsEntityChanged { get; set; }

		public void CheckDuplicate(IDuplicateAwareEntity entity)
		{
			var other = entity as Item;
			// Marks both items when a different item has the same name; the IsDuplicate guard
			// raises DuplicateChanged only once until Reset clears the flag.
			if (other != null && other != this && other.Name == Name && !IsDuplicate)
			{
				IsDuplicate = other.IsDuplicate = true;
				DuplicateChanged(this, true);
			}
		}

		public void CheckDuplicateOnDelete() { Deleting(); }
		public void Reset() { IsDuplicate = false; }
		public void MarkDirty() { IsEntityChanged = true; }
		public void ClearDirty() { IsEntityChanged = false; }

		public static EntityCollection<Item> Collection(params Item[] items)
		{
			// The filter that never matches and the empty attach and detach actions keep the
			// collection to exactly the items added below.
			var collection = new EntityCollection<Item>(new Item(), "Items", i => false, i => { }, i => { });
			foreach (var item in items)
				collection.Add(item);
			return collection;
		}
	}

	public class TestContext : DomainContext
	{
		public TestContext() : base(new WebDomainClient(new Uri("Test.svc", UriKind.Relative))) { }

		protected override EntityContainer CreateEntityContainer() { return new Container(); }

		private class Container : EntityContainer
		{
			/// <summary>
			/// Registers both types, so GetEntitySet succeeds for Item and Contact; any other type
			/// throws.
			/// </summary>
			public Container() { CreateEntitySet<Item>(); CreateEntitySet<Contact>(); }
		}
	}

	public class ObservableCollectionsTests
	{
		private static Contact Accepted(Contact contact)
		{
			// Clears the snapshot taken while the initializer set values, so the next edit counts
			// as the first change and undo returns to these values.
			contact.AcceptChanges();
			return contact;
		}

		[Fact]
		public void MirrorsTheSourceCollectionAndMarksTheParentDirty()
		{
			var person = new Person { Id = 1 };
			var first = new Contact { Phone = "555-0101", Address = "1 Elm St" };
			person.Contacts.Add(first);
			var parent = new Item();
			var mirror = new ObservableEntityCollection<Contact>(person.Contacts, parent);
			Assert.Equal(new[] { first }, mirror);
			var notified = new List<string>();
			mirror.CollectionChanged += (s, e) => notified.Add(e.Action.ToString());
			var second = new Contact { Phone = "555-0102", Address = "2 Oak St" };
			person.Contacts.Add(second);
			person.Contacts.Remove(first);
			Assert.Equal(new[] { second }, mirror);
			Assert.Equal(new[] { "Add", "Remove" }, notified);
			// Cleared first, so the assert below proves that editing a contained entity marks the
			// parent.
			parent.ClearDirty();
			second.Phone = "555-0103";
			Assert.True(parent.IsEntityChanged);
			// A null parent gives an empty mirror; the single-entity constructor below gives a
			// one-item mirror.
			Assert.Empty(new ObservableEntityCollection<Contact>(person.Contacts, null));
			Assert.Equal(new[] { second }, new ObservableEntityCollection<Contact>(second, parent));
		}

		[Fact]
		public void ChangesThroughTheCollectionReachTheSourceAsAllowed()
		{
			var person = new Person { Id = 1 };
			var kept = new ObservableEntityCollection<Contact>(person.Contacts, new Item());
			var contact = new Contact();
			kept.Add(contact);
			Assert.Same(person, contact.Person);
			kept.Remove(contact);
			// Without pushDeleteOperations a removal stays in the mirror and the contact remains
			// in the source; with it, the removal reaches person.Contacts.
			Assert.Contains(contact, person.Contacts);
			var pushed = new ObservableEntityCollection<Contact>(person.Contacts, new Item(), pushDeleteOperations: true);
			pushed.Remove(contact);
			Assert.Empty(person.Contacts);
		}

		[Fact]
		public void DuplicatesAreFlaggedReRaisedAndCheckedBeforeDelete()
		{
			// An empty source has no duplicates.
			Assert.False(new ObservableEntityCollection<Item>(Item.Collection(), new Item()).IsDuplicates);
			var a = new Item { Name = "x" };
			var b = new Item { Name = "y" };
			var source = Item.Collection(a, b);
			var mirror = new ObservableEntityCollection<Item>(source, new Item());
			Assert.False(mirror.IsDuplicates);
			var raised = false;
			mirror.DuplicateChanged += (s, isDuplicate) => raised = isDuplicate;
			// Renaming b to "x" matches a, which flags the mirror and raises DuplicateChanged with
			// true.
			b.Name = "x";
			Assert.True(mirror.IsDuplicates);
			Assert.True(raised);
			var heldOnDelete = false;
			// Records whether the mirror still holds b when the delete check runs, proving the
			// check comes before the removal.
			b.Deleting = () => heldOnDelete = mirror.Contains(b);
			source.Remove(b);
			Assert.True(heldOnDelete);
			Assert.Equal(new[] { a }, mirror);
		}

		[Fact]
		public void ResetDetachesAndSerializeWritesTheDataContract()
		{
			var set = new EntitySet<Item>();
			var item = new Item { Name = "x", CurrentEntitySet = set };
			var single = new Item { CurrentEntitySet = set };
			set.Add(item);
			set.Add(single);
			var mirror = new ObservableEntityCollection<Item>(Item.Collection(item), new Item());
			mirror.CurrentItems.Clear();
			// Clearing CurrentItems leaves the mirror's enumeration untouched.
			Assert.Single(mirror);
			Assert.Contains("<Name>x</Name>", mirror.Serialize());
			Assert.Contains("<Name>x</Name>", item.Serialize());
			mirror.Reset();
			new ObservableEntityCollection<Item>(single, new Item()).Reset();
			// Resetting both mirrors detaches item and single, leaving the set empty.
			Assert.Empty(set);
		}

		[Fact]
		public void ObservableEntityForwardsChangesAndUndoes()
		{
			var parent = new Item { IsEntityChanged = true };
			var contact = Accepted(new Contact { Address = "1 Elm St" });
			var observable = new ObservableEntity<Contact>(contact, parent);
			// Wrapping the entity clears the parent's dirty mark.
			Assert.False(parent.IsEntityChanged);
			var forwarded = new List<string>();
			observable.PropertyChanged += (s, e) => forwarded.Add(e.PropertyName);
			contact.Address = "2 Oak St";
			Assert.Contains("Address", forwarded);
			Assert.True(parent.IsEntityChanged);
			// Undo restores the value accepted before the edit.
			observable.Undo();
			Assert.Equal("1 Elm St", observable.Entity.Address);
			observable.Reset();
			Assert.Null(observable.Entity);
		}

		[Fact]
		public void DomainContextUndoesAndListsModifiedEntitiesOfOneType()
		{
			var context = new TestContext();
			var contact = Accepted(new Contact { Address = "1 Elm St" });
			var item = new Item { IsEntityChanged = true };
			context.EntityContainer.GetEntitySet<Contact>().Add(contact);
			context.EntityContainer.GetEntitySet<Item>().Add(item);
			contact.Address = "2 Oak St";
			Assert.Equal(new[] { contact }, context.GetModifiedEntities<Contact>());
			// Item is listed although none of its data members changed; only its IsEntityChanged
			// flag is set.
			Assert.Equal(new[] { item }, context.GetModifiedEntities<Item>());
			item.Name = "y";
			var addressAtAction = "";
			context.UndoEntities<Contact>(() => addressAtAction = contact.Address);
			Assert.Equal("1 Elm St", addressAtAction);
			// Only contacts are undone, and before the callback runs, which sees the restored
			// address; the Item's edit stays.
			Assert.Equal("y", item.Name);
		}

		[Fact]
		public void ExtendersAndVisualState()
		{
			var contact = Accepted(new Contact { Address = "1 Elm St" });
			contact.Address = "2 Oak St";
			contact.Undo();
			Assert.Equal("1 Elm St", contact.Address);
			Assert.False(contact.HasChanges);
			contact.Address = "3 Pine St";
			contact.AcceptChanges();
			contact.Undo();
			// After AcceptChanges there is nothing to undo, so the accepted value stays.
			Assert.Equal("3 Pine St", contact.Address);
			var person = new Person { Id = 1 };
			person.Contacts.Add(contact);
			Assert.True(EntityCollectionExtender.Contains(person.Contacts, contact));
			Assert.False(EntityCollectionExtender.Contains(person.Contacts, new Contact()));
			Assert.Equal(RowVisualState.Changed, RowVisualStateHelper.GetState(true));
			Assert.Equal(RowVisualState.UnChanged, RowVisualStateHelper.GetState(false, false));
			// One argument false or true gives UnChanged or Changed; a second argument true gives
			// Duplicate.
			Assert.Equal(RowVisualState.Duplicate, RowVisualStateHelper.GetState(true, true));
		}
	}
}
