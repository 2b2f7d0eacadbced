using System.Collections.ObjectModel;
using System.Linq;
using SafeIOConfigurator.DataModels;
using VisualSafeMove2Common.GUI.ViewModels;

namespace SafeIOConfigurator.GUI.ViewModels
{
    /// <summary>
    /// The settings of a device: a view model for each of its modules.
    /// </summary>
    public class DeviceViewModel : ViewModelBase
    {
        public ObservableCollection<ModuleViewModel> Modules { get; private set; }

        public DeviceViewModel(Device device)
        {
            Modules = new ObservableCollection<ModuleViewModel>(device.Modules.Select(m => new ModuleViewModel(m)));
        }
    }
}
