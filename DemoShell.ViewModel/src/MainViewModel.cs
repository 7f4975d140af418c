/*
 * Exposes people from a RIA Services domain context to a data-bound view, along with a selected
 * index and the person at that index. Outside design mode, the constructor starts an asynchronous
 * load that fills the context's Persons set, which People returns. In design mode, People returns
 * a lazily built sample set instead. Changing SelectedPerson announces CurrentPerson too, since
 * that property is computed from the index, and UndoPerson acts on the current person.
 */
using GalaSoft.MvvmLight;
using System.Linq;
using DemoShell.Web.Services;
using DBServer;
using System.ServiceModel.DomainServices.Client;
using System.ComponentModel;
using ObservableCollections.Extensions;

namespace DemoShell.ViewModel
{
    /// <summary>
    /// This class contains properties that the main View can data bind to.
    /// <para>
    /// Use the <strong>mvvminpc</strong> snippet to add bindable properties to this ViewModel.
    /// </para>
    /// <para>
    /// You can also use Blend to data bind with the tool's support.
    /// </para>
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class MainViewModel : ViewModelBase, INotifyPropertyChanging
    {
        /// <summary>
        /// MVVM Light 5.4.1.1 has no PropertyChanging, so the view model raises its own.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;

        protected virtual void RaisePropertyChanging(string propertyName)
        {
            // Copying the delegate to a local first means a subscriber removing itself between the
            // null check and the call cannot cause a null reference.
            var handler = PropertyChanging;
            if (handler != null)
                handler(this, new PropertyChangingEventArgs(propertyName));
        }

        DemoContext _context = new DemoContext();

        EntitySet<Person> _People = new EntitySet<Person>();
        public const string PeoplePropertyName = "People";
        public EntitySet<Person> People
        {
            get
            {
                // Design mode never touches the domain context. The Count check fills the sample
                // set only on the first read, with 100 people; for example, i = 3 gives
                // FirstName3, LastName3 and Id 3, each with one contact.
                if (IsInDesignMode)
                {
                    if (_sampleData.Count == 0)
                    {
                        for (int i = 0; i < 100; i++)
                        {
                            var testPerson = new Person
                                        {FirstName = string.Format("FirstName{0}", i), LastName = string.Format("LastName{0}", i), Id= i };
                            testPerson.Contacts.Add(new Contact(){ Address = "Address in canada" });
                            _sampleData.Add(testPerson);
                        }
                    }
                    return _sampleData;
                    
                }else
                return _context.Persons;
            }
            set
            {
                
                RaisePropertyChanged(PeoplePropertyName);
            }
        }

        EntitySet<Person> _sampleData = new EntitySet<Person>();

        public const string SelectedPersonPropertyName = "SelectedPerson";
        /// <summary>
        /// -1 means no selection, and CurrentPerson returns null for it.
        /// </summary>
        private int _selectedPerson = -1;
        public int SelectedPerson
        {
            get { return _selectedPerson; }
            set
            {
                // An equal value returns early, so no change events are raised.
                if (_selectedPerson == value)
                    return;

                // Changing is raised before the field is written and Changed after it.
                // CurrentPerson is announced as well because its getter reads this index.
                RaisePropertyChanging(SelectedPersonPropertyName);

                _selectedPerson = value;

                RaisePropertyChanged(SelectedPersonPropertyName);
                RaisePropertyChanged(CurrentPersonPropertyName);
            }
        }

        public const string CurrentPersonPropertyName = "CurrentPerson";
        public Person CurrentPerson
        {
            get { 
                // ElementAt walks the set up to the index, so an index at or past the set's count
                // makes it throw.
                if(SelectedPerson > -1)
                    return People.ElementAt(SelectedPerson); 
                else
                    return null;
            }
            set
            {
                RaisePropertyChanged(CurrentPersonPropertyName);
            }
        }

        private GalaSoft.MvvmLight.Command.RelayCommand _undoPerson;
        public GalaSoft.MvvmLight.Command.RelayCommand UndoPerson
        {
            get
            {
                // The command is built on first read and cached, so every binding shares one
                // instance. Its action does nothing while no person is selected.
                return _undoPerson
                    ?? (_undoPerson = new GalaSoft.MvvmLight.Command.RelayCommand(
                    () =>
                    {
                        if (CurrentPerson != null)
                            CurrentPerson.Undo();
                    }));
            }
        }

        /// <summary>
        /// Initializes a new instance of the MainViewModel class.
        /// </summary>
        public MainViewModel()
        {
            if (IsInDesignMode)
            {
            }
            else
            {
                // The empty callback and null state leave the load's outcome unhandled here.
                // Loaded entities are added to the context's Persons set, which is what People
                // returns.
                _context.Load<Person>(_context.GetPeopleQuery(), (operation) => { }, null); 
            
            }
        }
    }
}
