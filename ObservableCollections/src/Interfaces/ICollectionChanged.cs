/*
 * Contract for tracking changes to an entity and its child collections, with methods to set and
 * clear dirtiness.
 */
namespace ObservableCollections.Interfaces
{
    public interface ICollectionChanged
    {
        bool IsChildCollectionChanged { get; set; }

        bool IsEntityChanged { get; set; }

        void MarkDirty();

        void ClearDirty();
    }
}
