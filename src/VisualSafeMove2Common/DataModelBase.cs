using System.ComponentModel;

namespace VisualSafeMove2Common
{
    /// <summary>
    /// Base of the data models: raises property changes by name.
    /// </summary>
    public abstract class DataModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts with an empty handler, so raising it needs no null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Raises PropertyChanged for the named property.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
