/*
 * Tests whether an EntityCollection holds an entity by scanning its items with == through LINQ
 * Any, which stops at the first match.
 */
using System.ServiceModel.DomainServices.Client;
using System.Linq;

namespace ObservableCollections.Extensions
{
    public static class EntityCollectionExtender
    {
        public static bool Contains<T>(this EntityCollection<T> entityCollection, Entity entity) where T: Entity
        {
            return entityCollection.Any(i => i == entity);
        }
    }
}
