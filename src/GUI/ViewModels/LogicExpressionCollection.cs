/*
 * Keeps an editable list of logic-expression view models in step with the data model's expression
 * list, and exposes New, Delete, Cut, Copy and Paste as WPF command bindings. The constructor
 * wraps the existing expressions without recording undo steps. It then hooks the view-model list's
 * Added and Removed events, so every later add or remove made through Expressions is mirrored into
 * the data model list. Error state is read straight from the data model and announced again on
 * each add, on each remove and on each error change of a contained expression. Copied expressions
 * live in a static field shared by all instances, with a marker placed on the system clipboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using VisualSafeMove2Common.Collections;
using VisualSafeMove2Common.GUI.ViewModels;
using VisualSafeMove2Common.GUI;
using VisualSafeMove2Common.UndoRedo;
using VisualSafeMove2Common.Events;
using SafeIOConfigurator.DataModels.Logic;
using System.Windows.Input;
using VisualSafeMoveCommon.GUI.Translation;

using GUITranslation = VisualSafeMoveCommon.GUI.Translation.TranslatableStrings;

namespace SafeIOConfigurator.GUI.ViewModels
{
    public class LogicExpressionCollection : UndoableViewModelBase, IErrorInfo
    {
        /// <summary>
        /// Shared by every instance, so an expression copied in one collection can be pasted into
        /// another; Paste clones it again against the target's SignalLayer.
        /// </summary>
        private static SafeIOConfigurator.DataModels.Logic.LogicExpression clipboardExpression;

        /// <summary>
        /// The data model list that the Added and Removed handlers keep equal to Expressions.
        /// </summary>
        private NotificationList<DataModels.Logic.LogicExpression> expressionsDataModel;
        private Logic.LogicExpressionViewModel selectedExpression;

        public CommandBindingCollection CommandBindings { get; private set; }

        public UndoableNotificationList<Logic.LogicExpressionViewModel> Expressions { get; private set; }

        public Logic.LogicExpressionViewModel SelectedExpression
        {
            get { return selectedExpression; }
            set { selectedExpression = value; RaisePropertyChanged("SelectedExpression"); }
        }

        public SignalLayer SignalLayer { get; private set; }

        /// <summary>
        /// Both values are computed from the data model on each read, so this class must raise
        /// their change notifications itself whenever the set of expressions or their errors
        /// change.
        /// </summary>
        public bool HasErrors { get { return expressionsDataModel.Any(expr => expr.HasErrors); } }
        public string Errors { get { return string.Join(Environment.NewLine, expressionsDataModel.Where(e => e.HasErrors).Select(e => e.Errors)); } }
        public SignalsViewModel Signals { get; private set; }

        public LogicExpressionCollection(IUndoableObject undoRedoParent, NotificationList<DataModels.Logic.LogicExpression> expressions, SignalsViewModel signals, SignalLayer signalLayer)
            : base(undoRedoParent)
        {
            this.SignalLayer = signalLayer;
            this.expressionsDataModel = expressions;
            Signals = signals;
            Expressions = new UndoableNotificationList<Logic.LogicExpressionViewModel>(this, 100, true);

            // Filling the list from the data model is no edit, so nothing is recorded for undo.
            using (new SuspendUndoRedoGuard(this))
            {
                // This runs before the Added handler is attached, so the existing expressions are
                // not added a second time to the data model list, which is the very list being
                // enumerated here.
                Add(expressions);
            }

            // Any item that enters Expressions, however it gets there, is appended to the data
            // model list as well.
            Expressions.Added += (o, a) =>
            {
                foreach (var item in a.Items)
                {
                    expressionsDataModel.Add(item.Expression);
                }

                RaisePropertyChanged("HasErrors");
                RaisePropertyChanged("Errors");

                ValidateCollectionsSynchronized();
            };


            Expressions.Removed += (o, a) =>
            {
                foreach (var item in a.Items)
                    expressionsDataModel.Remove(item.Expression);

                RaisePropertyChanged("HasErrors");
                RaisePropertyChanged("Errors");

                ValidateCollectionsSynchronized();
            };

            CommandBindings = new CommandBindingCollection();
            CommandBindings.Add(new CommandBinding(ApplicationCommands.New, CreateNewExpression, CanCreateNewExpression));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, RemoveSelectedExpression, SelectedExpressionNotNullOrProtectedCanExecute));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Cut, CutSelectedExpression, SelectedExpressionNotNullOrProtectedCanExecute));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, CopySelectedExpression, SelectedExpressionNotNullCanExecute));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, PasteSelectedExpression, CanPasteExpression));
        }

        /// <summary>
        /// Paste needs both the static copy and the marker still on the system clipboard; once
        /// another program replaces the clipboard content, Paste is disabled even though the static
        /// copy remains.
        /// </summary>
        private void CanPasteExpression(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = clipboardExpression != null && Clipboard.ContainsData(clipboardExpressionFormatString);
            e.Handled = true;
        }

        private void PasteSelectedExpression(object sender, ExecutedRoutedEventArgs e)
        {
            if (clipboardExpression == null)
            {
                return;
            }

            // Cloning on each paste gives every pasted expression its own data object bound to
            // this collection's SignalLayer, so pasting twice yields two independent expressions.
            var newExpr = clipboardExpression.Clone(SignalLayer);
            newExpr.RegisterSignalSubscriptions();
            var newExprVM = new Logic.LogicExpressionViewModel(this, newExpr);
            UndoRedoHelper.PerformActionWithUndo(
                TranslatableStrings.Instance.UNDO_LogicalExpression_Added,
                () => Expressions.Add(newExprVM)
                );
            // As in Add, the handler is attached to the data model, so it stays attached when a
            // removal is undone.
            newExpr.PropertyChanged += LogicExpression_PropertyChanged;

            SelectedExpression = Expressions.Last();

            e.Handled = true;
        }

        private void CopySelectedExpression(object sender, ExecutedRoutedEventArgs e)
        {
            // Cloned at copy time, so later edits to the selected expression do not change what
            // gets pasted; the system clipboard receives only the marker string.
            clipboardExpression = (DataModels.Logic.LogicExpression)SelectedExpression.Expression.Clone();
            Clipboard.SetData(clipboardExpressionFormatString, clipboardExpressionFormatString);
        }

        private void CutSelectedExpression(object sender, ExecutedRoutedEventArgs e)
        {
            // Cut is copy followed by delete; its CanExecute also refuses protected expressions,
            // while Copy accepts them.
            CopySelectedExpression(sender, e);
            RemoveSelectedExpression(sender, e);
        }
        private void CreateNewExpression(object sender, ExecutedRoutedEventArgs e)
        {
            // A new expression starts with no signal operations and subscribes to its signals
            // before a view model is built for it.
            var newExpr = new DataModels.Logic.LogicExpression(new SignalOp[0], null, SignalLayer, false);
            newExpr.RegisterSignalSubscriptions();
            var newExprVM = new Logic.LogicExpressionViewModel(this, newExpr);
            UndoRedoHelper.PerformActionWithUndo(
                TranslatableStrings.Instance.UNDO_LogicalExpression_Added,
                () => Expressions.Add(newExprVM)
                );
            newExpr.PropertyChanged += LogicExpression_PropertyChanged;

            // Selects the last entry of Expressions, so the added expression is ready to edit.
            SelectedExpression = Expressions.Last();

            e.Handled = true;
        }

        private void CanCreateNewExpression(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void RemoveSelectedExpression(object sender, ExecutedRoutedEventArgs e)
        {
            if (SelectedExpression == null)
            {
                return;
            }

            // The index is taken before removal so that a neighbour can be selected afterwards.
            int indexOfRemovedObj = Expressions.IndexOf(SelectedExpression);

            var objToRemove = SelectedExpression;
            // The selection is cleared before removing, and it stays null if the list ends up
            // empty.
            SelectedExpression = null;
            UndoRedoHelper.PerformActionWithUndo(
                TranslatableStrings.Instance.UNDO_LogicalExpression_Removed,
                () => Expressions.Remove(objToRemove)
                );

            // The item that now sits at the removed index is selected, or the last item if the
            // removed one was last. Removing index 2 of three leaves two items, so index 1 is
            // selected; removing index 0 of three selects the new index 0.
            int indexToSelect = (Expressions.Count <= indexOfRemovedObj) ? Expressions.Count - 1 : indexOfRemovedObj;
            if (Expressions.Any())
            {
                SelectedExpression = Expressions[indexToSelect];
            }

            e.Handled = true;
        }

        private void SelectedExpressionNotNullOrProtectedCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Protected expressions can be neither deleted nor cut.
            e.CanExecute = (SelectedExpression != null && !SelectedExpression.Expression.IsProtected);
            e.Handled = true;
        }

        private void SelectedExpressionNotNullCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (SelectedExpression != null);
            e.Handled = true;
        }

        private void ValidateCollectionsSynchronized()
        {
        }

        private void Add(IEnumerable<DataModels.Logic.LogicExpression> items)
        {
            foreach (var item in items)
            {
                Expressions.Add(new Logic.LogicExpressionViewModel(this, item));
                item.PropertyChanged += LogicExpression_PropertyChanged;
            }
        }

        private void LogicExpression_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only error changes are passed on, because HasErrors and Errors are the only
            // properties here that depend on the contained expressions.
            if (e.PropertyName.Equals("HasErrors") || e.PropertyName.Equals("Errors"))
            {
                RaisePropertyChanged("HasErrors");
                RaisePropertyChanged("Errors");
            }
        }

        /// <summary>
        /// Used both as the clipboard format name and as its data; only its presence is checked
        /// when pasting.
        /// </summary>
        private static string clipboardExpressionFormatString = "RobotStudioSafeMoveLogicExpression";
    }
}
