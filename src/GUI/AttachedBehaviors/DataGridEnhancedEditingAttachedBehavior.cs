/*
 * Adds keyboard editing to a DataGrid once the attached IsEnhancedEditingEnabled property is true.
 * Space starts editing the current cell, and Delete runs the command bound through the
 * DeleteElementCommand attached property for the current item. The key handler locates the current
 * cell's visual container through the row container and its cells presenter. Exceptions raised
 * while handling a key are logged rather than passed on.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ABB.Robotics.RobotStudio.Diagnostics;

namespace SafeIOConfigurator.GUI.AttachedBehaviors
{
    internal class DataGridEnhancedEditingAttachedBehavior
    {
        #region Class instances

        public static readonly DependencyProperty IsEnhancedEditingEnabled =
            DependencyProperty.RegisterAttached(
                "IsEnhancedEditingEnabled",
                typeof(bool),
                typeof(DataGridEnhancedEditingAttachedBehavior),
                new PropertyMetadata(false, OnIsKeyboardNavigationEnabledChanged)
                );

        /// <summary>
        /// Holds no command by default; the Delete key then does nothing.
        /// </summary>
        public static readonly DependencyProperty DeleteElementCommandProperty =
            DependencyProperty.RegisterAttached("DeleteElementCommand", typeof(ICommand),
                                                typeof(DataGridEnhancedEditingAttachedBehavior),
                                                new PropertyMetadata(null));

        #endregion
        
        #region Public functions

        public static bool GetIsEnhancedEditingEnabled(DependencyObject depObj)
        {
            return (bool)depObj.GetValue(IsEnhancedEditingEnabled);
        }

        public static void SetIsEnhancedEditingEnabled(DependencyObject depObj, Boolean value)
        {
            depObj.SetValue(IsEnhancedEditingEnabled, value);
        }

        public static ICommand GetDeleteElementCommand(DependencyObject depObj)
        {
            return (ICommand)depObj.GetValue(DeleteElementCommandProperty);
        }

        public static void SetDeleteElementCommand(DependencyObject depObj, ICommand value)
        {
            depObj.SetValue(DeleteElementCommandProperty, value);
        }

        #endregion
        
        #region Private functions

        private static void OnIsKeyboardNavigationEnabledChanged(DependencyObject depObj,
                                                                 DependencyPropertyChangedEventArgs e)
        {
            // Any object that is not a DataGrid is ignored.
            if (depObj is DataGrid dg)
            {
                // The handler is removed first, so it is attached once while the property is true
                // and not at all while it is false.
                dg.PreviewKeyDown -= dataGrid_PreviewKeyDown;
                if ((bool)e.NewValue)
                    dg.PreviewKeyDown += dataGrid_PreviewKeyDown;
            }
        }


        private static void dataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                DataGrid dataGrid = sender as DataGrid;

                if (dataGrid != null)
                {
                    // Space starts editing only in a writable, enabled cell that is not already
                    // editing, and is then marked handled.
                    if (e.Key == Key.Space)
                    {
                        DataGridCell cell = TryToFindGridCell(dataGrid, dataGrid.CurrentCell);

                        if (cell != null)
                        {
                            if (!dataGrid.CurrentCell.Column.IsReadOnly && cell.IsEnabled && !cell.IsEditing)
                            {
                                dataGrid.BeginEdit();
                                e.Handled = true;
                            }
                        }

                        // On a disabled cell, Space is also swallowed, so the grid's own Space
                        // handling does not run there.
                        if (cell != null && !cell.IsEnabled)
                        {
                            e.Handled = true;
                        }
                    }
                    else if (e.Key == Key.Delete)
                    {
                        DataGridCell cell = TryToFindGridCell(dataGrid, dataGrid.CurrentCell);

                        // Delete is ignored while the cell is editing, so the key reaches the
                        // cell's editor instead of removing the item.
                        if (cell != null && !cell.IsEditing)
                        {
                            ICommand deleteCommand = GetDeleteElementCommand(dataGrid);

                            if (deleteCommand != null)
                            {
                                // The command decides from the current item whether deletion is
                                // allowed.
                                if (deleteCommand.CanExecute(dataGrid.CurrentItem))
                                {
                                    deleteCommand.Execute(dataGrid.CurrentItem);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure in the handler is logged, and the key event continues with whatever
                // Handled state it had.
                ApplicationLogger.LogException(exc);
            }
        }

        private static DataGridCell TryToFindGridCell(DataGrid grid, DataGridCellInfo cellInfo)
        {
            DataGridCell result = null;
            // Returns null when the current item's row has not been generated, for example when it
            // is virtualized away.
            DataGridRow row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromItem(cellInfo.Item);
            if (row != null)
            {
                // Uses the column's position in the Columns collection; -1 means the current cell
                // has no column in this grid, and null is returned.
                int columnIndex = grid.Columns.IndexOf(cellInfo.Column);
                if (columnIndex > -1)
                {
                    DataGridCellsPresenter presenter = GetVisualChild<DataGridCellsPresenter>(row);
                    result = presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex) as DataGridCell;
                }
            }

            return result;
        }    
        
        
        private static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            // Depth-first search returning the first match in child order, or null when no
            // descendant has the type.
            T child = default(T);
            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }

            return child;
        }

        #endregion
    }


}
