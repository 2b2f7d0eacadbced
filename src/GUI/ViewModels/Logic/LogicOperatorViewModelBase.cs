/*
 * Common view-model for logic operator nodes. It holds the operator, its display symbol and a box
 * size derived from the operator's number of inputs. A generic subclass returns the operator typed
 * as its concrete class.
 */
using SafeIOConfigurator.DataModels.Logic;
using System;
using System.Linq;
using VisualSafeMove2Common.GUI.ViewModels;

namespace SafeIOConfigurator.GUI.ViewModels.Logic
{
  internal class LogicOperatorViewModelBaseGeneric<TOp> : LogicOperatorViewModelBase where TOp : ILogicOperator
  {
    /// <summary>
    /// The cast back to TOp matches the type the constructor accepted.
    /// </summary>
    public new TOp Operator => ( TOp ) base.Operator;

    public LogicOperatorViewModelBaseGeneric(TOp op, string symbol)
      : base(op, symbol)
    {
    }
  }

  internal class LogicOperatorViewModelBase : ViewModelBase
  {
    public double Width { get; protected set; }

    public double Height { get; protected set; }

    public ILogicOperator Operator { get; private set; }

    public string HelpText => this.Operator.ToString();

    public string Symbol { get; private set; }

    public LogicOperatorViewModelBase(ILogicOperator op, string symbol)
    {
      this.Operator = op;
      this.Symbol = symbol;
      this.SetSize();
    }

    private void SetSize()
    {
      // Height starts at 16 and grows by 7 for each input, and width is at least 50. Three inputs
      // give 37 and max(50, 24.67) = 50. Nine inputs give 79 and 52.67.
      this.Height = 16 + this.Operator.Actuators.Count() * 7;
      this.Width = Math.Max(50.0, 2.0 * this.Height / 3.0);
    }
  }
}
