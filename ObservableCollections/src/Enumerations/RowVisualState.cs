/*
 * Row display states whose values work as bit flags, so ChangedOrDuplicated equals Changed |
 * Duplicate, which is 3.
 */
namespace ObservableCollections.Enumerations
{
    public enum RowVisualState
    {
        UnChanged = 0,
        Changed = 1,
        Duplicate = 2,
        ChangedOrDuplicated = Changed | Duplicate
    }
}
