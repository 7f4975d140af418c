/*
 * Entity Framework context for contacts and people. All three constructors name the same container
 * and turn on lazy loading, differing only in where the connection comes from. Each set property
 * builds its ObjectSet on first read and caches it, and the Add methods stage new entities for
 * insertion on the next save.
 */
namespace DBServer
{
    public class PeopleDemoEntities : global::System.Data.Objects.ObjectContext
    {
        /// <summary>
        /// The "name=" form reads the connection string with this name from the application
        /// configuration.
        /// </summary>
        public PeopleDemoEntities()
            : base("name=PeopleDemoEntities", "PeopleDemoEntities")
        {
            this.ContextOptions.LazyLoadingEnabled = true;
        }
    
        public PeopleDemoEntities(string connectionString)
            : base(connectionString, "PeopleDemoEntities")
        {
            this.ContextOptions.LazyLoadingEnabled = true;
        }
    
        public PeopleDemoEntities(global::System.Data.EntityClient.EntityConnection connection)
            : base(connection, "PeopleDemoEntities")
        {
            this.ContextOptions.LazyLoadingEnabled = true;
        }
        private global::System.Data.Objects.ObjectSet<Contact> _Contacts;
        private global::System.Data.Objects.ObjectSet<Person> _People;
        public global::System.Data.Objects.ObjectSet<Contact> Contacts
        {
            get
            {
                // Built once per context, so later reads return the same set.
                if ((this._Contacts == null))
                {
                    this._Contacts = base.CreateObjectSet<Contact>("Contacts");
                }
                return this._Contacts;
            }
        }
        public global::System.Data.Objects.ObjectSet<Person> People
        {
            get
            {
                if ((this._People == null))
                {
                    this._People = base.CreateObjectSet<Person>("People");
                }
                return this._People;
            }
        }
        public void AddToContacts(Contact contact)
        {
            // The set name must match the one used in the Contacts getter.
            base.AddObject("Contacts", contact);
        }
        public void AddToPeople(Person person)
        {
            base.AddObject("People", person);
        }
    }
}
