using System.Windows;
using System.Windows.Controls;

namespace SafeIOConfigurator.GUI.AttachedBehaviors
{
    /// <summary>
    /// Moves the focus to the container of the item which has just been selected in the ListBox.
    /// </summary>
	internal class ListViewSetFocusToSelectedItemBehavior
    {
        #region Class instances
        
        public static readonly DependencyProperty FocusToSelectedItemProperty =
            DependencyProperty.RegisterAttached(
                "FocusToSelectedItem",
                typeof(bool),
                typeof(ListViewSetFocusToSelectedItemBehavior),
                new PropertyMetadata(false, OnFocusToSelectedItemChanged));
        
        #endregion
        
        #region Public Functions

        public static bool GetFocusToSelectedItem(DependencyObject depObj)
        {
            return (bool)depObj.GetValue(FocusToSelectedItemProperty);
        }

        public static void SetFocusToSelectedItem(DependencyObject depObj, bool value)
        {
            depObj.SetValue(FocusToSelectedItemProperty, value);
        }

        #endregion
        
        #region Private Functions

        private static void OnFocusToSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only ListBoxes are handled.
            if (!(d is ListBox lb)) 
                return;

            // Attach the appropriate event handlers, depending on the value of the provided variable.
            if ((bool)e.NewValue)
            {
                lb.SelectionChanged += Lb_SelectionChanged;
            }
            else
            {
                lb.SelectionChanged -= Lb_SelectionChanged;
            }
        }

        private static void Lb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lb = sender as ListBox;

            // A selection that only removes items (for example clearing it) leaves the focus where
            // it is.
            if (e.AddedItems.Count > 0)
            {
                // The container of the first newly selected item receives the focus.
                if (!(lb.ItemContainerGenerator.ContainerFromItem(e.AddedItems[0]) is FrameworkElement fe)) 
                    return;

                fe.Focus();
            }
        }
        #endregion

    }
}
