using System.Linq;
using System.ServiceModel.DomainServices.Client;
using System;
using System.Collections.Generic;
using ObservableCollections.Interfaces;

namespace ObservableCollections.Extensions
{
	public static class DomainContextExtensions
	{
		/// <summary>
		/// Undoes all modified entities of the given type and optionally runs the specified code block.
		/// </summary>
		public static void UndoEntities<T>(this DomainContext context, Action action) where T : Entity
		{
			// ToList snapshots the changeset first, so undoing entities cannot disturb the
			// sequence being enumerated. Only modified entities are reverted; added or deleted
			// ones stay pending.
			var entities = context.EntityContainer.GetChanges().ModifiedEntities.Where(e => e is T).ToList();
			entities.ForEach(entity =>
				{
					entity.Undo();
				});

			// The action runs after every undo, so it sees the reverted state; null skips it.
			if (action!=null)
				action();
		}

		/// <summary>
		/// Gets all changed entities of the passed type even if they are nested in the common change collection.
		/// Works around changes to a child collection not being reported as a change of the parent entity.
		/// </summary>
		public static List<T> GetModifiedEntities<T>(this DomainContext context) where T :Entity
		{
			List<T> result;
			// Types tracking child-collection changes are scanned across the whole entity set,
			// since the changeset omits parents whose only change is nested.
			if (typeof (ICollectionChanged).IsAssignableFrom(typeof (T)))
			{
				result =
					context.EntityContainer.GetEntitySet<T>().Where(arg => (arg as ICollectionChanged).IsEntityChanged).
						ToList();
			}
			else
			{
				result = context.EntityContainer.GetChanges().ModifiedEntities.OfType<T>().ToList();
			}

			return result;
		}
	}
}
