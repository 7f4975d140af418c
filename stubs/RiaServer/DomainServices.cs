// Stand-in for the server side of WCF RIA Services (System.ServiceModel.DomainServices.Server and
// .EntityFramework), which no registry serves: only the members that DemoService and its host call.
namespace System.ServiceModel.DomainServices.Server
{
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Reflection;
	using System.Runtime.ExceptionServices;

	/// <summary>
	/// Imitates the server side of a domain service: Submit dispatches every change-set entry by
	/// reflection to a method named after the operation and entity type, then persists, and the
	/// Entity Framework subclass saves through an object context it creates on first use and
	/// disposes with the service.
	/// </summary>
	public enum DomainOperation
	{
		Insert,
		Update,
		Delete
	}

	public sealed class ChangeSetEntry
	{
		public ChangeSetEntry(int id, object entity, object originalEntity, DomainOperation operation)
		{
			// The id argument is dropped in this stub, so an entry carries no Id, unlike RIA
			// Services, whose ChangeSetEntry exposes it.
			this.Entity = entity;
			this.OriginalEntity = originalEntity;
			this.Operation = operation;
		}

		public object Entity { get; private set; }
		public object OriginalEntity { get; private set; }
		public DomainOperation Operation { get; private set; }
	}

	public sealed class ChangeSet
	{
		public ChangeSet(IEnumerable<ChangeSetEntry> changeSetEntries) => this.ChangeSetEntries = changeSetEntries.ToList().AsReadOnly();

		public ReadOnlyCollection<ChangeSetEntry> ChangeSetEntries { get; private set; }

		public TEntity GetOriginal<TEntity>(TEntity clientEntity) where TEntity : class
		{
			var entry = this.ChangeSetEntries.FirstOrDefault(e => e.Entity == clientEntity);
			if (entry == null)
				throw new ArgumentException("The entity is not part of this change set.", "clientEntity");
			return (TEntity)entry.OriginalEntity;
		}
	}

	public abstract class DomainService : IDisposable
	{
		public ChangeSet ChangeSet { get; private set; }

		/// <summary>
		/// Calls {Insert|Update|Delete}{EntityTypeName} for each entry, then persists the changes.
		/// </summary>
		public virtual bool Submit(ChangeSet changeSet)
		{
			this.ChangeSet = changeSet;
			foreach (var entry in changeSet.ChangeSetEntries)
			{
				var name = entry.Operation.ToString() + entry.Entity.GetType().Name;
				var method = this.GetType().GetMethod(name, new[] { entry.Entity.GetType() });
				if (method == null)
					throw new InvalidOperationException("This domain service has no method " + name + ".");
				try
				{
					method.Invoke(this, new[] { entry.Entity });
				}
				catch (TargetInvocationException e)
				{
					ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				}
			}
			return this.PersistChangeSet();
		}

		protected virtual bool PersistChangeSet() => true;

		public void Dispose() => this.Dispose(true);

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}

namespace System.ServiceModel.DomainServices.EntityFramework
{
	using System.Data;
	using System.Data.Objects;
	using System.ServiceModel.DomainServices.Server;

	public abstract class LinqToEntitiesDomainService<TContext> : DomainService where TContext : ObjectContext, new()
	{
		private TContext objectContext;

		protected TContext ObjectContext => this.objectContext ?? (this.objectContext = new TContext());

		protected override bool PersistChangeSet()
		{
			this.ObjectContext.SaveChanges();
			return true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.objectContext != null)
				this.objectContext.Dispose();
		}
	}

	public static class ObjectContextExtensions
	{
		/// <summary>
		/// Attaches current as Modified against the values of original; with no original, every
		/// column counts as changed.
		/// </summary>
		public static void AttachAsModified<T>(this ObjectSet<T> objectSet, T current, T original) where T : class
		{
			objectSet.Attach(current);
			if (original == null)
				objectSet.Context.ObjectStateManager.ChangeObjectState(current, EntityState.Modified);
			else
				objectSet.ApplyOriginalValues(original);
		}
	}
}
