/*
 * Client-side entity for a person: first and last name, a database-generated key and the person's
 * contacts. Each scalar setter returns early when the value is unchanged; otherwise it validates
 * the new value against its property's attributes and raises change notifications through the
 * Entity base class around the write. Contacts is an association on Person.Id = Contact.PersonId.
 * Its filter, attach and detach callbacks keep each Contact's Person reference and this collection
 * in step.
 */
namespace DBServer
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.ServiceModel.DomainServices.Client;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    
    
    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/DBServer")]
    public sealed class Person : Entity
    {
        
        /// <summary>
        /// Null until Contacts is first read, then the same collection is returned on every later
        /// read.
        /// </summary>
        private EntityCollection<Contact> _contacts;
        
        private string _firstName;
        
        private int _id;
        
        private string _lastName;
        
        public Person()
        {
        }
        
        [Association("Person_Contact", "Id", "PersonId")]
        [XmlIgnore()]
        public EntityCollection<Contact> Contacts
        {
            get
            {
                if ((this._contacts == null))
                {
                    // The filter decides which contacts belong to this person, and the attach and
                    // detach actions run when a contact is added to or removed from the
                    // collection.
                    this._contacts = new EntityCollection<Contact>(this, "Contacts", this.FilterContacts, this.AttachContacts, this.DetachContacts);
                }
                return this._contacts;
            }
        }
        
        [DataMember()]
        [Required()]
        [StringLength(50)]
        public string FirstName
        {
            get
            {
                return this._firstName;
            }
            set
            {
                // An equal value skips validation and notification, so setting "Ann" on a person
                // already named Ann raises nothing.
                if ((this._firstName != value))
                {
                    // Changing is raised before the field is written and Changed after it, so the
                    // base class is told on both sides of the write.
                    this.RaiseDataMemberChanging("FirstName");
                    // Checks the value against Required and StringLength(50) before it is stored.
                    this.ValidateProperty("FirstName", value);
                    this._firstName = value;
                    this.RaiseDataMemberChanged("FirstName");
                }
            }
        }
        
        /// <summary>
        /// The key: only its initial value may be set (Editable false with AllowInitialValue), the
        /// database generates it, and its original value goes back with updates.
        /// </summary>
        [DataMember()]
        [EditableAttribute(false, AllowInitialValue=true)]
        [Key()]
        [RoundtripOriginal()]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id
        {
            get
            {
                return this._id;
            }
            set
            {
                // Unlike the name setters, Id raises only PropertyChanged, not the data-member
                // changing and changed pair.
                if ((this._id != value))
                {
                    this.ValidateProperty("Id", value);
                    this._id = value;
                    this.RaisePropertyChanged("Id");
                }
            }
        }
        
        [DataMember()]
        [Required()]
        [StringLength(50)]
        public string LastName
        {
            get
            {
                return this._lastName;
            }
            set
            {
                if ((this._lastName != value))
                {
                    this.RaiseDataMemberChanging("LastName");
                    this.ValidateProperty("LastName", value);
                    this._lastName = value;
                    this.RaiseDataMemberChanged("LastName");
                }
            }
        }
        
        /// <summary>
        /// A contact added to <see cref="Contacts"/> is linked to this person through
        /// <see cref="Contact.Person"/>, which sets its PersonId.
        /// </summary>
        private void AttachContacts(Contact entity)
        {
            entity.Person = this;
        }
        
        private void DetachContacts(Contact entity)
        {
            // Clears the link that AttachContacts set, for a contact removed from Contacts.
            entity.Person = null;
        }
        
        private bool FilterContacts(Contact entity)
        {
            // With Id 1, a contact whose PersonId is 1 belongs here and one whose PersonId is 2
            // does not.
            return (entity.PersonId == this.Id);
        }
        
        public override object GetIdentity()
        {
            // The key alone is the identity, so two Person objects with equal Id count as the same
            // entity wherever identity is compared.
            return this._id;
        }
    }
}
