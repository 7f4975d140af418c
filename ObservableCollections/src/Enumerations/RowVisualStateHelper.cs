/*
 * Maps a row's change and duplicate flags to a RowVisualState, where Duplicate takes precedence
 * over Changed.
 */
namespace ObservableCollections.Enumerations
{
    public static class RowVisualStateHelper
    {
        public static RowVisualState GetState(bool hasChanges)
        {
			return hasChanges ? RowVisualState.Changed : RowVisualState.UnChanged;
        }

        public static RowVisualState GetState(bool hasChanges, bool hasDuplicated)
        {
            // Duplicate wins, so (true, true) gives Duplicate and not Changed.
            return hasDuplicated ? RowVisualState.Duplicate :
                (hasChanges ? RowVisualState.Changed : RowVisualState.UnChanged);
        }
    }

}
