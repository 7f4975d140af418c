/*
 * Exposes Contact and Person rows from a PeopleDemoEntities Entity Framework context as a WCF RIA
 * Services domain service. The Get methods return IQueryable, so client query operators are
 * applied before the database runs the query. When a client submits a change set, the framework
 * calls the Insert, Update and Delete methods, which only set each entity's tracking state on the
 * shared ObjectContext. The base class then saves those states together.
 */
using System.Linq;
using System.ServiceModel.DomainServices.EntityFramework;
using System.ServiceModel.DomainServices.Hosting;
using System.ServiceModel.DomainServices.Server;
using System.Data;

using DBServer;

namespace DemoShell.Web.Services
{
    public class DemoService : LinqToEntitiesDomainService<PeopleDemoEntities>
    {
        #region Contact Members

        public IQueryable<DBServer.Contact> GetContacts()
        {
            return this.ObjectContext.Contacts;
        }

        public void InsertContact(DBServer.Contact contact)
        {
            // A detached contact is not tracked by the context, so AddObject attaches it as Added;
            // a tracked one only has its state switched.
            if ((contact.EntityState == EntityState.Detached))
            {
                ObjectContext.Contacts.AddObject(contact);
            }
            else
            {
                ObjectContext.ObjectStateManager.ChangeObjectState(contact, EntityState.Added);
            }
        }

        public void UpdateContact(DBServer.Contact currentContact)
        {
            // The original values from the change set let the context work out which properties
            // changed.
            this.ObjectContext.Contacts.AttachAsModified(currentContact, this.ChangeSet.GetOriginal(currentContact));
        }

        public void DeleteContact(DBServer.Contact contact)
        {
            if ((contact.EntityState == EntityState.Detached))
            {
                // DeleteObject needs an entity the context tracks, so a detached contact is
                // attached first.
                ObjectContext.Contacts.Attach(contact);
                ObjectContext.Contacts.DeleteObject(contact);
            }
            else
            {
                ObjectContext.ObjectStateManager.ChangeObjectState(contact, EntityState.Deleted);
            }
        }

        #endregion
        #region Person Members

        public IQueryable<DBServer.Person> GetPeople()
        {
            // Include loads each person's Contacts in the same query instead of leaving them
            // unloaded.
            return this.ObjectContext.People.Include("Contacts");
        }

        public void InsertPerson(DBServer.Person person)
        {
            if ((person.EntityState == EntityState.Detached))
            {
                ObjectContext.People.AddObject(person);
            }
            else
            {
                ObjectContext.ObjectStateManager.ChangeObjectState(person, EntityState.Added);
            }
        }

        public void UpdatePerson(DBServer.Person currentPerson)
        {
            // Same original-value comparison as UpdateContact, applied to people.
            this.ObjectContext.People.AttachAsModified(currentPerson, this.ChangeSet.GetOriginal(currentPerson));
        }

        public void DeletePerson(DBServer.Person person)
        {
            if ((person.EntityState == EntityState.Detached))
            {
                // Attach must come before DeleteObject here too.
                ObjectContext.People.Attach(person);
                ObjectContext.People.DeleteObject(person);
            }
            else
            {
                ObjectContext.ObjectStateManager.ChangeObjectState(person, EntityState.Deleted);
            }
        }

        #endregion
    }
}
