/*
 * Defines a client-side Contact entity with a key, an address, a phone and a foreign key to a
 * Person, each backed by a private field. Setters skip equal values; otherwise they validate the
 * new value and raise change notifications around the assignment. The Person navigation is
 * resolved lazily through an EntityRef that matches people by PersonId. Setting Person keeps
 * PersonId and both sides of the association in step, removing this contact from the old person's
 * Contacts and adding it to the new one's.
 */
namespace DBServer
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.ServiceModel.DomainServices.Client;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    
    
    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/DBServer")]
    public sealed class Contact : Entity
    {
        
        private string _address;
        
        private int _id;
        
        /// <summary>
        /// Stays null until the Person getter first runs; the Person setter depends on that getter
        /// having created it.
        /// </summary>
        private EntityRef<Person> _person;
        
        private int _personId;
        
        private string _phone;
        
        public Contact()
        {
        }
        
        [DataMember()]
        [Required()]
        [StringLength(50)]
        public string Address
        {
            get
            {
                return this._address;
            }
            set
            {
                // An equal value returns early, so re-assigning the same address raises no events
                // and runs no validation.
                if ((this._address != value))
                {
                    // The changing notification comes before validation and assignment, and the
                    // changed notification only after the field holds the new value.
                    this.RaiseDataMemberChanging("Address");
                    this.ValidateProperty("Address", value);
                    this._address = value;
                    this.RaiseDataMemberChanged("Address");
                }
            }
        }
        
        /// <summary>
        /// The key may be given an initial value but is not editable afterwards, and the database
        /// generates it as an identity.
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
                if ((this._id != value))
                {
                    this.ValidateProperty("Id", value);
                    this._id = value;
                    this.RaisePropertyChanged("Id");
                }
            }
        }
        
        [Association("Person_Contact", "PersonId", "Id", IsForeignKey=true)]
        [XmlIgnore()]
        public Person Person
        {
            get
            {
                if ((this._person == null))
                {
                    // The reference is built on first access, with FilterPerson as the predicate
                    // that picks the matching Person.
                    this._person = new EntityRef<Person>(this, "Person", this.FilterPerson);
                }
                return this._person.Entity;
            }
            set
            {
                // Reading through the getter also creates _person, so the later writes to
                // _person.Entity never see a null field.
                Person previous = this.Person;
                if ((previous != value))
                {
                    this.ValidateProperty("Person", value);
                    if ((previous != null))
                    {
                        this._person.Entity = null;
                        // Detaches this contact from the old person's collection so it is no
                        // longer listed under both people.
                        previous.Contacts.Remove(this);
                    }
                    if ((value != null))
                    {
                        // PersonId is updated before the reference is set, so FilterPerson matches
                        // the new person; for a person with Id 7, PersonId becomes 7, and clearing
                        // Person sets it to 0.
                        this.PersonId = value.Id;
                    }
                    else
                    {
                        this.PersonId = default(int);
                    }
                    this._person.Entity = value;
                    if ((value != null))
                    {
                        // Adds this contact to the new person's collection, completing the other
                        // side of the association.
                        value.Contacts.Add(this);
                    }
                    this.RaisePropertyChanged("Person");
                }
            }
        }
        
        [DataMember()]
        [RoundtripOriginal()]
        public int PersonId
        {
            get
            {
                return this._personId;
            }
            set
            {
                if ((this._personId != value))
                {
                    this.RaiseDataMemberChanging("PersonId");
                    this.ValidateProperty("PersonId", value);
                    this._personId = value;
                    this.RaiseDataMemberChanged("PersonId");
                }
            }
        }
        
        [DataMember()]
        [Required()]
        [StringLength(50)]
        public string Phone
        {
            get
            {
                return this._phone;
            }
            set
            {
                if ((this._phone != value))
                {
                    this.RaiseDataMemberChanging("Phone");
                    this.ValidateProperty("Phone", value);
                    this._phone = value;
                    this.RaiseDataMemberChanged("Phone");
                }
            }
        }
        
        /// <summary>
        /// Performs lookup of <see cref="Person" /> entity for the <see
        /// cref="Person"/> for KeyValues = <see cref="PersonId"/>.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>true if entity is match; otherwise all others are false.</returns>
        private bool FilterPerson(Person entity)
        {
            // With PersonId 7, a Person whose Id is 7 returns true and every other Person returns
            // false.
            return (entity.Id == this.PersonId);
        }
        
        /// <summary>
        /// Returns the unique identifier of the entity by returning the existing
        /// value more quickly than the base method.
        /// </summary>
        public override object GetIdentity()
        {
            // Returns the boxed backing field as the identity.
            return this._id;
        }
    }
}
