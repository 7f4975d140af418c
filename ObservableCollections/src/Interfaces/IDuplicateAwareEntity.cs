/*
 * Contract for entities that check one another for duplicates, hold their matching duplicates in
 * an observable list, and expose an event that carries the duplicate flag.
 */
using ObservableCollections.Events;
using System.Collections.ObjectModel;

namespace ObservableCollections.Interfaces
{
    public interface IDuplicateAwareEntity
    {
        bool IsDuplicate { get; set; }

        void CheckDuplicate(IDuplicateAwareEntity entity);

        ObservableCollection<IDuplicateAwareEntity> Duplicates { get; set; }

        void CheckDuplicateOnDelete();

        event DuplicateEventHandler DuplicateChanged;

        void Reset();
    }
}
