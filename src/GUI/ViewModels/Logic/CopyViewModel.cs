/*
 * Wraps a Copy operator for the logic graph, shown with the symbol text "Copy".
 */
using SafeIOConfigurator.DataModels.Logic;

namespace SafeIOConfigurator.GUI.ViewModels.Logic
{
  internal class CopyViewModel : LogicOperatorViewModelBaseGeneric<Copy>
  {
    public CopyViewModel(Copy op)
      : base(op, "Copy")
    {
    }
  }
}
