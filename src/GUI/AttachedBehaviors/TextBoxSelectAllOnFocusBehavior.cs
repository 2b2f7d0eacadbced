/*
 * Selects all of a TextBox's text whenever it receives focus. The selection is on for as long as
 * the attached SelectAllOnFocus property is true. Changing the property adds or removes the
 * GotFocus handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace SafeIOConfigurator.GUI.AttachedBehaviors
{
    /// <summary>
    /// When the attached TextBox gains focus, all text in the TextBox is selected.
    /// </summary>
    internal class TextBoxSelectAllOnFocusBehavior
    {
        #region Class instances
        
        public static readonly DependencyProperty SelectAllOnFocus =
            DependencyProperty.RegisterAttached(
                "SelectAllOnFocus",
                typeof(bool),
                typeof(TextBoxSelectAllOnFocusBehavior),
                new PropertyMetadata(false, OnSelectAllOnFocusChanged));
        
        #endregion
        
        #region Public Functions

        public static bool GetSelectAllOnFocus(DependencyObject depObj)
        {
            return (bool)depObj.GetValue(SelectAllOnFocus);
        }

        public static void SetSelectAllOnFocus(DependencyObject depObj, bool value)
        {
            depObj.SetValue(SelectAllOnFocus, value);
        }

        #endregion
        
        #region Private Functions

        private static void OnSelectAllOnFocusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only TextBoxes are handled.
            if (!(d is TextBox tb)) 
                return;

            // WPF calls this callback only when the value changes, so true set twice adds the
            // handler once, and false removes it.
            if ((bool)e.NewValue)
            {
                tb.GotFocus += T_GotFocus;
            }
            else
            {
                tb.GotFocus -= T_GotFocus;
            }
        }

        /// <summary>
        /// The handler is attached only to TextBoxes, so the cast of the sender holds. The whole
        /// text is selected each time focus arrives.
        /// </summary>
        private static void T_GotFocus(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).SelectAll();
        }
        #endregion

    }
}
