/*
 * Extension methods on RIA Services entities: Undo rolls back tracked changes and resets duplicate
 * state, AcceptChanges commits changes, and Serialize renders an entity as data contract XML text.
 */
using System.ComponentModel;
using System.ServiceModel.DomainServices.Client;
using System.Runtime.Serialization;
using System.IO;
using ObservableCollections.Interfaces;

namespace ObservableCollections.Extensions
{
    public static class EntityExtender
    {
        public static void Undo(this Entity entity)
        {
            // Each step runs only when the entity implements that interface, so an entity
            // implementing neither is left as it is.
            var revert = entity as IRevertibleChangeTracking;
            if(revert != null)
            revert.RejectChanges();
            var duplicateAwareEntity = entity as IDuplicateAwareEntity;
            if (duplicateAwareEntity != null)
                duplicateAwareEntity.Reset();
        }

        /// <summary>
        /// The direct cast throws InvalidCastException for an entity that does not implement
        /// IChangeTracking.
        /// </summary>
        public static void AcceptChanges(this Entity entity)
        {
            ((IChangeTracking)entity).AcceptChanges();
        }

        public static string Serialize<T>(this T entity) where T : Entity
        {
            var dcs = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                dcs.WriteObject(stream, entity);
                // Rewinds the stream so the reader starts at the written XML rather than at its
                // end.
                stream.Position = 0;
                using (var sr = new StreamReader(stream))
                {
                    return sr.ReadToEnd();
                }
            }
        }
    }
}
