// Stand-in for the client side of WCF RIA Services (System.ServiceModel.DomainServices.Client):
// associations, and a DomainContext that loads queries over HTTP from the server's host
// (GET {ServiceBaseAddress}{service}.svc/{query}, answered as <QueryResult> XML).
namespace System.ServiceModel.DomainServices.Client
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Configuration;
	using System.Globalization;
	using System.Linq;
	using System.Net;
	using System.Text;
	using System.Threading;
	using System.Xml.Linq;

	/// <summary>
	/// The one entity that the filter finds among the loaded ones, until one is assigned.
	/// </summary>
	public sealed class EntityRef<TEntity> where TEntity : Entity
	{
		private readonly Entity parent;
		private readonly Func<TEntity, bool> filter;
		private TEntity entity;
		private bool assigned;

		public EntityRef(Entity parent, string memberName, Func<TEntity, bool> entityPredicate)
		{
			this.parent = parent;
			this.filter = entityPredicate;
		}

		public TEntity Entity
		{
			get { return this.assigned ? this.entity : this.parent.Loaded<TEntity>().FirstOrDefault(this.filter); }
			set
			{
				this.entity = value;
				this.assigned = true;
			}
		}
	}

	public sealed class EntityCollectionChangedEventArgs<TEntity> : EventArgs where TEntity : Entity
	{
		public EntityCollectionChangedEventArgs(TEntity entity) => this.Entity = entity;

		public TEntity Entity { get; private set; }
	}

	/// <summary>
	/// The loaded entities that match the filter, plus those added here; Add and Remove run the
	/// attach and detach actions, which keep the other side of the association in step.
	/// </summary>
	public sealed class EntityCollection<TEntity> : IEnumerable<TEntity> where TEntity : Entity
	{
		private readonly Entity parent;
		private readonly Func<TEntity, bool> filter;
		private readonly Action<TEntity> attachAction;
		private readonly Action<TEntity> detachAction;
		private readonly List<TEntity> entities = new List<TEntity>();
		private readonly List<TEntity> removed = new List<TEntity>();

		public EntityCollection(Entity parent, string memberName, Func<TEntity, bool> entityPredicate, Action<TEntity> attachAction, Action<TEntity> detachAction)
		{
			this.parent = parent;
			this.filter = entityPredicate;
			this.attachAction = attachAction;
			this.detachAction = detachAction;
		}

		public event EventHandler<EntityCollectionChangedEventArgs<TEntity>> EntityAdded;

		public event EventHandler<EntityCollectionChangedEventArgs<TEntity>> EntityRemoved;

		private List<TEntity> Entities
		{
			get
			{
				this.entities.AddRange(this.parent.Loaded<TEntity>().Where(e => this.filter(e) && !this.entities.Contains(e) && !this.removed.Contains(e)).ToList());
				return this.entities;
			}
		}

		public void Add(TEntity entity)
		{
			if (this.entities.Contains(entity))
				return;
			this.entities.Add(entity);
			this.removed.Remove(entity);
			this.EntityAdded?.Invoke(this, new EntityCollectionChangedEventArgs<TEntity>(entity));
			this.attachAction(entity);
		}

		public void Remove(TEntity entity)
		{
			if (!this.Entities.Remove(entity))
				return;
			this.removed.Add(entity);
			this.EntityRemoved?.Invoke(this, new EntityCollectionChangedEventArgs<TEntity>(entity));
			this.detachAction(entity);
		}

		public IEnumerator<TEntity> GetEnumerator() => this.Entities.ToList().GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
	}

	/// <summary>
	/// Reaches a domain service at its address; a relative one is taken against the
	/// ServiceBaseAddress setting, as the application's origin would be.
	/// </summary>
	public sealed class WebDomainClient
	{
		private readonly Uri serviceUri;

		public WebDomainClient(Uri serviceUri) => this.serviceUri = serviceUri;

		internal string Query(string queryName)
		{
			var address = this.serviceUri.IsAbsoluteUri ? this.serviceUri : new Uri(new Uri(ConfigurationManager.AppSettings["ServiceBaseAddress"]), this.serviceUri);
			using (var client = new WebClient { Encoding = Encoding.UTF8 })
				return client.DownloadString(address + "/" + queryName);
		}
	}

	public sealed class EntityQuery<TEntity> where TEntity : Entity
	{
		internal EntityQuery(string queryName) => this.QueryName = queryName;

		internal string QueryName { get; private set; }
	}

	public sealed class LoadOperation<TEntity> where TEntity : Entity
	{
		public IEnumerable<TEntity> Entities { get; internal set; }
		public Exception Error { get; internal set; }
	}

	public abstract class DomainContext
	{
		private readonly WebDomainClient domainClient;
		private EntityContainer entityContainer;

		protected DomainContext(WebDomainClient domainClient) => this.domainClient = domainClient;

		public EntityContainer EntityContainer => this.entityContainer ?? (this.entityContainer = this.CreateEntityContainer());

		protected abstract EntityContainer CreateEntityContainer();

		protected EntityQuery<TEntity> CreateQuery<TEntity>(string queryName) where TEntity : Entity => new EntityQuery<TEntity>(queryName);

		/// <summary>
		/// Runs the query in the background and merges each entity into the set of its type (an
		/// entity already loaded stays as it is); then the callback runs. A failure ends up in Error.
		/// </summary>
		public LoadOperation<TEntity> Load<TEntity>(EntityQuery<TEntity> query, Action<LoadOperation<TEntity>> callback, object userState) where TEntity : Entity
		{
			var operation = new LoadOperation<TEntity>();
			var container = this.EntityContainer;
			ThreadPool.QueueUserWorkItem(_ =>
			{
				try
				{
					var result = XDocument.Parse(this.domainClient.Query(query.QueryName));
					lock (container)
						operation.Entities = result.Root.Elements().Select(e => Materialize(container, e)).OfType<TEntity>().ToList();
				}
				catch (Exception e)
				{
					operation.Error = e;
				}
				if (callback != null)
					callback(operation);
			});
			return operation;
		}

		private static Entity Materialize(EntityContainer container, XElement element)
		{
			var entitySet = container.FindEntitySet(element.Name.LocalName);
			if (entitySet == null)
				throw new InvalidOperationException("No EntitySet holds " + element.Name.LocalName + ".");
			var entity = (Entity)Activator.CreateInstance(entitySet.EntityType);
			entity.ApplyState(element.Elements().Where(e => !e.IsEmpty).ToDictionary(e => e.Name.LocalName,
				e => Convert.ChangeType(e.Value, entitySet.EntityType.GetProperty(e.Name.LocalName).PropertyType, CultureInfo.InvariantCulture)));
			var loaded = entitySet.Snapshot().FirstOrDefault(e => Equals(e.GetIdentity(), entity.GetIdentity()));
			if (loaded != null)
				return loaded;
			entitySet.Add(entity);
			return entity;
		}
	}
}
