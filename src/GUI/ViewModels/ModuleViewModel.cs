/*
 * Presents one module's addresses, watchdog timeout and type to the view. Edits are written
 * straight through to the Module, and change notifications use the view-model property names, even
 * when the new value equals the old one.
 */
using SafeIOConfigurator.DataModels;
using System;
using VisualSafeMove2Common.GUI.ViewModels;

namespace SafeIOConfigurator.GUI.ViewModels
{
    public class ModuleViewModel : ViewModelBase
    {
        private Module module;

        public int SourceAddress
        {
            get
            {
                return module.SourceAddress;
            }
            set
            {
                module.SourceAddress = value;
                RaisePropertyChanged("SourceAddress");
            }
        }

        public int DestinationAddress
        {
            get
            {
                return module.DestAddress;
            }
            set
            {
                module.DestAddress = value;
                RaisePropertyChanged("DestinationAddress");
            }
        }

        public int Timeout
        {
            get
            {
                return module.WdTimeout;
            }
            set
            {
                module.WdTimeout = value;
                RaisePropertyChanged("Timeout");
            }
        }

        public ModuleType Type
        {
            get
            {
                return module.Type;
            }
        }

        /// <summary>
        /// Type's string form, followed by the description in parentheses when one exists: a
        /// description of "abc" appends " (abc)", while an empty or null description gives the type
        /// alone.
        /// </summary>
        public string NameWithDescription
        {
            get
            {
                return Type + (string.IsNullOrEmpty(module.Description) ? "" : " (" + module.Description + ")");
            }
        }

        public ModuleViewModel(Module m)
        {
            module = m;
        }
    }
}
