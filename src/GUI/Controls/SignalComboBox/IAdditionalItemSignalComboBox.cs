/*
 * Extra signal combo box entry exposing an enabled state with change notification.
 */
using System.ComponentModel;

namespace SafeIOConfigurator.GUI.Controls.SignalComboBox
{
    public interface IAdditionalItemSignalComboBox : INotifyPropertyChanged
    {
        bool IsEnabled { get; }
    }
}
