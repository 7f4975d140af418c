// Stand-in for the client side of WCF RIA Services (System.ServiceModel.DomainServices.Client), which
// no registry serves: entities with change tracking and validation, their sets and associations.
// Only the members that the client entities, the view model and ObservableCollections call.
namespace System.ServiceModel.DomainServices.Client
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.ComponentModel.DataAnnotations;
	using System.Linq;
	using System.Runtime.Serialization;

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class RoundtripOriginalAttribute : Attribute
	{
	}

	[DataContract]
	public abstract class Entity : INotifyPropertyChanged, IRevertibleChangeTracking
	{
		private Dictionary<string, object> originalValues;
		private bool applyingState;

		internal EntitySet EntitySet { get; set; }

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// True from the first data member change until RejectChanges or AcceptChanges.
		/// </summary>
		public bool HasChanges => this.originalValues != null;

		bool IChangeTracking.IsChanged => this.HasChanges;

		/// <summary>
		/// The value of the [Key] property.
		/// </summary>
		public virtual object GetIdentity() => this.GetType().GetProperties().Where(p => p.IsDefined(typeof(KeyAttribute), true)).Select(p => p.GetValue(this)).FirstOrDefault();

		protected void RaisePropertyChanged(string propertyName)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Keeps the data members' values before the first change of the entity.
		/// </summary>
		protected void RaiseDataMemberChanging(string propertyName)
		{
			if (!this.applyingState && this.originalValues == null)
				this.originalValues = this.GetType().GetProperties().Where(p => p.IsDefined(typeof(DataMemberAttribute), true))
					.ToDictionary(p => p.Name, p => p.GetValue(this));
		}

		protected void RaiseDataMemberChanged(string propertyName) => this.RaisePropertyChanged(propertyName);

		/// <summary>
		/// Runs the property's validation attributes; throws ValidationException when one fails.
		/// </summary>
		protected void ValidateProperty(string propertyName, object value)
		{
			if (!this.applyingState)
				Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = propertyName });
		}

		void IRevertibleChangeTracking.RejectChanges()
		{
			var values = this.originalValues;
			this.originalValues = null;
			if (values != null)
				this.ApplyState(values);
		}

		void IChangeTracking.AcceptChanges() => this.originalValues = null;

		/// <summary>
		/// Sets data members as loaded or original values: no change tracking, no validation.
		/// </summary>
		internal void ApplyState(IDictionary<string, object> values)
		{
			this.applyingState = true;
			try
			{
				foreach (var value in values)
					this.GetType().GetProperty(value.Key).SetValue(this, value.Value);
			}
			finally
			{
				this.applyingState = false;
			}
		}

		/// <summary>
		/// The entities of type T loaded beside this one in its container.
		/// </summary>
		internal IEnumerable<T> Loaded<T>() where T : Entity
		{
			var container = this.EntitySet == null ? null : this.EntitySet.Container;
			return (container == null ? null : container.FindEntitySet<T>()) ?? Enumerable.Empty<T>();
		}
	}

	public abstract class EntitySet : IEnumerable, INotifyCollectionChanged
	{
		private readonly List<Entity> entities = new List<Entity>();

		internal EntitySet(Type entityType) => this.EntityType = entityType;

		internal EntityContainer Container { get; set; }

		public Type EntityType { get; private set; }

		public int Count => this.Snapshot().Count;

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		/// <summary>
		/// The sets of a container share its lock, so a load shows as a whole.
		/// </summary>
		private object SyncRoot => (object)this.Container ?? this;

		public void Detach(Entity entity)
		{
			int index;
			lock (this.SyncRoot)
			{
				index = this.entities.IndexOf(entity);
				if (index < 0)
					throw new InvalidOperationException("The entity is not in this EntitySet.");
				this.entities.RemoveAt(index);
				entity.EntitySet = null;
			}
			this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, entity, index));
		}

		internal void Add(Entity entity)
		{
			int index;
			lock (this.SyncRoot)
			{
				if (this.entities.Contains(entity))
					return;
				index = this.entities.Count;
				this.entities.Add(entity);
				entity.EntitySet = this;
			}
			this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, entity, index));
		}

		internal List<Entity> Snapshot()
		{
			lock (this.SyncRoot)
				return this.entities.ToList();
		}

		IEnumerator IEnumerable.GetEnumerator() => this.Snapshot().GetEnumerator();

		private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			this.CollectionChanged?.Invoke(this, e);
		}
	}

	public sealed class EntitySet<TEntity> : EntitySet, IEnumerable<TEntity> where TEntity : Entity
	{
		public EntitySet()
			: base(typeof(TEntity))
		{
		}

		public void Add(TEntity entity) => base.Add(entity);

		public IEnumerator<TEntity> GetEnumerator() => this.Snapshot().Cast<TEntity>().GetEnumerator();
	}

	public abstract class EntityContainer
	{
		private readonly List<EntitySet> entitySets = new List<EntitySet>();

		protected void CreateEntitySet<TEntity>() where TEntity : Entity
		{
			this.entitySets.Add(new EntitySet<TEntity> { Container = this });
		}

		public EntitySet<TEntity> GetEntitySet<TEntity>() where TEntity : Entity
		{
			var entitySet = this.FindEntitySet<TEntity>();
			if (entitySet == null)
				throw new InvalidOperationException("This EntityContainer has no EntitySet of " + typeof(TEntity).Name + ".");
			return entitySet;
		}

		/// <summary>
		/// The modified entities of all sets.
		/// </summary>
		public EntityChangeSet GetChanges() => new EntityChangeSet(this.entitySets.SelectMany(s => s.Snapshot()).Where(e => e.HasChanges).ToList());

		internal EntitySet<TEntity> FindEntitySet<TEntity>() where TEntity : Entity => this.entitySets.OfType<EntitySet<TEntity>>().FirstOrDefault();

		internal EntitySet FindEntitySet(string entityTypeName) => this.entitySets.FirstOrDefault(s => s.EntityType.Name == entityTypeName);
	}

	public sealed class EntityChangeSet
	{
		internal EntityChangeSet(IList<Entity> modifiedEntities) => this.ModifiedEntities = new System.Collections.ObjectModel.ReadOnlyCollection<Entity>(modifiedEntities);

		public System.Collections.ObjectModel.ReadOnlyCollection<Entity> ModifiedEntities { get; private set; }
	}
}
