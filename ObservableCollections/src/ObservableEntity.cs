/*
 * Wraps one entity, keeps a fixed reference to the original, and relays each property change of
 * the current entity as its own PropertyChanged, marking the parent dirty every time. The Entity
 * setter moves the subscription from the old entity to the new one. Undo switches back to the
 * original and rolls back its changes. Reset detaches the original from its entity set and clears
 * both references.
 */
using System.ComponentModel;
using ObservableCollections.Extensions;
using System.ServiceModel.DomainServices.Client;
using Interfaces = ObservableCollections.Interfaces;

namespace ObservableCollections
{
	public class ObservableEntity<T> : INotifyPropertyChanged where T : Entity
	{
	    private T _originalEntity;

	    private T _entity;

        private Interfaces.ICollectionChanged _parent;
        public ObservableEntity(T entity, Interfaces.ICollectionChanged parent)
        {
            _parent = parent;
            _originalEntity = Entity = entity;
            // Setting Entity just raised a change that marked the parent dirty, so the flag is
            // cleared to leave a freshly wrapped entity clean.
            _parent.ClearDirty();
        }

        public T Entity
        {
            get
            {
                return _entity;
            }
            set
            {
                if(_entity!=null)
                _entity.PropertyChanged -= EntityPropertyChanged;
                _entity = value;
                if(_entity!=null)
                _entity.PropertyChanged += EntityPropertyChanged;
                OnPropertyChanged("Entity");
            }
        }

        public T OriginalEntity
        {
            get { return _originalEntity; }
        }

        #region Implementation of INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            // The parent is marked dirty even when no handler is subscribed.
            _parent.MarkDirty();
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        public void Undo()
        {
            if(_entity!=null)
                _entity.PropertyChanged -= EntityPropertyChanged;
            // Unlike the Entity setter, this raises no PropertyChanged and does not mark the
            // parent dirty.
            _entity = _originalEntity;
            _originalEntity.Undo();
            if(_entity!=null)
                _entity.PropertyChanged += EntityPropertyChanged;
        }

        private void EntityPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
        }

        public void Reset()
        {
            var changeTrack = _originalEntity as Interfaces.IObservableEntity;
            if (changeTrack != null)
                changeTrack.CurrentEntitySet.Detach(_originalEntity);
            // After this, Undo would pass a null original to the Undo extension.
            _entity = default(T);
            _originalEntity = default(T);
        }
    }
}
