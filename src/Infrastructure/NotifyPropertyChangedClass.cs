/*
 * Lets derived classes raise PropertyChanged for a named property through one protected helper.
 */
using System.ComponentModel;

namespace Teldetix
{
    public abstract class NotifyPropertyChangedClass : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            // With no subscribers nothing is raised, and the property name is passed on unchecked.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
