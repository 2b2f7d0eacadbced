/*
 * Wraps a logic Edge operator for the logic graph, shown with the symbol text "Edge".
 */
using SafeIOConfigurator.DataModels.Logic;

namespace SafeIOConfigurator.GUI.ViewModels.Logic
{
  internal class EdgeViewModel : LogicOperatorViewModelBaseGeneric<Edge>
  {
    public EdgeViewModel(Edge op)
      : base(op, "Edge")
    {
    }
  }
}
