using SafeIOConfigurator.DataModels.Logic;

namespace SafeIOConfigurator.GUI.ViewModels.Logic
{
  /// <summary>
  /// Signal node, labelled with the signal's name.
  /// </summary>
  internal class SignalOpViewModel : LogicOperatorViewModelBaseGeneric<SignalOp>
  {
    public SignalOpViewModel(SignalOp op)
      : base(op, op.Name)
    {
    }
  }
}
