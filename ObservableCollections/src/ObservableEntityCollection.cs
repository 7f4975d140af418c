/*
 * Mirrors a RIA EntityCollection, or wraps a single entity, as an ObservableCollection, so
 * bindings see additions and removals made on either side. Changes made through this collection
 * are recorded as added or deleted and are forwarded to the source. Source events are mirrored
 * with the recording handler unhooked, which keeps them from looping back. Each held item is
 * watched so that its property changes rerun duplicate checks and mark the parent dirty.
 * IsDuplicates reports whether any duplicate-aware item is flagged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel.DomainServices.Client;
using System.Diagnostics;
using ObservableCollections.Events;
using ObservableCollections.Extensions;
using System.Runtime.Serialization;
using System.IO;
using Interfaces = ObservableCollections.Interfaces;

namespace ObservableCollections
{
    [DataContract]
    public partial class ObservableEntityCollection<T> : ObservableCollection<T> where T : Entity
    {
        const string IsDuplicatesPropertyName = "IsDuplicates";
        readonly EntityCollection<T> _entityCollection;
        readonly T _entity;
        readonly bool _isSingle;
        readonly bool _pushDeleteOperations = false;
        /// <summary>
        /// Filled as items are added or removed through this collection and emptied by Reset.
        /// </summary>
        readonly List<Entity> _deletedItems;
        readonly List<Entity> _addedItems;
        Interfaces.ICollectionChanged _parent;

        public event DuplicateEventHandler<T> DuplicateChanged;

        public ObservableEntityCollection(EntityCollection<T> entityCollection, Interfaces.ICollectionChanged parent, bool pushDeleteOperations = false)
        {
            _isSingle = false;
            _deletedItems = new List<Entity>();
            _addedItems = new List<Entity>();
            // A null parent returns early, which leaves an empty collection with no source, no
            // subscriptions and a null parent.
            if (parent == null)
                return;
            _parent = parent;
            _entityCollection = entityCollection;
            _pushDeleteOperations = pushDeleteOperations;
            foreach (T item in entityCollection)
            {
                // Filling Items directly raises no CollectionChanged, and the handler is hooked
                // only afterwards, so source items are not recorded as added.
                base.Items.Add(item);
            }
            base.CollectionChanged += ObservableEntityCollectionCollectionChanged;
            _entityCollection.EntityAdded += EntityCollectionEntityAdded;
            _entityCollection.EntityRemoved += EntityCollectionEntityRemoved;
            foreach (var item in base.Items)
            {
                ObserveItemChanges(item);
            }
        }

        /// <summary>
        /// Single-entity mode keeps no source collection, so changes made here are recorded but
        /// never forwarded; a null entity gives an empty collection that still tracks later
        /// additions.
        /// </summary>
        public ObservableEntityCollection(T entity, Interfaces.ICollectionChanged parent, bool pushDeleteOperations = false)
        {
            _isSingle = false;
            _deletedItems = new List<Entity>();
            _addedItems = new List<Entity>();
            if (parent == null)
                return;
            _parent = parent;
            _pushDeleteOperations = pushDeleteOperations;

            _entity = entity;
            _isSingle = true;
            if (entity != null)
            {
                Items.Add(entity);
                ObserveItemChanges(entity);
            }
            base.CollectionChanged += ObservableEntityCollectionCollectionChanged;
        }

        private void ObserveItemChanges(Entity e)
        {
            if (e == null)
                return;
            // Raises the IsDuplicates change and compares the item against every held item before
            // any handler is attached.
            CheckDuplicates(e);
            if (e is Interfaces.IDuplicateAwareEntity)
            {
                var duplicateAwareEntity = e as Interfaces.IDuplicateAwareEntity;
                duplicateAwareEntity.DuplicateChanged += ((s, isDuplicate) =>
                {
                    if (DuplicateChanged != null)
                        DuplicateChanged(this, IsDuplicates);
                });
            }
            // A change to IsDuplicate only refreshes IsDuplicates; any other property rechecks
            // duplicates for that item and marks the parent dirty.
            e.PropertyChanged += ((sender, args) =>
            {
                if (args.PropertyName.Equals("IsDuplicate"))
                    OnPropertyChanged(new PropertyChangedEventArgs(IsDuplicatesPropertyName));
                else
                {
                    CheckDuplicates(sender as Entity);
                    _parent.MarkDirty();
                }
            });
        }

        /// <summary>
        /// Changes made through this collection (a view's add or delete) are kept as pending and
        /// reach the source collection: additions always, removals only with pushDeleteOperations.
        /// </summary>
        private void ObservableEntityCollectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Clear raises a Reset with no item lists, so cleared items are not recorded as
            // deleted.
            if (e.NewItems != null)
                foreach (T item in e.NewItems)
                {
                    // When the item is also added to the source, EntityAdded fires but finds it
                    // already in Items, so it does nothing.
                    _addedItems.Add(item);
                    if (!_isSingle)
                        _entityCollection.Add(item);
                    ObserveItemChanges(item);
                }
            if (e.OldItems != null)
                foreach (T item in e.OldItems)
                {
                    // The removal is recorded even when it is not pushed; when it is pushed,
                    // EntityRemoved finds the item already gone from Items and ignores it.
                    _deletedItems.Add(item);
                    if (_pushDeleteOperations && !_isSingle)
                        _entityCollection.Remove(item);
                }
            // A Move lists the item in both NewItems and OldItems, so it is recorded as both added
            // and deleted.
            _parent.MarkDirty();
        }

        private void EntityCollectionEntityRemoved(object sender, EntityCollectionChangedEventArgs<T> e)
        {
            // CheckDuplicateOnDelete runs while the entity is still in Items. Entities not held
            // here are ignored. The removal is raised to views, but is not taken for one made
            // through this collection.
            if (Items.Contains(e.Entity))
            {
                var duplicateAware = e.Entity as Interfaces.IDuplicateAwareEntity;
                if (duplicateAware != null)
                    duplicateAware.CheckDuplicateOnDelete();
                base.CollectionChanged -= ObservableEntityCollectionCollectionChanged;
                Remove(e.Entity);
                base.CollectionChanged += ObservableEntityCollectionCollectionChanged;
            }
        }

        private void EntityCollectionEntityAdded(object sender, EntityCollectionChangedEventArgs<T> e)
        {
            // The guard stops an entity that is already held from being added and subscribed a
            // second time. The addition is raised to views, but is not taken for one made through
            // this collection.
            if (!Items.Contains(e.Entity))
            {
                base.CollectionChanged -= ObservableEntityCollectionCollectionChanged;
                Add(e.Entity);
                base.CollectionChanged += ObservableEntityCollectionCollectionChanged;
                ObserveItemChanges(e.Entity);
            }
        }

        /// <summary>
        /// A duplicate-aware entity is compared with every held item, itself included, and items
        /// that are not duplicate-aware reach CheckDuplicate as null.
        /// </summary>
        private void CheckDuplicates(Entity e)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(IsDuplicatesPropertyName));
            if (e is Interfaces.IDuplicateAwareEntity)
            {
                var duplicateEnabled = e as Interfaces.IDuplicateAwareEntity;
                foreach (var item in Items)
                {
                    duplicateEnabled.CheckDuplicate(item as Interfaces.IDuplicateAwareEntity);
                }
            }
        }

        /// <summary>
        /// Returns a copy, so later changes to the collection do not alter the returned list.
        /// </summary>
        public List<T> CurrentItems
        {
            get
            {
                return Items.ToList();
            }
        }

        public void Reset()
        {
            // Iterates a copy, since detaching may change the source collection while it is being
            // walked. Without a source collection (single-entity mode) the held items are detached.
            ((IEnumerable<T>)_entityCollection ?? Items).ToList().ForEach(obj =>
                    {
                        var changeTrack = obj as Interfaces.IObservableEntity;
                        if (changeTrack != null)
                            changeTrack.CurrentEntitySet.Detach(obj);
                    });
            // Only the pending records are dropped; Items keeps its contents.
            _addedItems.Clear();
            _deletedItems.Clear();
        }
        public bool IsDuplicates
        {
            get
            {
                // Null items and items that are not duplicate-aware are skipped, so an empty
                // collection gives false.
                return Items.Where(i => i != null)
                    .Select(i=> i as Interfaces.IDuplicateAwareEntity)
                    .Where(de=>de!=null)
                    .Any(de => de.IsDuplicate);
            }
            set
            {
                // The assigned value is ignored; setting only raises the change so that bindings
                // re-read the computed value.
                OnPropertyChanged(new PropertyChangedEventArgs(IsDuplicatesPropertyName));
            }
        }

        private void PrintDebugMessage()
        {
            if (typeof(T).Name
                .Contains("IntegrationChannel"))
            {
                Debug.WriteLine(string.Format("IsDuplicates: {0}", IsDuplicates));
            }
        }

        /// <summary>
        /// Serializes a copy of the held items as data contract XML for List&lt;T&gt;, so items
        /// recorded as deleted and already removed are not included.
        /// </summary>
        public string Serialize()
        {
            var entities = Items.ToList();
            var dcs = new DataContractSerializer(typeof(List<T>));
            using (var stream = new MemoryStream())
            {
                dcs.WriteObject(stream, entities);
                stream.Position = 0;
                using (var sr = new StreamReader(stream))
                {
                    return sr.ReadToEnd();
                }
            }
        }
    }
}
