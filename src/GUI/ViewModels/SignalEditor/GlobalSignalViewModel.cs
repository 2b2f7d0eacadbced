/*
 * Edits a signal that has no subscriber. To the base name checks it adds one rule: a new name must
 * not already exist in the signal collection.
 */
using SafeIOConfigurator.DataModels;
using VisualSafeMoveCommon.GUI.Translation;

namespace SafeIOConfigurator.GUI.ViewModels.SignalEditor
{
  internal class GlobalSignalViewModel : SignalViewModelBase
  {
    public GlobalSignalViewModel(Signal signal, SignalsViewModel signals)
      : base(signals, null, signal)
    {
    }

    protected override bool IsSignalValid(string name, out string error)
    {
      if ( !base.IsSignalValid(name, out error) )
        return false;
      // Keeping the current name passes. Renaming x to y fails when y already exists.
      if ( (this.SignalDataModel != null ? this.SignalDataModel.Name : "") != name && this.Signals.Contains(name) )
      {
        error = TranslatableStrings.Instance.MESSAGE_SignalNameAlreadyExists;
        return false;
      }
      return true;
    }
  }
}
