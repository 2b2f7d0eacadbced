using SafeIOConfigurator.DataModels.Logic;

namespace SafeIOConfigurator.GUI.ViewModels.Logic
{
  /// <summary>
  /// Operator node for XOR, labelled with the "=1" symbol.
  /// </summary>
  internal class XorViewModel : LogicOperatorViewModelBaseGeneric<Xor>
  {
    public XorViewModel(Xor op)
      : base(op, "=1")
    {
    }
  }
}
