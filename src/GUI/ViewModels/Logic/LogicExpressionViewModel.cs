/*
 * Wraps a LogicExpression for the editor and exposes its name, its error state and an MSAGL graph.
 * The graph is rebuilt when new values are assigned or the name changes. Assigning Expression
 * hands the value to the existing model's SetValues rather than replacing the field, then records
 * an undo step that holds a clone of the old values. The nested change swaps its two stored values
 * on each undo or redo, so one Roll serves both directions. When undo or redo removes the item
 * from its collection or puts it back, the expression's signal subscriptions are unregistered or
 * registered again.
 */
using Microsoft.Msagl.Drawing;
using RobotStudio.API.Core;
using SafeIOConfigurator.DataModels.Logic;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using VisualSafeMove2Common.Collections;
using VisualSafeMove2Common.GUI;
using VisualSafeMove2Common.GUI.ViewModels;
using VisualSafeMove2Common.UndoRedo;
using VisualSafeMoveCommon.GUI.Translation;

namespace SafeIOConfigurator.GUI.ViewModels.Logic
{
  public class LogicExpressionViewModel : 
    UndoableViewModelBase,
    IErrorInfo,
    IUndoableCollectionItem
  {
    private LogicExpression expression;

    public bool HasErrors => this.expression.HasErrors;

    public string Errors => this.expression.Errors;

    public LogicExpression Expression
    {
      get => this.expression;
      set
      {
        // The clone is taken before SetValues mutates the model in place, so the undo step keeps
        // the old state.
        LogicExpression previousValue = this.expression != null ? (LogicExpression) this.expression.Clone() : null;
        // When SetValues returns false, nothing is rebuilt, raised or recorded.
        if ( !this.expression.SetValues(value) )
          return;
        this.Graph = GraphBuilder.BuildGraph(this.expression);
        this.RaisePropertyChanged("Name");
        this.RaisePropertyChanged("Graph");
        this.RaisePropertyChanged("Expression");
        // The scope groups this change under a translated undo label.
        using ( new UndoRedoScope(TranslatableStrings.Instance.UNDO_LogicExpression_Changed, false) )
          this.AddUndoChange(new LogicExpressionViewModel.LogicExpressionChange(this, previousValue, value));
      }
    }

    public string Name => this.Expression.Name;

    public Graph Graph { get; private set; }

    public LogicExpressionViewModel(IUndoableObject undoRedoParent, LogicExpression expression)
      : base(undoRedoParent)
    {
      this.expression = expression;
      this.Graph = GraphBuilder.BuildGraph(expression);
      expression.PropertyChanged += this.Expression_PropertyChanged;
    }

    /// <summary>
    /// A Name change rebuilds the graph and raises Graph and Expression. Every property name is
    /// then forwarded as is, and an Operation change also raises Expression.
    /// </summary>
    private void Expression_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if ( e.PropertyName.Equals("Name") )
      {
        this.Graph = GraphBuilder.BuildGraph(this.expression);
        this.RaisePropertyChanged("Graph");
        this.RaisePropertyChanged("Expression");
      }
      this.RaisePropertyChanged( e.PropertyName );
      if ( !e.PropertyName.Equals("Operation") )
        return;
      this.RaisePropertyChanged("Expression");
    }

    public INotifyCollectionChanged ContainingCollection { get; set; }

    public void OnUndoRedoRemovedFromCollection()
    {
      this.expression.UnregisterSignalSubscriptions();
    }

    public void OnUndoRedoReInsertedIntoCollection()
    {
      this.expression.RegisterSignalSubscriptions();
    }

    private class LogicExpressionChange : IUndoChange
    {
      private LogicExpression previousValue;
      private LogicExpression currentValue;
      private LogicExpressionViewModel viewModel;

      public LogicExpressionChange(
        LogicExpressionViewModel viewModel,
        LogicExpression previousValue,
        LogicExpression currentValue)
      {
        this.previousValue = previousValue;
        this.currentValue = currentValue;
        this.viewModel = viewModel;
      }

      public void OnCloseDeltaState()
      {
      }

      public void OnReopenDeltaState()
      {
      }

      public void Redo()
      {
        this.Roll();
      }

      public void Undo()
      {
        this.Roll();
      }

      /// <summary>
      /// Applies the stored previous value and then swaps the pair. Example: a change from A to B
      /// stores (A, B). Undo sets A and leaves (B, A), so the next Redo sets B again.
      /// </summary>
      private void Roll()
      {
        this.viewModel.Expression = this.previousValue;
        LogicExpression logicExpression = this.previousValue;
        this.previousValue = this.currentValue;
        this.currentValue = logicExpression;
      }
    }
  }
}
