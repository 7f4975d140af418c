/*
 * Callback signatures that carry a duplicate flag, raised either by a single duplicate-aware
 * entity or by a typed entity collection.
 */
using ObservableCollections.Interfaces;
using System.ServiceModel.DomainServices.Client;

namespace ObservableCollections.Events
{
    public delegate void DuplicateEventHandler(IDuplicateAwareEntity sender, bool isDuplicate);
    public delegate void DuplicateEventHandler<T>(ObservableEntityCollection<T> sender, bool isDuplicate) where T : Entity;
}
