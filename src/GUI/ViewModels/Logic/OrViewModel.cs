/*
 * Wraps an Or operator for the logic graph, shown with the symbol ">= 1".
 */
using SafeIOConfigurator.DataModels.Logic;

namespace SafeIOConfigurator.GUI.ViewModels.Logic
{
  internal class OrViewModel : LogicOperatorViewModelBaseGeneric<Or>
  {
    public OrViewModel(Or op)
      : base(op, ">= 1")
    {
    }
  }
}
