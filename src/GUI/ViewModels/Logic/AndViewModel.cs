/*
 * Wraps an And operator for the logic graph, shown with the symbol "&".
 */
using SafeIOConfigurator.DataModels.Logic;

namespace SafeIOConfigurator.GUI.ViewModels.Logic
{
  internal class AndViewModel : LogicOperatorViewModelBaseGeneric<And>
  {
    public AndViewModel(And op)
      : base(op, "&")
    {
    }
  }
}
