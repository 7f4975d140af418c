/*
 * Exposes an entity's current EntitySet and the RowVisualState used to display its row.
 */
using ObservableCollections.Enumerations;
using System.ServiceModel.DomainServices.Client;

namespace ObservableCollections.Interfaces
{
    public interface IObservableEntity
    {
        EntitySet CurrentEntitySet { get; }

        RowVisualState VisualState { get; }
    }
}
