namespace VisualSafeMove2Common.GUI.ViewModels
{
    /// <summary>
    /// Base of the view models: raises property changes by name, or for all properties at once.
    /// </summary>
    public abstract class ViewModelBase : DataModelBase
    {
        /// <summary>
        /// An empty property name tells bindings that every property may have changed.
        /// </summary>
        protected void RaisePropertyChangedForAllProperties()
        {
            RaisePropertyChanged(string.Empty);
        }
    }
}
