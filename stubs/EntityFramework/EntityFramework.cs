// Stand-in for Entity Framework 4 (System.Data.Objects, System.Data.Objects.DataClasses,
// System.Data.EntityClient, System.Data.EntityState). Mono's System.Data.Entity has only the SQL
// Server provider, so this holds just the members that the model in DBServer.Web and the RIA server
// stand-in call, and does their work against PostgreSQL through Npgsql. Table = the EdmEntityType
// Name, column = the scalar property name, key = the EntityKeyProperty (a serial column).
namespace System.Data
{
	public enum EntityState
	{
		Detached = 1,
		Unchanged = 2,
		Added = 4,
		Deleted = 8,
		Modified = 16
	}
}

namespace System.Data.EntityClient
{
	using System.Configuration;
	using System.Data.Common;
	using Npgsql;

	public sealed class EntityConnection : IDisposable
	{
		/// <summary>
		/// Takes an EF connection string, or "name=X" for the one named X in the configuration;
		/// its "provider connection string" goes to Npgsql.
		/// </summary>
		public EntityConnection(string connectionString)
		{
			if (connectionString.StartsWith("name=", StringComparison.OrdinalIgnoreCase))
			{
				var name = connectionString.Substring(5).Trim();
				var setting = ConfigurationManager.ConnectionStrings[name];
				if (setting == null)
					throw new ArgumentException("The connection string '" + name + "' is not in the configuration.");
				connectionString = setting.ConnectionString;
			}
			var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
			// Only the provider connection string is used here; the metadata and provider keywords
			// are ignored, unlike Entity Framework, which loads the model from the metadata.
			this.StoreConnection = new NpgsqlConnection((string)builder["provider connection string"]);
		}

		public DbConnection StoreConnection { get; private set; }

		public void Dispose() => this.StoreConnection.Dispose();
	}
}

namespace System.Data.Objects.DataClasses
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class EdmEntityTypeAttribute : Attribute
	{
		public string NamespaceName { get; set; }
		public string Name { get; set; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class EdmScalarPropertyAttribute : Attribute
	{
		public bool EntityKeyProperty { get; set; }
		public bool IsNullable { get; set; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class EdmRelationshipNavigationPropertyAttribute : Attribute
	{
		public EdmRelationshipNavigationPropertyAttribute(string relationshipNamespaceName, string relationshipName, string targetRoleName)
		{
			this.RelationshipName = relationshipName;
			this.TargetRoleName = targetRoleName;
		}

		public string RelationshipName { get; private set; }
		public string TargetRoleName { get; private set; }
	}

	public interface IEntityWithRelationships
	{
		RelationshipManager RelationshipManager { get; }
	}

	/// <summary>
	/// Holds an entity's related ends, one per relationship and target role.
	/// </summary>
	public sealed class RelationshipManager
	{
		private readonly Dictionary<string, object> relatedEnds = new Dictionary<string, object>();

		public EntityReference<T> GetRelatedReference<T>(string relationshipName, string targetRoleName) where T : class => (EntityReference<T>)this.GetRelatedEnd(relationshipName, targetRoleName, () => new EntityReference<T>());

		public EntityCollection<T> GetRelatedCollection<T>(string relationshipName, string targetRoleName) where T : class => (EntityCollection<T>)this.GetRelatedEnd(relationshipName, targetRoleName, () => new EntityCollection<T>());

		public void InitializeRelatedReference<T>(string relationshipName, string targetRoleName, EntityReference<T> entityReference) where T : class
		{
			this.relatedEnds[relationshipName + "/" + targetRoleName] = entityReference;
		}

		public void InitializeRelatedCollection<T>(string relationshipName, string targetRoleName, EntityCollection<T> entityCollection) where T : class
		{
			this.relatedEnds[relationshipName + "/" + targetRoleName] = entityCollection;
		}

		private object GetRelatedEnd(string relationshipName, string targetRoleName, Func<object> create)
		{
			object relatedEnd;
			var key = relationshipName + "/" + targetRoleName;
			if (!this.relatedEnds.TryGetValue(key, out relatedEnd))
				this.relatedEnds[key] = relatedEnd = create();
			return relatedEnd;
		}
	}

	public sealed class EntityReference<T> where T : class
	{
		public T Value { get; set; }
	}

	/// <summary>
	/// This collection has only Add and enumeration; the Entity Framework collection also has
	/// Remove, Count and Clear.
	/// </summary>
	public sealed class EntityCollection<T> : IEnumerable<T> where T : class
	{
		private readonly List<T> entities = new List<T>();

		public void Add(T entity)
		{
			if (!this.entities.Contains(entity))
				this.entities.Add(entity);
		}

		public IEnumerator<T> GetEnumerator() => this.entities.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
	}

	public abstract class StructuralObject
	{
		protected static int SetValidValue(int value, string propertyName) => value;

		protected static string SetValidValue(string value, bool isNullable, string propertyName)
		{
			if (value == null && !isNullable)
				throw new ConstraintException("The property '" + propertyName + "' cannot be set to a null value.");
			return value;
		}
	}

	public abstract class EntityObject : StructuralObject, IEntityWithRelationships
	{
		private RelationshipManager relationshipManager;

		internal Objects.ObjectContext Context;
		internal EntityState State;
		/// <summary>The scalar values before the changes; null for a Modified entity means all changed.</summary>
		internal Dictionary<string, object> OriginalValues;

		public EntityState EntityState => this.Context == null ? EntityState.Detached : this.State;

		RelationshipManager IEntityWithRelationships.RelationshipManager => this.relationshipManager ?? (this.relationshipManager = new RelationshipManager());

		/// <summary>
		/// The first change of a tracked Unchanged entity keeps its original values.
		/// </summary>
		protected void ReportPropertyChanging(string property)
		{
			if (this.EntityState == EntityState.Unchanged && this.OriginalValues == null)
				this.OriginalValues = Mapping.Values(this);
		}

		protected void ReportPropertyChanged(string property)
		{
			if (this.EntityState == EntityState.Unchanged)
				this.State = EntityState.Modified;
		}
	}

	internal static class Mapping
	{
		public static string Table(Type type) => Quote(type.GetCustomAttribute<EdmEntityTypeAttribute>().Name);

		public static IEnumerable<PropertyInfo> Scalars(Type type) => type.GetProperties().Where(p => p.IsDefined(typeof(EdmScalarPropertyAttribute)));

		public static PropertyInfo Key(Type type) => Scalars(type).Single(p => p.GetCustomAttribute<EdmScalarPropertyAttribute>().EntityKeyProperty);

		public static Dictionary<string, object> Values(object entity) => Scalars(entity.GetType()).ToDictionary(p => p.Name, p => p.GetValue(entity));

		public static string Quote(string name) => "\"" + name + "\"";
	}
}

namespace System.Data.Objects
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Data.EntityClient;
	using System.Data.Objects.DataClasses;
	using System.Linq;
	using System.Linq.Expressions;
	using System.Reflection;
	using Npgsql;

	public sealed class ObjectContextOptions
	{
		/// <summary>
		/// Stored only: nothing here loads a navigation property on access, whatever this is set
		/// to, unlike Entity Framework, which loads related entities lazily when it is true.
		/// </summary>
		public bool LazyLoadingEnabled { get; set; }
	}

	public sealed class ObjectStateManager
	{
		private readonly ObjectContext context;

		internal ObjectStateManager(ObjectContext context) => this.context = context;

		public void ChangeObjectState(object entity, EntityState entityState) => this.context.Track((EntityObject)entity, entityState);
	}

	public class ObjectContext : IDisposable
	{
		private readonly EntityConnection connection;
		private readonly List<EntityObject> tracked = new List<EntityObject>();

		public ObjectContext(string connectionString, string defaultContainerName)
			: this(new EntityConnection(connectionString), defaultContainerName)
		{
		}

		/// <summary>
		/// The container name is ignored here; Entity Framework uses it to resolve entity set
		/// names.
		/// </summary>
		public ObjectContext(EntityConnection connection, string defaultContainerName)
		{
			this.connection = connection;
			this.ContextOptions = new ObjectContextOptions();
			this.ObjectStateManager = new ObjectStateManager(this);
		}

		public ObjectContextOptions ContextOptions { get; private set; }

		public ObjectStateManager ObjectStateManager { get; private set; }

		protected ObjectSet<T> CreateObjectSet<T>(string entitySetName) where T : class => new ObjectSet<T>(this);

		/// <summary>
		/// The set name is the name of one of this context's ObjectSet properties.
		/// </summary>
		public void AddObject(string entitySetName, object entity)
		{
			var set = this.GetType().GetProperty(entitySetName);
			if (set == null || !set.PropertyType.GetGenericArguments()[0].IsInstanceOfType(entity))
				throw new InvalidOperationException("The EntitySet name '" + entitySetName + "' could not be found for this entity.");
			this.Track((EntityObject)entity, EntityState.Added);
		}

		/// <summary>
		/// Writes the Added, Modified and Deleted entities in one transaction; then all are Unchanged.
		/// </summary>
		public int SaveChanges()
		{
			var pending = this.tracked.Where(e => e.State != EntityState.Unchanged).ToList();
			// The connection is opened here and stays open until Dispose, unlike Entity Framework,
			// which closes a connection it opened itself once the save ends.
			this.Open();
			using (var transaction = this.Connection.BeginTransaction())
			{
				// Inserts, then updates, then deletes run in that fixed order by state, unlike
				// Entity Framework, which orders the commands by the relationships between the
				// entities.
				foreach (var entity in pending.Where(e => e.State == EntityState.Added))
					this.Insert(entity);
				foreach (var entity in pending.Where(e => e.State == EntityState.Modified))
					this.Update(entity);
				foreach (var entity in pending.Where(e => e.State == EntityState.Deleted))
					this.Execute("DELETE FROM " + Mapping.Table(entity.GetType()) + " WHERE " + KeyColumn(entity) + " = @p0", Mapping.Key(entity.GetType()).GetValue(entity));
				transaction.Commit();
			}
			foreach (var entity in pending)
				this.Track(entity, entity.State == EntityState.Deleted ? EntityState.Detached : EntityState.Unchanged);
			return pending.Count;
		}

		public void Dispose() => this.connection.Dispose();

		private NpgsqlConnection Connection => (NpgsqlConnection)this.connection.StoreConnection;

		internal void Track(EntityObject entity, EntityState state)
		{
			this.tracked.Remove(entity);
			entity.Context = null;
			entity.OriginalValues = null;
			entity.State = state;
			if (state != EntityState.Detached)
			{
				entity.Context = this;
				this.tracked.Add(entity);
			}
		}

		internal EntityObject Find(Type type, object key) => this.tracked.FirstOrDefault(e => e.GetType() == type && Equals(Mapping.Key(type).GetValue(e), key));

		/// <summary>
		/// Reads every row of the type's table; a row whose key is tracked gives the tracked entity.
		/// Each include names a collection of dependents, whose foreign key is the principal role + "Id".
		/// </summary>
		internal List<EntityObject> Query(Type type, IEnumerable<string> includes)
		{
			var result = new List<EntityObject>();
			this.Open();
			using (var command = new NpgsqlCommand("SELECT * FROM " + Mapping.Table(type), this.Connection))
			using (var reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					var entity = this.Find(type, reader[Mapping.Key(type).Name]);
					if (entity == null)
					{
						entity = (EntityObject)Activator.CreateInstance(type);
						foreach (var property in Mapping.Scalars(type))
							property.SetValue(entity, reader[property.Name] is DBNull ? null : reader[property.Name]);
						this.Track(entity, EntityState.Unchanged);
					}
					result.Add(entity);
				}
			}
			// Each include here must be the name of one collection navigation property on the
			// queried type; Entity Framework also takes dotted paths and reference navigations.
			foreach (var path in includes)
			{
				var navigation = type.GetProperty(path);
				var relationship = navigation.GetCustomAttribute<EdmRelationshipNavigationPropertyAttribute>().RelationshipName;
				var dependentType = navigation.PropertyType.GetGenericArguments()[0];
				var inverse = dependentType.GetProperties().Single(p => p.PropertyType == type && p.GetCustomAttribute<EdmRelationshipNavigationPropertyAttribute>()?.RelationshipName == relationship);
				var foreignKey = dependentType.GetProperty(inverse.GetCustomAttribute<EdmRelationshipNavigationPropertyAttribute>().TargetRoleName + "Id");
				foreach (var dependent in this.Query(dependentType, new string[0]))
				{
					var principal = result.FirstOrDefault(e => Equals(Mapping.Key(type).GetValue(e), foreignKey.GetValue(dependent)));
					if (principal == null)
						continue;
					navigation.PropertyType.GetMethod("Add").Invoke(navigation.GetValue(principal), new object[] { dependent });
					inverse.SetValue(dependent, principal);
				}
			}
			return result;
		}

		private void Insert(EntityObject entity)
		{
			var key = Mapping.Key(entity.GetType());
			var columns = Mapping.Scalars(entity.GetType()).Where(p => p != key).ToList();
			var sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2}) RETURNING {3}", Mapping.Table(entity.GetType()),
				string.Join(", ", columns.Select(p => Mapping.Quote(p.Name))), string.Join(", ", columns.Select((p, i) => "@p" + i)), KeyColumn(entity));
			using (var command = this.Command(sql, columns.Select(p => p.GetValue(entity)).ToArray()))
				key.SetValue(entity, command.ExecuteScalar());
		}

		/// <summary>
		/// Writes only the columns whose value differs from the original one.
		/// </summary>
		private void Update(EntityObject entity)
		{
			var key = Mapping.Key(entity.GetType());
			var changed = Mapping.Scalars(entity.GetType())
				.Where(p => p != key && (entity.OriginalValues == null || !Equals(entity.OriginalValues[p.Name], p.GetValue(entity)))).ToList();
			if (changed.Count == 0)
				return;
			var sql = string.Format("UPDATE {0} SET {1} WHERE {2} = @p{3}", Mapping.Table(entity.GetType()),
				string.Join(", ", changed.Select((p, i) => Mapping.Quote(p.Name) + " = @p" + i)), KeyColumn(entity), changed.Count);
			this.Execute(sql, changed.Select(p => p.GetValue(entity)).Concat(new[] { key.GetValue(entity) }).ToArray());
		}

		private static string KeyColumn(EntityObject entity) => Mapping.Quote(Mapping.Key(entity.GetType()).Name);

		private void Execute(string sql, params object[] values)
		{
			using (var command = this.Command(sql, values))
				command.ExecuteNonQuery();
		}

		private NpgsqlCommand Command(string sql, object[] values)
		{
			var command = new NpgsqlCommand(sql, this.Connection);
			for (int i = 0; i < values.Length; i++)
				command.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
			return command;
		}

		private void Open()
		{
			if (this.Connection.State != ConnectionState.Open)
				this.Connection.Open();
		}
	}

	public class ObjectQuery<T> : IQueryable<T> where T : class
	{
		private readonly string[] includes;

		internal ObjectQuery(ObjectContext context, string[] includes)
		{
			this.Context = context;
			this.includes = includes;
		}

		public ObjectContext Context { get; private set; }

		public ObjectQuery<T> Include(string path) => new ObjectQuery<T>(this.Context, this.includes.Concat(new[] { path }).ToArray());

		public Type ElementType => typeof(T);

		/// <summary>
		/// LINQ over the query runs in memory over its rows, read when it is enumerated.
		/// </summary>
		public Expression Expression => Expression.Constant(new EnumerableQuery<T>(this.Rows()));

		public IQueryProvider Provider => new EnumerableQuery<T>(this.Rows());

		public IEnumerator<T> GetEnumerator() => this.Rows().GetEnumerator();

		private IEnumerable<T> Rows()
		{
			foreach (var entity in this.Context.Query(typeof(T), this.includes))
				yield return (T)(object)entity;
		}

		IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
	}

	public sealed class ObjectSet<T> : ObjectQuery<T> where T : class
	{
		internal ObjectSet(ObjectContext context)
			: base(context, new string[0])
		{
		}

		public void AddObject(T entity) => this.Context.Track((EntityObject)(object)entity, EntityState.Added);

		public void Attach(T entity) => this.Context.Track((EntityObject)(object)entity, EntityState.Unchanged);

		/// <summary>
		/// An Added entity is only forgotten; any other is deleted by SaveChanges.
		/// </summary>
		public void DeleteObject(T entity)
		{
			var entityObject = (EntityObject)(object)entity;
			this.Context.Track(entityObject, entityObject.State == EntityState.Added ? EntityState.Detached : EntityState.Deleted);
		}

		/// <summary>
		/// The tracked entity with the original's key gets the original's values as its original
		/// values, and is Modified.
		/// </summary>
		public T ApplyOriginalValues(T originalEntity)
		{
			var key = Mapping.Key(typeof(T));
			var entity = this.Context.Find(originalEntity.GetType(), key.GetValue(originalEntity));
			if (entity == null)
				throw new InvalidOperationException("No tracked entity has the key of the original values.");
			entity.OriginalValues = Mapping.Values(originalEntity);
			entity.State = EntityState.Modified;
			return (T)(object)entity;
		}
	}
}
