/*
 * Holds one class's namespace, name and three code-generation flags, and reports flag changes
 * through INotifyPropertyChanged so a bound view can refresh. Each flag setter stores its value
 * and then raises change notifications for all three flags, so anything bound to one flag is
 * refreshed whenever any of them changes. Namespace and Name raise no notifications.
 */
using System;
using System.ComponentModel;

namespace PrineRia
{
    [Serializable]
    public class ClassInformation : INotifyPropertyChanged
    {
        public string Namespace { get; set; }
        public string Name { get; set; }

        private bool _GenerateObservableCollection;
        public bool GenerateObservableCollection
        {
            get { return _GenerateObservableCollection; }
            set
            {
                _GenerateObservableCollection = value;
                // Notifications are raised even when the new value equals the old one, since the
                // setter never compares them.
                OnPropertyChanged("GenerateObservableCollection");
                OnPropertyChanged("GenerateDuplicateAware");
                OnPropertyChanged("GenerateObservableEntity");
            }
        }

        private bool _GenerateDuplicateAware;
        public bool GenerateDuplicateAware
        {
            get { return _GenerateDuplicateAware; }
            set
            {
                _GenerateDuplicateAware = value;
                OnPropertyChanged("GenerateObservableCollection");
                OnPropertyChanged("GenerateDuplicateAware");
                OnPropertyChanged("GenerateObservableEntity");
            }
        }

        private bool _GenerateObservableEntity;
        public bool GenerateObservableEntity
        {
            get { return _GenerateObservableEntity; }
            set
            {
                _GenerateObservableEntity = value;
                OnPropertyChanged("GenerateObservableCollection");
                OnPropertyChanged("GenerateDuplicateAware");
                OnPropertyChanged("GenerateObservableEntity");
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Reading the event into a local first means a handler removed between the null check
            // and the call cannot cause a null dereference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
