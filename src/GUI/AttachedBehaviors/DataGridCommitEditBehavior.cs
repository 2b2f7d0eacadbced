/*
 * Commits a DataGrid's pending edits before they can be dropped. When the attached
 * CommitOnLostFocus property turns true, handlers are hooked on the grid for lost keyboard focus,
 * data-context changes and visibility changes, and a preview mouse handler is hooked on the header
 * panel of an enclosing TabControl. Every handler ends in CommitEdit, which walks the rows in edit
 * mode, makes each reachable cell current and commits it at cell and row level. The static
 * ControlMap, shared by all grids, pairs a TabPanel with one DataGrid through weak references, so
 * the tab-click handler can find its grid. Setting the property back to false unhooks the same
 * handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SafeIOConfigurator.GUI.AttachedBehaviors
{

    /// <summary>
    /// Commits any pending edits of a DataGrid when it loses keyboard focus, when its data context changes, when it becomes hidden
    /// or when the tab strip of its parent TabControl is clicked.
    /// </summary>
    /// <remarks>
    /// The DataGrid does not commit its edits on its own in these situations, so the pending edits would otherwise be lost.
    /// </remarks>
    public class DataGridCommitEditBehavior
    {
        #region Needed Class Instances

        /// <summary>
        /// Defaults to false. WPF calls OnCommitOnLostFocusChanged only when the effective value
        /// changes, so setting true twice does not hook the handlers twice.
        /// </summary>
        public static readonly DependencyProperty CommitOnLostFocusProperty =
            DependencyProperty.RegisterAttached("CommitOnLostFocus", typeof(bool), typeof(DataGridCommitEditBehavior),
                                                new UIPropertyMetadata(false, OnCommitOnLostFocusChanged));

        /// <summary>
        /// Shared by every grid that uses the behavior. AttachToTabPanel adds an entry only when
        /// the TabPanel is not already listed, so a TabPanel is paired with the first grid attached
        /// to it.
        /// </summary>
        private static readonly GridTupleList ControlMap = new GridTupleList();

        #endregion

        #region Public Functions

        #region GetCommitOnLostFocus() Functions

        public static bool GetCommitOnLostFocus(DataGrid datagrid)
        {
            return (bool) datagrid.GetValue(CommitOnLostFocusProperty);
        }

        #endregion

        #region SetCommitOnLostFocus() Functions

        public static void SetCommitOnLostFocus(DataGrid datagrid, bool value)
        {
            datagrid.SetValue(CommitOnLostFocusProperty, value);
        }

        #endregion

        #endregion

        #region Private functions


        ///<summary>
        /// Performs the actual commiting of the edit (i.e. the commiting of all cells which have unsaved edits within the DataGrid).
        /// </summary>
        private static void CommitEdit(DataGrid dataGrid)
        {
            // Only the rows which are currently being edited are collected.
            if (dataGrid.ItemsSource != null && dataGrid.ItemContainerGenerator != null)
            {

                // ContainerFromItem returns null for items whose row is not generated, for example
                // when the row is virtualized away. Those items fail the DataGridRow test and are
                // skipped, so only rows that exist and are editing are visited.
                var rows = from i in dataGrid.ItemsSource.Cast<Object>()
                    let r = dataGrid.ItemContainerGenerator.ContainerFromItem(i)
                    where r is DataGridRow row && row.IsEditing
                    select r as DataGridRow;

                foreach (var r in rows)
                {
                    // The cells presenter of the row gives access to the individual cells of the row.
                    var presenter = GetVisualChild<DataGridCellsPresenter>(r);

                    foreach (var column in dataGrid.Columns)
                    {
                        // The cell container is looked up by the column's display position within
                        // the row's cells presenter.
                        var cell = (DataGridCell) presenter.ItemContainerGenerator.ContainerFromIndex(
                            column.DisplayIndex);

                        if (cell == null)
                        {
                            // A null cell usually means the column is scrolled out of view and its
                            // cell has not been generated; scrolling it into view gives the
                            // generator a chance to create it before the second lookup.
                            dataGrid.ScrollIntoView(r.Item, column);
                            cell = (DataGridCell) presenter.ItemContainerGenerator.ContainerFromIndex(
                                column.DisplayIndex);
                        }

                        // If the cell still cannot be obtained, this column is skipped and the
                        // loop moves on to the next one.
                        if (cell != null)
                        {
                            // DataGrid.CommitEdit acts on the current cell, so the cell is made
                            // current first.
                            dataGrid.CurrentCell = new DataGridCellInfo(cell);
                            // The cell is committed before its row, so the cell's value is pushed
                            // into the item before the row-level commit. The true argument also
                            // takes the grid out of edit mode.
                            dataGrid.CommitEdit(DataGridEditingUnit.Cell, true);
                            dataGrid.CommitEdit(DataGridEditingUnit.Row, true);

                            // This cancels the editing state of the cell - leaving the commited item focused.
                            dataGrid.CancelEdit(DataGridEditingUnit.Cell);
                            dataGrid.CancelEdit(DataGridEditingUnit.Row);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Finds the first visual child of the given type, searching the visual tree depth-first.
        /// </summary>
        private static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            // Stays null (default of a reference type) when no descendant matches, and the caller
            // receives null.
            var child = default(T);
            var numVisuals = VisualTreeHelper.GetChildrenCount(parent);

            for (var i = 0; i < numVisuals; i++)
            {
                // The search is depth-first in child order: a child's whole subtree is searched
                // before its next sibling. Suppose children A and B, where A holds presenter P1
                // deep inside and B is presenter P2. Then P1 is returned, because A's subtree is
                // searched before B itself is checked.
                var v = (Visual) VisualTreeHelper.GetChild(parent, i);

                child = v as T;

                if (child == null)
                    child = GetVisualChild<T>(v);

                // Stops at the first match, so later siblings are never visited.
                if (child != null)
                    break;
            }

            return child;
        }


        /// <summary>
        /// Fetches the parent Datagrid of the given element (for a ComboBoxItem, the DataGrid of its ComboBox).
        /// </summary>
        private static DataGrid GetParentDatagrid(UIElement element)
        {
            // Items of a ComboBox dropdown sit in a popup whose visual tree does not lead up to
            // the grid. For them, the search restarts from the ComboBox, reached as the
            // TemplatedParent of the nearest ItemsPresenter above the item.
            var doesElementBelongToComboBox = element as ComboBoxItem;
            var startElement = doesElementBelongToComboBox != null
                ? VisualTreeFinder.FindParentControl<ItemsPresenter>(element as ComboBoxItem).TemplatedParent as
                  ComboBox
                : element;

            // Returns null when no DataGrid lies above the start element.
            return VisualTreeFinder.FindParentControl<DataGrid>(startElement);
        }


        /// <summary>
        /// Gets the TabPanel hosting the tab headers of the given TabControl.
        /// </summary>
        private static TabPanel GetTabPanel(TabControl tabControl)
        {
            // Reads the non-public ItemsHost property of the TabControl through reflection; it is
            // the panel that lays out the tab headers. The cast expects that panel to be a
            // TabPanel.
            return
                (TabPanel)
                tabControl.GetType()
                          .InvokeMember("ItemsHost",
                                        BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.NonPublic, null,
                                        tabControl,
                                        null);
        }


        /// <summary>
        /// Attaches or detaches the event handlers when the CommitOnLostFocus property changes.
        /// </summary>
        private static void OnCommitOnLostFocusChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            // Only DataGrids are handled.
            if (!(depObj is DataGrid obj)) 
                return;

            // A value that is not a bool leaves the current hooks untouched.
            if (!(e.NewValue is bool))
                return;

            // Attach the appropriate event handlers, depending on the value of the provided variable.
            if ((bool)e.NewValue)
            {
                // May find no TabPanel when the grid is not yet in a visual tree;
                // OnDataGridIsVisibleChanged retries once the grid becomes visible.
                AttachToTabPanel(obj);
                obj.LostKeyboardFocus += OnDataGridLostFocus;
                obj.DataContextChanged += OnDataGridDataContextChanged;
                obj.IsVisibleChanged += OnDataGridIsVisibleChanged;
            }
            else
            {
                // Removes the TabPanel entry whatever grid it was paired with, and unhooks the
                // tab-click handler.
                DetachFromTabPanel(obj);
                obj.LostKeyboardFocus -= OnDataGridLostFocus;
                obj.DataContextChanged -= OnDataGridDataContextChanged;
                obj.IsVisibleChanged -= OnDataGridIsVisibleChanged;
            }
        }


        /// <summary>
        /// Finds the TabPanel of the parent TabControl of the given child.
        /// </summary>
        private static TabPanel FindTabPanel(DependencyObject child)
        {
            // Returns null when the grid has no TabControl above it, or when the grid is not yet
            // connected to a visual tree.
            var wpfTabControl = VisualTreeFinder.FindParentControl<TabControl>(child);

            if (wpfTabControl != null)
                return GetTabPanel(wpfTabControl);

            return null;
        }


        /// <summary>
        /// Attaches the event handlers to the TabPanel.
        /// </summary>
        private static void AttachToTabPanel(DataGrid dataGrid)
        {
            // Entries whose TabPanel or DataGrid has been collected are pruned first, so they
            // cannot block a new pairing.
            ControlMap.RemoveDeadReferences();

            var tabPanel = FindTabPanel(dataGrid);

            // The tab-click handler is hooked only for a newly listed TabPanel, so it is never
            // hooked twice on one panel.
            if (tabPanel != null && !ControlMap.Contains(tabPanel))
            {
                ControlMap.Add(tabPanel, dataGrid);

                tabPanel.PreviewMouseLeftButtonDown += OnParentTabControlPreviewMouseLeftButtonDown;
            }
        }

        /// <summary>
        /// Removes the event handlers from the TabPanel..
        /// </summary>
        private static void DetachFromTabPanel(DataGrid dataGrid)
        {
            ControlMap.RemoveDeadReferences();

            var tabPanel = FindTabPanel(dataGrid);

            if (tabPanel != null && ControlMap.Contains(tabPanel))
            {
                ControlMap.Remove(tabPanel);

                tabPanel.PreviewMouseLeftButtonDown -= OnParentTabControlPreviewMouseLeftButtonDown;
            }
        }

        #endregion

        #region Event Handlers

        private static void OnDataGridDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            CommitEdit((DataGrid)sender);
        }

        private static void OnDataGridIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var dg = (DataGrid)sender;

            // Hiding the grid, for example by switching tabs, commits its edits. Showing it again
            // re-runs the TabPanel hookup when this grid is not yet in ControlMap.
            if (!(bool)e.NewValue)
            {
                CommitEdit(dg);
            }
            else
            {
                if (!ControlMap.Contains(dg))
                    AttachToTabPanel(dg);
            }
        }

        private static void OnDataGridLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var dg = (DataGrid)sender;

            // Keyboard.FocusedElement can be null or a non-UIElement, for instance when focus
            // leaves the window; in that case nothing is committed.
            if (!(Keyboard.FocusedElement is UIElement focusedElement))
                return;

            // Focus moving to a control inside the same grid, including an item of a ComboBox
            // dropdown inside it, keeps the edit open.
            if (GetParentDatagrid(focusedElement) == dg)
                return;

            CommitEdit(dg);
        }

        private static void OnParentTabControlPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A preview event tunnels, so this runs before the tab header's own mouse handling
            // switches the selected tab.
            var dg = ControlMap.GetDataGrid((TabPanel)sender);
            if (dg != null)
                CommitEdit(dg);
        }

        #endregion

        #region Store collection and utility methods

        /// <summary>
        /// Holds one TabPanel and one DataGrid through weak references, so ControlMap does not keep
        /// either element alive.
        /// </summary>
        private class GridTuple
        {
            #region Class instances

            // Weak references to the TabPanel and DataGrid (such that they do not prevent being garbage collected).
            private readonly WeakReference<TabPanel> tabPanelRef;
            private readonly WeakReference<DataGrid> dataGridRef;

            #endregion

            #region Readonly Functions

            public GridTuple(TabPanel tabPanel, DataGrid dataGrid)
            {
                tabPanelRef = new WeakReference<TabPanel>(tabPanel);
                dataGridRef = new WeakReference<DataGrid>(dataGrid);
            }

            #endregion

            #region Public functions

            /// <summary>
            /// Throws ObjectDisposedException once the target is collected, so callers test IsAlive
            /// before reading either property.
            /// </summary>
            public TabPanel TabPanel
            {
                get
                {
                    if (!tabPanelRef.TryGetTarget(out var tabPanel))
                        throw new ObjectDisposedException(nameof(TabPanel));

                    return tabPanel;
                }
            }

            public DataGrid DataGrid
            {
                get
                {
                    if (!dataGridRef.TryGetTarget(out var dataGrid))
                        throw new ObjectDisposedException(nameof(DataGrid));

                    return dataGrid;
                }
            }

            /// <summary>
            /// True only while both targets still exist.
            /// </summary>
            public bool IsAlive => tabPanelRef.TryGetTarget(out var _) && dataGridRef.TryGetTarget(out var _);

            #endregion
        }

        /// <summary>
        /// A plain list searched linearly. Every lookup skips dead entries before touching TabPanel
        /// or DataGrid, so the getters do not throw during a search.
        /// </summary>
        private class GridTupleList : IEnumerable<GridTuple>
        {
            #region Class instances

            private readonly List<GridTuple> list;

            #endregion

            #region Readonly Functions

            public GridTupleList()
            {
                list = new List<GridTuple>();
            }

            #endregion

            #region Public Functions

            public bool Contains(TabPanel tabPanel)
            {
                // Elements are compared by reference, so only the same TabPanel instance matches.
                return list.FirstOrDefault(t => t.IsAlive && t.TabPanel == tabPanel) != null;
            }

            public bool Contains(DataGrid dataGrid)
            {
                return list.FirstOrDefault(t => t.IsAlive && t.DataGrid == dataGrid) != null;
            }

            public void Add(TabPanel tabPanel, DataGrid dataGrid)
            {
                list.Add(new GridTuple(tabPanel, dataGrid));
            }

            public void RemoveDeadReferences()
            {
                list.RemoveAll(t => !t.IsAlive);
            }

            public void Remove(TabPanel tabPanel)
            {
                list.RemoveAll(t => t.IsAlive && t.TabPanel == tabPanel);
            }

            public void Remove(DataGrid dataGrid)
            {
                list.RemoveAll(t => t.IsAlive && t.DataGrid == dataGrid);
            }

            public TabPanel GetTabPanel(DataGrid dataGrid)
            {
                // With several entries for one grid, the first living one wins; null when none
                // exists.
                var tuple = list.FirstOrDefault(t => t.IsAlive && t.DataGrid == dataGrid);
                return tuple?.TabPanel;
            }

            public DataGrid GetDataGrid(TabPanel tabPanel)
            {
                var tuple = list.FirstOrDefault(t => t.IsAlive && t.TabPanel == tabPanel);
                return tuple?.DataGrid;
            }

            #endregion

            #region IEnumerable Implementation

            /// <summary>
            /// Enumerates all entries, including dead ones that RemoveDeadReferences has not yet
            /// pruned.
            /// </summary>
            public IEnumerator<GridTuple> GetEnumerator()
            {
                return list.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            #endregion
        }

        /// <summary>
        /// Finds the closest parent of the given type in the visual tree.
        /// </summary>
        private static class VisualTreeFinder
        {
            /// <summary>
            /// The search starts at the parent, so the given object itself is never returned. For a
            /// chain Cell → Row → DataGrid, asking from Cell for a DataGrid checks Row, then
            /// DataGrid, and returns the DataGrid.
            /// </summary>
            public static T FindParentControl<T>(DependencyObject outerDepObj) where T : DependencyObject
            {
                var dObj = VisualTreeHelper.GetParent(outerDepObj);

                if (dObj == null)
                    return null;

                if (dObj is T)
                    return dObj as T;

                // Climbs until VisualTreeHelper.GetParent returns null at the root of the visual
                // tree, and then returns null.
                while ((dObj = VisualTreeHelper.GetParent(dObj)) != null)
                {
                    if (dObj is T)
                        return dObj as T;
                }

                return null;
            }
        }

        #endregion
    }
}
