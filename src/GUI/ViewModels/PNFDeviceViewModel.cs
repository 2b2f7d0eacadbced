/*
 * Adds to the device view model a switch between combined and separate input/output modules.
 */
namespace SafeIOConfigurator.GUI.ViewModels
{
    class PNFDeviceViewModel : DeviceViewModel
    {
        SafeIOConfigurator.DataModels.PNFDevice device;

        public bool UseCombinedInputOutputModule
        {
            get
            {
                return device.UseCombinedInputOutputModule;
            }
            set
            {
                if (device.UseCombinedInputOutputModule == value)
                    return;

                device.UseCombinedInputOutputModule = value;

                // After the flag changes, the module list is rebuilt from device.Modules, so the
                // view shows the modules the device reports under the new setting; the early
                // return above skips this when nothing changes.
                Modules.Clear();
                foreach (var module in device.Modules)
                {
                    Modules.Add(new ModuleViewModel(module));
                }
                RaisePropertyChanged(nameof(UseCombinedInputOutputModule));
            }
        }

        public PNFDeviceViewModel(SafeIOConfigurator.DataModels.PNFDevice device)
            : base(device)
        {
            this.device = device;
        }
    }
}
