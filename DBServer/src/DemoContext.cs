/*
 * Gives the client a typed context for DemoService: a query naming the server's GetPeople
 * operation, the Person set that loaded people are kept in, and a container with one set for
 * Contact and one for Person. The DomainContext base class builds that container once, through
 * CreateEntityContainer, and runs the queries.
 */
namespace DemoShell.Web.Services
{
    using System;
    using System.ServiceModel.DomainServices.Client;
    using DBServer;
    
    
    /// <summary>
    /// The client's context for DemoService, as the code generator emits it, trimmed to the
    /// members that the view model calls.
    /// </summary>
    public sealed partial class DemoContext : DomainContext
    {
        
        public DemoContext() : 
                base(new WebDomainClient(new Uri("DemoShell-Web-Services-DemoService.svc", UriKind.Relative)))
        {
        }
        
        public EntitySet<Person> Persons
        {
            get
            {
                return base.EntityContainer.GetEntitySet<Person>();
            }
        }
        
        public EntityQuery<Person> GetPeopleQuery()
        {
            return base.CreateQuery<Person>("GetPeople");
        }
        
        protected override EntityContainer CreateEntityContainer()
        {
            return new DemoContextEntityContainer();
        }
        
        internal sealed class DemoContextEntityContainer : EntityContainer
        {
            
            public DemoContextEntityContainer()
            {
                // Contacts that come with loaded people need this set to be stored in, so
                // Person.Contacts can find them.
                this.CreateEntitySet<Contact>();
                this.CreateEntitySet<Person>();
            }
        }
    }
}
