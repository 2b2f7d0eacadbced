/*
 * Gives an Invert operator the symbol "1" and a 6-unit dot, whose margin puts it at the box's
 * right edge with its top 12 units above the vertical middle.
 */
using SafeIOConfigurator.DataModels.Logic;
using System.Windows;

namespace SafeIOConfigurator.GUI.ViewModels.Logic
{
  internal class InvertViewModel : LogicOperatorViewModelBaseGeneric<Invert>
  {
    public Thickness DotMargin
    {
      get
      {
        return new Thickness(this.Width, this.Height / 2.0 - this.DotSize * 2.0, 0.0, 0.0);
      }
    }

    public double DotSize => 6.0;

    public InvertViewModel(Invert op)
      : base(op, "1")
    {
    }
  }
}
