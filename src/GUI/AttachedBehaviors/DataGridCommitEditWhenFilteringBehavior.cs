using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SafeIOConfigurator.GUI.AttachedBehaviors
{
    /// <summary>
    /// In general, uncommited changes in a Datagrid are lost when the ItemsSource changes (e.g. when filtering is applied). e.g. 
    ///     - You modify a value in a DataGrid,
    ///     - .. and then change the filter textbox without doing a tab or ESC (i.e. You forget to do a commit or an uncommit)
    ///     - .. uncommitted edits are lost.
    /// 
    /// This class keeps track of the DataGrids with the behavior so that their edits can be committed before filtering.
    /// </summary>
    internal class DataGridCommitEditWhenFilteringBehavior
    {
        #region Class instances

        public static readonly DependencyProperty CommitWhenFiltering =
            DependencyProperty.RegisterAttached(
                "CommitWhenFiltering",
                typeof(bool),
                typeof(DataGridCommitEditWhenFilteringBehavior),
                new PropertyMetadata(false, OnCommitWhenFilteringChanged));

        /// <summary>
        /// Weak references let tracked grids be collected; each WeakReference is a distinct object,
        /// so a grid's entry is removed before the property adds it again.
        /// </summary>
        public static HashSet<System.WeakReference<DataGrid>> dataGrids = new HashSet<System.WeakReference<DataGrid>>();

        #endregion
        
        #region Public functions

        public static bool GetCommitWhenFiltering(DependencyObject depObj)
        {
            return (bool)depObj.GetValue(CommitWhenFiltering);
        }

        public static void SetCommitWhenFiltering(DependencyObject depObj, bool value)
        {
            depObj.SetValue(CommitWhenFiltering, value);
        }

        #endregion
        
        #region Private Methods

        /// <summary>
        /// Maintains an up to date weak reference to all datagrids with the behavior property.
        /// </summary>
        private static void OnCommitWhenFilteringChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            // Only DataGrids are tracked.
            if (depObj is DataGrid dataGrid)
            {
                // A grid is tracked once while the property is true, and not while it is false.
                dataGrids.RemoveWhere(r => r.TryGetTarget(out var tracked) && tracked == dataGrid);
                if ((bool)e.NewValue)
                    dataGrids.Add(new System.WeakReference<DataGrid>(dataGrid));
            }
        }


        /// <summary>
        /// Commits the pending edits of all tracked DataGrids and removes any dead references from the HashSet.
        /// </summary>
        public static void CommitEditForAllGrids()
        {
            // Dead references are gathered first and removed afterwards, because a HashSet cannot
            // be modified while it is being enumerated.
            List<System.WeakReference<DataGrid>> unusedReferences = new List<System.WeakReference<DataGrid>>();
            foreach (System.WeakReference<DataGrid> reference in dataGrids)
            {
                DataGrid dg;
                if (reference.TryGetTarget(out dg))
                {
                    // The cell is committed before the row, so the edited value is in the item
                    // before the row commit runs.
                    dg.CommitEdit(DataGridEditingUnit.Cell, true);
                    dg.CommitEdit(DataGridEditingUnit.Row, true);
                }
                else
                {
                    unusedReferences.Add(reference);
                }
            }

            foreach (System.WeakReference<DataGrid> reference in unusedReferences)
            {
                dataGrids.Remove(reference);
            }
        }

        #endregion
    }
}
